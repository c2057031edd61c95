namespace CleanMyPC.Common
{
    /// <summary>
    /// The screen corner the window sits in.
    /// </summary>
    public enum Positions
    {
        TopLeft,
        TopRight,
        BottomLeft,
        BottomRight
    }
}
