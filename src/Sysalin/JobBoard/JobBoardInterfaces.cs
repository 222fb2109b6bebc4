using System.Collections.Generic;

namespace Sysalin.JobBoard
{
    /// <summary>
    /// Receives the filters chosen in the board's advanced filter popup.
    /// </summary>
    public interface IFilterActions
    {
        void OnFilterApply(Dictionary<string, string> filterMap);
    }

    /// <summary>
    /// Receives a card's new status with the details entered for it (null when none).
    /// </summary>
    public interface IStatusChanged
    {
        void OnCardStatusChanged(string cardUuid, string status, Dictionary<string, string> detailsMap);
    }

    /// <summary>
    /// A card state that JobStateObject pairs with a colour; no state is named in the code.
    /// </summary>
    public enum JobCardState
    {
    }
}
