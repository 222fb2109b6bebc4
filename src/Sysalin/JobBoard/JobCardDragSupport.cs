/*
 * Makes a JobCard draggable on top of the shared drag-and-drop base, which receives the card
 * itself as the dragged data. A drag lifts the card onto the parent canvas, keeps the grab point
 * under the pointer, and resets the rotation at the end. While the card is the selected object,
 * its tilt eases toward its horizontal movement each frame.
 */
using Sysalin.UI.DragDrop;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Sysalin.JobBoard
{
    [RequireComponent(typeof(JobCard))]
    [RequireComponent(typeof(RectTransform))]
    public class JobCardDragSupport : BaseDragSupport<JobCard>, IPointerDownHandler, IPointerUpHandler, IUpdateSelectedHandler
    {
        private RectTransform _rectTransform;
        private JobCard _jobCard;
        private Vector2 _offset;

        [SerializeField] private float _rotationEffectSpeed;
        
        private bool _isDragging;
        private Vector3 _startPosition;
        private Vector3 _currentPosition, _lastPosition;

        protected override void OnInitializePotentialDrag(PointerEventData eventData)
        {
            base.OnInitializePotentialDrag(eventData);
        }

        protected override void Start()
        {
            base.Start();
            _rectTransform = GetComponent<RectTransform>();
            _jobCard = GetComponent<JobCard>();
        }

        private void OnDestroy()
        {
            base.OnDestroy();
        }

        protected override void InitDrag(PointerEventData eventData)
        {
            Data = _jobCard;
        }

        protected override void OnBeginDrag(PointerEventData eventData)
        {
            base.OnBeginDrag(eventData);
            _isDragging = true;
            // Reparenting to the canvas takes the card out of its column's layout, and as the last
            // sibling it renders above every other child.
            _rectTransform.SetParent(ParentCanvas);
            _rectTransform.SetAsLastSibling();
            _offset.x = _rectTransform.position.x - eventData.position.x;
            _offset.y = _rectTransform.position.y - eventData.position.y;

            _startPosition = _rectTransform.position;
            _currentPosition = _rectTransform.position;
            _lastPosition = _rectTransform.position;
        }

        protected override void OnDrag(PointerEventData eventData)
        {
            base.OnDrag(eventData);
            // Card at (100, 200) and pointer at (110, 190) at drag start give an offset of (-10,
            // 10). The pointer at (150, 190) then places the card at (140, 200), with Z set to 0.
            _rectTransform.position = new Vector3(_offset.x + eventData.position.x, _offset.y + eventData.position.y);
        }

        protected override void OnEndDrag(PointerEventData eventData)
        {
            base.OnEndDrag(eventData);
            _isDragging = false;
            _rectTransform.eulerAngles = Vector3.zero;
        }

        protected override void OnTargetChanged(IDropSupport<JobCard> old, IDropSupport<JobCard> current)
        {

        }

        public void OnPointerDown(PointerEventData eventData)
        {
            _startPosition = _rectTransform.position;
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            if (_isDragging)
                return;

            // When no drag is running, a release within 0.1 units of the press position counts as
            // a click and is only logged.
            if (Vector3.Distance(_startPosition, _rectTransform.position) < 0.1f)
            {
                Debug.Log("Just clicking");
                return;
            }
        }

        public void OnUpdateSelected(BaseEventData eventData)
        {
            _currentPosition = eventData.selectedObject.transform.position;

            Vector3 offset = _currentPosition - _lastPosition;

            // Each frame the Z angle moves Time.deltaTime × 4 of the way toward the negated
            // horizontal movement, clamped to ±25 degrees, so the tilt eases in instead of
            // snapping.
            float angle = Mathf.LerpAngle(_rectTransform.eulerAngles.z,
                Mathf.Clamp(-1f * offset.x, -25f, 25f),
                Time.deltaTime * 4f);

            _rectTransform.eulerAngles = new Vector3(0, 0, angle);
            _lastPosition = _currentPosition;
        }
    }
}
