/*
 * Shows the application version with a leading v, set once in Start.
 */
using TMPro;
using UnityEngine;

namespace UI
{
    public class VersionText : MonoBehaviour
    {
        [SerializeField] private TMP_Text versionText;

        void Start()
        {
            versionText.text = "v" + Application.version;
        }
    }
}
