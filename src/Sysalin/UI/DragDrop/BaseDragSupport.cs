using UnityEngine;
using UnityEngine.EventSystems;

namespace Sysalin.UI.DragDrop
{
    public enum ContainerType
    {
        Vertical,
        Horizontal
    }

    /// <summary>
    /// Whether the slot under the pointer puts the item before or after the item there.
    /// </summary>
    public enum NearestType
    {
        Before,
        After
    }

    /// <summary>
    /// A container that items of type T can be dragged out of and dropped into.
    /// </summary>
    public interface IDropSupport<T>
    {
        /// <summary>Called while an item is over the container; false refuses it.</summary>
        bool CanReceiveDrop(T data, PointerEventData eventData);
        /// <summary>The item leaves the container at the start of a drag.</summary>
        void Pick(T data, PointerEventData eventData);
        /// <summary>The item is put in; without eventData it goes to the end.</summary>
        void Drop(T data, PointerEventData eventData);
        /// <summary>The item left the container's area without being dropped there.</summary>
        void DropCanceled(T data, PointerEventData eventData);
    }

    /// <summary>
    /// Marks a scroll view that scrolls by itself while an item is dragged near its edges.
    /// </summary>
    public interface IAutoScroll
    {
    }

    /// <summary>
    /// Drags an item of type T from the container it is in to the container under the pointer.
    /// The item floats on the root canvas during the drag with its raycasts off, so the pointer
    /// sees the containers beneath it. Dropped outside any container that accepts it, it goes
    /// back to the end of the container it came from.
    /// </summary>
    public abstract class BaseDragSupport<T> : UIBehaviour, IInitializePotentialDragHandler, IBeginDragHandler,
        IDragHandler, IEndDragHandler
    {
        /// <summary>The dragged item, set by InitDrag.</summary>
        protected T Data;

        /// <summary>The root canvas, which a dragged item is moved under.</summary>
        protected Transform ParentCanvas { get; private set; }

        private CanvasGroup _canvasGroup;
        private IDropSupport<T> _source;
        private IDropSupport<T> _target;

        protected override void Start()
        {
            base.Start();
            var canvas = GetComponentInParent<Canvas>();
            ParentCanvas = canvas ? canvas.transform : transform.root;
        }

        /// <summary>Sets Data at the start of a drag.</summary>
        protected abstract void InitDrag(PointerEventData eventData);

        protected abstract void OnTargetChanged(IDropSupport<T> old, IDropSupport<T> current);

        protected virtual void OnInitializePotentialDrag(PointerEventData eventData)
        {
        }

        protected virtual void OnBeginDrag(PointerEventData eventData)
        {
            InitDrag(eventData);
            if (!TryGetComponent(out _canvasGroup))
            {
                _canvasGroup = gameObject.AddComponent<CanvasGroup>();
            }
            _canvasGroup.blocksRaycasts = false;
            // Looked up before the derived class moves the item onto the canvas.
            _source = GetComponentInParent<IDropSupport<T>>();
            _target = null;
            _source?.Pick(Data, eventData);
        }

        protected virtual void OnDrag(PointerEventData eventData)
        {
            var target = FindTarget(eventData);
            if (target != _target)
            {
                _target?.DropCanceled(Data, eventData);
                OnTargetChanged(_target, target);
                _target = target;
            }
            _target?.CanReceiveDrop(Data, eventData);
        }

        protected virtual void OnEndDrag(PointerEventData eventData)
        {
            var target = FindTarget(eventData);
            if (_target != null && _target != target)
            {
                _target.DropCanceled(Data, eventData);
            }
            if (target != null && target.CanReceiveDrop(Data, eventData))
            {
                target.Drop(Data, eventData);
            }
            else
            {
                target?.DropCanceled(Data, eventData);
                _source?.Drop(Data, null);
            }
            _canvasGroup.blocksRaycasts = true;
            _source = null;
            _target = null;
        }

        private static IDropSupport<T> FindTarget(PointerEventData eventData)
        {
            var hit = eventData.pointerCurrentRaycast.gameObject;
            return hit ? hit.GetComponentInParent<IDropSupport<T>>() : null;
        }

        void IInitializePotentialDragHandler.OnInitializePotentialDrag(PointerEventData eventData) => OnInitializePotentialDrag(eventData);
        void IBeginDragHandler.OnBeginDrag(PointerEventData eventData) => OnBeginDrag(eventData);
        void IDragHandler.OnDrag(PointerEventData eventData) => OnDrag(eventData);
        void IEndDragHandler.OnEndDrag(PointerEventData eventData) => OnEndDrag(eventData);
    }
}
