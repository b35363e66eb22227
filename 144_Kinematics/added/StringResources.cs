/// <summary>
/// The assembly's hidden string table. The table itself is not in the tree: every look-up stops here and
/// names it.
/// </summary>
internal static class StringResources
{
    internal static string GetString(int index) => throw new System.InvalidOperationException("The hidden string table 'StringResources' of Melmevo.Kinematics is not in the tree (entry " + index + ").");
}
