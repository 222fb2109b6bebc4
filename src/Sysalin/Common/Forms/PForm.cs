/*
 * FormBase subclass adding nothing; it shows a label and reports an empty value.
 */
using TMPro;
using UnityEngine;

namespace Sysalin.Common.Forms
{
    public class PForm : FormBase
    {
        
    }
}
