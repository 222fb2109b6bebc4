/*
 * Hides the given effect a fixed number of seconds after each activation.
 */
using System.Collections;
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
    public class UIAutoHide : MonoBehaviour
    {
        [SerializeField]
        private float delay = 1;

        [SerializeField]
        private UiShowUpEffectBase effect;
        
        private void OnEnable()
        {
            // Any countdown still pending is dropped, so each enable starts exactly one fresh
            // countdown of delay seconds.
            StopAllCoroutines();
            StartCoroutine(HideDeleayed());
        }

        private IEnumerator HideDeleayed()
        {
            yield return new WaitForSeconds(delay);
            effect.Hide();
        }
    }
}
