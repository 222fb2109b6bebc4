using Widgets;
using UnityEngine;

namespace UI
{
    /// <summary>
    /// Shows the screen whenever a shift ends; the listener is never removed.
    /// </summary>
    public class EndShiftScreen : MonoBehaviour
    {
        [SerializeField] GameObject screen;

        // Start is called before the first frame update
        void Start()
        {
            ShiftControls.onShiftEnded.AddListener(Show);
        }

        void Show()
        {
            screen.SetActive(true);
        }

        /// <summary>
        /// Does nothing; the screen is not hidden here.
        /// </summary>
        public void Close()
        {
        }
    }
}
