/*
 * Shows a short toast message with normal, green or error colors through a single shared instance.
 * Each Show method sets the text and colors, then restarts the coroutine that shows the background
 * effect and hides it after 3 seconds.
 */
using System.Collections;
using TMPro;
using UI.Effects;
using UnityEngine;
using UnityEngine.UI;

public class Notification : MonoBehaviour
{
    public static Notification Instance;

    [SerializeField]
    private TextMeshProUGUI messageTxt;
    [SerializeField]
    private Image bgImage;
    [SerializeField]
    private UiShowUpEffectBase bgImageeffect;
    [SerializeField]
    private Color bgBaseColor;
    [SerializeField]
    private Color bgBaseGreenColor;
    [SerializeField]
    private Color bgErrorColor;
    [SerializeField]
    private Color textBaseColor;
    [SerializeField]
    private Color textErrorColor;

    private void Awake()
    {
        // The first instance becomes the shared one, and any later copy destroys its own
        // GameObject.
        if (!Instance)
            Instance = this;
        else
            Destroy(gameObject);
    }

    public void ShowMessageGreen(string message)
    {
        messageTxt.text = message;
        messageTxt.color = textBaseColor;

        bgImage.color = bgBaseGreenColor;

        // Stopping the running timer lets the new message stay its full 3 s instead of being
        // hidden early by an earlier one.
        StopAllCoroutines();
        StartCoroutine(FadeOut());
    }

    public void ShowMessage(string message)
    {
        messageTxt.text = message;
        messageTxt.color = textBaseColor;

        bgImage.color = bgBaseColor;

        StopAllCoroutines();
        StartCoroutine(FadeOut());
    }

    public void ShowError(string message)
    {
        messageTxt.text = message;
        messageTxt.color = textErrorColor;

        bgImage.color = bgErrorColor;

        StopAllCoroutines();
        StartCoroutine(FadeOut());
    }

    private IEnumerator FadeOut()
    {
        bgImageeffect.Show();

        yield return new WaitForSeconds(3.0f);

        bgImageeffect.Hide();

    }
}
