namespace Melmevo.Licensing
{
    /// <summary>
    /// Interface for any license activator. Just in case we have more than just the server that tries to activate our keys.
    /// </summary>
    public interface IActivator
    {
        #region Methods

        /// <summary>
        /// Activates the activation code.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <returns>the suggested encrypted activation key.</returns>
        string Activate(ActivationChallengeData data);
        #endregion
    }
}
