/*
 * Shows the visibility toggle only for password fields, starts it on, and keeps the text hidden
 * while it is on and visible while it is off.
 */
using AdvancedInputFieldPlugin;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class PasswordButton : MonoBehaviour
    {
        [SerializeField] private AdvancedInputField password;
        [SerializeField] private Toggle passwordButton;

        // Start is called before the first frame update
        void Start()
        {
            passwordButton.isOn = true;
            passwordButton.gameObject.SetActive(password.IsPasswordField);
            passwordButton.onValueChanged.AddListener(OnPasswordVisibilityToggle);
        }

        public void OnPasswordVisibilityToggle(bool isON)
        {
            password.VisiblePassword = !isON;
        }
    }
}
