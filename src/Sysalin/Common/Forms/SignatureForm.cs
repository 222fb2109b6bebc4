/*
 * TextForm subclass adding no members of its own.
 */
using TMPro;
using UnityEngine;

namespace Sysalin.Common.Forms
{
    public class SignatureForm : TextForm
    {
    }
}
