/*
 * Configures the dashboard widget containers once the API is initialized. The web sales metrics
 * object follows WidgetConfig.IsWebBasedSalesMetricsEnabled. When the SalesMetrics widget state is
 * on, the landscape container widens to 2120 and the second container is shown. Otherwise the
 * portrait list loses one prefab entry, the landscape container narrows to 1435 and the second
 * container is hidden.
 */
using Core;
using SuperScrollView;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI.Extensions;

namespace UI
{
    public class DashBoardWidgetsController : MonoBehaviour
    {
        [SerializeField] GameObject SalesMetricsWeb;
        [Space(10)]
        [SerializeField] LoopListView2 _portraiteModeWidgetContainer;
        [SerializeField] RectTransform _landscapeModeWidgetContainer;
        [SerializeField] GameObject _landscapeModeWidgetContainerX2;

        // Start is called before the first frame update
        private IEnumerator Start()
        {
            yield return new WaitUntil(() => { return API.SysalinAPI.IsInitialized; });
            SalesMetricsWeb.SetActive(WidgetConfig.IsWebBasedSalesMetricsEnabled);
            if (WidgetConfig.WidgetStates["SalesMetrics"])
            {
                _landscapeModeWidgetContainer.sizeDelta = new Vector2(2120, _landscapeModeWidgetContainer.sizeDelta.y);
                _landscapeModeWidgetContainerX2.SetActive(true);       
            }
            else
            {   
                // Removal is by position, so the portrait list's prefab data must hold at least
                // six entries when this runs.
                _portraiteModeWidgetContainer.ItemPrefabDataList.RemoveAt(5);
                _landscapeModeWidgetContainer.sizeDelta = new Vector2(1435, _landscapeModeWidgetContainer.sizeDelta.y);
                _landscapeModeWidgetContainerX2.SetActive(false);
            }
        }
    }
}
