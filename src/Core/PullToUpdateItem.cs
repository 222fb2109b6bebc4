/*
 * Holds scene references for a pull-to-refresh header (its root, label, arrow and waiting icon)
 * and has no behaviour of its own.
 */
using UnityEngine;
using TMPro;

namespace Core
{
    public class PullToUpdateItem : MonoBehaviour
    {
        public GameObject mRoot;
        public TMP_Text mText;
        public GameObject mArrow;
        public GameObject mWaitingIcon;
    }
}
