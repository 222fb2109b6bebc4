/*
 * Colors a set of graphics and shows or hides fade elements to match a Toggle, with colors from
 * the active theme. Toggle and theme changes reapply the state, animated through DOTween and the
 * fades unless skipAnim is set. OnEnable always applies it instantly.
 */
using DG.Tweening;
using UI.Effects;
using UIThemes;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class ColorToggle : MonoBehaviour
    {
        [SerializeField] private Theme _currentTheme;
        [SerializeField] private Toggle toggle;
        [SerializeField] private float animationDuration = 0.3f;
        [SerializeField] private Color baseColor;
        [SerializeField] private Color enableColor;

        [SerializeField] private Graphic[] toColor;
        [SerializeField] private UiFadeAlpha[] toEnable;
        public bool skipAnim = false;

        private void Awake()
        {
            toggle.onValueChanged.AddListener(ColorOther);

            OnThemeChange(_currentTheme.ActiveVariationId);
        }

        private void OnEnable()
        {
            // Forces the instant path so a re-enabled object shows the current state without a
            // tween, then restores the caller's setting.
            var tmp = skipAnim;
            skipAnim = true;
            ColorOther(toggle.isOn);
            skipAnim = tmp;

            _currentTheme.OnChange += OnThemeChange;
        }

        private void OnDisable()
        {
            _currentTheme.OnChange -= OnThemeChange;
        }

        private void OnThemeChange(VariationId id)
        {
            var colors = _currentTheme.Colors;
            // The off state uses the theme's Icon.Normal color and the on state UIElement.Outline,
            // both for the given variation.
            baseColor = colors.Get(id, colors.GetOption("Icon.Normal").Id);
            enableColor = colors.Get(id, colors.GetOption("UIElement.Outline").Id);

            ColorOther(toggle.isOn);
        }

        public void ColorOther(bool val)
        {
            Color newColor;

            // The instant path sets the fade objects active or inactive directly instead of
            // calling Show or Hide.
            if (skipAnim)
            {
                Color c = (val) ? enableColor : baseColor;

                foreach (var fade in toEnable)
                    fade.gameObject.SetActive(val);

                foreach (var color in toColor)
                    color.color = c;
                return;
            }

            newColor = (val) ? enableColor : baseColor;

            foreach (var fade in toEnable)
            {
                if(val) fade.Show();
                else  fade.Hide();
            }
            foreach (var color in toColor)
                color.DOColor(newColor, animationDuration);
        }
        
        /// <summary>
        /// Setting isOn raises onValueChanged when the value changes, which runs ColorOther with
        /// animation.
        /// </summary>
        public bool SetToggleValue(bool newValue)=> toggle.isOn = newValue;
    }
}
