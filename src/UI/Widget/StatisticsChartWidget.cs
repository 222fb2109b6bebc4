/*
 * Zooms the chart through a WidgetZoomView on a double tap in landscape and restores it when an
 * empty area is clicked. The required components guarantee the DoubleTapActivationScript that
 * OnEnable fetches, as well as the Image that the script itself requires.
 */
using UI.Widget;
using UnityEngine;
using UnityEngine.UI;
using static Unity.Mathematics.math;

namespace UI.Widget
{
    [RequireComponent(typeof(Image))]
    [RequireComponent(typeof(CanvasGroup))]
    [RequireComponent(typeof(DoubleTapActivationScript))]
    public class StatisticsChartWidget : MonoBehaviour
    {
        [Header("For Zoom View")]
        [SerializeField] private Image transparentLayer;

        [SerializeField] private GameObject normalView;
        [SerializeField] private GameObject zoomView;

        /// <summary>
        /// Captured at start; a later resize or rotation does not update it.
        /// </summary>
        private Vector2 screenCenter;
        [SerializeField] private Vector2 zoomSize = new Vector2(1480, 1024);
        [Space(10)]

        private IWidgetView widgetZoomView = new WidgetZoomView();
        private DoubleTapActivationScript tapActivation;

        private void OnEnable()
        {
            tapActivation = GetComponent<DoubleTapActivationScript>();
            tapActivation.OnDoubleTap += Zoom;
            // The empty-area event is static, so a click on any EmptyAreaScript restores this
            // chart.
            EmptyAreaScript.OnAreaClicked += ZoomToNormal;
        }

        private void OnDisable()
        {
            tapActivation.OnDoubleTap -= Zoom;
            EmptyAreaScript.OnAreaClicked -= ZoomToNormal;
        }



        private void Start()
        {
            // Integer division happens before conversion, so an odd width such as 1081 gives 540.
            screenCenter = new Vector2(Screen.width / 2, Screen.height / 2);
            widgetZoomView.Initialize(GetComponent<RectTransform>(), transparentLayer, screenCenter, zoomSize);
        }

        private void Zoom()
        {
            widgetZoomView.AlterView();
        }

        private void ZoomToNormal()
        {
            widgetZoomView.DefaultView();
        }
    }
}
