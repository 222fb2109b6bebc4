/*
 * Keeps main's height at target's height plus spacingY above and below, then makes two
 * ContentSizeFitters lay out again. ManualUpdate applies this at once and again at the end of each
 * of the next two frames.
 */
using UnityEngine;
using UnityEngine.UI;

public class VerticalSizeFiiter : MonoBehaviour
{
    [SerializeField]
    private RectTransform target;
    [SerializeField]
    private RectTransform main;
		
    [SerializeField]
    private float spacingY = 50f;

    [SerializeField]
    private ContentSizeFitter mainFitter;
    [SerializeField]
    private ContentSizeFitter parentFitter;
		
    private void OnEnable()
    {
        ManualUpdate();
    }

    public void ManualUpdate()
    {
        // Both fitters are used in UpdateUI, and a coroutine cannot start on an inactive object,
        // so stop unless all of them are present and active.
        if (mainFitter == null || parentFitter == null)
        {
            return;
        }
        if (!parentFitter.gameObject.activeInHierarchy)
        {
            return;
        }
        if (!mainFitter.gameObject.activeInHierarchy)
        {
            return;
        }
        if (!gameObject.activeInHierarchy)
        {
            return;
        }

        UpdateUI();
        StartCoroutine(UpdateFitters());
    }

    private System.Collections.IEnumerator UpdateFitters()
    {
        // Repeated after later frames so that sizes changed by the layout passes in between are
        // picked up.
        yield return new WaitForEndOfFrame();
        UpdateUI();
        yield return new WaitForEndOfFrame();
        UpdateUI();
    }

    private void UpdateUI()
    {
        // For example, target height 300 with spacingY 50 gives main a height of 400.
        main.sizeDelta = new Vector2(main.sizeDelta.x, target.sizeDelta.y + (spacingY * 2));
        if (mainFitter.gameObject.activeInHierarchy)
        {
            Utils.Helper.RebuildLayout(mainFitter);
        }
        // Disabling and re-enabling the fitter marks its layout for rebuild, even when it was not
        // rebuilt just above.
        mainFitter.enabled = false;
        mainFitter.enabled = true;

        if (parentFitter.gameObject.activeInHierarchy)
        {
            Utils.Helper.RebuildLayout(parentFitter);
        }
        parentFitter.enabled = false;
        parentFitter.enabled = true;
    }
}
