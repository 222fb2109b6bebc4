/*
 * A serializable record for one filter: display name, id, current value text, skip-bar flag and
 * supported list modes.
 */
using System;
using Core;

namespace UI
{
    [Serializable]
    public class FilterContainerDataOld
    {
        public string filterName;
        public string filterId;
        public string filerValue;
        public bool skipBar;
        public ListMode supportedType;
    }
}
