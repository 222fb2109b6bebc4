/*
 * Serializable settings and state for one bound ScrollRect: SetScrollRect swaps the onValueChanged
 * listeners, resolves the viewport and content, and caches the viewport size.
 * ContainerAnchoredPosition reads and writes the content position divided or multiplied by its
 * scale, mirrored along the axis when order is reversed. The SetPosition overloads use it to move
 * the content on the configured axis.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace Sysalin.UI.DragDrop
{
    [Serializable]
    public class ScrollRectData
    {
        /// <summary>
        /// Chooses which axis every size, position and orientation query uses.
        /// </summary>
        [SerializeField] private ContainerType _type;
        [SerializeField] private float _spacing = 0;
        private ScrollRect _scrollRect;
        private RectTransform _viewport = null;
        private RectTransform _contentArea = null;
        private bool _reversedOrder = false;
        private UnityAction<Vector2> _selectableCheck;
        private UnityAction<Vector2> _selectableSet;
        private UnityAction<Vector2> _onScrollRectUpdate;

        public ScrollRect ScrollRect
        {
            get { return _scrollRect; }
            // Assigning resolves the viewport and content at once, so both are ready before
            // listeners are added or sizes measured.
            private set
            {
                _scrollRect = value;
                SetViewport();
                SetContentArea();
            }
        }
        public Vector2 Size { get; private set; }
        public Vector2 ScaledSize { get; private set; }

        public void SetScrollRect(
            ScrollRect newScrollRect, 
            UnityAction<Vector2> SelectableCheck = null,
            UnityAction<Vector2> SelectableSet = null,
            UnityAction<Vector2> OnScrollRectUpdate = null)
        {
            // Old listeners come off the previous ScrollRect first, using the same delegate
            // instances that were added, so rebinding does not leave callbacks on the old one.
            if (_scrollRect != null)
            {
                if (_selectableCheck != null) { _scrollRect.onValueChanged.RemoveListener(_selectableCheck); }
                if (_selectableSet != null) { _scrollRect.onValueChanged.RemoveListener(_selectableSet); }
                if (_onScrollRectUpdate != null) { _scrollRect.onValueChanged.RemoveListener(_onScrollRectUpdate); }
            }

            ScrollRect = newScrollRect;
            _selectableCheck = SelectableCheck;
            _selectableSet = SelectableSet;
            _onScrollRectUpdate = OnScrollRectUpdate;

            if (_scrollRect != null)
            {
                if (_selectableCheck != null) { _scrollRect.onValueChanged.AddListener(_selectableCheck); }
                if (_selectableSet != null) { _scrollRect.onValueChanged.AddListener(_selectableSet); }
                if (_onScrollRectUpdate != null) { _scrollRect.onValueChanged.AddListener(_onScrollRectUpdate); }

                // Sizes are measured only when a ScrollRect is bound.
                RecalculateSizes();
            }
        }

        private void SetViewport()
        {
            if (_scrollRect != null)
                _viewport = _scrollRect.viewport != null ? _scrollRect.viewport : _scrollRect.transform as RectTransform;
            else
                _viewport = null;
        }

        private void SetContentArea()
        {
            if (_scrollRect != null)
                _contentArea = _scrollRect.content != null ? _scrollRect.content : _scrollRect.transform as RectTransform;
            else
                _contentArea = null;
        }

        public bool IsHorizontal()
        {
            return _type == ContainerType.Horizontal;
        }

        private float GetContentAreaSize()
        {
            // Returns the content rect's y or x coordinate, picked by axis.
            if (IsHorizontal() == false)
                return _contentArea.rect.y;
            else
                return _contentArea.rect.x;
        }

        public float AxisSize
        {
            get
            {
                if (IsHorizontal() == false)
                    return Size.y;
                else
                    return Size.x;
            }
        }
        public float ScaledAxisSize
        {
            get
            {
                if (IsHorizontal() == false)
                    return ScaledSize.y;
                else
                    return ScaledSize.x;
            }
        }

        public Vector2 ContainerAnchoredPosition
        {
            get
            {
                Vector2 position = _contentArea.anchoredPosition;

                if (_reversedOrder == true)
                {
                    // Example: with 1000 from GetContentAreaSize, a scaled axis size of 300 and
                    // spacing of 10, the mirror base is 710, so a raw position of 200 reads as
                    // 510.
                    float scrollRectContentArea = GetContentAreaSize() - (ScaledAxisSize - _spacing);

                    if (IsHorizontal() == true)
                        position.x = scrollRectContentArea - position.x;
                    else
                        position.y = scrollRectContentArea - position.y;
                }

                Vector3 scale = _contentArea.transform.localScale;
                // Dividing by the content scale reports positions in unscaled units; a zero scale
                // component would yield infinity.
                return new Vector2(position.x / scale.x, position.y / scale.y);
            }

            set
            {
                if (_reversedOrder == true)
                {
                    // The setter mirrors the incoming value first and then multiplies it by the
                    // scale.
                    float scrollRectContentArea = GetContentAreaSize() - (ScaledAxisSize - _spacing);

                    if (IsHorizontal() == true)
                        value.x = scrollRectContentArea - value.x;
                    else
                        value.y = scrollRectContentArea - value.y;
                }

                Vector3 scale = _contentArea.transform.localScale;
                _contentArea.anchoredPosition = new Vector2(value.x * scale.x, value.y * scale.y);
            }
        }

        public void RecalculateSizes()
        {
            if (_viewport == null)
            {
                Size = Vector2.one;
            }
            else
            {
                Vector2 size = _viewport.rect.size;
                // NaN sizes become 1 and smaller sizes are raised to 1, so a collapsed viewport of
                // width 0 measures 1.
                size.x = float.IsNaN(size.x) == true ? 1.0f : Mathf.Max(size.x, 1.0f);
                size.y = float.IsNaN(size.y) == true ? 1.0f : Mathf.Max(size.y, 1.0f);
                Size = size;
            }

            Vector3 scale = _viewport.transform.localScale;
            // Example: a 400-unit viewport with scale 2 gives a scaled size of 200.
            ScaledSize = new Vector2(Size.x / scale.x, Size.y / scale.y);
        }

        public void SetPosition(float value, bool updateView = true)
        {
            // Returns when there is no bound ScrollRect or content, before
            // ContainerAnchoredPosition is read.
            if (_scrollRect == null || _scrollRect.content == null)
                return;

            Vector2 position = ContainerAnchoredPosition;
            // Horizontal values are negated (120 becomes x -120) while vertical ones pass through
            // unchanged, and the other axis keeps its current position.
            Vector2 position1 = IsHorizontal() ? new Vector2(-value, position.y) : new Vector2(position.x, value);
            SetPosition(position1, updateView);
        }

        public void SetPosition(Vector2 newPosition, bool updateView = true)
        {
            Vector2 position = ContainerAnchoredPosition;
            // Writes only when the configured axis differs beyond Mathf.Approximately; a change on
            // the other axis alone is dropped.
            if ((IsHorizontal() == true && Mathf.Approximately(position.x, newPosition.x) == false) || (IsHorizontal() == false && Mathf.Approximately(position.y, newPosition.y) == false))
            {
                ContainerAnchoredPosition = newPosition;
            }
            if (_scrollRect != null)
            {
                // StopMovement runs whenever a ScrollRect is bound, even when the position did not
                // change, which cancels any inertia velocity.
                _scrollRect.StopMovement();
            }
        }
    }
}
