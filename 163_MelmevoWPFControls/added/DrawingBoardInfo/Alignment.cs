namespace Melmevo.WPF.Controls.DrawingBoardInfo
{
    /// <summary>Where information is placed across the drawing board.</summary>
    public enum HorizontalAlignment
    {
        Left,
        Center,
        Right,
    }

    /// <summary>Where information is placed down the drawing board.</summary>
    public enum VerticalAlignment
    {
        Top,
        Center,
        Bottom,
    }
}
