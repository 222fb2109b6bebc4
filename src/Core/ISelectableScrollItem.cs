namespace Core
{
    /// <summary>
    /// A list row that can be highlighted as the current selection.
    /// </summary>
    public interface ISelectableScrollItem
    {
        void Select();
        void Deselect();
    }
}
