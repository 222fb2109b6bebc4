/*
 * A filter option that also shows a numeric count, set through SetCount.
 */
using TMPro;
using UnityEngine;

namespace UI.Filter
{
    public class TaskFilter : FilterOptionBase
    {
        [SerializeField] protected TMP_Text  countPlacement = default!;
        
        public void SetCount(int count)
        {
            countPlacement.text = count.ToString();
        }
    }
}
