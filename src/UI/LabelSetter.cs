/*
 * Holds an id beside a TMP label whose text callers set; the id is stored and read back but is not
 * shown.
 */
using TMPro;
using UnityEngine;

namespace UI
{
    public class LabelSetter : MonoBehaviour
    {
        [SerializeField] TMP_Text label;
        private string _id;
        public string Id => _id;
        public void SetId(string id)
        {
            _id = id;
        }
        
        public void SetLabel(string text)
        {
            label.text = text;
        }
    }
}
