namespace Melmevo.Charts
{
    /// <summary>
    /// Where a gesture may start: anywhere (Full) or only on the object it moves, such as near
    /// the cursor line (Navigate).
    /// </summary>
    public enum NavigationObjectDetection
    {
        Full,
        Navigate,
    }
}
