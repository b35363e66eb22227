namespace ObraLix
{
    /// <summary>
    /// Options the user picks for an update; the update steps pass them along.
    /// </summary>
    internal class UpgradeOptions
    {
    }
}
