/*
 * Animates a single child of a RowColumnAnimationContainer. After an optional wait it grows the
 * scale from 0 to 1 along the container's curve. Once the scale passes the container's
 * FadeAfterScale, a separate coroutine fades the alpha from 0 to 1. All speeds and the time mode
 * are read from Container each frame, so Container must be set and Initialize called before any
 * other method; the container does both when it scans.
 */
using System.Collections;
using UnityEngine;

namespace UI.Effect
{
    public class RowColumnItem : MonoBehaviour
    {
        [HideInInspector]
        public RowColumnAnimationContainer Container;
        
        CanvasGroup _canvasGroup;
        RectTransform _rectTransform;
        bool _isInit;

        public void Initialize()
        {
            // Repeated scans call this again, and the guard keeps the cached components and avoids
            // adding a second CanvasGroup.
            if (_isInit == true) return;
            
            _isInit = true;
            
            if (TryGetComponent(out _canvasGroup) == false)
            {
                _canvasGroup = gameObject.AddComponent<CanvasGroup>();
            }
            _rectTransform = GetComponent<RectTransform>();
        }

        public void ResetState()
        {
            // An item whose one-time animation has already played is left visible. Otherwise it is
            // hidden at alpha and scale 0, ready to be revealed again.
            if (Container.PlayOnce && Container.IsPlayedOnce) 
                MakeVisible(1);
            else
                MakeVisible(0);
        }

        /// <summary>
        /// An int is taken, so the only useful values are 0 (hidden and collapsed) and 1 (fully
        /// shown). Both alpha and uniform scale are set to it.
        /// </summary>
        public void MakeVisible(int alpha)
        {
            _canvasGroup.alpha = alpha;
            _rectTransform.localScale = new Vector3(alpha, alpha, alpha);
        }
        
        public void Process(float time)
        {
            // Unity cannot start a coroutine on an inactive object, so an inactive item is skipped
            // and keeps its current state.
            if (gameObject.activeInHierarchy == false) return;
            
            StartCoroutine(ProcessBoxScale(time));
        }

        IEnumerator ProcessBoxScale(float time)
        {
            // The scale is collapsed before the wait, so the item stays hidden during its stagger
            // delay. The alpha is not touched here.
            _rectTransform.localScale = new Vector3(0, 0, 0);
            
            if (Container.EffectUpdateMode == RowColumnAnimationContainer.UpdateMode.DeltaTime)
            {
                yield return new WaitForSeconds(time);
            }
            else
            {
                yield return new WaitForSecondsRealtime(time);
            }

            var elapsedTime = 0f;
            var startingPoint = 0f;
            var fadeStarted = false;

            // elapsedTime is normalized from 0 to 1. With CurveSpeed 2, the grow takes about 0.5
            // seconds.
            while (elapsedTime < 1)
            {
                // Because startingPoint is 0 and Mathf.Lerp clamps its parameter, the scale equals
                // the curve value clamped to the range 0 to 1.
                var value = Mathf.Lerp(startingPoint, 1, Container.AnimationCurve.Evaluate(elapsedTime));
                _rectTransform.localScale = new Vector3(value, value, value);

                // With FadeAfterScale 0.75, the fade starts on the first frame the scale exceeds
                // 0.75, and only once. A curve that never passes 0.75 leaves the alpha as it was.
                if (_rectTransform.localScale.x > Container.FadeAfterScale && fadeStarted == false)
                {
                    fadeStarted = true;
                    StartCoroutine(ProcessBoxFade());
                }

                if (Container.EffectUpdateMode == RowColumnAnimationContainer.UpdateMode.DeltaTime)
                {
                    elapsedTime += Time.deltaTime * Container.CurveSpeed;
                }
                else
                {
                    elapsedTime += Time.unscaledDeltaTime * Container.CurveSpeed;
                }
                yield return null;
            }
            // The loop stops once elapsedTime reaches 1 without evaluating that final value, so
            // the scale is snapped to exactly 1.
            _rectTransform.localScale = new Vector3(1, 1, 1);
        }

        IEnumerator ProcessBoxFade()
        {
            _canvasGroup.alpha = 0;
            // With FadeSpeed 5, the alpha climbs from 0 to 0.99 in about 0.2 seconds, then is
            // snapped to 1.
            while (_canvasGroup.alpha < 0.99f)
            {
                if (Container.EffectUpdateMode == RowColumnAnimationContainer.UpdateMode.DeltaTime)
                {
                    _canvasGroup.alpha += Time.deltaTime * Container.FadeSpeed;
                }
                else
                {
                    _canvasGroup.alpha += Time.unscaledDeltaTime * Container.FadeSpeed;
                }
                yield return null;
            }
            _canvasGroup.alpha = 1;
        }
    }
}
