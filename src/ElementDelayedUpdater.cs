/*
 * Defers a layout rebuild to LateUpdate, so any number of SetUpdate calls in one frame cause a
 * single disable-enable cycle of the layout group.
 */
using UnityEngine;
using UnityEngine.UI;

public class ElementDelayedUpdater : MonoBehaviour
{
    [SerializeField] private LayoutGroup _layoutGroup;

    private bool _needUpdate;

    public void SetUpdate()
    {
        _needUpdate = true;
    }

    private void LateUpdate()
    {
        if (!_needUpdate)
            return;

        _needUpdate = false;
        _layoutGroup.enabled = false;
        _layoutGroup.enabled = true;
    }
}
