/*
 * Shows and hides an invite popup with a scale effect over a transparent backdrop. Open activates
 * the object and initializes the effect. Close runs the end effect and deactivates the object only
 * once it finishes, so Open must have run before Close.
 */
using SuperScrollView;
using UI.Effect;
using UnityEngine;
using AdvancedInputFieldPlugin;
using Newtonsoft.Json;
using UnityEngine.UI;

public class InvitePanel : MonoBehaviour
{
    [SerializeField]
    private RectTransform popup;
    [SerializeField]
    private UnityEngine.UI.Image transparentLayer;
    [SerializeField]
    private AdvancedInputField searchInputTextField;

    [Space(10f)]
    [SerializeField]
    private GameObject contactPrefab;
    [SerializeField]
    private RectTransform contactContainer;

    private IUIEffect effect = new UIEffectScale();

    public void Open()
    {
        gameObject.SetActive(true);

        // The effect is bound to the popup and backdrop on every Open, and the start effect gets
        // no completion callback.
        effect.Initalize(popup, transparentLayer);
        effect.OnStart(null);

        GetContactsForInvite();
    }

    private void CreateDisplay(string json) {
        foreach (var item in new string[] { })
        {
            var contact = Instantiate(contactPrefab, contactContainer);
        }
    }

    private string GetContactsForInvite() {
        return "";
    }

    public void Close()
    {
        effect.OnEnd(() => {
            gameObject.SetActive(false);
        });
    }
}
