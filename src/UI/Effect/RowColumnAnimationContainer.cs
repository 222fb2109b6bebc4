/*
 * Plays a staggered scale-and-fade reveal across the direct children of this object. Awake scans
 * those children once and gives each a RowColumnItem linked back to this container. Animate waits
 * an optional delay, then tells each item to start, each one _itemCooldown later than the one
 * before. The items read their timing, curve and fade settings from this container. On disable,
 * every item is forced fully visible.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace UI.Effect
{
    public class RowColumnAnimationContainer : MonoBehaviour
    {
        public enum UpdateMode
        {
            DeltaTime = 0, UnscaledTime = 1
        }

        public bool PlayOnce;
        public bool TriggerOnEnable;
        
        [Range(0, 5), Tooltip("Initial Delay before running this effect")]
        public float AnimationDelay;

        [Header("Settings")]
        public UpdateMode EffectUpdateMode = UpdateMode.DeltaTime;
        [SerializeField, Range(0, 1), Tooltip("Animation time delay between rows and columns")] 
        float _itemCooldown = 0.1f;
        
        /// <summary>
        /// Set when AnimateEffect finishes scheduling the items. With PlayOnce, it blocks later
        /// Animate calls.
        /// </summary>
        [HideInInspector]public bool IsPlayedOnce;
        
        [Header("Animation")]
        public AnimationCurve AnimationCurve = new AnimationCurve(
            new Keyframe(0, 0), 
            new Keyframe(1, 1)
        );
        [Range(0.5f, 10)] 
        public float CurveSpeed = 1;
        
        [Header("Fading")]
        [Range(0, 0.99f)] 
        public float FadeAfterScale = 0.75f;
        [Range(0.1f, 10)] 
        public float FadeSpeed = 5;

        /// <summary>
        /// Kept in the transform's child order, which sets the order of the stagger.
        /// </summary>
        List<RowColumnItem> _cachedItems = new();

        private void Awake()
        {
            ForceScanChange();
        }

        private void OnEnable()
        {
        }

        private void OnDisable()
        {
            // Coroutines on the items stop when this object is disabled. Forcing alpha and scale
            // to 1 keeps a half-played item from staying shrunk or hidden.
            foreach (var child in _cachedItems)
            {
                child.MakeVisible(1);
            }
        }

        public void AnimateWithDefaultDelay()
        {
            Animate(AnimationDelay);
        }
        
        public void Animate(float delay = 0)
        {
            // If PlayOnce is on, only the first call plays. A second call made during the initial
            // delay still plays, because IsPlayedOnce is set only after that delay.
            if (PlayOnce == true && IsPlayedOnce == true) return;
            
            StartCoroutine(AnimateEffect(delay));
        }

        IEnumerator AnimateEffect(float delay)
        {
            if (EffectUpdateMode == UpdateMode.DeltaTime)
            {
                yield return new WaitForSeconds(delay);
            }
            else
            {
                // UnscaledTime ignores Time.timeScale, so the delay still passes while the game is
                // paused at timeScale 0.
                yield return new WaitForSecondsRealtime(delay);
            }
            
            var cooldown = 0f;
            
            if (_cachedItems.Count > 0)
            {
                foreach (var child in _cachedItems)
                {
                    child.Process(cooldown);
                    // With _itemCooldown 0.1, the first three items start after 0, 0.1 and 0.2
                    // seconds, counted from this frame.
                    cooldown += _itemCooldown;
                }
            }
            
            
            // This is set once the items are scheduled, not once their animations finish.
            IsPlayedOnce = true;
        }

        public void ForceScanChange()
        {
            _cachedItems.Clear();
            // Only direct children are scanned. Grandchildren are not animated.
            foreach (Transform child in transform)
            {
                if (child.gameObject.TryGetComponent(out RowColumnItem script) == false)
                {
                    script = child.gameObject.AddComponent<RowColumnItem>();
                }

                // Initialize is guarded, so rescanning an item that already exists does not add a
                // second CanvasGroup.
                script.Container = this;
                script.Initialize();
                _cachedItems.Add(script);
            }
        }

        public void ResetChildStates()
        {
            foreach (var child in _cachedItems)
            {
                child.ResetState();
            }
        }
    }
}
