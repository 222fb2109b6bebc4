/*
 * Collects every UiShowUpMove below this object, inactive ones included, and appends them to the
 * serialized list. It then calls Init and Start on each one, either from Awake or, when isManual
 * is set, whenever Init is called.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.Events;
using System;
using Core;
using Random = UnityEngine.Random;
using SuperScrollView;
using UI;

namespace UI.Effects
{
    public class UiMoveInitter : MonoBehaviour
    {
        [SerializeField] private List<UiShowUpMove> toInit;
        [SerializeField] private bool isManual;

        private void Awake()
        {
            if (!isManual)
            {
                Init();
            }
        }

        public void Init()
        {
            toInit.AddRange(GetComponentsInChildren<UiShowUpMove>(true));
            foreach (var vr in toInit)
            {
                vr.Init();
                vr.Start();
            }
        }
    }
}
