/*
 * TextForm variant that keeps all of TextForm's input handling unchanged.
 */
using TMPro;
using UnityEngine;

namespace Sysalin.Common.Forms
{
    public class DecimalsForm : TextForm
    {
        
    }
}
