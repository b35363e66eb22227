namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// The VBOX 3i sub types the robot module tells apart: the SL unit, one of the sub types it is
    /// exported for ('0' to '2'; the letter is not in the tree: chosen, README).
    /// </summary>
    public enum VBox3iSubTypes : byte
    {
        Type3iSl = (byte)'2',
    }
}
