/*
 * Form element keeping FormBase's data, value and validity handling, plus a button-press entry
 * point.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Sysalin.Common.Forms
{
    public class SubmitForm : FormBase
    {
        public void OnButtonPressed()
        {
        }
    }
}
