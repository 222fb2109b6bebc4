/*
 * TextForm subclass with no changes; its value is the input's raw text.
 */
using TMPro;
using UnityEngine;

namespace Sysalin.Common.Forms
{
    public class PasswordForm : TextForm
    {
    }
}
