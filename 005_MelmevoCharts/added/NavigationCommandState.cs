namespace Melmevo.Charts
{
    /// <summary>
    /// Where a mouse or touch navigation gesture is: armed (Start, Pending), begun (Begin,
    /// Started), moving (Continue, Extended), ended (Finish, Finished) or abandoned (Cancel,
    /// Cancelled).
    /// </summary>
    public enum NavigationCommandState
    {
        Start,
        Pending,
        Begin,
        Started,
        Continue,
        Extended,
        Finish,
        Finished,
        Cancel,
        Cancelled,
    }
}
