/*
 * Fades a CanvasGroup to transparent and back, each half taking blinkDuration seconds, and repeats
 * this forever from Start. With the default of 1, one full blink lasts 2 seconds.
 */
using UI.Effect;
using UnityEngine;
namespace UI.Animation.Continuous
{
  using DG.Tweening;

  public class UIBlink : MonoBehaviour
  {
    public float blinkDuration = 1f;
    UIEffectFadeInOut _fadeInOut;
    [SerializeField] CanvasGroup canvasGroup;
    void Start()
    {
      Blink();
    }
    void Blink()
    {
      Sequence blinkingSequence = DOTween.Sequence();
      blinkingSequence.Append(canvasGroup.DOFade(0f, blinkDuration)).SetEase(Ease.InOutQuad);
      blinkingSequence.Append(canvasGroup.DOFade(1f, blinkDuration)).SetEase(Ease.InOutQuad);
      blinkingSequence.SetLoops(-1);
      blinkingSequence.Play();
    }
  }

}
