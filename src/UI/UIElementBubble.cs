/*
 * Drives a floating bubble button that can be dragged around the screen and snaps to the left or
 * right edge when released. A press makes Update pull the bubble toward the pointer. On release, a
 * bubble that moved 20 pixels or less counts as a click, which fires OnButtonClickListener and
 * fades it out; otherwise it snaps sideways with a DOTween move. Show or PlaceAtCenter must run
 * before any press, because they fetch the RectTransform; Show and an orientation change also
 * compute the edge limits and radius that snapping reads.
 */
using DG.Tweening;
using Orientation;
using UI.Effect;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UI
{
    [RequireComponent(typeof(CanvasGroup))]
    public class UIElementBubble : MonoBehaviour,IPointerDownHandler,IPointerUpHandler
    {
        public const float speed = 0.6f;
        public const float dragThreshold = 150;
        private RectTransform rectTransform;

        private bool isClicked;
        private float minX;
        private float maxX;
        private float radiusOfBubble;

        private IUIEffect effect = new UIEffectFadeInOut();

        public UnityEvent OnButtonClickListener;
        private Vector2 startPosition;

        private Vector3 dragDirection;


        private void OnEnable()
        {
            OrientationManager.OnOrientationChange += OnOrientationChange;
        }

        private void OnDisable()
        {
            OrientationManager.OnOrientationChange -= OnOrientationChange;
        }
        private void Update()
        {
            if (!isClicked) return;
            // Eases toward the pointer rather than jumping: each frame covers deltaTime*10 of the
            // remaining gap, so at 60 fps about a sixth of it.
            rectTransform.position = Vector3.Lerp(rectTransform.position, Input.mousePosition, Time.deltaTime * 10);

            // Pointer minus bubble, kept current while held; AlignX reads the sign and size of its
            // x to choose the snap side.
            dragDirection = Input.mousePosition - rectTransform.position;
        }

        private bool isInit = false;

        public void OnPointerDown(PointerEventData eventData)
        {
            isClicked = true;
            startPosition = rectTransform.position;
            dragDirection = eventData.position;
            // Stops any running snap tween so it does not pull the bubble while it is being
            // dragged.
            rectTransform.DOKill();
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            isClicked = false;
            // The bubble's own displacement from where the press began decides a click, not how
            // far the pointer travelled.
            if (Vector2.Distance(startPosition, rectTransform.position) <= 20)
            {
                OnButtonClickListener?.Invoke();

                Hide();

                return;
            }

            AlignX();
        }


        public void Show()
        {

            // The fade effect is bound to the CanvasGroup only on the first Show.
            if (!isInit)
            {
                isInit = true;
                effect.Initalize(GetComponent<CanvasGroup>());
            }
            rectTransform = GetComponent<RectTransform>();
            // Width in screen pixels: anchor span times screen width plus sizeDelta scaled by the
            // canvas; for equal anchors, sizeDelta.x 100 and scaleFactor 1.2 it is 120, giving a
            // radius of 60.
            float widthOfBubble = (rectTransform.anchorMax.x - rectTransform.anchorMin.x) * Screen.width  + rectTransform.sizeDelta.x * GetComponentInParent<Canvas>().scaleFactor;
            radiusOfBubble = widthOfBubble / 2;
            minX = 0;  
            maxX =  Screen.width;

            AlignX();
            this.gameObject.SetActive(true);
            effect.OnStart();
        }



        public void Hide()
        {
            effect.OnEnd(() => 
                this.gameObject.SetActive(false)
            );
        }

        public void PlaceAtCenter()
        {
            rectTransform = GetComponent<RectTransform>();
            rectTransform.position = new Vector2(Screen.width / 2f, Screen.height / 2f);
        }

        private void AlignX()
        {
            Mathf.Clamp(rectTransform.position.x, minX, maxX);
            Vector2 targetPos;
            // A horizontal drag beyond 150 pixels picks the side it points to; a shorter one snaps
            // to whichever half the bubble is in, split 10 pixels left of centre, so at width 1080
            // an x of 530 or more goes right.
            if (dragDirection.x > dragThreshold)
            {
                targetPos = GetRightAlignX();
            }
            else if (dragDirection.x <= 0 && dragDirection.x <= -dragThreshold)
            {
                targetPos = GetLeftAlignX();
            }
            else
            {
               
                if (rectTransform.position.x >= maxX / 2 - 10)
                {
                    targetPos = GetRightAlignX();
                }
                else
                {
                    targetPos = GetLeftAlignX();
                }
            }
            
            rectTransform.DOMove(targetPos, speed);
        }



        private Vector3 GetLeftAlignX()
        {
            return new Vector3(radiusOfBubble, rectTransform.position.y);
        }

        private Vector3 GetRightAlignX()
        {
            float widthOfBubble = Mathf.Clamp(rectTransform.position.x, minX, maxX);

            // Simplifies to maxX minus the radius, putting the bubble's centre one radius from the
            // right edge; with width 1080 and radius 60 the target x is 1020.
            return new Vector3(widthOfBubble + (maxX - widthOfBubble) - (radiusOfBubble), rectTransform.position.y);

        }

        private void OnOrientationChange(OrientationType orientationType)
        {

            minX = 0;
            maxX = Screen.width;

            rectTransform = GetComponent<RectTransform>();
            float widthOfBubble = (rectTransform.anchorMax.x - rectTransform.anchorMin.x) * Screen.width + rectTransform.sizeDelta.x * GetComponentInParent<Canvas>().scaleFactor;
            radiusOfBubble = widthOfBubble / 2;

            AlignX();
        }
    }
}
