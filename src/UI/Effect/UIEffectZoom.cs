/*
 * Zooms a UI element into a larger rect and back with DOTween. Initalize must run first: it
 * records the element's resting size, pivot, parent and sibling index, and reads the zoom targets
 * from a positional argument list. OnStart reparents the element and tweens it out over 0.3 s.
 * OnEnd tweens it back over 0.1 s and only then restores its parent and sibling index.
 */
using UnityEngine;
using DG.Tweening;
using UI.Widget;
using UnityEngine.UI;
using System;
namespace UI.Effect
{
  public class UIEffectZoom : IUIEffect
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
      zoomSize = (Vector2)list[1];
      // This line needs defaultPivotPoint to be set first. Without a position argument, the
      // element's current world position is used, so DOMove leaves it in place.
      zoomPosition = list.Length >= 3 ? GetPositionAchorIndepended(zoomSize, (Vector2)list[2]) : (Vector2)rectTranform.position;
      newParent = list.Length >= 4 ? (Transform)list[3] : defaultParent;
      blackTextureLayer = list.Length >= 5 ? (Image)list[4] : null;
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
      rectTranform.DOSizeDelta(zoomSize, OpeningTime).OnComplete(() =>
      {
        action?.Invoke();
      }).SetEase(Ease.InCubic);
    }

    public void OnEnd(Action action = null)
    {
      blackTextureLayer?.DOColor(Color.clear, ClosingTime);
      rectTranform.DOLocalMove(defaultPosition, ClosingTime).SetEase(Ease.OutCubic);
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
      // parent's local space. As a result, OnEnd's DOLocalMove returns the element to where
      // OnStart found it.
      defaultPosition = rectTranform.localPosition;
    }



    /// <summary>
    /// Treats newPosition as the rect's centre and shifts it to the pivot. For example, pivot
    /// (0,1), size (400,300) and centre (500,500) give changeX 200 and changeY -150, so the result
    /// is (300,650).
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
