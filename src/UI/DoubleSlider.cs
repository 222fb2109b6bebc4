/*
 * Sizes two fill bars as fractions of one shared height and can replay them growing from zero with
 * DOTween. The height is measured in Awake, so SetValue1 or SetValue2 called before Awake scale by
 * zero.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class DoubleSlider : MonoBehaviour
    {
        [SerializeField, Range(0f, 1f)] private float animateDuration = 3f;
        [SerializeField, Range(0f, 1f)] private float fill1;
        [SerializeField, Range(0f, 1f)] private float fill2;

        [SerializeField] private RectTransform fillImage1;
        [SerializeField] private RectTransform fillImage2;
        [SerializeField] private RectTransform baseImage;


        private float _maxHeight;

        private void Awake()
        {
            // Usable height is the parent's height minus the base image's. A 300-unit parent with
            // a 20-unit base gives 280, so a fill of 0.5 is 140 units tall.
            _maxHeight = baseImage.parent.GetComponent<RectTransform>().sizeDelta.y - baseImage.sizeDelta.y;
        }

        private void Start()
        {
            SetValue1(fill1);
            SetValue2(fill2);
        }

        public void SetValue1(float value01)
        {
            fill1 = value01;
            fillImage1.sizeDelta = new Vector2(fillImage1.sizeDelta.x, _maxHeight * fill1);
        }

        public void SetValue2(float value01)
        {
            fill2 = value01;
            fillImage2.sizeDelta = new Vector2(fillImage2.sizeDelta.x, _maxHeight * fill2);
        }

        public void Animate()
        {
            var val1 = new Vector2(fillImage1.sizeDelta.x, _maxHeight * fill1);
            var val2 = new Vector2(fillImage2.sizeDelta.x, _maxHeight * fill2);

            var start1 = new Vector2(fillImage1.sizeDelta.x, 0);
            var start2 = new Vector2(fillImage2.sizeDelta.x, 0);

            // Heights are zeroed first so both bars grow from empty over animateDuration, even
            // when they already sit at their targets.
            fillImage1.sizeDelta = start1;
            fillImage2.sizeDelta = start2;

            fillImage1.DOSizeDelta(val1, animateDuration);
            fillImage2.DOSizeDelta(val2, animateDuration);
        }
    }
}
