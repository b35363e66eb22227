using System.Collections.ObjectModel;

namespace Melmevo.Licensing
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Interface for any license sub classed object. 
    /// </summary>
    public interface ILicenseManager
    {
        /// <summary>
        /// Gets the licences.
        /// </summary>
        /// <value>The licences.</value>
        IEnumerable<LicenseData> Licences { get; }

        /// <summary>
        /// Validates the license.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="productCode">The product code.</param>
        /// <param name="groupCode">The group code.</param>
        /// <returns>bool</returns>
        bool ValidateLicense(string key, string productCode, string groupCode);

        /// <summary>
        /// Gets the details.
        /// </summary>
        /// <param name="licenseKeyAndActivationCode">The license key and activation code.</param>
        /// <returns></returns>
        LicenseData GetDetails(string licenseKeyAndActivationCode);

        /// <summary>
        /// Activates the key.
        /// </summary>
        /// <param name="data">The data.</param>
        void ActivateKey(ActivationChallengeData data);

        /// <summary>
        /// Registers to and activates key.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="intendedProductCode">The intended product code.</param>
        /// <param name="intendedGroupCode"></param>
        void RegisterAndActivateKey(ActivationChallengeData data, string intendedProductCode, string intendedGroupCode);

        /// <summary>
        /// Adds the activation code.
        /// </summary>
        /// <param name="licenseKey">The license key.</param>
        /// <param name="activationCode">The activation code.</param>
        /// <returns></returns>
        bool AddActivationCode(string licenseKey, string activationCode);

        /// <summary>
        /// Reminds me later.
        /// </summary>
        /// <param name="data">The data.</param>
        bool RemindMeLater(ActivationChallengeData data);

        /// <summary>
        /// Creates a licence from the given licence data and returns it as a string.
        /// </summary>
        string CreateLicense(LicenseData licenseData);

        /// <summary>
        /// Looks up a single licence by product code.
        /// </summary>
        LicenseData GetLicence(string productCode);

        /// <summary>
        /// Completes activation for the given product ids and reports through the string callback.
        /// </summary>
        void CompleteLicenceActivation(Collection<string> productIds, Action<string> callback);
    }
}
