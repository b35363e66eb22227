namespace Melmevo.Licensing
{
    /// <summary>
    /// The valid steps that we have to take.
    /// </summary>
    public enum WizardStep
    {
        /// <summary>
        /// Key entry, shown when there is no stored key or the key fails validation.
        /// </summary>
        LicenseValidation,

        /// <summary>
        /// Reached after the key passes validation; online activation runs from here.
        /// </summary>
        LicenseOnlineActivation,

        /// <summary>
        /// Shown when online activation throws ActivationFailedException.
        /// </summary>
        LicenseOfflineActivation,

        /// <summary>
        /// The last step; its finish command calls the callback given to the wizard.
        /// </summary>
        Finish,

        /// <summary>
        /// Shows how many days are left before the user is reminded again.
        /// </summary>
        Reminder
    }
}
