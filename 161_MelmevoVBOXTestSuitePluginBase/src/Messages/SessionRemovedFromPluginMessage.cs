namespace Melmevo.VBOXTestSuite.PluginBase.Messages
{
    /// <summary>
    /// A message sent when a session is removed from a plugin.
    /// </summary>
    public class SessionRemovedFromPluginMessage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SessionRemovedFromPluginMessage"/> class.
        /// </summary>
        /// <param name="sessionKey">The session key.</param>
        /// <param name="isFile">if set to <c>true</c> [is file].</param>
        public SessionRemovedFromPluginMessage(string sessionKey, bool isFile)
        {
            // Both values are get-only and set only here, so the message cannot change after it is
            // built. sessionKey is stored without a null check.
            SessionKey = sessionKey;
            IsFile = isFile;
        }

        /// <summary>
        /// Gets the session key.
        /// </summary>
        /// <value>
        /// The session key.
        /// </value>
        public string SessionKey { get; }

        /// <summary>
        ///  Gets a value indicating whether this instance is file.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is file; otherwise, <c>false</c>.
        /// </value>
        public bool IsFile { get; }
    }
}
