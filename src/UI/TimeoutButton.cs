/*
 * Shows a button and hides it again after a countdown, drawing the remaining whole seconds and a
 * draining or filling image meanwhile. Timing uses unscaled time, so a zero time scale doesn't
 * stop it. Hide stops the countdown early.
 */
using System.Collections;
using TMPro;
using UI.Effects;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class TimeoutButton : MonoBehaviour
    {
        [SerializeField]
        private TextMeshProUGUI timeout;

        [SerializeField]
        private Image timeoutImg;

        [SerializeField]
        private bool inverse;

        [SerializeField]
        private float timeoutTime;

        [SerializeField]
        private UiShowUpEffectBase button;

        public void SetTimeout(float seconds)
        {
            timeoutTime = seconds;
        }

        public void Show()
        {
            // Returns only when the button is inactive and no positive timeout is set.
            if(!IsActive && timeoutTime <= 0)
            {
                return;
            }

            if (timeoutImg)
            {
                timeoutImg.fillAmount = inverse ? 1 : 0;
            }

            if (timeout)
            {
                // The cast truncates, e.g. 4.7 seconds shows 4.
                timeout.text = ((int)timeoutTime).ToString();
            }

            button.Show();

            // Any earlier countdown is stopped here so only one runs at a time.
            StopAllCoroutines();
            StartCoroutine(Timeout());
        }

        public void Hide()
        {
            if (!IsActive)
            {
                return;
            }
            StopAllCoroutines();

            button.Hide();
        }

        public bool IsActive => button.gameObject.activeSelf;

        private IEnumerator Timeout()
        {
            float currentTime = 0f;

            while(currentTime < timeoutTime)
            {
                currentTime += Time.unscaledDeltaTime;
                if (timeout)
                {
                    timeout.text = ((int)(timeoutTime - currentTime)).ToString();
                }

                if (timeoutImg)
                {
                    // Normal mode drains from full to empty and inverse fills from empty, e.g. 1 s
                    // of 4 s gives 0.75 or 0.25.
                    timeoutImg.fillAmount = inverse ? currentTime / timeoutTime : 1f - (currentTime / timeoutTime);
                }
                yield return null;
            }

            // Hide checks IsActive, so it only acts if the button is still shown.
            Hide();
        }
    }
}
