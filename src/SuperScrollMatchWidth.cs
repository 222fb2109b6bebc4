/*
 * Keeps a RectTransform as wide as its grandparent viewport minus a padding. It applies this once
 * in Awake and again on every orientation change reported by OrientationManager.
 */
using Orientation;

using UnityEngine;

public class SuperScrollMatchWidth : MonoBehaviour
{
    #region Private Properties

    [SerializeField] private RectTransform _rectTransform;
    [SerializeField] private float _rightPadding = 5f;
    private RectTransform _viewportTransform;

    #endregion

    #region Private Methods

    private void Awake()
    {
        OnOrientationChange(OrientationManager.CurrentOrientation);
        // The handler is added to a static event, so OnDestroy must remove it or the event keeps
        // calling into a destroyed component.
        OrientationManager.OnOrientationChange += OnOrientationChange;
    }

    private void OnDestroy()
    {
        OrientationManager.OnOrientationChange -= OnOrientationChange;
    }

    private void OnOrientationChange(OrientationType type)
    {
        if (_viewportTransform == null)
        {
            // The viewport is taken as the grandparent and cached on first use, so the hierarchy
            // must already have that shape when Awake runs.
            _viewportTransform = _rectTransform.parent.parent as RectTransform;
        }
        // Only the width changes, and the height is kept; for example, a 400-wide viewport with
        // padding 5 gives 395.
        _rectTransform.sizeDelta = new Vector2(_viewportTransform.rect.size.x - _rightPadding, _rectTransform.sizeDelta.y);
    }

    #endregion
}
