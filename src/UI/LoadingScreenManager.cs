/*
 * Keeps one full-screen loading overlay alive across scene loads and fades it in and out by
 * changing only the alpha of its background, logo and text. The first instance to wake becomes
 * Instance, and any later copy destroys itself. ShowLoadingScreen is an iterator, so callers must
 * yield it or run it as a coroutine. HideLoadingScreen fades the overlay out, while Hide switches
 * it off at once; both raise OnLoadingScreenHidden first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Sysalin.UI;
using Sysalin.UI.Animations;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace UI
{
    public class LoadingScreenManager : MonoBehaviour
    {
        /// <summary>
        /// Set by the first Awake; ShowBasicLoading reads it without a null check, so that Awake
        /// must have run first.
        /// </summary>
        public static LoadingScreenManager Instance;
        /// <summary>
        /// Start reads this flag and then resets it to false, so a true value takes effect only
        /// once.
        /// </summary>
        public static bool SkipLoginScreen;
        public bool IsScreenEnabled { get; private set; }

        /// <summary>
        /// Alpha change per second during a fade. At 3, a full fade takes about a third of a
        /// second, for example about 20 frames at 60 fps with a step of 0.05.
        /// </summary>
        [SerializeField] private float speed = 3f;

        [SerializeField] private GameObject _basicLoading;
        [SerializeField] private UIModalTweenerController _animationController;

        [SerializeField] private Image loadingScreen;
        [SerializeField] private Image logo;
        [SerializeField] private TextMeshProUGUI loadingText;
        public event Action OnLoadingScreenHidden;

        void Awake()
        {
            if (Instance != null)
                Destroy(gameObject);
            else
            {
                Instance = this;
                DontDestroyOnLoad(Instance.gameObject);
                // Takes the overlay's starting state from the scene instead of assuming it is
                // shown.
                IsScreenEnabled = loadingScreen.gameObject.activeSelf;
            }
        }

        IEnumerator Start()
        {
            // The small indicator replaces the full overlay here, and IsScreenEnabled keeps the
            // value Awake read.
            if (SkipLoginScreen)
            {
                _basicLoading.SetActive(true);
                loadingScreen.gameObject.SetActive(false);
            }

            SkipLoginScreen = false;
            yield return null;
        }

        public static void ShowBasicLoading(bool state)
        {
            Instance._basicLoading.SetActive(state);
        }


        public void SetLoadingText(string text)
        {
            loadingText.text = text;
        }

        public void HideLoadingScreen()
        {
            StartCoroutine(FadeOut());
        }

        /// <summary>
        /// Listeners are notified before the fade, while the overlay is still fully visible.
        /// IsScreenEnabled turns false only after the fade ends, and the fade always starts from
        /// full opacity.
        /// </summary>
        IEnumerator FadeOut()
        {
            loadingText.text = "Done";
            OnLoadingScreenHidden?.Invoke();
            yield return new WaitForSeconds(0.1f);


            float alpha = 1;
            while (alpha > 0.01f)
            {
                alpha -= Time.deltaTime * speed;
                Color color = new Color(loadingScreen.color.r, loadingScreen.color.g, loadingScreen.color.b, alpha);
                loadingScreen.color = color;
                color = new Color(logo.color.r, logo.color.g, logo.color.b, alpha);
                logo.color = color;
                color = new Color(loadingText.color.r, loadingText.color.g, loadingText.color.b, alpha);
                loadingText.color = color;
                yield return null;
            }

            loadingScreen.gameObject.SetActive(false);
            if (_basicLoading)
            {
                _basicLoading.SetActive(false);
            }

            IsScreenEnabled = false;
        }

        /// <summary>
        /// Instant version of HideLoadingScreen: there is no fade, the current alpha stays as it
        /// is, and the small indicator is left alone.
        /// </summary>
        public void Hide()
        {
            loadingText.text = "Done";
            OnLoadingScreenHidden?.Invoke();
            loadingScreen.gameObject.SetActive(false);
            IsScreenEnabled = false;
        }

        /// <summary>
        /// None of this runs until the returned iterator is advanced. The overlay is activated and
        /// flagged as enabled at once, then faded in from zero; alpha is zeroed first so the
        /// overlay does not flash at its previous opacity.
        /// </summary>
        public IEnumerator ShowLoadingScreen()
        {
            loadingText.text = "Loading...";
            loadingScreen.gameObject.SetActive(true);
            IsScreenEnabled = true;

            float alpha = 0;

            Color color = new Color(loadingScreen.color.r, loadingScreen.color.g, loadingScreen.color.b, alpha);
            loadingScreen.color = color;
            color = new Color(logo.color.r, logo.color.g, logo.color.b, alpha);
            logo.color = color;
            color = new Color(loadingText.color.r, loadingText.color.g, loadingText.color.b, alpha);
            loadingText.color = color;

            while (alpha < 0.99f)
            {
                alpha += Time.deltaTime * speed;

                color = new Color(loadingScreen.color.r, loadingScreen.color.g, loadingScreen.color.b, alpha);
                loadingScreen.color = color;
                color = new Color(logo.color.r, logo.color.g, logo.color.b, alpha);
                logo.color = color;
                color = new Color(loadingText.color.r, loadingText.color.g, loadingText.color.b, alpha);
                loadingText.color = color;

                yield return null;
            }

            // The loop can end anywhere between 0.99 and just above 1, so alpha is set to exactly
            // 1 at the end.
            alpha = 1;

            color = new Color(loadingScreen.color.r, loadingScreen.color.g, loadingScreen.color.b, alpha);
            loadingScreen.color = color;
            color = new Color(logo.color.r, logo.color.g, logo.color.b, alpha);
            logo.color = color;
            color = new Color(loadingText.color.r, loadingText.color.g, loadingText.color.b, alpha);
            loadingText.color = color;
        }
    }
}
