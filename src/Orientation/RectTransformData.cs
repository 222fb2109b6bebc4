/*
 * Holds seven layout values of a RectTransform: GetDataFrom reads them and SetDataTo writes them
 * back, so SetDataTo can run any number of times after one GetDataFrom. Before any GetDataFrom it
 * gives zero anchors, pivot, position and size, with unit scale and no rotation.
 */
using UnityEngine;

namespace Orientation
{
    /// <summary>
    /// A copy of a RectTransform's layout, so a panel moved by an effect can be put back.
    /// </summary>
    public class RectTransformData
    {
        private Vector2 _anchorMin;
        private Vector2 _anchorMax;
        private Vector2 _pivot;
        private Vector2 _anchoredPosition;
        private Vector2 _sizeDelta;
        private Vector3 _localScale = Vector3.one;
        private Quaternion _localRotation = Quaternion.identity;

        public void GetDataFrom(RectTransform rectTransform)
        {
            _anchorMin = rectTransform.anchorMin;
            _anchorMax = rectTransform.anchorMax;
            _pivot = rectTransform.pivot;
            _anchoredPosition = rectTransform.anchoredPosition;
            _sizeDelta = rectTransform.sizeDelta;
            _localScale = rectTransform.localScale;
            _localRotation = rectTransform.localRotation;
        }

        public void SetDataTo(RectTransform rectTransform)
        {
            // Anchors and pivot are written before anchoredPosition and sizeDelta, which are
            // measured against them, so position and size end at the saved values.
            rectTransform.anchorMin = _anchorMin;
            rectTransform.anchorMax = _anchorMax;
            rectTransform.pivot = _pivot;
            rectTransform.anchoredPosition = _anchoredPosition;
            rectTransform.sizeDelta = _sizeDelta;
            rectTransform.localScale = _localScale;
            rectTransform.localRotation = _localRotation;
        }
    }
}
