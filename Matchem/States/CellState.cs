/*
 * Declares cell selection states and a two-member SpotLight enum with a trailing Count.
 */
namespace Matchem.States
{
    internal enum CellState
    {
        None,
        Deselected,
        Selected,
        Clue,
        Winner
    }

    public enum SpotLight
    {
        One,
        Two,
        Count
    }
}
