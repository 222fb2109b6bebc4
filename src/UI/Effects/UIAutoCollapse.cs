/*
 * Closes a shown effect when Controls.EndTouch() returns true while the pointer is outside the
 * given rect. The rect check runs first each frame, so input over the rect never hides the effect.
 */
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
    public class UIAutoCollapse : MonoBehaviour
    {
        [SerializeField]
        private UiShowUpEffectBase effect;
        
        [SerializeField]
        private IsMouseInsideRect rect;
        
        private void Update()
        {
            if (rect.IsMouseOver())
            {
                return;
            }
            
            if (Controls.EndTouch() && effect.IsShowed)
            {
                effect.Hide();
            }
        }
    }
}
