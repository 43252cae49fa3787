namespace Wellezo.Casino.Enums
{
    /// <summary>
    /// Horizontal placement of a table's cells. CenterThenLeft centers cells that fit and
    /// left-aligns them once they overflow.
    /// </summary>
    public enum Alignment
    {
        Left,
        Center,
        Right,
        CenterThenLeft
    }
}
