/*
 * Tilts a UI element while the pointer is held on it. Each frame, Update takes the RectTransform's
 * horizontal movement since the last frame and sets the Z rotation to its negative, clamped to ±30
 * degrees; moving 10 units right tilts it -10 degrees. A press resets the reference position, and
 * a release stops the updates.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Sysalin.JobBoard
{
	public class CardDragEffect : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
	{
		private RectTransform _rectTransform;
		private bool _isDrag;
		private Vector3 _currentPosition, _lastPosition;

		private void Start()
		{
			_rectTransform = GetComponent<RectTransform>();
		}

		private void Update()
		{
			if (!_isDrag)
				return;

			_currentPosition = _rectTransform.position;
			Vector3 offset = _currentPosition - _lastPosition;
			_rectTransform.eulerAngles = new Vector3(0, 0, Mathf.Clamp(-1f * offset.x, -30f, 30f));
			_lastPosition = _currentPosition;
		}

		public void OnPointerDown(PointerEventData data)
		{
			_isDrag = true;
			_currentPosition = _rectTransform.position;
			_lastPosition = _rectTransform.position;
		}

		public void OnPointerUp(PointerEventData data)
		{
			_isDrag = false;
		}
	}
}
