/*
 * Slides a panel from an offset position into its layout position on Show and back out on Hide,
 * but only in its base orientation unless bothOrientations is set. Init records the layout
 * anchored position and parks the panel at the offset. Start and the coroutines wait several
 * frames before calling Init and, with onStart, Show. Orientation changes rerun or undo that setup
 * through TryInit. With autoCollapse, a completed slide-in is hidden again when
 * Controls.EndTouch() returns true outside the hover rect.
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
using Orientation;
using Random = UnityEngine.Random;
using SuperScrollView;
using UI;

namespace UI.Effects
{
    public class UiShowUpMove : UiShowUpEffectBase
    {
        private enum Direction
        {
            Left,
            Right,
            Up,
            Down
        }

        [SerializeField] private bool autoCollapse;
        
        [SerializeField] private bool lateInit;
        [SerializeField] private IsMouseInsideRect hoverRect;
        [SerializeField] private Direction moveFrom = Direction.Left;
        [UnityEngine.Serialization.FormerlySerializedAs("baseType")] 
        [SerializeField] private OrientationType baseOrientation;
        [SerializeField] private bool bothOrientations;
        [SerializeField] private float offset;
        [SerializeField] private float delay;
        [SerializeField] private bool onStart = true;
        [SerializeField] private bool ignore;
        private Tweener positionTweener;
        private RectTransform rect;
        private Vector3 endPos;
        private Vector3 moveFromPosition;
        private bool _started;
        private bool _isOut;
        private bool _isOutCompleted;
        private bool _inited;
        [SerializeField] private bool _debug = false;
        private Vector2 _awakePos;
        private bool _needToInit;

        public void Init()
        {
            // Outside the base orientation nothing is recorded, so _inited stays false and Show
            // and Hide do nothing.
            if (!bothOrientations && baseOrientation != OrientationManager.CurrentOrientation)
            {
                return;
            }
            
            _inited = true;
            rect = GetComponent<RectTransform>();
            
            if (autoCollapse)
            {
                // An assigned hoverRect is kept; otherwise the one on this object is used, or a
                // new one is added.
                if (!hoverRect && !TryGetComponent(out hoverRect))
                {
                    hoverRect = gameObject.AddComponent<IsMouseInsideRect>();
                }
            }

            if (ignore)
            {
                return;
            }

            if (endPos == Vector3.zero)
            {
                endPos = rect.localPosition;
            }
            
            // The anchored position at Init time is where Show slides back to, and where TryInit
            // puts a hidden panel when the orientation stops matching.
            _awakePos = rect.anchoredPosition;
            
            moveFromPosition = _awakePos;
            // The start position keeps the other axis and sets this one to the panel's size plus
            // offset: positive for Left and Up, negative for Right and Down. For example, width
            // 200, offset 50 and Left give x = 250.
            switch (moveFrom)
            {
                case Direction.Left: 
                    moveFromPosition = new Vector3(rect.sizeDelta.x + offset, moveFromPosition.y, moveFromPosition.z);
                    break;
                case Direction.Right:
                    moveFromPosition = new Vector3(-rect.sizeDelta.x - offset, moveFromPosition.y, moveFromPosition.z);
                    break;
                case Direction.Up:
                    moveFromPosition = new Vector3(moveFromPosition.x, rect.sizeDelta.y + offset, moveFromPosition.z);
                    break;
                case Direction.Down:
                    moveFromPosition = new Vector3(moveFromPosition.x, -rect.sizeDelta.y - offset, moveFromPosition.z);
                    break;
            }
            rect.anchoredPosition = moveFromPosition;
        }
        
        /// <summary>
        /// TryInit is subscribed before the first yield, so orientation changes during the startup
        /// frames are caught; OnDestroy removes it.
        /// </summary>
        public IEnumerator Start()
        {
            OrientationManager.OnOrientationChange += TryInit;
            yield return InitRoutine();
        }

        /// <summary>
        /// Waits one frame, checks the orientation, waits another, then runs Init unless lateInit
        /// defers it or it has already run.
        /// </summary>
        private IEnumerator InitRoutine()
        {
            yield return null;
            if (!bothOrientations && baseOrientation != OrientationManager.CurrentOrientation)
            {
                yield break;
            }
            yield return null;
            
            if (!lateInit && !_inited)
            {
                Init();
            }

            yield return InitRotated();
            _started = true;
        }

        private void OnDestroy()
        {
            OrientationManager.OnOrientationChange -= TryInit;
        }

        /// <summary>
        /// With lateInit, Init runs only after three more frames and is followed by one more. Show
        /// with onStart always waits at least one frame.
        /// </summary>
        private IEnumerator InitRotated()
        {
            if (lateInit)
            {
                yield return null;
                yield return null;
                yield return null;
                
                Init();

                yield return null;
            }
            yield return null;

            if (onStart)
            {
                Show();
            }
        }

        /// <summary>
        /// Handler for orientation changes; with bothOrientations it only makes sure rect is
        /// cached.
        /// </summary>
        private void TryInit(OrientationType obj)
        {
            if (!rect)
            {
                rect = GetComponent<RectTransform>();
                if (!rect)
                {
                    return;
                }
            }

            if (bothOrientations)
            {
                return;
            }

            if (baseOrientation != OrientationManager.CurrentOrientation)
            {
                // On leaving the base orientation, a shown panel is hidden instantly through the
                // base Hide, skipping the slide tween, with instantFade switched on for that call
                // only. A hidden panel is moved back to its layout position.
                if (_inited)
                {
                    if (IsShowed)
                    {
                        _isOutCompleted = false;
                        _isOut = false;
                        
                        var t = instantFade;
                        instantFade = true;                        
                        base.Hide();
                        instantFade = t;
                    }
                    else
                    {
                        rect.anchoredPosition = _awakePos;
                    }
                }
                return;
            }
            
            
            // Entering the base orientation without a prior Init runs the late-init sequence now
            // if the object is active, or flags it for OnEnable.
            if (!_inited)
            {
                if (gameObject.activeInHierarchy)
                {
                    lateInit = true;
                    StartCoroutine(InitRotated());
                }
                else
                {
                    _needToInit = true;
                }
                return;
            }
            
            // An initialised panel restarts from the offset position and, with onStart, slides in
            // again.
            rect.anchoredPosition = moveFromPosition;

            if (onStart)
            {
                Show();
            }
        }

        /// <summary>
        /// A deferred init from TryInit runs first. Before Start finishes, an enable only shows a
        /// panel that is already initialised; after that, a panel that was never initialised gets
        /// the late-init sequence.
        /// </summary>
        private void OnEnable()
        {
            if (!bothOrientations && baseOrientation != OrientationManager.CurrentOrientation)
            {
                _needToInit = false;
                return;
            }

            if (_needToInit)
            {
                _needToInit = false;
                lateInit = true;
                StartCoroutine(InitRotated());
                return;
            }

            if (!_started)
            {
                if (_inited && onStart)
                {
                    Show();
                }

                return;
            }
            
            if (!_inited && !lateInit)
            {
                lateInit = true;
                StartCoroutine(InitRotated());
            }
        }

        public override void Show()
        {
            if (!bothOrientations && baseOrientation != OrientationManager.CurrentOrientation)
            {
                return;
            }
            
            if (ignore || !_inited)
            {
                return;
            }

            // _isOut marks a requested slide-in, while _isOutCompleted is set only when the tween
            // finishes; Update uses both for auto-collapse.
            _isOut = true;
            positionTweener?.Kill(true);
            base.Show();
            // The slide starts 0.01 s after delay, and its completion snaps the position exactly
            // to _awakePos.
            positionTweener = rect.DOAnchorPos(_awakePos, duration).SetDelay(delay + 0.01f).OnComplete(() =>
            {
                rect.anchoredPosition = _awakePos;
                _isOutCompleted = true;
            });
        }

        public override void Hide()
        {
            if (!bothOrientations && baseOrientation != OrientationManager.CurrentOrientation)
            {
                return;
            }

            if (!rect)
            {
                rect = GetComponent<RectTransform>();
            }
            // A panel already resting at the offset position counts as hidden and skips the base
            // Hide and its events.
            if (ignore || !_inited || rect.anchoredPosition == (Vector2)moveFromPosition)
            {
                return;
            }
            
            positionTweener?.Kill(true);
            base.Hide();
            _isOut = false;
            // fadeDelay postpones the slide-out, so this tween ends together with the base HideEnd
            // at duration plus fadeDelay.
            positionTweener = rect.DOAnchorPos(moveFromPosition, duration).SetDelay(fadeDelay).OnComplete(() =>
            {
                rect.anchoredPosition = moveFromPosition;
                _isOutCompleted = false;
            });
        }
        
        private void Update()
        {
            // Auto-collapse acts only after a slide-in has completed, and only while the pointer
            // is not over hoverRect.
            if (!autoCollapse || !_isOutCompleted || hoverRect.IsMouseOver())
            {
                return;
            }

            if (Controls.EndTouch() && _isOut)
            {
                Hide();
            }
        }
    }
}
