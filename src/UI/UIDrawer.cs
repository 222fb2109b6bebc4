/*
 * Opens and closes a panel by running a scale effect on one axis and a fade effect on its
 * CanvasGroup. It can also fade an overlay CanvasGroup whose input blocking is switched on while
 * open. Init builds the effects lazily and is called from every public entry point, because a
 * drawer that starts inactive may not have run Start yet.
 */
using UI.Effect;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class UIDrawer : MonoBehaviour
    {
       /// <summary>
       /// Passed to the scale effect as its size; SetExpensionSize re-initializes the effect when
       /// it changes.
       /// </summary>
       [SerializeField] float expensionSize;

        /// <summary>
        /// ToggleDrawer flips this state, and Init reads it to decide whether to deactivate the
        /// object.
        /// </summary>
        [SerializeField] bool isOpen;
        [SerializeField] private bool isVertical = true;
        [SerializeField] private bool disableDrawerOnClose = false;
        [SerializeField] Button toggleButton;
        
        [Tooltip("OPTIONAl: This is only if you want to also bring the black texture overlay layer to block touch to other elements except the drawer")]
        [SerializeField] private CanvasGroup overlayLayer;
        /// <summary>
        /// Created only when overlayLayer is assigned, and the open and close methods use it only
        /// in that case.
        /// </summary>
        private IUIEffect tl_fadeEffect;
        
        
        [Space(5)]
        [SerializeField] UnityEngine.Events.UnityEvent OnDrawerOpen;

        CanvasGroup canvasGroup;
        IUIEffect scaleEffect;
        IUIEffect fadeEffect;

        private bool _isInited;
        
        void Start ()
        {
            Init();
        }

        /// <summary>
        /// Can be reached from Start, OpenDrawer, CloseDrawer or SetExpensionSize, whichever runs
        /// first; the _isInited guard keeps the button listener from being added twice.
        /// </summary>
        private void Init()
        {
            if (_isInited)
            {
                return;
            }

            // Reuses an existing CanvasGroup or adds one, so fading and input blocking have a
            // target.
            if (!TryGetComponent<CanvasGroup>(out canvasGroup))
            {
                canvasGroup = gameObject.AddComponent<CanvasGroup>();
            }

            fadeEffect = new UIEffectFadeInOut();
            if (isVertical)
            {
                scaleEffect = new UIEffectScaleY();
            }
            else
            {
                scaleEffect = new UIEffectScaleX();
            }

            scaleEffect.Initalize(transform, null, expensionSize);
            fadeEffect.Initalize(canvasGroup);
            if (overlayLayer)
            {
                tl_fadeEffect = new UIEffectFadeInOut();
                tl_fadeEffect.Initalize(overlayLayer, true);
            }
            if (toggleButton) {
                toggleButton.onClick.AddListener(ToggleDrawer);
            }

            // Deactivates the object when it starts closed, so Start will not run later on its
            // own; OpenDrawer, CloseDrawer and SetExpensionSize call Init for that reason.
            if (!isOpen && disableDrawerOnClose)
            {
                gameObject.SetActive(false);
            }

            _isInited = true;
        }

        /// <summary>
        /// Runs Start, and with it Init, unless the overlay effect already exists. With no overlay
        /// assigned it always calls through, and Init's guard turns repeat calls into no-ops.
        /// </summary>
        private void TryInitEffect()
        {
            if (tl_fadeEffect != null)
            {
                return;
            }

            Start();
        }
        
        /// <summary>
        /// Calls Initalize again so the scale effect uses the new size; Init runs first, so
        /// scaleEffect is set on a drawer that has never been active.
        /// </summary>
        public void SetExpensionSize (float newSize)
        {
            Init();
            expensionSize = newSize;
            scaleEffect.Initalize(transform, null, expensionSize);
        }

        public bool IsOpen()
        {
            return isOpen;
        }
        
        public void ToggleDrawer ()
        {
            // isOpen is flipped first; the chosen method then sets it again to the same value.
            isOpen = !isOpen;
            if (isOpen) {
                OpenDrawer ();
            }
            else {
                CloseDrawer ();
            }
        }

        public void OpenDrawer ()
        {
            Init();
            Debug.Log("OpenDrawer");
            if (overlayLayer)
            {
                tl_fadeEffect.OnStart();
                overlayLayer.interactable = true;
                overlayLayer.blocksRaycasts = true;
            }
            isOpen = true;
            // The object is activated before the effects start, so they act on an active object.
            gameObject.SetActive(true);
            fadeEffect.OnStart ();
            // Drawer input and OnDrawerOpen are deferred to the callback given to
            // scaleEffect.OnEnd.
            scaleEffect.OnEnd (()=>{
                canvasGroup.blocksRaycasts = true;
                canvasGroup.interactable = true;
                OnDrawerOpen?.Invoke ();
            });
        }

        public void CloseDrawer ()
        {
            Init();
            Debug.Log("CloseDrawer");
            if (overlayLayer)
            {
                tl_fadeEffect.OnEnd();
                overlayLayer.interactable = false;
                overlayLayer.blocksRaycasts = false;
            }
            isOpen = false;
            // Input is cut off at once, before the effects run, so a closing drawer takes no
            // clicks.
            canvasGroup.interactable = false;
            canvasGroup.blocksRaycasts = false;
            scaleEffect.OnStart ();
            // Deactivation, when configured, waits for the fade callback so the effect can play
            // first.
            fadeEffect.OnEnd(()=>{
                if (disableDrawerOnClose)
                {
                    gameObject.SetActive(false);
                }
                isOpen = false;
            });
        }
    }
}
