namespace Melmevo.SessionManager
{
    /// <summary>
    /// What a read of a session's file gives: the data read, or the reason it could not be read.
    /// </summary>
    internal class VbbReadResult<T>
    {
        private VbbReadResult(T result, string errorMessage)
        {
            this.Result = result;
            this.ErrorMessage = errorMessage;
        }

        internal T Result { get; }

        internal string ErrorMessage { get; }

        internal bool IsError => this.ErrorMessage != null;

        internal static VbbReadResult<T> Read(T result) => new VbbReadResult<T>(result, null);

        internal static VbbReadResult<T> Error(string errorMessage) => new VbbReadResult<T>(default(T), errorMessage);
    }
}
