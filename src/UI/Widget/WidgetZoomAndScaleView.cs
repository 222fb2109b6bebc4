/*
 * Expands a widget with a combined zoom-and-scale effect and back, swapping the default and zoom
 * containers and fading the zoom container in. Initialize reads six positional arguments.
 * AlterView and DefaultView act only on a real change of state, and the parent layout group stays
 * off from the start of a transition until the effect's callback runs.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Widget
{
    public class WidgetZoomAndScaleView : IWidgetView
    {
        private Image transparentLayer;
        private Vector2 placement;
        private Vector2 zoomSize;
        private GameObject defaultViewContainer;
        private GameObject zoomViewContainer;
        private CanvasGroup zoomViewCanvasGroup;
        private Effect.IUIEffect zoomEffect = new Effect.UIZoomAndScale();
        private bool isNormal = true;
        private HorizontalOrVerticalLayoutGroup HVLayoutGroup;
        private Vector2 scale;
        /// <summary>
        /// The list holds the transparent Image, placement, zoom size, default container and zoom
        /// container, then the scale at index 5, in the order WidgetViewManager passes for this
        /// view.
        /// </summary>
        public void Initialize(RectTransform rectTransform, params object[] list)
        {
            isNormal = true;
            HVLayoutGroup = rectTransform.parent.GetComponent<HorizontalOrVerticalLayoutGroup>();
            // The layout group is held off while the effect is set up and turned back on once
            // Initalize returns.
            LayoutGroupActiveSelf(false);

            transparentLayer = (Image)list[0];
            placement = (Vector2)list[1];
            zoomSize = (Vector2)list[2];
            scale = (Vector2)list[5];
            defaultViewContainer = (GameObject)list[3];
            zoomViewContainer =  (GameObject)list[4];
            if (zoomViewContainer != null)
            {
                zoomViewContainer.TryGetComponent(out zoomViewCanvasGroup);
                if (zoomViewCanvasGroup == null)
                {
                    zoomViewCanvasGroup = zoomViewContainer.AddComponent<CanvasGroup>();
                }
            }

            zoomEffect.Initalize(rectTransform, zoomSize, placement, transparentLayer.rectTransform, transparentLayer, scale);
            LayoutGroupActiveSelf(true);
        }
        

        public void DefaultView()
        {
            if (isNormal)
            {
                return;
            }
            isNormal = true;
            LayoutGroupActiveSelf(false);
            SwitchDisplay(true);
            // raycastTarget is cleared in the completion callback, so the overlay keeps blocking
            // input until the closing effect finishes.
            zoomEffect.OnEnd(delegate
            {
                transparentLayer.raycastTarget = false;
                LayoutGroupActiveSelf(true);

            });
        }

        public void AlterView()
        {
            if (!isNormal)
            {
                return;
            }
            isNormal = false;
            LayoutGroupActiveSelf(false);
            // The overlay is enabled before the effect starts, but it catches raycasts only from
            // the OnStart callback on.
            transparentLayer.enabled = true;
            SwitchDisplay(false);
            FadeInZoomView();
            zoomEffect.OnStart(delegate
            {
                transparentLayer.raycastTarget = true;
                LayoutGroupActiveSelf(true);
            });
        }

        public bool IsDefaultView()
        {
            return isNormal;
        }

        private void SwitchDisplay(bool isDefault)
        {
            if (defaultViewContainer)
            {
                defaultViewContainer.SetActive(isDefault);
            }

            if (zoomViewContainer)
            {
                zoomViewContainer.SetActive(!isDefault);
            }
        }
        private void FadeInZoomView()
        {
            if (zoomViewCanvasGroup != null)
            {
                // Resetting the alpha to 0 makes every zoom-in fade the container in over 0.3
                // seconds.
                zoomViewCanvasGroup.alpha = 0;
                zoomViewCanvasGroup.DOFade(1, 0.3f);
            }
        }

        private void LayoutGroupActiveSelf(bool status)
        {
            if (HVLayoutGroup)
            {
                HVLayoutGroup.enabled = status;
            }
           
        }
    }
}
