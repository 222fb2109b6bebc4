/*
 * When the object is enabled, resizes the grid's cells so that constraintCount cells fit across
 * the width or height of a reference rect, for whichever axes are flagged.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    [RequireComponent(typeof(RectTransform))]
    [RequireComponent(typeof(GridLayoutGroup))]
    public class GridCellSizeFitter : MonoBehaviour
    {
        [SerializeField]
        private RectTransform referenceTransform;

        [SerializeField] private bool makeCellSizeXFlexible;
        [SerializeField] private bool makeCellSizeYFlexible;
    
        private GridLayoutGroup gridLayoutGroup;

        void OnEnable()
        {
            gridLayoutGroup = GetComponent<GridLayoutGroup>();
            var newSize = gridLayoutGroup.cellSize;

            if (makeCellSizeXFlexible)
            {
                // For example, width 600, constraintCount 3 and spacing 10 give 600 / 3 - 10 =
                // 190. The height uses the same constraintCount.
                newSize.x = (referenceTransform.rect.width / gridLayoutGroup.constraintCount) - gridLayoutGroup.spacing.x;
            }

            if (makeCellSizeYFlexible)
            {
                newSize.y = (referenceTransform.rect.height / gridLayoutGroup.constraintCount) - gridLayoutGroup.spacing.y;
            }
        
            // The size is computed only in OnEnable, so later changes to the reference rect apply
            // the next time the object is enabled.
            gridLayoutGroup.cellSize = newSize;
        }
    }
}
