namespace Melmevo.WPF.Utilities
{
    /// <summary>
    /// The messenger tokens the views listen on.
    /// </summary>
    public static class StringConstants
    {
        /// <summary>The token of an <see cref="InformationMessage"/> shown as a passing (sliding) panel.</summary>
        public const string SlidingInformationMessageKey = "SlidingInformationMessage";
    }
}
