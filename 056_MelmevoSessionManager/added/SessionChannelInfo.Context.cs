namespace Melmevo.SessionManager
{
    public partial class SessionChannelInfo
    {
        /// <summary>The channel's key without the part that ties it to a test context (the context's id, or any context when none is given).</summary>
        public string GetChannelKeyWithoutContext(string contextId = null)
        {
            var key = this.ChannelKey;
            if (key == null)
            {
                return null;
            }

            var index = string.IsNullOrEmpty(contextId)
                ? key.IndexOf(ContextSpecificChannelKeyPart, System.StringComparison.Ordinal)
                : key.IndexOf(ContextSpecificChannelKeyPart + contextId, System.StringComparison.Ordinal);
            return index < 0 ? key : key.Substring(0, index);
        }
    }
}
