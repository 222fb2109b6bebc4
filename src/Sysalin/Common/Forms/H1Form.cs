/*
 * Form element using FormBase as is; its GetValue yields an empty string.
 */
using TMPro;
using UnityEngine;

namespace Sysalin.Common.Forms
{
    public class H1Form : FormBase
    {
        
    }
}
