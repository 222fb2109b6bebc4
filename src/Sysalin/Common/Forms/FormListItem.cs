/*
 * Fills a list entry's title and subtitle from a SysalinSimpleFormListItem; the public button is
 * wired elsewhere.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Sysalin.Common.Forms
{
    public class FormListItem : MonoBehaviour
    {
        [SerializeField] private TMP_Text title;
        [SerializeField] private TMP_Text subtitle;
        public Button button;
        
        public void SetData(API.SysalinSimpleFormListItem data)
        {
            title.text = data.title;
            subtitle.text = data.subtitle;
        }
    }
}
