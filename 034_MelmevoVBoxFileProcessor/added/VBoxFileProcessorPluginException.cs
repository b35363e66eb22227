namespace Melmevo.VBoxFileProcessor
{
    using System;

    /// <summary>
    /// Raised when a plug-in cannot be loaded or checked; <see cref="ExceptionType"/> says why.
    /// </summary>
    [Serializable]
    public class VBoxFileProcessorPluginException : Exception
    {
        public VBoxFileProcessorPluginException(VBoxFileProcessorPluginExceptionType exceptionType)
            : base(exceptionType.ToString())
        {
            this.ExceptionType = exceptionType;
        }

        public VBoxFileProcessorPluginExceptionType ExceptionType { get; }
    }
}
