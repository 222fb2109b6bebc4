/*
 * Serializable pairing of a FormType with the FormBase prefab instantiated for it.
 */
using System;
using API;
using UnityEngine;

namespace Sysalin.Common.Forms
{
    [Serializable]
    public class FormPrefabs
    {
        public FormType type;
        public FormBase prefab;
    }
}
