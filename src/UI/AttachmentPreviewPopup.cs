/*
 * Image preview popup with pinch zoom. Both Open overloads reset the zoom to 1 before opening the
 * modal: one loads from a URL, the other uses a sprite. While two or more touches are down, Update
 * turns off the ScrollRect so the pinch doesn't pan. It then steps the scale up or down each frame
 * as the finger spacing changes.
 */
using Leaderboard;
using Sysalin.UI.Animations;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UI
{
    public class AttachmentPreviewPopup : MonoBehaviour
    {
        [SerializeField] private UIModalTweenerController _uiModalTweenerController;
        
        [Space(10)]
        [SerializeField] private ImageLoader imagePlacement;
        [SerializeField] private RectTransform imageTransform;
        [SerializeField] private ScrollRect imageContainer;

        [Space(10)]
        [SerializeField] private float rateOfChange = 5f;

        private float currentScaleValue = 1f;
        /// <summary>
        /// Zoom is clamped between 1x and 3x, and 1 is also the value Open resets to.
        /// </summary>
        private const float MinScaleValue = 1f;
        private const float MaxScaleValue = 3f;
        private bool isDrag;
        private float previousDistance;

        public void Open(string imageUrl)
        {
            Debug.Log(imageUrl);
            imagePlacement.SetDefaultImage();
            imagePlacement.SetImageURL(imageUrl);

            imageTransform.localScale = Vector3.one;
            currentScaleValue = imageTransform.localScale.x;

            gameObject.SetActive(true);
            _uiModalTweenerController.Open();
        }

        public void Open(Sprite image)
        {
            imagePlacement.Image.color = Color.white;
            imagePlacement.Image.sprite = image;

            imageTransform.localScale = Vector3.one;
            currentScaleValue = imageTransform.localScale.x;

            gameObject.SetActive(true);
            _uiModalTweenerController.Open();
        }


        private void Update()
        {
            isDrag = (Input.touchCount < 2 ? 0 : 1) != 0;

            if (isDrag)
            {
                imageContainer.enabled = false;

                var currentDistance = Vector3.Distance(Input.GetTouch(0).position, Input.GetTouch(1).position);

                // Changes of 0.1 pixels or less count as jitter and are ignored. The step depends
                // only on direction, not on how far the fingers moved. With rateOfChange 5 at 60
                // fps, each frame adds about 0.083, so going from 1 to 3 takes about 24 frames.
                if (Mathf.Abs(previousDistance - currentDistance) > .1f)
                {
                    if (previousDistance > currentDistance)
                    {
                        currentScaleValue -= (Time.deltaTime * rateOfChange);
                    }
                    else
                    {
                        currentScaleValue += (Time.deltaTime * rateOfChange);
                    }

                    currentScaleValue = Mathf.Clamp(currentScaleValue, MinScaleValue, MaxScaleValue);
                    imageTransform.localScale = Vector3.one * currentScaleValue;
                }

                previousDistance = currentDistance;
            }
            else
            {
                imageContainer.enabled = true;
            }
        }

        public void Close()
        {
            _uiModalTweenerController.Close();
        }
    }
}
