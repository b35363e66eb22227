namespace Melmevo.SatGen.Properties
{
    /// <summary>
    /// The strings of Messages.resx (the names the code reads; the texts are not in the tree).
    /// </summary>
    internal static class Messages
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager =>
            resourceMan ??= new global::System.Resources.ResourceManager("Melmevo.SatGen.Properties.Messages", typeof(Messages).Assembly);

        internal static global::System.Globalization.CultureInfo Culture { get; set; }

        internal static string SCM018_ConfirmReplaceScriptWithExample => ResourceManager.GetString("SCM018_ConfirmReplaceScriptWithExample", Culture);
    }
}
