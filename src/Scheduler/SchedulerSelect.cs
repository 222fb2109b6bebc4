/*
 * One clickable cell in a scheduler row: MainScheduler sets its text, Day and button listener,
 * Activate shows its active object, and Select or Deselect fades the selection overlay in or out.
 */
using API;
using TMPro;
using UI.Effects;
using UnityEngine;
using UnityEngine.UI;

namespace Scheduler
{
    public class SchedulerSelect : MonoBehaviour
    {
        #region Serialized fields

        [SerializeField] private GameObject active;
        [SerializeField] private UiFadeAlpha select;

        #endregion

        #region Public Fields

        public Button button;
        public TextMeshProUGUI text;

        public Day day;

        #endregion

        #region Public methods

        public void Activate()
        {
            active.SetActive(true);
        }

        public void Select()
        {
            select.Show();
            // Reads day, which MainScheduler assigns only to cells that have free slots.
            Debug.Log(day.date.ToShortDateString());
        }

        public void Deselect()
        {
            select.Hide();
        }

        #endregion
    }
}
