/// <summary>
/// The kinds of section on an intro card.
/// </summary>
public enum TypesOfSection
{
    Bio,
    Video,
    SlideShow
}

/// <summary>
/// Where an uploaded intro card image goes.
/// </summary>
public enum TypeOfAttachement
{
    ProfilePicture,
    BannerPicture,
    SlidePicture,
    Video
}

/// <summary>
/// An intro card section with its place among the others.
/// </summary>
public interface IOrderedSection
{
    int Order { get; }
}
