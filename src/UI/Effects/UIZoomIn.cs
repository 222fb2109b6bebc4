/*
 * Pops a UI element in and out by tweening its local scale between zero and a stored target scale,
 * toggling an optional background and the object's active state around the tween. The target scale
 * is read in Awake and can be replaced with SetZoom. NeedZoomIn and NeedZoomOut only queue a
 * request, and ManualUpdate applies the last one made before it runs.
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
    public class UIZoomIn : MonoBehaviour
    {
        [SerializeField] 
        public float duration = 0.2f;
        [SerializeField] private GameObject backGround;
        [SerializeField] private float delay;

        private Vector3 startZoom;
        private RectTransform rect;
        private Tween zoomOutTween;
        
        public bool IsDirty;
        public bool IsZoomIn;
        
        private void Awake()
        {
            rect = GetComponent<RectTransform>();
            startZoom = rect.localScale;
        }
        
        public void Switch()
        {
            if (gameObject.activeSelf)
            {
                ZoomOut();
                return;
            }
            
            ZoomIn();
        }
        
        public void ZoomIn()
        {
            // An active object is zoomed in again only while a zoom-out tween is still running,
            // which lets a zoom-in reverse a closing pop.
            if (gameObject.activeSelf && !(zoomOutTween != null && zoomOutTween.IsActive()))
            {
                return;
            }

            if (!rect)
            {
                rect = GetComponent<RectTransform>();
            }
            // Completing pending tweens here runs a running zoom-out's Finish, which deactivates
            // the object, before the SetActive(true) below switches it back on.
            rect.DOComplete();

            if (backGround)
            {
                backGround.SetActive(true);
            }
            gameObject.SetActive(true);
            
            ResetScale();
            
            // The object stays at scale zero through the delay, then grows linearly to startZoom.
            rect.localScale = Vector3.zero;
            rect.DOScale(startZoom, duration).SetEase(Ease.Linear).SetDelay(delay).OnComplete(SetMaxScale);
        }

        private void SetMaxScale()
        {
            rect.localScale = startZoom;
        }
        
        public void ZoomOut()
        {
            if (!rect)
            {
                return;
            }
            rect.DOComplete();

            if (backGround)
            {
                backGround.SetActive(false);
            }
            ResetScale();
            // The background is hidden at once, while the object itself is deactivated only when
            // this tween completes.
            zoomOutTween = rect.DOScale(Vector3.zero, duration).SetEase(Ease.Linear).SetDelay(delay).OnComplete(Finish);
        }

        private void Finish()
        {
            ResetScale();
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Kills tweens without completing them, so no OnComplete runs and the scale stays wherever
        /// it was.
        /// </summary>
        public void Reset()
        {
            rect.DOKill();
        }
        
        public void ResetScale()
        {
            if (!rect)
            {
                return;
            }
            rect.DOComplete();
            rect.localScale = startZoom;
        }

        public void SetZoom(Vector3 newZoom)
        {
            startZoom = newZoom;
        }

        public void NeedZoomIn()
        {
            IsDirty = true;
            IsZoomIn = true;
        }

        public void NeedZoomOut()
        {
            IsDirty = true;
            IsZoomIn = false;
        }

        public void ManualUpdate()
        {
            if (!IsDirty)
            {
                return;
            }

            IsDirty = false;

            if (IsZoomIn)
            {
                ZoomIn();
            }
            else
            {
                ZoomOut();
            }
        }
    }
}
