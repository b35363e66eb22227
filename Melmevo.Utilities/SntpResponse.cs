namespace Melmevo.Utilities
{
    /// <summary>
    /// The outcome of one <see cref="SntpClient.QueryServer"/> call.
    /// </summary>
    public class SntpResponse
    {
        public SntpResponse(bool succeeded)
        {
            Succeeded = succeeded;
        }

        /// <summary>
        /// True when the server answered with a usable time.
        /// </summary>
        public bool Succeeded { get; }
    }
}
