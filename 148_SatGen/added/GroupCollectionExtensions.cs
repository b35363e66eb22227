using System.Text.RegularExpressions;

/// <summary>
/// The named-group look-ups of <see cref="GroupCollection"/> that newer frameworks have and .NET Framework 4.8
/// lacks: a name is held when the collection returns a group of that name (it returns an unnamed empty group
/// for a name the pattern does not have).
/// </summary>
internal static class GroupCollectionExtensions
{
    public static bool ContainsKey(this GroupCollection groups, string key) => groups[key].Name == key;

    public static bool TryGetValue(this GroupCollection groups, string key, out Group value)
    {
        Group group = groups[key];
        value = group.Name == key ? group : null;
        return value != null;
    }
}
