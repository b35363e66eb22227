namespace Melmevo.VBoxFileProcessor.AppendVboPlugin
{
    using Melmevo.Core;
    using Melmevo.VBoxFileProcessor.AppendVboPlugin.Properties;

    /// <summary>
    ///     Enumeration of discard empty file actions.
    /// </summary>
    public enum DiscardEnumeration
    {
        /// <summary>
        ///     Discard empty files action.
        /// </summary>
        [LocalizableDescription("DiscardYes", typeof(AppendVboResources))]
        Discard,

        /// <summary>
        ///     Preserve empty files action.
        /// </summary>
        [LocalizableDescription("DiscardNo", typeof(AppendVboResources))]
        Preserve
    }
}
