/*
 * Zooms the leaderboard through a WidgetZoomView on a double tap in landscape and returns it to
 * normal when any EmptyAreaScript is clicked. Because that click event is static, one empty-area
 * click restores every subscribed widget at once.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI.Widget
{
    public class LeaderboardWidget : MonoBehaviour
    {
        [SerializeField] private Image transparentLayer;

        [SerializeField] private Vector2 zoomSize = new Vector2(1480, 1024);

        /// <summary>
        /// Screen size is read in Start, so later resizing or rotation does
        /// not update the centre.
        /// </summary>
        private Vector2 screenCenter;
        private DoubleTapActivationScript tapActivation;
        private RectTransform rectTransform;
        private IWidgetView zoomView = new WidgetZoomView();
        private void OnEnable()
        {   
            // Expects a DoubleTapActivationScript on the same object; the handlers are subscribed
            // on enable and removed on disable.
            tapActivation = GetComponent<DoubleTapActivationScript>();
            tapActivation.OnDoubleTap += Zoom;
            EmptyAreaScript.OnAreaClicked += ZoomToNormal;
        }

        private void OnDisable()
        {
            tapActivation.OnDoubleTap -= Zoom;
            EmptyAreaScript.OnAreaClicked -= ZoomToNormal;
        }

        private void Start()
        {
            rectTransform = GetComponent<RectTransform>();
            // Integer division: a 1081-pixel width gives a centre x of 540.
            screenCenter = new Vector2(Screen.width / 2,Screen.height/2);
            zoomView.Initialize(rectTransform, transparentLayer, screenCenter, zoomSize);

        }
        private void Zoom()
        {
            zoomView.AlterView();
        }

        private void ZoomToNormal()
        {
            zoomView.DefaultView();
        }
    }
}
