/*
 * A draggable vertex of an area outline. BeginEdit enlarges the vertex and sets IsDragging, and
 * only then do drags move its RectTransform through AreaSpawner and write the pointer's map
 * coordinates into data. The static onBeginDrag and onEndDrag events are raised only in that state
 * too. EndEdit shrinks the vertex, places it once more at the pointer and clears IsDragging.
 */
using System;
using API;
using DG.Tweening;
using Shapes;
using UI.Effects;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Markers
{
    public class AreaPoint : MonoBehaviour, IDragHandler, IBeginDragHandler, IEndDragHandler
    {
        public static event Action<AreaPoint> onBeginDrag;
        public static event Action<AreaPoint> onEndDrag;
        
        [SerializeField] private Disc        disc;
        [SerializeField] private Image[]     raycast;
        [SerializeField] private UiFadeAlpha img;

        public SysalinAreaPin data;
        public RectTransform  rectTransform;

        public void SetColor(Color color)
        {
            disc.Color = color;
        }

        public void OnDrag(PointerEventData eventData)
        {
            OnDrag();
        }

        /// <summary>
        /// Reads Input.mousePosition rather than event data, so it can also be called outside a
        /// drag event. Passing true to MovePointInViewPort makes AreaSpawner refresh the selected
        /// area's outline as the pin moves.
        /// </summary>
        public void OnDrag()
        {
            if (!IsDragging)
            {
                return;
            }

            var devicePos = Input.mousePosition;

            AreaSpawner.Instance.MovePointInViewPort(rectTransform, devicePos, true);

            Vector2 info = OnlineMaps.instance.control.GetCoords(Input.mousePosition);

            data.longitude = info.x;
            data.latitude  = info.y;
        }

        public void EnableRaycastTarget(bool enable)
        {
            foreach (var r in raycast)
            {
                r.raycastTarget = enable;
            }
        }

        public void BeginEdit()
        {
            img.Show();
            transform.DOScale(Vector3.one * 3, 0.3f).OnComplete(Activate);
            IsDragging = true;
        }

        public bool IsDragging { get; set; }

        public void Activate()
        {
            transform.DOPunchScale(Vector3.one * 0.1f, 0.3f);
        }

        public void EndEdit()
        {
            if (IsDragging)
            {
                transform.DOScale(Vector3.one, 0.3f).OnComplete(Deactivate);

                AreaSpawner.Instance.MovePointInViewPort(rectTransform, Input.mousePosition, true);
                IsDragging = false;
            }

            img.Hide();
        }

        public void Deactivate()
        {
            transform.DOPunchScale(Vector3.one * 0.1f, 0.3f);
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            if (IsDragging)
            {
                onBeginDrag?.Invoke(this);
            }
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            if (IsDragging)
            {
                onEndDrag?.Invoke(this);
            }
        }

        /// <summary>
        /// Both coordinates must differ by less than 0.00001 after conversion to float. Latitudes
        /// 10.000004 and 10.000010 differ by about 0.000006 and count as close. AreaSpawner uses
        /// this check to drop duplicate pins.
        /// </summary>
        public bool IsCloseTo(SysalinAreaPin pinData)
        {
            return Mathf.Abs((float)pinData.latitude - (float)data.latitude) < 0.00001 &&
                   Mathf.Abs((float)pinData.longitude - (float)data.longitude) < 0.00001;
        }
    }
}
