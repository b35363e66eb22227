namespace Melmevo.Licensing
{
    /// <summary>
    /// Stands in for the online licence activation server, which is not part of this build: every
    /// activation is refused, so a key can only be activated by the activation code the maker issues.
    /// </summary>
    public sealed class Activator : IActivator
    {
        private Activator()
        {
        }

        public static IActivator MyActivator { get; } = new Activator();

        /// <summary>Always refuses.</summary>
        /// <exception cref="Exceptions.ActivationFailedException">Always.</exception>
        public string Activate(ActivationChallengeData data)
        {
            throw new Exceptions.ActivationFailedException();
        }
    }
}
