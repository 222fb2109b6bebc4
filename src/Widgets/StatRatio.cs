/*
 * Shows four conversion ratios as sliders, each pairing consecutive stages of the funnel: doors
 * knocked, decision makers, appointments, sits and sales. The values come from
 * StatManager.GetStatPercent01. The view refreshes on every OnStatsUpdated event and once after
 * StatManager finishes initialising.
 */
using System.Collections;
using Core;
using TMPro;
using UI;
using UnityEngine;
using UnityEngine.UI;

namespace Widgets {
    public class StatRatio : MonoBehaviour {
        [SerializeField]
        private SimpleSlider doors2convos;
        [SerializeField]
        private SimpleSlider convos2appt;
        [SerializeField]
        private SimpleSlider appt2sits;
        [SerializeField]
        private SimpleSlider sits2sales;

        private IEnumerator Start() {
            // Subscribed before the wait so updates raised during initialisation are not missed;
            // the handler is removed again when this object is destroyed.
            StatManager.OnStatsUpdated += UpdateView;
            yield return new WaitUntil(() => StatManager.IsInitialized);
            if(StatManager.IsInitialized) {
                UpdateView();
            }
        }

        private void OnDestroy() {
            StatManager.OnStatsUpdated -= UpdateView;
        }

        private void UpdateView() {
            // Each call passes the later stage's stat name first and the earlier stage's second.
            doors2convos.SetValue(StatManager.Instance.GetStatPercent01("Decision Maker", "DoorsKnocked"));
            convos2appt.SetValue(StatManager.Instance.GetStatPercent01("Appointments", "Decision Maker"));
            appt2sits.SetValue(StatManager.Instance.GetStatPercent01("Sits", "Appointments"));
            sits2sales.SetValue(StatManager.Instance.GetStatPercent01("Sales", "Sits"));
        }
    }
}
