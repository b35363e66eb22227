using System;
using System.Globalization;

namespace Melmevo.Licensing
{
    /// <summary>
    /// What a user gives to activate a licence key: the key, who they are and, once they have chosen to be
    /// reminded later, how many days the licence runs before it must be activated. Its text form (see
    /// <see cref="ToString"/>) is what the licence file keeps, encrypted, beside a registered key.
    /// </summary>
    [Serializable]
    public class ActivationChallengeData
    {
        private const string EmptyValue = "--empty**value--";

        public ActivationChallengeData()
        {
        }

        /// <summary>
        /// Reads the challenge kept in the licence file for a key.
        /// </summary>
        /// <param name="licenceKey">The licence key.</param>
        /// <param name="challenge">The decrypted text form, as written by <see cref="ToString"/>.</param>
        public ActivationChallengeData(string licenceKey, string challenge)
        {
            LicenceKey = licenceKey;
            string[] items = challenge.Split(new[] { LicenseManager.SPLITTER }, StringSplitOptions.None);
            UserName = items[0] == EmptyValue ? string.Empty : items[0];
            EmailAddress = items[1] == EmptyValue ? string.Empty : items[1];
            DaysToRemind = Convert.ToInt32(items[2], CultureInfo.InvariantCulture);
        }

        /// <summary>The licence key being activated.</summary>
        public string LicenceKey { get; set; }

        public string UserName { get; set; }

        public string EmailAddress { get; set; }

        /// <summary>The days from registration that the licence runs unactivated; 0 until the user chooses to be reminded.</summary>
        public int DaysToRemind { get; set; }

        public override string ToString()
        {
            return (string.IsNullOrEmpty(UserName) ? EmptyValue : UserName) + LicenseManager.SPLITTER
                + (string.IsNullOrEmpty(EmailAddress) ? EmptyValue : EmailAddress) + LicenseManager.SPLITTER
                + DaysToRemind.ToString(CultureInfo.InvariantCulture);
        }
    }
}
