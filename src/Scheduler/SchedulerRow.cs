using TMPro;
using UnityEngine;

namespace Scheduler
{
    /// <summary>
    /// One hour's row in the scheduler grid: MainScheduler fills time and slots, and Highlight
    /// turns on the background for alternate rows.
    /// </summary>
    public class SchedulerRow : MonoBehaviour
    {
        #region Serialized fields

        [SerializeField] private GameObject bgImage;

        #endregion

        #region Public Fields

        public TextMeshProUGUI time;
        public SchedulerSelect[] slots;

        #endregion

        #region Public methods

        public void Highlight()
        {
            bgImage.SetActive(true);
        }

        #endregion
    }
}
