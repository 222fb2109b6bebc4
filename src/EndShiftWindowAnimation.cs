/*
 * Plays an opening sequence for an end-of-shift window. A coroutine shows an animation container,
 * waits, then opens a modal and starts each stat block's effect in turn. Setup supplies the stat
 * blocks before Open.
 */
using Sysalin.UI.Animations;
using UnityEngine;
using UnityEngine.UI;

public class EndShiftWindowAnimation : MonoBehaviour
{
    private const float InitialAnimationTime = 2.2f;

    private UI.EndShiftStatBlock[] arrayOfStatContainers = new UI.EndShiftStatBlock[] { };

    [SerializeField]
    private GameObject animationContainer;

    [Space(10f)]
    [SerializeField]
    private UIModalTweenerController _uiModalTweenerController;

    [SerializeField]
    private ScrollRect popupScrollRect;
    public void Setup(UI.EndShiftStatBlock[] statBlocks)
    {
        arrayOfStatContainers = statBlocks;
    }

    public void Open()
    {
        StartCoroutine(InitialAnimation());
    }

    private System.Collections.IEnumerator InitialAnimation()
    {
        yield return null;
        animationContainer.SetActive(true);
        _uiModalTweenerController.gameObject.SetActive(false);
        // Scrolls the popup back to the top, since 1 is the top for a vertical normalized
        // position.
        popupScrollRect.verticalNormalizedPosition = 1.0f;
        yield return new WaitForSeconds(InitialAnimationTime);
        _uiModalTweenerController.gameObject.SetActive(true);
        _uiModalTweenerController.Open();
        for (int i = 0; i < arrayOfStatContainers.Length; i++)
        {
            // Staggers the effects 0.1 s apart by index, so the fourth block starts after 0.3 s.
            arrayOfStatContainers[i].InitialEffect(i * 0.1f);
        }
    }

    public void Close()
    {
        animationContainer.SetActive(false);
        _uiModalTweenerController.Close();
    }
}
