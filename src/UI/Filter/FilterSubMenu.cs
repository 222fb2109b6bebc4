using System.Collections.Generic;
using UI.Effect;
using UnityEngine;

namespace UI.Filter
{
    /// <summary>
    /// Each sub-container with list of FilterOptionBase
    /// </summary>
    public class FilterSubMenu : MonoBehaviour
    {
        public List<FilterOptionBase> arrayOfOptions;

        private IUIEffect effect = new UIEffectScaleY();
        private bool isInit;

        /// <summary>
        /// open subMenu panel
        /// </summary>
        public void Open()
        {
            if (!isInit)
            {
                isInit = true;
                // Animates this panel itself, set up once on the first open.
                effect.Initalize(transform);
            }

            gameObject.SetActive(true);
            effect.OnStart();
        }

        /// <summary>
        /// Close subMenu panel
        /// </summary>
        public void Close()
        {
            effect.OnEnd(() => gameObject.SetActive(false));
        }

        /// <summary>
        /// Deselect all options in subMenu options
        /// Not included Date filter selector
        /// </summary>
        public void ResetFilters()
        {
            foreach (var filterOptionBase in arrayOfOptions)
            {
                filterOptionBase.Deselect();
            }
        }
    }
}
