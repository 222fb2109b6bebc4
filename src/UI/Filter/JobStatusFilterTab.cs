using System.Collections.Generic;
using API;
using ListScreen;

namespace UI.Filter
{
    /// <summary>
    /// For the categories named 'Job Status'
    /// </summary>
    public class JobStatusFilterTab : CategoryTabFiler
    {
        /// <summary>
        /// Job status options come from the API's job type lists instead of the serialized ones.
        /// </summary>
        public override Dictionary<string, List<string>> GetData()
        {
            return SysalinAPI.filterJobTypes;
        }
    }
}
