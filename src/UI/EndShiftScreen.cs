using Widgets;
using UnityEngine;

namespace UI
{
    /// <summary>
    /// Shows the screen whenever a shift ends; the listener is removed on destroy.
    /// </summary>
    public class EndShiftScreen : MonoBehaviour
    {
        [SerializeField] GameObject screen;

        // Start is called before the first frame update
        void Start()
        {
            ShiftControls.onShiftEnded.AddListener(Show);
        }

        void OnDestroy()
        {
            ShiftControls.onShiftEnded.RemoveListener(Show);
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
