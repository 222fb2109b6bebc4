/*
 * Animates a RectTransform's height between a minimum and a maximum to build nested accordion
 * panels, keeping sibling elements mutually exclusive and resizing ancestor elements along with
 * it. Init finds the siblings under the same parent, the direct children and the parent element,
 * and it must run before any resize, which Start and CollapseChilds ensure. Expanding collapses
 * every other expanded sibling, grows the children to their minimum and passes the net height
 * change up the parent chain. Collapsing shrinks the siblings, zeroes the children and passes the
 * lost height up. Animated resizes go through ChangeSize, which runs a DOTween size tween and
 * raises the size, expand and collapse events.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;

public class AccordeonElement : MonoBehaviour
{
    [SerializeField]
    private float minSize;
    [SerializeField]
    private float maxSize;
    [SerializeField]
    private bool isExpanded;
    [SerializeField]
    private RectTransform _rectTransform;
    [SerializeField]
    private float duration = 0.2f;

    public UnityEvent onSizeChange;
    public UnityEvent onExpand;
    public UnityEvent onCollapse;

    private List<AccordeonElement> _rootElements;
    private List<AccordeonElement> _childElements;
    private AccordeonElement _parentElement;

    /// <summary>
    /// _baseSize is minSize plus each direct child's minSize; _width is cached from the rect and
    /// reused for every resize.
    /// </summary>
    private float _width, _baseSize;
    /// <summary>
    /// Height the last resize aimed at, which siblings and parents read to work out how much height
    /// is given up or gained.
    /// </summary>
    private Vector2 _targetSize;
    public bool IsExpanded { get { return isExpanded; } }
    private bool _ininted;

    /// <summary>
    /// Sets the sizes before the scan, so maxSize can still be raised to fit the children's minimum
    /// sizes.
    /// </summary>
    public void Init(float min_size, float max_size)
    {
        this.minSize = min_size;
        this.maxSize = max_size;

        Init();
    }

    public void Init()
    {
        _rootElements = new List<AccordeonElement>();

        foreach (Transform item in transform.parent)
        {
            AccordeonElement accordeonItem;
            if (item.TryGetComponent(out accordeonItem))
            {
                _rootElements.Add(accordeonItem);
            }
        }

        _parentElement = transform.parent.GetComponent<AccordeonElement>();

        _baseSize = this.minSize;

        _childElements = new List<AccordeonElement>();

        foreach (Transform item in transform)
        {
            AccordeonElement accordeonItem;
            if (item.TryGetComponent(out accordeonItem))
            {
                _childElements.Add(accordeonItem);
                _baseSize += accordeonItem.minSize;
            }
        }

        // Keeps maxSize large enough to show this element plus each child at its minimum. For
        // example, minSize 50 with two children of 40 gives 130, so a maxSize of 100 becomes 130.
        maxSize = Mathf.Max(this.maxSize, _baseSize);

        _width = _rectTransform.sizeDelta.x;
        _ininted = true;
    }

    private void Start()
    {
        if (!_ininted)
            Init();

        if (isExpanded)
        {
            // The serialized flag is cleared first, because Expand returns at once when it is
            // already set.
            isExpanded = false;
            Expand();
        }
        else
        {
            foreach (AccordeonElement element in _childElements)
            {
                element.CollapseToZero();
            }
        }
    }

    public void Expand()
    {
        if (isExpanded)
            return;
        if (!gameObject.activeSelf)
        {
            ExpandInstant();
            return;
        }

        // Sum of the height the expanded siblings will give back, so the parent grows only by the
        // net change.
        float collapseMaxSize = 0f;
        foreach (AccordeonElement element in _rootElements)
        {
            if (element == this)
                continue;
            if (element.isExpanded)
            {
                collapseMaxSize += element._targetSize.y - element.minSize;
            }

            // Siblings collapse without telling the parent, because their lost height is already
            // subtracted in the parent call below and must not be counted twice.
            element.CollapseSafe();
        }

        foreach (AccordeonElement child in _childElements)
        {
            child.ExpandToMin();
        }

        if (_parentElement)
        {
            // Example: with min 50, max 200 and one sibling expanded to 150 with min 50, the
            // parent grows by 150 - 100 = 50.
            _parentElement.Expand(this.maxSize - this.minSize - collapseMaxSize);
        }

        // Set before ChangeSize, which reads the flag to choose between raising onCollapse now or
        // onExpand when the tween ends.
        isExpanded = true;

        ChangeSize(this.minSize, this.maxSize);
    }

    public void ExpandInstant()
    {
        ChangeSizeInstant(maxSize);

        isExpanded = true;

        onSizeChange?.Invoke();
        onExpand?.Invoke();
    }

    private void Expand(float size)
    {
        if (!gameObject.activeSelf)
        {
            ChangeSizeInstant(size);
            return;
        }

        isExpanded = true;

        if (_parentElement)
        {
            _parentElement.Expand(size);
        }

        ChangeSize(_targetSize.y, _targetSize.y + size);
    }

    private void Collapse(float size)
    {
        if (!gameObject.activeSelf)
        {
            ChangeSizeInstant(size);
            return;
        }

        isExpanded = true;

        ChangeSize(_targetSize.y, _targetSize.y - size);

        if (_parentElement)
        {
            _parentElement.Collapse(size);
        }
    }

    private void ExpandToMin()
    {
        isExpanded = false;
        ChangeSize(0f, this.minSize);
    }

    private void ChangeSize(float from, float to)
    {
        if (_width == 0f)
            _width = _rectTransform.sizeDelta.x;
        _targetSize = new Vector2(_width, to);

        // Finishes any running tween on the rect first, so a new resize never overlaps an
        // unfinished one.
        _rectTransform.DOComplete();

        _rectTransform.sizeDelta = new Vector2(_width, from);

        // Heights under 1 count as closed: the object is deactivated once the tween ends, and
        // onExpand is not raised.
        if (to < 1f)
        {
            _rectTransform.DOSizeDelta(_targetSize, this.duration).OnComplete(() =>
            {
                gameObject.SetActive(false);
            }).OnUpdate(() => { onSizeChange?.Invoke(); });
        }
        else if (!gameObject.activeSelf)
        {
            gameObject.SetActive(true);
            _rectTransform.DOSizeDelta(_targetSize, this.duration).OnUpdate(() => { onSizeChange?.Invoke(); }).OnComplete(() => { if (isExpanded) onExpand?.Invoke(); });
        }
        else
        {
            _rectTransform.DOSizeDelta(_targetSize, this.duration).OnUpdate(() => { onSizeChange?.Invoke(); }).OnComplete(() => { if (isExpanded) onExpand?.Invoke(); });
        }

        if (!isExpanded)
            onCollapse?.Invoke();
    }

    private void ChangeSizeInstant(float to)
    {
        if (_width == 0f)
            _width = _rectTransform.sizeDelta.x;
        _targetSize = new Vector2(_width, to);

        _rectTransform.DOComplete();

        _rectTransform.sizeDelta = _targetSize;
    }

    public void CollapseInstant()
    {
        ChangeSizeInstant(minSize);
        isExpanded = false;

        onSizeChange?.Invoke();
        onCollapse?.Invoke();
    }

    public void Collapse(bool useParent = true)
    {
        if (!gameObject.activeSelf)
        {
            CollapseInstant();
            return;
        }

        foreach (AccordeonElement element in _rootElements)
        {
            if (element == this)
                continue;
            element.CollapseSafe();
        }
        
        foreach (AccordeonElement child in _childElements)
        {
            child.CollapseToZero();
        }

        if (_parentElement & useParent)
        {
            // Read before ChangeSize below overwrites _targetSize; it passes up the height this
            // element has above its minimum.
            _parentElement.Collapse(_targetSize.y - minSize);
        }

        isExpanded = false;

        ChangeSize(maxSize, minSize);
    }

    public void CollapseToZero()
    {
        ChangeSize(_rectTransform.sizeDelta.y, 0f);
        CollapseChilds();
    }

    private void CollapseSafe()
    {
        if (isExpanded)
            Collapse(false);
    }

    public void Toggle()
    {
        if (isExpanded) Collapse();
        else Expand();
    }

    public void CollapseChilds()
    {
        if (!_ininted)
            Init();

        foreach (AccordeonElement element in _childElements)
        {
            element.CollapseToZero();
        }
    }
}
