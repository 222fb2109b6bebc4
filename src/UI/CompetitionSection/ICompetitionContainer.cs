namespace UI.CompetitionSection
{
    /// <summary>
    /// Marks the four tab containers of the competition section (active, upcoming, invites,
    /// history).
    /// </summary>
    public interface ICompetitionContainer
    {
    }

    /// <summary>
    /// Which tab a competition is listed in.
    /// </summary>
    public enum CompetitionPhase
    {
        Invited,
        Upcoming,
        InProgress,
        Completed
    }

    /// <summary>
    /// The names are the server's "competition_type" values, sent back with ToString. The type
    /// dropdown lists its options in this order.
    /// </summary>
    public enum CompetitionType
    {
        tournament,
        challenge
    }
}
