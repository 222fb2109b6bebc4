/*
 * Shows one end-of-shift statistic with an entrance effect. The block fades in after a delay, then
 * its icon pops to 1.3 scale over 0.2 s and settles back to 1 over IconScaleTime.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    [RequireComponent(typeof(CanvasGroup))]
    public class EndShiftStatBlock : MonoBehaviour
    {
        private const float FadeInTime = 0.3f;
        private const float IconScaleTime = 0.5f;

        [SerializeField] string identifer;
        [Space(10)] [SerializeField] TMP_Text nameText;
        [SerializeField] TMP_Text numberText;
        [SerializeField] Image icon;

        CanvasGroup canvasGroup;

        public void ShowData(string value)
        {
            numberText.text = value;
        }

        public void InitialEffect(float delay)
        {
            // RequireComponent guarantees the CanvasGroup; alpha is zeroed so the block stays
            // hidden during the delay.
            canvasGroup = GetComponent<CanvasGroup>();
            canvasGroup.alpha = 0;
            canvasGroup.DOFade(1, FadeInTime).SetDelay(delay).OnComplete(
                () =>
                {
                    icon.transform.DOScale(1.3f, 0.2f).OnComplete(() =>
                    {
                        icon.transform.DOScale(1, IconScaleTime);
                    });
                }
            );
        }
    }
}
