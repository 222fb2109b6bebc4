/*
 * Animates a RectTransform's height between a collapsed and an expanded size, frame by frame.
 * Activate flips isBig and collapses the other active resizers in toCollapse, while Collapse only
 * shrinks. Both go through UpadteView, which restarts SetSizeOverTime, so a new request interrupts
 * a running animation and continues from the current height.
 */
using System.Collections;
using System.Collections.Generic;
using Core;
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace UI
{
    public class ElementResizer : MonoBehaviour
    {
        [SerializeField] bool autoCollapse;
        [SerializeField] RectTransform main;
        [SerializeField] float mainBaseSize;
        [SerializeField] float offset;
        [SerializeField] float speed = 0.2f;
        [SerializeField] RectTransform toRotate;
        [SerializeField] RectTransform child;
        [SerializeField] List<GameObject> obj;
        [SerializeField] List<ElementResizer> toCollapse;
        public bool isBig;

        float _mainSize;
        Quaternion _startRot;
        bool _started;
        private ContentSizeFitter _fitter;

        private void Awake()
        {
            if (!main) return;
            // A positive mainBaseSize replaces the measured height as the collapsed size.
            _mainSize = mainBaseSize > 0 ? mainBaseSize : main.sizeDelta.y;

            if (toRotate)
                _startRot = toRotate.rotation;

            _fitter = GetComponentInParent<ContentSizeFitter>();
        }

        private void Update()
        {
            // _started blocks auto-collapse while an animation is running.
            if (autoCollapse && isBig && !_started && Controls.EndTouch())
                Collapse();
        }

        public void Activate()
        {
            isBig = !isBig;
            foreach (var item in toCollapse)
            {
                if (item != this && item.isActiveAndEnabled)
                {
                    item.Collapse();
                }
            }

            UpadteView();
        }

        public void Collapse()
        {
            if (!isBig)
                return;
            isBig = !isBig;
            UpadteView();
        }

        private void OnEnable()
        {
            UpadteView();
        }

        public void UpadteView()
        {
            // Nothing happens while inactive, since coroutines cannot start then; OnEnable calls
            // this again to apply the state.
            if (!main || !isActiveAndEnabled)
                return;
            Canvas.ForceUpdateCanvases();
            StopAllCoroutines();
            StartCoroutine(SetSizeOverTime());
        }

        IEnumerator SetSizeOverTime()
        {
            _started = true;

            // The extra objects are shown before growing, and one frame is waited so child's
            // height includes them when the target is computed.
            if (isBig)
            {
                foreach (var item in obj)
                {
                    item.SetActive(isBig);
                }
            }

            yield return null;
            // Expanded height is the base plus child's height minus offset: base 100, child 300
            // and offset 20 give 380.
            float targetSize = isBig ? _mainSize + child.rect.height - offset : _mainSize;

            float start = main.sizeDelta.y;
            float current = 0f;
            while (Mathf.Abs(main.sizeDelta.y - targetSize) > 1f)
            {
                // speed acts as a duration in seconds: with 0.2, current reaches 1 after about 0.2
                // s. Lerp clamps past 1, so the loop ends near the target.
                current += Time.deltaTime / speed;
                main.sizeDelta = new Vector2(main.sizeDelta.x, Mathf.Lerp(start, targetSize, current));
                if (_fitter)
                    _fitter.RebuildLayout();
                yield return null;
            }

            main.sizeDelta = new Vector2(main.sizeDelta.x, targetSize);

            // When collapsing, the objects are hidden only after the shrink finishes.
            if (!isBig)
            {
                foreach (var item in obj)
                {
                    item.SetActive(isBig);
                }
            }
            
            _started = false;
        }
    }
}
