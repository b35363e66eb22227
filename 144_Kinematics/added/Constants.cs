/// <summary>
/// The assembly's hidden table of numeric constants. The table itself is not in the tree: every look-up
/// stops here and names it.
/// </summary>
internal static class Constants
{
    internal static double GetDouble(int index) => throw new System.InvalidOperationException("The hidden constant table 'Constants' of Melmevo.Kinematics is not in the tree (double entry " + index + ").");

    internal static int GetInt(int index) => throw new System.InvalidOperationException("The hidden constant table 'Constants' of Melmevo.Kinematics is not in the tree (int entry " + index + ").");
}
