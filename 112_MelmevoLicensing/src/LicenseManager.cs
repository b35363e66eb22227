/*
 * Keeps a line-based license file under the common application-data folder and turns its lines
 * into LicenseData objects. Each line holds an encrypted license key, optionally followed by
 * SPLITTER, a second field and a timestamp. The second field is either an activation code that
 * VerifyHash accepts, or an encrypted activation challenge stored for a later reminder. GetDetails
 * parses a line, DecryptString recovers the key text and challenge, and VerifyHash decides whether
 * the line counts as activated. Registration runs ValidateLicense, then AddLicense, then the
 * activator's code goes to AddActivationCode, and each write replaces any earlier line for the
 * same product. When LicenseStream is set, reads and writes use that stream instead of the file
 * and leave it open.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using GalaSoft.MvvmLight.Messaging;
using Melmevo.Licensing.Exceptions;
using Melmevo.Licensing.Properties;
using Melmevo.WPF.Utilities;

namespace Melmevo.Licensing
{
    /// <summary>
    /// Manages licenses for the software.
    /// </summary>
    public sealed class LicenseManager : ILicenseManager, IDisposable
    {
        /// <summary>
        /// Used to split the UniqueID, encrypted part and validity date of a license.
        /// </summary>
        internal const string SPLITTER = " §ªð ";

        /// <summary>
        /// The folder that the licensing files are kept in in the ApplicationData directory.
        /// </summary>
        private const string MELMEVOFOLDER = "Melmevo";

        /// <summary>
        /// The name of the file that the license information is kept in.
        /// </summary>
        private const string MELMEVOLICENSEFILE = "Melmevo.Lic";

        /// <summary>
        /// The initial salt value used to compute a hashed value.
        /// </summary>
        private const string INITIALSALT = "SALT_PLACEHOLDER";

        /// <summary>
        /// The password used to encrypt and decrypt the licensing data.
        /// </summary>
        private const string PASSWORD = "PLACEHOLDER_KEY_24_BYTES";

        /// <summary>
        /// The generator. The generator is used to crypto-hash the user supplied-licence key
        /// and licence password combination to generate the key bytes that are used
        /// by the encryption or decryption algorithm.
        /// </summary>
        private Rfc2898DeriveBytes keyGenerator;

        /// <summary>
        /// The key bytes used to decrypt the encrypted licence file.
        /// </summary>
        private byte[] key;

        /// <summary>
        /// The stream which the licenses are read and written from/to.
        /// </summary>
        private Stream stream;

        /// <summary>
        /// Keeps track of the activator used.
        /// </summary>
        private IActivator myActivator;

        /// <summary>
        /// The instance of the license manager.
        /// Every Melmevo software shall have its unique instance of license manager.
        /// </summary>
        private static LicenseManager myLicenseManager;

        /// <summary>
        /// For testing purposes only.
        /// A method of control of what the system thinks (pretends) the date/time to be.
        /// </summary>
        private static DateTime? now;

        /// <summary>
        /// Possible activation issues. Needs to be reset for each check.
        /// </summary>
        private List<string> activationFailedList;
        /// <summary>
        /// Products whose courtesy time had already elapsed and whose retry failed.
        /// CompleteLicenceActivation fills it, and the message-box callbacks read it only after the
        /// user answers, so it must survive until then.
        /// </summary>
        private List<string> activationFailedCriticalList;
        /// <summary>
        /// Products that CompleteLicenceActivation activated in its last pass; only the count is
        /// shown to the user.
        /// </summary>
        private List<string> activationSucceededList;
        /// <summary>
        /// Caller's callback from CompleteLicenceActivation. It is invoked once per product when
        /// the user declines, or handed to LicenseCommand as OnFinish when the user accepts.
        /// </summary>
        private Action<string> completeActivationCallback;

        /// <summary>
        /// Cache of the licences from file. 
        /// </summary>
        private List<LicenseData> licences;

        /// <summary>
        /// Prevents this class from being instantiated by a third party.
        /// Sets the password and the activator.
        /// </summary>
        private LicenseManager()
        {
            // The UTF-8 bytes of PASSWORD are the Triple DES key for both EncryptString and
            // DecryptString, so their length must be a valid Triple DES key size (16 or 24 bytes).
            // Changing the constant makes every stored license line undecryptable.
            this.key = Encoding.UTF8.GetBytes(PASSWORD);
            // Starts with the shared activator; the internal MyActivator property can replace it
            // afterwards.
            this.myActivator = Activator.MyActivator;
        }

        /// <summary>
        /// Gets the instance of the license manager.
        /// </summary>
        /// <value>The instance of the license manager.</value>
        public static LicenseManager MyLicenseManager
        {
            get
            {
                // Built on first access and reused afterwards, so the license cache, the injected
                // stream and the activation lists are shared by every caller.
                if (myLicenseManager == null)
                {
                    myLicenseManager = new LicenseManager();
                }

                return myLicenseManager;
            }
        }

        /// <summary>
        /// With no injected stream, the next read of Licences reloads the file instead of returning
        /// the cached list.
        /// </summary>
        internal void ClearLicenceCache()
        {
            licences = null;
        }

        /// <summary>
        /// Gets the a list of all licenses out.
        /// </summary>
        /// <value> The licences.</value>
        public IEnumerable<LicenseData> Licences
        {
            get
            {
                // The cache is used only when no stream is injected. With an injected stream the
                // list is rebuilt from the start of that stream on every read, so writes made
                // through it are always seen.
                bool closeAfterRead = stream == null;
                if (!closeAfterRead || licences == null)
                {
                    if (closeAfterRead)
                    {
                        string path = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), MELMEVOFOLDER), MELMEVOLICENSEFILE);
                        // If the file does not exist, stream stays null and an empty list is
                        // cached.
                        if (File.Exists(path))
                        {
                            stream = File.Open(path, FileMode.Open);
                        }
                    }
                    else
                    {
                        // Writes leave the injected stream positioned at its end, so it is rewound
                        // before reading.
                        stream.Position = 0;
                    }

                    if (stream != null)
                    {
                        StreamReader sr = new StreamReader(stream);
                        licences = new List<LicenseData>();
                        // Lines are split on CRLF with blank lines dropped. A line that GetDetails
                        // cannot parse (bad hex, checksum mismatch, bad date) is skipped, so one
                        // corrupt line loses only that license.
                        foreach (string str in sr.ReadToEnd().Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries))
                        {
                            LicenseData dat;
                            try
                            {
                                dat = this.GetDetails(str);
                            }
                            catch
                            {
                                continue;
                            }

                            licences.Add(dat);
                        }

                        // Only a stream opened here is closed; closing the reader also closes the
                        // underlying file stream. An injected stream stays open.
                        if (closeAfterRead)
                        {
                            sr.Close();
                            stream = null;
                        }
                    }
                    else
                    {
                        licences = new List<LicenseData>();
                    }
                }

                return licences;
            }
        }

        /// <summary>
        /// Gets or sets the current date and time, for checking whether an activation has expired.
        /// </summary>
        /// <value>The current date and time.</value>
        internal static DateTime? Now
        {
            get
            {
                // A value set through the setter overrides the clock for expiry and courtesy-day
                // calculations; null returns to the real UTC time.
                if (now == null)
                {
                    return DateTime.UtcNow;
                }

                return now.Value;
            }

            set
            {
                now = value;
            }
        }

        /// <summary>
        /// Gets or sets the license stream.
        /// </summary>
        /// <value>The license stream.</value>
        internal Stream LicenseStream
        {
            get
            {
                return stream;
            }

            set
            {
                stream = value;
            }
        }

        /// <summary>
        /// Gets or sets the activator (used instead of the MyActivator to simplify tests).
        /// </summary>
        /// <value>The activator.</value>
        internal IActivator MyActivator
        {
            get
            {
                return myActivator;
            }

            set
            {
                myActivator = value;
            }
        }


        /// <summary>
        /// Computes the hash of a given key (used for verification of credentials).
        /// </summary>
        /// <param name="key">The key that we wish to hash.</param>
        /// <returns>A hash of the given key.</returns>
        public static string ComputeHash(string key)
        {
            // The HMAC-SHA256 is keyed with INITIALSALT's UTF-8 bytes and computed over the
            // input's UTF-8 bytes. BitConverter yields uppercase pairs such as "AB-CD", so with
            // the dashes removed the result is always 64 uppercase hex characters.
            byte[] salt = Encoding.UTF8.GetBytes(key);
            HMACSHA256 hasher = new HMACSHA256(Encoding.UTF8.GetBytes(INITIALSALT));
            hasher.ComputeHash(salt);
            return BitConverter.ToString(hasher.Hash).Replace("-", string.Empty);
        }

        /// <summary>
        /// Creates a master license. This is done only at the factory with the software in memory.
        /// </summary>
        /// <param name="licenseData">The data for the license.</param>
        /// <returns>An encrypted string holding the license data. <see cref="LicenseData"/></returns>
        public string CreateLicense(LicenseData licenseData)
        {
            // The result is uppercase hex that GetDetails and DecryptString can turn back into
            // LicenseData text.
            return EncryptString(licenseData.ToString());
        }

        /// <summary>
        /// Gets the current activated license for the product. This is the one with the most recent activation date.
        /// </summary>
        /// <param name="productCode">The id of the product for which we wish to get the licence.</param>
        /// <returns>If an activated license for the product is found the license is returned, otherwise null is returned.</returns>
        public LicenseData GetLicence(string productCode)
        {
            // Matching on ProductId is case-insensitive and takes the last match in file order, or
            // null if none matches. Every write removes earlier lines for the same product, so
            // normally at most one line matches.
            return
                Licences.Cast<LicenseData>().Where(e => e.ProductId.ToUpperInvariant() == productCode.ToUpperInvariant()).
                    LastOrDefault();
        }

        /// <summary>
        /// Adds an activation code to a license.
        /// </summary>
        /// <param name="licenseKey">The string we wish to encrypt.</param>
        /// <param name="activationCode">The data about the license.</param>
        /// <returns>If the verification of the hashed value succeeded.</returns>
        public bool AddActivationCode(string licenseKey, string activationCode)
        {
            // verify the hashed value
            if (!VerifyHash(licenseKey, activationCode))
            {
                // A wrong code throws instead of returning false, so the method returns true
                // whenever it returns at all.
                throw new ActivationFailedException();
            }

            // With no injected stream the file is rebuilt and the stream is closed again
            // afterwards.
            bool closeAfterWrite = stream == null;

            // A bare key parses as not activated. An undecryptable key throws
            // LicenseKeyProductMismatchException before any file is touched.
            LicenseData newLicense = this.GetDetails(licenseKey);
            string previous = string.Empty;

            string melmevoFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), MELMEVOFOLDER);
            if (!Directory.Exists(melmevoFolder))
            {
                Directory.CreateDirectory(melmevoFolder);
            }

            string licenseFile = Path.Combine(melmevoFolder, MELMEVOLICENSEFILE);

            // copy all the other previous licences if they exist.
            if (closeAfterWrite && File.Exists(licenseFile))
            {
                // Each existing line is fully parsed. A line that fails to parse throws and aborts
                // the whole write, unlike Licences, which skips such lines.
                foreach (string license in File.ReadAllLines(licenseFile))
                {
                    LicenseData oldLicense = this.GetDetails(license);

                    // replace any old licence with the new one.
                    if (newLicense.ProductId != oldLicense.ProductId)
                    {
                        // Lines for other products are kept verbatim. Lines for the same product
                        // are dropped, so the new line replaces them.
                        previous += license + "\r\n";
                    }
                }
            }

            // note what is being written to the file.
            previous += licenseKey + LicenseManager.SPLITTER + activationCode + LicenseManager.SPLITTER + Now.Value.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture) + "\r\n";

            // The new line is key, SPLITTER, code, SPLITTER and a timestamp in invariant
            // yyyy/MM/dd HH:mm:ss form, which GetDetails reads back as the activation date.
            // FileMode.Create truncates, so the rebuilt text replaces the whole file. With an
            // injected stream nothing is copied, and the text goes to the stream's current
            // position.
            if (closeAfterWrite)
            {
                stream = new FileStream(licenseFile, FileMode.Create);
            }

            StreamWriter sw = new StreamWriter(stream);

            sw.Write(previous);
            // The writer is never disposed, so that an injected stream stays open; the flush is
            // what pushes the buffered text into the stream.
            sw.Flush();

            if (closeAfterWrite)
            {
                stream.Close();
                stream = null;
            }

            return true;
        }

        /// <summary>
        /// Gets the details of a license.
        /// </summary>
        /// <param name="licenseKeyAndActivationCode">The license key and its associated activation code for which we wish to get the license data.</param>
        /// <returns>An instance of license data.</returns>
        public LicenseData GetDetails(string licenseKeyAndActivationCode)
        {
            // Example: "K" gives an inactive license with no date. "K SPLITTER C SPLITTER D" gives
            // an activated license dated D when C equals ComputeHash(K). If C is not that hash, C
            // is decrypted as a stored challenge instead.
            string[] keyAndCode = licenseKeyAndActivationCode.Split(new string[] { SPLITTER }, StringSplitOptions.RemoveEmptyEntries);

            string key = keyAndCode[0];
            // The hash covers the key exactly as stored, that is, its encrypted hex text, not the
            // decrypted data.
            bool activated = keyAndCode.Length > 1 && VerifyHash(key, keyAndCode[1]);

            DateTime? dateTime = null;
            if (keyAndCode.Length > 2)
            {
                // A malformed timestamp throws FormatException here, and it is not converted to a
                // licensing exception.
                dateTime = Convert.ToDateTime(keyAndCode[2], CultureInfo.InvariantCulture);
            }

            // A second field that is not a valid hash is treated as challenge text written by
            // RemindMeLater. If it cannot be decrypted, DecryptString's exception propagates
            // unchanged.
            if (!activated && keyAndCode.Length > 1)
            {
                string challenge = this.DecryptString(keyAndCode[1]);
                return new LicenseData(this.DecryptString(key), new ActivationChallengeData(key, challenge), dateTime);
            }

            // Any failure decrypting the key or building LicenseData becomes a product-mismatch
            // exception with empty product ids.
            try
            {
                return new LicenseData(this.DecryptString(key), activated, dateTime);
            }
            catch
            {
                throw new LicenseKeyProductMismatchException(key, string.Empty, string.Empty);
            }
        }

        /// <summary>
        /// Validates a licence key to see if it is valid, expired and wether it can be used by the softwae intending to do the validation.
        /// </summary>
        /// <param name="key">The license key for the software for which we wish to check validity.</param>
        /// <param name="productCode">The id of the product which is intending to validate license.</param>
        /// <param name="groupCode">The id of the group which is intending to validate license.</param>
        /// <returns>True if the key is validated, false otherwise.</returns>
        public bool ValidateLicense(string key, string productCode, string groupCode)
        {
            // The checks run in a fixed order: expiry, then product or group match, then an
            // existing license. Each failure throws, so false is never returned.
            LicenseData licenseData = this.GetDetails(key);
            if (licenseData.IsExpired)
            {
                throw new LicenseExpiredException(licenseData);
            }

            // Example: a key for product "ABC" passes with productCode "abc". With productCode
            // "XYZ" it passes only if groupCode is "ABC" in any case, and with an empty groupCode
            // it throws.
            if (licenseData.ProductId.ToUpperInvariant() != productCode.ToUpperInvariant())
            {
                if (string.IsNullOrEmpty(groupCode) || licenseData.ProductId.ToUpperInvariant() != groupCode.ToUpperInvariant())
                {
                    throw new LicenseKeyProductMismatchException(key, licenseData.ProductId, productCode);
                }
            }

            LicenseData license = this.GetLicence(licenseData.ProductId);
            // A license that is active only by its initial courtesy time may be replaced. A fully
            // active license for the same product blocks the new key.
            if (license != null && license.IsActive && !license.ActiveByInitialCourtesyTime)
            {
                throw new LicenseAlreadyExistsException(license);
            }

            return true;
        }

        /// <summary>
        /// Registers and activates a key.
        /// </summary>
        /// <param name="data">The activation challenge data.</param>
        /// <param name="intendedProductCode">Intended product code.</param>
        /// <param name="intendedGroupCode">Intended Group code.</param>
        public void RegisterAndActivateKey(ActivationChallengeData data, string intendedProductCode, string intendedGroupCode)
        {
            // The order matters. RegisterKey validates the key and writes it as a bare line, the
            // activator then produces the code, and AddActivationCode replaces the bare line. If
            // the activator throws, the bare key line stays in the file.
            this.RegisterKey(data.LicenceKey, intendedProductCode, intendedGroupCode);

            string hashedValue = this.myActivator.Activate(data);

            this.AddActivationCode(data.LicenceKey, hashedValue);
        }

        /// <summary>
        /// Stores a copy of a licence which will be used if the user chosen the Remind Me Later option.
        /// </summary>
        /// <param name="data">the challenge data already extracted.</param>
        /// <returns>Returns true if the key was successfully added.</returns>
        public bool RemindMeLater(ActivationChallengeData data)
        {
            // Rebuilds the file the same way AddActivationCode does. Here the second field is the
            // encrypted challenge rather than a hash, so GetDetails later returns an inactive
            // license carrying ActivationChallengeData, with the written timestamp as the start of
            // the courtesy period.
            bool closeAfterWrite = stream == null;

            LicenseData newLicense = this.GetDetails(data.LicenceKey);
            string previous = string.Empty;

            string melmevoFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), MELMEVOFOLDER);
            if (!Directory.Exists(melmevoFolder))
            {
                Directory.CreateDirectory(melmevoFolder);
            }

            string licenseFile = Path.Combine(melmevoFolder, MELMEVOLICENSEFILE);

            // copy all the other previous licences if they exist.
            if (closeAfterWrite && File.Exists(licenseFile))
            {
                foreach (string license in File.ReadAllLines(licenseFile))
                {
                    LicenseData oldLicense = this.GetDetails(license);

                    // replace any old licence with the new one.
                    if (newLicense.ProductId != oldLicense.ProductId)
                    {
                        previous += license + "\r\n";
                    }
                }
            }

            string str = data.ToString();
            // Encrypting with the checksum scheme is what lets GetDetails tell this field apart
            // from an activation hash and decrypt it back.
            string hashedValue = this.EncryptString(str);

            // note what is being written to the file.
            previous += data.LicenceKey + LicenseManager.SPLITTER + hashedValue + LicenseManager.SPLITTER + Now.Value.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture) + "\r\n";

            if (closeAfterWrite)
            {
                stream = new FileStream(licenseFile, FileMode.Create);
            }

            StreamWriter sw = new StreamWriter(stream);

            sw.Write(previous);
            sw.Flush();

            if (closeAfterWrite)
            {
                stream.Close();
                stream = null;
            }

            return true;
        }

        /// <summary>
        /// Activates the key.
        /// </summary>
        /// <param name="data">The data.</param>
        public void ActivateKey(ActivationChallengeData data)
        {
            // Skips validation and the bare-key write. The activator's result must equal
            // ComputeHash of the licence key, or AddActivationCode throws
            // ActivationFailedException.
            string hashedValue = this.myActivator.Activate(data);

            this.AddActivationCode(data.LicenceKey, hashedValue);
        }

        /// <summary>
        /// Complete the activations for the preventive courtesy licence.
        /// </summary>
        /// <param name="productIds">Product Ids in this instance.</param>
        /// <param name="callback">Callback</param>
        public void CompleteLicenceActivation(Collection<string> productIds, Action<string> callback)
        {
            // The lists and callback are replaced on every call. The message-box callbacks read
            // them after the user answers, so a second call before that answer changes what those
            // callbacks act on.
            this.completeActivationCallback = callback;

            // reset the possibel activation Failures
            this.activationFailedList = new List<string>();
            this.activationFailedCriticalList = new List<string>();
            this.activationSucceededList = new List<string>();

            int mostDaysToAllowForActivation = 0;

            foreach (string productId in productIds)
            {
                LicenseData license = this.GetLicence(productId);
                if (license != null)
                {
                    // Only licenses still in, or past, their initial courtesy time are retried.
                    // Fully active products and products with no license line are skipped.
                    if (license.InactiveByInitialCourtesyTimeElapsed || license.ActiveByInitialCourtesyTime)
                    {
                        try
                        {
                            // On success AddActivationCode replaces the courtesy line with an
                            // activated one. Exceptions other than ActivationFailedException are
                            // not caught and end the whole pass.
                            this.ActivateKey(license.ActivationChallengeData);

                            // No exception, keep track of the succeeded activation
                            this.activationSucceededList.Add(productId);
                        }
                        catch (ActivationFailedException)
                        {
                            // Critical failure
                            if (license.InactiveByInitialCourtesyTimeElapsed)
                            {
                                this.activationFailedCriticalList.Add(productId);
                            }
                            else if (license.ActiveByInitialCourtesyTime)
                            {
                                // Days left are DaysToRemind minus whole calendar days since the
                                // stored activation date. Example: DaysToRemind 14, stored on the
                                // 1st, now the 5th gives 14 - 4 = 10. The message shows the
                                // largest such value, and values at or below zero leave it at 0.
                                int allowedDays = license.ActivationChallengeData.DaysToRemind - (int)(Now.Value.Date - license.ActivationDateTime.Value.Date).TotalDays;

                                this.activationFailedList.Add(productId);
                                if (allowedDays > mostDaysToAllowForActivation)
                                {
                                    mostDaysToAllowForActivation = allowedDays;
                                }
                            }
                        }
                    }
                }
            }

            // Exactly one message is sent per call. Only critical failures give the critical box;
            // critical plus normal failures give the combined box; only normal failures give the
            // warning with days left; only successes give the information box. Nothing is sent
            // when no product was retried.
            if (this.activationFailedCriticalList.Count != 0 && this.activationFailedList.Count == 0)
            {
                MessageBoxMessage msg = new MessageBoxMessage(this.CompleActivationCriticalCallback)
                {
                    Title = Resources.LicenseDialogTitle,
                    Text = string.Format(
                        CultureInfo.CurrentCulture,
                        Resources.ActivationFailureMessageCritical,
                        this.activationFailedCriticalList.Count.ToString(CultureInfo.CurrentCulture)),
                    Buttons = MessageBoxButton.YesNo,
                    Image = MessageBoxImage.Asterisk,
                    DefaultResult = MessageBoxResult.Yes
                };

                // Only recipients registered for this token receive the message. The callback
                // passed to MessageBoxMessage runs with the user's answer.
                Messenger.Default.Send(msg, "LicenceActivationFailureMessageBox");
                return;
            }

            if (this.activationFailedCriticalList.Count != 0 && this.activationFailedList.Count != 0)
            {
                MessageBoxMessage msg = new MessageBoxMessage(this.CompleActivationCriticalPlusNormalCallback)
                {
                    Title = Resources.LicenseDialogTitle,
                    Text = string.Format(
                        CultureInfo.CurrentCulture,
                        Resources.ActivationFailureMessageCriticalPlusNormal,
                        (this.activationFailedCriticalList.Count + this.activationFailedList.Count).ToString(CultureInfo.CurrentCulture),
                        this.activationFailedCriticalList.Count.ToString(CultureInfo.CurrentCulture)),
                    Buttons = MessageBoxButton.YesNo,
                    Image = MessageBoxImage.Asterisk,
                    DefaultResult = MessageBoxResult.Yes
                };

                Messenger.Default.Send(msg, "LicenceActivationFailureMessageBox");
                return;
            }

            if (this.activationFailedList.Count != 0)
            {
                MessageBoxMessage msg = new MessageBoxMessage(this.CompleActivationCallback)
                {
                    Title = Resources.LicenseDialogTitle,
                    Text = string.Format(
                        CultureInfo.CurrentCulture,
                        Resources.ActivationFailureMessage,
                        this.activationFailedList.Count.ToString(CultureInfo.CurrentCulture),
                        mostDaysToAllowForActivation),
                    Buttons = MessageBoxButton.YesNo,
                    Image = MessageBoxImage.Exclamation,
                    DefaultResult = MessageBoxResult.Yes
                };

                Messenger.Default.Send(msg, "LicenceActivationFailureMessageBox");
                return;
            }

            if (this.activationSucceededList.Count != 0)
            {
                InformationMessage msg = new InformationMessage(string.Format(CultureInfo.CurrentCulture, Resources.ActivationSuccessMessage, this.activationSucceededList.Count.ToString(CultureInfo.CurrentCulture)))
                {
                    Title = Resources.LicenseDialogTitle
                };

                // Successes are reported only when no failure message was sent, because each
                // failure branch returns first.
                Messenger.Default.Send(msg, "LicenceActivationSuccessMessageBox");
            }
        }

        /// <summary>
        /// Disposes the instance of the license manager.
        /// </summary>
        public void Dispose()
        {
            // Releases any stream, including an injected one. The singleton itself stays usable,
            // and the next file operation opens the file afresh because stream is null.
            if (this.keyGenerator != null)
            {
                this.keyGenerator.Dispose();
                this.keyGenerator = null;
            }

            if (this.stream != null)
            {
                this.stream.Dispose();
                this.stream = null;
            }
        }

        /// <summary>
        /// Verifies the hashed value for a license.
        /// </summary>
        /// <param name="key">The license key to verify.</param>
        /// <param name="hashValue">The hashed value to verify.</param>
        /// <returns>True if the verification succeeded, false otherwise.</returns>
        internal static bool VerifyHash(string key, string hashValue)
        {
            // The comparison is ordinal and case-sensitive. ComputeHash always returns uppercase
            // hex, so a lowercase activation code never verifies.
            return LicenseManager.ComputeHash(key) == hashValue;
        }

        /// <summary>
        /// validate a new license.
        /// </summary>
        /// <param name="key">The license key to be added.</param>
        /// <param name="intendedProductCode">The Id of the product intending to register this license.</param>
        /// <param name="intendedGroupCode">The Id of the group intending to register this license.</param>
        /// <returns>True if the key was successfully added.</returns>
        internal bool RegisterKey(string key, string intendedProductCode, string intendedGroupCode)
        {
            // ValidateLicense throws on every failed check, so AddLicense runs only after all
            // checks pass.
            this.ValidateLicense(key, intendedProductCode, intendedGroupCode);
            this.AddLicense(key);
            return true;
        }

        /// <summary>
        /// Encrypts a string using the tripple DES encryption algorithm.
        /// </summary>
        /// <param name="somestring">The string we wish to encrypt.</param>
        /// <returns>An encrypted string.</returns>
        internal string EncryptString(string somestring)
        {
            // The first and last hex characters of the plaintext's hash are wrapped around it.
            // Example: if the hash starts with 7 and ends with C, "abc" is encrypted as "7abcC".
            string eyecatcher = ComputeHash(somestring);

            // Add a checksum so we only ever return a valid decrypted string
            somestring = eyecatcher.Substring(0, 1) + somestring + eyecatcher.Substring(eyecatcher.Length - 1); 
            byte[] block = Encoding.UTF8.GetBytes(somestring);

            // Zero padding fills the bytes up to a multiple of 8, which DecryptString later trims.
            // Each byte becomes two uppercase hex characters, so the output length is always a
            // multiple of 16.
            using (TripleDESCryptoServiceProvider sp = new TripleDESCryptoServiceProvider { Key = this.key, Mode = CipherMode.ECB, Padding = PaddingMode.Zeros })
            {
                using (ICryptoTransform tr = sp.CreateEncryptor())
                {
                    return BitConverter.ToString(tr.TransformFinalBlock(block, 0, block.Length)).Replace("-", string.Empty);
                }
            }
        }

        /// <summary>
        /// Decrypts a string using the tripple DES decynpytion algorithm.
        /// </summary>
        /// <param name="somestring">The string we wish to decrypt.</param>
        /// <returns> A decrypted string.</returns>
        /// <exception cref="System.Exception">Thrown when the decrypted string's checksum does not match.</exception>
        internal string DecryptString(string somestring)
        {
            // Expects hex digits in pairs. A non-hex pair throws FormatException, and an odd
            // length runs past the end of the string.
            byte[] block = new byte[somestring.Length / 2];
            for (int index = 0; index < somestring.Length; index += 2)
            {
                block[index / 2] = Convert.ToByte(somestring[index].ToString(CultureInfo.InvariantCulture) + somestring[index + 1].ToString(CultureInfo.InvariantCulture), 16);
            }

            // Uses the same key, mode and padding as EncryptString. The cipher does not strip zero
            // padding, so the trailing NUL characters are trimmed next.
            block = new TripleDESCryptoServiceProvider { Key = this.key, Mode = CipherMode.ECB, Padding = PaddingMode.Zeros }.CreateDecryptor().TransformFinalBlock(block, 0, block.Length);
            string retval = new UTF8Encoding(false).GetString(block);
            retval = retval.Trim('\0');

            // Fewer than three characters cannot hold the two checksum characters plus any
            // content.
            if (retval.Length <= 2)
            {
                throw new Exception();
            }

            // Check encoded string's checksum
            string csCheck = retval.Substring(0, 1);
            string csEye = retval.Substring(retval.Length - 1); 
            string str = retval.Substring(1, retval.Length - 2);
            // The hash of the inner text must reproduce both checksum characters. With two hex
            // characters, random or wrong-key data passes only about once in 256 tries.
            string csStr = ComputeHash(str);
            string eyeCatchCheck = csStr.Substring(0, 1);
            string eyeCatch = csStr.Substring(csStr.Length - 1);

            // Set encoded string back to the original, if checksum matches, or throw an exception.
            if (eyeCatchCheck != csCheck || eyeCatch != csEye)
            {
                throw new Exception();
            }

            return str;
        }

        /// <summary>
        /// Adds a new license to the file.
        /// </summary>
        /// <param name="licenseKey">The key which will activate the licence.</param>
        /// <returns>If the license was properly added, otherwise false.</returns>
        internal bool AddLicense(string licenseKey)
        {
            // Unlike AddActivationCode, each old line is reduced to its key part before parsing,
            // so its activation code and date are not checked. The full original line is still
            // copied for other products. The new line is only the bare key.
            bool closeAfterWrite = stream == null;

            LicenseData newLicense = this.GetDetails(licenseKey);
            string previous = string.Empty;

            string melmevoFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), MELMEVOFOLDER);
            if (!Directory.Exists(melmevoFolder))
            {
                Directory.CreateDirectory(melmevoFolder);
            }

            string licenseFile = Path.Combine(melmevoFolder, MELMEVOLICENSEFILE);
            if (closeAfterWrite && File.Exists(licenseFile))
            {
                foreach (string license in File.ReadAllLines(licenseFile))
                {
                    string licenseKeyToCheckPart = license.Split(new string[] { SPLITTER }, StringSplitOptions.RemoveEmptyEntries)[0];
                    LicenseData oldLicense = this.GetDetails(licenseKeyToCheckPart);

                    // replace any other license with the new one
                    if (newLicense.ProductId != oldLicense.ProductId)
                    {
                        previous += license + "\r\n";
                    }
                }
            }

            // note what is being written to the file.
            previous += licenseKey + "\r\n";

            if (closeAfterWrite)
            {
                stream = new FileStream(licenseFile, FileMode.Create);
            }

            StreamWriter sw = new StreamWriter(stream);

            sw.Write(previous);
            sw.Flush();

            if (closeAfterWrite)
            {
                stream.Close();
                stream = null;
            }

            return true;
        }

        /// <summary>
        /// Yes runs a LicenseCommand for each normally failed product, with the stored callback as
        /// OnFinish. Any other answer invokes the stored callback directly with each product id.
        /// </summary>
        private void CompleActivationCallback(MessageBoxResult result)
        {
            if (result == MessageBoxResult.Yes)
            {
                if (this.activationFailedList.Count != 0)
                {
                    foreach (string productId in this.activationFailedList)
                    {
                        LicenseCommand command = new LicenseCommand()
                        {
                            OnFinish = this.completeActivationCallback
                        };
                        command.Execute(productId);
                    }
                }
            }
            else
            {
                foreach (string productId in this.activationFailedList)
                {
                    this.completeActivationCallback.Invoke(productId);
                }
            }
        }

        /// <summary>
        /// Behaves like CompleActivationCallback, but for the products whose courtesy time had
        /// already elapsed.
        /// </summary>
        private void CompleActivationCriticalCallback(MessageBoxResult result)
        {
            if (result == MessageBoxResult.Yes)
            {
                if (this.activationFailedCriticalList.Count != 0)
                {
                    foreach (string productId in this.activationFailedCriticalList)
                    {
                        LicenseCommand command = new LicenseCommand()
                        {
                            OnFinish = this.completeActivationCallback
                        };
                        command.Execute(productId);
                    }
                }
            }
            else
            {
                foreach (string productId in this.activationFailedCriticalList)
                {
                    this.completeActivationCallback.Invoke(productId);
                }
            }
        }

        /// <summary>
        /// Handles both lists, critical products first, either through LicenseCommand on Yes or
        /// through the direct callback otherwise.
        /// </summary>
        private void CompleActivationCriticalPlusNormalCallback(MessageBoxResult result)
        {
            if (result == MessageBoxResult.Yes)
            {
                if (this.activationFailedCriticalList.Count != 0)
                {
                    foreach (string productId in this.activationFailedCriticalList)
                    {
                        LicenseCommand command = new LicenseCommand()
                        {
                            OnFinish = this.completeActivationCallback
                        };
                        command.Execute(productId);
                    }
                }

                if (this.activationFailedList.Count != 0)
                {
                    foreach (string productId in this.activationFailedList)
                    {
                        LicenseCommand command = new LicenseCommand()
                        {
                            OnFinish = this.completeActivationCallback
                        };
                        command.Execute(productId);
                    }
                }
            }
            else
            {
                foreach (string productId in this.activationFailedCriticalList)
                {
                    this.completeActivationCallback.Invoke(productId);
                }

                foreach (string productId in this.activationFailedList)
                {
                    this.completeActivationCallback.Invoke(productId);
                }
            }
        }
    }
}
