/*
 * Zooms a UI element to a larger size, position and scale and back with DOTween, using a
 * positional argument list given to Initalize, which must run first. Initalize records the resting
 * size, pivot, scale, parent and sibling index. OnStart reparents the element and tweens its
 * position, scale, size and optional overlay over 0.3 s. OnEnd reverses these over 0.1 s and
 * restores the parent and index only when the size tween completes. Callbacks fire only from the
 * size tween.
 */
using UnityEngine;
using DG.Tweening;
using UI.Widget;
using UnityEngine.UI;
using System;
namespace UI.Effect
{
  public class UIZoomAndScale : IUIEffect
  {
    public const float OpeningTime = 0.3f;
    public const float ClosingTime = 0.1f;
    private RectTransform rectTranform;
    private Transform defaultParent;
    private Transform newParent;
    private int defaultChildIndex = -1;
    private Vector2 defaultPosition;
    private Vector2 zoomPosition;
    private Vector2 defaultSize, zoomSize;
    private Vector2 defaultPivotPoint;
    private Vector3 defaultScale, targetScale;
    private Color defaultColor = WidgetBg.StartColor;
    private Image blackTextureLayer;
    public void Initalize(params object[] list)
    {
      rectTranform = (RectTransform)list[0];
      defaultPosition = rectTranform.localPosition;
      defaultSize = rectTranform.sizeDelta;
      defaultPivotPoint = rectTranform.pivot;
      defaultParent = rectTranform.parent;
      defaultChildIndex = rectTranform.transform.GetSiblingIndex();
      defaultScale = rectTranform.localScale;
      zoomSize = (Vector2)list[1];
      // This line relies on defaultPivotPoint having been read above. Without a position argument,
      // the current world position is used, so DOMove does not move the element.
      zoomPosition = list.Length > 2 ? GetPositionAchorIndepended(zoomSize, (Vector2)list[2]) : (Vector2)rectTranform.position;
      newParent = list.Length > 3 ? (Transform)list[3] : defaultParent;
      blackTextureLayer = list.Length > 4 ? (Image)list[4] : null;
      // The sixth argument is optional. A Vector2 keeps the resting z scale, and anything else
      // must be a boxed Vector3 or the cast throws. Without it, targetScale equals defaultScale
      // and the scale tweens change nothing.
      targetScale = list.Length > 5 ? (list[5] is Vector2 s2 ? new Vector3(s2.x, s2.y, defaultScale.z) : (Vector3)list[5]) : defaultScale;
    }


    public void OnStart(Action action = null)
    {
      // A zero width at Initalize means layout had not sized the rect yet, so the size is captured
      // now. Otherwise the rect is reset to its resting size, so every zoom starts from it.
      if (defaultSize.x == 0)
      {
        defaultSize = rectTranform.sizeDelta;
      }
      else
      {
        rectTranform.sizeDelta = defaultSize;
      }

      SetParentConfigration(newParent);
      blackTextureLayer?.DOColor(defaultColor, OpeningTime);
      rectTranform.DOMove(zoomPosition, OpeningTime).SetEase(Ease.InCubic);
      rectTranform.DOScale(targetScale, OpeningTime).SetEase(Ease.InCubic);
      rectTranform.DOSizeDelta(zoomSize, OpeningTime).OnComplete(() =>
      {
        action?.Invoke();
      }).SetEase(Ease.InCubic);
    }

    public void OnEnd(Action action = null)
    {
      blackTextureLayer?.DOColor(Color.clear, ClosingTime);
      rectTranform.DOLocalMove(defaultPosition, ClosingTime).SetEase(Ease.OutCubic);
      rectTranform.DOScale(defaultScale, ClosingTime).SetEase(Ease.OutCubic);
      rectTranform.DOSizeDelta(defaultSize, ClosingTime).OnComplete(() =>
      {
        SetParentConfigration(defaultParent, defaultChildIndex);
        action?.Invoke();
      }).SetEase(Ease.OutCubic);
    }

    private void SetParentConfigration(Transform newParent, int childIndex = 0)
    {
      rectTranform.SetParent(newParent);
      rectTranform.SetSiblingIndex(childIndex);
      // SetParent keeps the world position, so this re-captures defaultPosition in the new
      // parent's local space. OnEnd's DOLocalMove then lands back where OnStart began.
      defaultPosition = rectTranform.localPosition;
    }



    /// <summary>
    /// Offsets a centre position to the pivot. For example, pivot (0,0) and size (200,100) move
    /// centre (0,0) to (-100,-50).
    /// </summary>
    private Vector2 GetPositionAchorIndepended(Vector2 newDeltaSize, Vector2 newPosition)
    {
      float scale = 0.5f;
      float changeX = newDeltaSize.x * (scale - defaultPivotPoint.x);
      float changeY = newDeltaSize.y * (scale - defaultPivotPoint.y);
      return new Vector2(newPosition.x - changeX, newPosition.y - changeY);
    }
  }
}
