using System;
using System.Collections.Generic;
using System.Linq;

namespace Melmevo.Licensing
{
    /// <summary>
    /// The record is stored encrypted as fields joined by a fixed separator, with older formats of
    /// three or four fields still read.
    /// </summary>
    public class SoftwarUsageDetails
    {
        /// <summary>
        /// Six Character alphanumeric representation of the Melmevo software product
        /// </summary>
        public string SoftwareCode { get; set; }

        /// <summary>
        /// The product component code
        /// </summary>
        public string ComponentCode { get; set; }

        /// <summary>
        /// The software version number
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// Software usage number
        /// </summary>
        public int Count { get; set; }

        /// <summary>
        /// A list of Session Ids.
        /// </summary>
        public List<string> SessionIDs { get; set; }

        /// <summary>
        /// Whether the above parameters are acceptable
        /// </summary>
        public bool Errored { get; set; }

        /// <summary>
        /// The device operating Mode
        /// </summary>
        public string Mode { get; set; }

        /// <summary>
        /// The VBox Detected
        /// </summary>
        public string HardwareUnitType { get; set; }

        /// <summary>
        /// Encrypts the usage details
        /// </summary>
        public string EncryptedString
        {
            get
            {
                string ids = string.Empty;
                if (SessionIDs != null && SessionIDs.Count > 0)
                {
                    // Each session id is followed by a comma, so the joined string ends with one;
                    // Populate drops the empty piece.
                    ids = SessionIDs.Aggregate(string.Empty, (result, item) => result = result + item.ToString() + ",");
                }

                // Field order: software, component, version, mode, hardware unit type, ids, count.
                // Populate depends on this exact order, and a value that contains the separator
                // shifts the fields.
                string unencryptedstring = SoftwareCode + " §ªð " + ComponentCode + " §ªð "
                                            + Version + " §ªð " + (Mode ?? string.Empty) + " §ªð "
                                            + (HardwareUnitType ?? string.Empty) + " §ªð " + ids + " §ªð "
                                            + Count.ToString();

                return LicenseManager.MyLicenseManager.EncryptString(unencryptedstring);
            }
        }

        /// <summary>
        /// Populates the usage details from an encrypted string
        /// </summary>
        /// <param name="encryptedString">
        /// The encrypted String
        /// </param>
        public void Populate(string encryptedString)
        {
            try
            {
                string[] spaceDelimitedString =
                    LicenseManager.MyLicenseManager.DecryptString(encryptedString).Split(new[] { " §ªð " }, StringSplitOptions.None);
                // Three fields is the older format with no version, and four fields adds the
                // version.
                if (spaceDelimitedString.Length == 3)
                {
                    this.SoftwareCode = spaceDelimitedString[0];
                    this.ComponentCode = spaceDelimitedString[1];
                    this.Count = Convert.ToInt32(spaceDelimitedString[2]);
                }
                else if (spaceDelimitedString.Length == 4)
                {
                    this.SoftwareCode = spaceDelimitedString[0];
                    this.ComponentCode = spaceDelimitedString[1];
                    this.Version = spaceDelimitedString[2];
                    this.Count = Convert.ToInt32(spaceDelimitedString[3]);
                }
                else
                {
                    // Every other field count is read as the seven-field format; a shorter result
                    // throws and is caught below.
                    this.SoftwareCode = spaceDelimitedString[0];
                    this.ComponentCode = spaceDelimitedString[1];
                    this.Version = spaceDelimitedString[2];
                    this.Mode = spaceDelimitedString[3];
                    this.HardwareUnitType = spaceDelimitedString[4];
                    string idsString = spaceDelimitedString[5];
                    if (!string.IsNullOrEmpty(idsString))
                    {
                        this.SessionIDs = idsString.Split(new [] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
                    }

                    this.Count = Convert.ToInt32(spaceDelimitedString[6]);
                }
            }
            catch
            {
                // Any decryption, index or number error only marks the record as Errored. Fields
                // that were assigned before the error keep their values.
                Errored = true;
            }
        }
    }
}
