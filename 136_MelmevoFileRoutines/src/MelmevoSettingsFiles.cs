/*
 * Reads and writes settings files as XML that is passed through TripleDESEncryption. Save builds
 * the XML in memory: a root stamped with RsfFileVersion, then a Module element with model,
 * sub-type, firmware version and serial number, which holds a bin-hex Data block and any extra
 * sections. Load decrypts the file into memory and walks the XML once, checking the Module element
 * against the caller's unit type, sub-types and version. It also takes the Data bytes,
 * zero-padding older file versions, and adds ADAS line and API module sections to the caller's
 * extra data list. The root's version attribute is read before Data because the padding rule
 * depends on it. The trailing structs pack and unpack CAN identifiers whose extended and in-use
 * flags sit in bits 31 and 30.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Xml;
using Melmevo.Core;

namespace Melmevo.FileRoutines
{
    /// <summary>
    /// Provides methods to save and load the Melmevo Settings file (.rsf).
    /// The file is in encrypted xml format.
    /// It contains a binhex record of the EEPROM data followed by optional extra data such as ADAS lines and API modules.
    /// </summary>
    public static class MelmevoSettingsFiles
    {
        //File version of 1.1.2 or later -> file has 128byte of data
        //File version 1.0.1 -> file has 110byte of data (110 from original field names, and needed to be extended to 128 byte)
        private static Version RsfFileVersion = new Version(1, 1, 2);
        /// <summary>
        /// Save stamps RsfFileVersion on every file it writes. On load, Data from a file at or
        /// above RsfFileVersion is used as it is. Files from RsfFileOldVersion up to just below
        /// RsfFileVersion are zero-padded to 128 bytes, and anything older is rejected.
        /// </summary>
        private static Version RsfFileOldVersion = new Version(1, 0, 1);

        /// <summary>
        /// Enumeration of types of extra data blocks supported in RSF files
        /// </summary>
        public enum RsfExtraData
        {
            /// <summary>
            /// Load and Save build the extra-section XML element names by formatting these values,
            /// so renaming a member changes the element name in the file.
            /// </summary>
            AdasV2Lines,
            AdasLinesAndCircuits, //List of (line data, LaneDefinition.LaneTypeIndicator, start point) for each line
            ApiModules, //Tuple list of byte[] for each module info and List of byte[] channel data

            // the VBOX 4 module's (091) names: the same values as the names above where they mean the same, new values otherwise (README)
            ModuleInfo = ApiModules,
            /// <summary>
            /// Load and Save neither read nor write EssentialAndModules through
            /// OriginalFirmwareVersionNumber. ModuleInfo has the same value as ApiModules, so the
            /// two compare equal, and GetExtraData can still find any of them in a list the caller
            /// builds.
            /// </summary>
            EssentialAndModules = 3,
            LaneConfiguration = 4,
            ModuleConfiguration = 5,
            OriginalFirmwareVersionNumber = 6,
        }

        #region Extra Data
        /// <summary>
        /// Gets the requested unit type from the ModuleInformation data
        /// </summary>
        /// <param name="moduleInfo">The module information data</param>
        /// <param name="includeSubType">if <code>true</code> then the sub-type byte (the second byte in the unit type is also provided)</param>
        /// <returns>unit type value or <code>0</code> if the module information data is <code>null</code></returns>
        public static ushort GetUnitTypeFromModuleInfo(byte[] moduleInfo, bool includeSubType = true)
        {
            // The array needs at least three bytes, or indexing throws IndexOutOfRangeException;
            // null gives 0 rather than throwing.
            if (moduleInfo != null)
            {
                // Byte 1 is the high byte and byte 2 the sub-type. For example, bytes 1 and 2 of
                // 0x09 and 0x01 give 0x0901 (2305), or 9 when includeSubType is false.
                return includeSubType ? (ushort)((moduleInfo[1] << 8) | (moduleInfo[2])) : moduleInfo[1];
            }
            return 0;
        }
        
        /// <summary>
        /// Gets the serial number from the ModuleInformation data
        /// </summary>
        /// <param name="moduleInfo">The module information data</param>
        /// <returns>serial number value, or <code>0</code> if the module information data is <code>null</code></returns>
        public static int GetSerialNumberFromModuleInfo(byte[] moduleInfo)
        {
            // Bytes 3 to 6 must exist; a shorter non-null array throws IndexOutOfRangeException.
            if (moduleInfo != null)
            {
                // Big-endian 32-bit value: bytes 00 01 E2 40 give 0x0001E240, which is 123456. If
                // byte 3 is 0x80 or more, the result is negative.
                return (moduleInfo[3] << 24) | (moduleInfo[4] << 16) | (moduleInfo[5] << 8) | (moduleInfo[6]);
            }
            return 0;
        }

        /// <summary>
        /// Gets the version from the ModuleInformation data
        /// </summary>
        /// <param name="moduleInfo">The module information data</param>
        /// <returns>firmware version</returns>
        public static Version GetVersionFromModuleInfo(byte[] moduleInfo)
        {
            // The length check covers bytes 7 to 18, which hold three 4-byte fields, so any array
            // shorter than 19 bytes gives null instead of throwing.
            if (moduleInfo == null || moduleInfo.Length < 19)
            {
                return null;
            }
            else
            {
                // Each component is a big-endian int, read the same way as the serial number. A
                // component with its top bit set becomes negative, and the Version constructor
                // rejects negatives with ArgumentOutOfRangeException.
                int addl = (moduleInfo[7] << 24) | (moduleInfo[8] << 16) | (moduleInfo[9] << 8) | (moduleInfo[10]);
                int bddl = (moduleInfo[11] << 24) | (moduleInfo[12] << 16) | (moduleInfo[13] << 8) | (moduleInfo[14]);
                int cddl = (moduleInfo[15] << 24) | (moduleInfo[16] << 16) | (moduleInfo[17] << 8) | (moduleInfo[18]);

                return new Version(addl, bddl, cddl);
            }
        }

        /// <summary>
        /// Gets the extra data
        /// </summary>
        /// <param name="extraData">The extra data</param>
        /// <param name="requiredExtraData">The required extra data type</param>
        /// <returns><code>null</code> if not found</returns>
        public static (RsfExtraData, object)? GetExtraData(List<(RsfExtraData, object)> extraData, RsfExtraData requiredExtraData)
        {
            (RsfExtraData, object)? result = null;

            if (extraData != null)
            {
                // Where is evaluated lazily and the loop breaks after the first match, so when
                // several entries share a type, only the earliest one is returned.
                foreach (var i in extraData.Where(i => i.Item1 == requiredExtraData))
                {
                    result = i;
                    break;
                }
            }
            return result;
        }

        #endregion

        /// <summary>
        /// Loads the RSF file to retrieve the EEPROM data.
        /// </summary>
        /// <param name="fileName">The file name containing the RSF file where the EEPROM data is file.</param>
        /// <param name="requiredUnitType">The required unit type.</param>
        /// <param name="requiredSubType">The required sub-model number (0xAA for any)</param>
        /// <param name="requiredVersion">The requested firmware version.</param>
        /// <param name="data">EEPROM data - input is the update information if file data requested is incorrect</param>
        /// <param name="extraData">The extra data</param>
        /// <param name="errorMessage">The error message.</param>
        /// <param name="userCancelled">if set to <c>true</c> [user cancelled].</param>
        /// <returns>
        /// <code>true</code> if the file has been parsed correctly
        /// </returns>
        /// <exception cref="System.ArgumentException">fileName is null or empty</exception>
        public static bool Load(string fileName, short requiredUnitType, byte requiredSubType, Version requiredVersion, int? requiredSerialNumber, ref byte[] data, ref List<(RsfExtraData, object)> extraData, out string errorMessage, out bool userCancelled)
        {
            // Wraps the single sub-type in a one-element list. Passing 170 (0xAA) therefore
            // reaches the "any sub-type" case in CheckModuleSubType.
            return Load(fileName, requiredUnitType, new List<byte>() { requiredSubType }, requiredVersion, requiredSerialNumber, ref data, ref extraData, out errorMessage, out userCancelled);
        }

        /// <summary>
        /// Loads the RSF file to retrieve the EEPROM data.
        /// </summary>
        /// <param name="fileName">The file name containing the RSF file where the EEPROM data is file.</param>
        /// <param name="requiredUnitType">The required unit type.</param>
        /// <param name="requiredSubTypes">The required sub-model numbers (0xAA for any)</param>
        /// <param name="requiredVersion">The requested firmware version.</param>
        /// <param name="data">EEPROM data - input is the update information if file data requested is incorrect</param>
        /// <param name="extraData">The extra data</param>
        /// <param name="errorMessage">The error message.</param>
        /// <param name="userCancelled">if set to <c>true</c> [user cancelled].</param>
        /// <returns>
        /// <code>true</code> if the file has been parsed correctly
        /// </returns>
        /// <exception cref="System.ArgumentException">fileName is null or empty</exception>
        public static bool Load(string fileName, short requiredUnitType, List<byte> requiredSubTypes, Version requiredVersion, int? requiredSerialNumber, ref byte[] data, ref List<(RsfExtraData, object)> extraData, out string errorMessage, out bool userCancelled)
        {
            bool result = false;

            userCancelled = false;
            errorMessage = String.Empty;
            Version fileVersion = new Version();

            // The argument check throws rather than returning false; a missing file is reported
            // through errorMessage instead.
            if (String.IsNullOrEmpty(fileName))
            {
                throw new ArgumentException("fileName cannot be null or empty");
            }

            #region File Load
            if (!userCancelled)
            {
                if (!File.Exists(fileName))
                {
                    errorMessage = Resources.UnableToLocateFile;
                }
                else
                {
                    try
                    {
                        // The file is decrypted into the memory stream, which must be rewound
                        // before the XML reader can start at its beginning.
                        TripleDESEncryption m_Cryto = new TripleDESEncryption();
                        using (MemoryStream ms = new MemoryStream())
                        {
                            m_Cryto.Decrypt(fileName, ms);
                            ms.Position = 0;
                            // Prohibiting DTD processing makes a file that declares a DTD throw.
                            // The catch below reports that as an unrecognised format.
                            using (XmlReader reader = new XmlTextReader(ms) { DtdProcessing = DtdProcessing.Prohibit })
                            {
                                result = true;

                                // result is set true before the loop and ends the walk as soon as
                                // any section reader returns false. Elements with names not listed
                                // here are passed over.
                                while (reader.Read() & result)
                                {
                                    if (reader.NodeType == XmlNodeType.Element)
                                    {
                                        if (reader.Name == "MelmevoModuleSettings")
                                        {
                                            if (reader.MoveToAttribute("version"))
                                            {
                                                // fileVersion stays 0.0 when the root has no version
                                                // attribute. ReadDataDsf then treats the file as
                                                // older than RsfFileOldVersion and rejects it.
                                                fileVersion = new Version(reader.Value);
                                            }
                                        }
                                        else if (reader.Name == "Module")
                                        {
                                            // ReadModuleDsf and ReadDataDsf are local functions so
                                            // they can read requiredUnitType, requiredSubTypes,
                                            // requiredVersion and fileVersion from this method.
                                            result = ReadModuleDsf(reader, ref errorMessage);
                                        }
                                        else if (reader.Name == "Data")
                                        {
                                            result = ReadDataDsf(reader, ref data, ref errorMessage);
                                        }
                                        else if (reader.Name == $"{RsfExtraData.AdasV2Lines}" ||
                                                 reader.Name == $"{RsfExtraData.AdasLinesAndCircuits}")
                                        {
                                            // Both ADAS element names go through the same reader.
                                            // Lines without LineType or StartPoint attributes get
                                            // Lane and -1, so V2 line sections are stored as
                                            // AdasLinesAndCircuits entries.
                                            result = ReadAdasLines(reader, ref extraData, ref errorMessage);
                                        }
                                        else if (reader.Name == $"{RsfExtraData.ApiModules}")
                                        {
                                            result = ReadApiModules(reader, ref extraData, ref errorMessage);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                        // Parse failures from Version, byte.Parse or int.Parse, bad bin-hex and
                        // decryption errors all land here.
                        errorMessage = Resources.FileFormatNotRecognised;
                    }
                }
            }
            #endregion

            return result;

            // Checks the Module element's attributes against the required unit type, sub-types and
            // version, and builds a readable module description for the mismatch message.
            bool ReadModuleDsf(XmlReader reader, ref string errorMsg)
            {
                Version version = new Version();
                short unitType = 0;
                // 170 (0xAA) stands for an unspecified sub-type and is kept when the SubType
                // attribute is absent.
                byte subType = 170;
                int serialNumber;
                string description = string.Empty;
                ModuleDefinition module = null;

                ReadOnlyCollection<ModuleDefinition> modules;

                if (reader.MoveToAttribute("ModelNumber"))
                {
                    // The model number is matched against Modules.List, and the first matching
                    // module supplies both the description and the sub-type lookup below.
                    unitType = byte.Parse(reader.Value);
                    modules = Modules.List;
                    foreach (var m in modules.Where(m => m.UnitType == unitType))
                    {
                        description = m.UserFriendlyName;
                        module = m;
                        break;
                    }
                }

                if (reader.MoveToAttribute("SubType"))
                {
                    subType = byte.Parse(reader.Value);
                    // The hex suffix is appended first, for example " - " + Resources.SubType + "
                    // 0x05" for sub-type 5. It is then replaced by the module's own sub-type
                    // description when that is not blank.
                    description += " - " + Resources.SubType + " 0x" + subType.ToString("X2");

                    if (module?.SubTypes != null)
                    {
                        var userFriendlyName = module.GetDescription(subType);
                        if (!String.IsNullOrWhiteSpace(userFriendlyName))
                            description = userFriendlyName;
                    }
                }

                if (reader.MoveToAttribute("FirmwareVersion"))
                {
                    version =  new Version(reader.Value);
                }

                if (reader.MoveToAttribute("SerialNumber"))
                {
                    serialNumber = int.Parse(reader.Value);
                }

                bool success = false;

                // The unit type must match exactly. The version is only compared once both unit
                // type and sub-type pass.
                if (requiredUnitType == unitType && CheckModuleSubType())
                {
                    // A required version of 0.0.0 accepts any file version; otherwise the file's
                    // FirmwareVersion must compare equal.
                    if (requiredVersion.CompareTo(new Version(0, 0, 0)) == 0 || requiredVersion.CompareTo(version) == 0)
                    {
                        success = true;
                    }
                    else
                    {
                        errorMsg = "version error";
                    }
                }
                else
                {
                    // The incompatibility message is only set when the required unit type appears
                    // in Modules.List. Otherwise errorMsg keeps its earlier value and only false
                    // is returned.
                    modules = Modules.List;
                    foreach (var m in modules.Where(m => m.UnitType == requiredUnitType))
                    {
                        errorMsg = Resources.IncompatibleConfigurationFile + Environment.NewLine + Environment.NewLine + Resources.RsfFileFor + " " + description;
                        break;
                    }
                }
                return success;

                bool CheckModuleSubType()
                {
                    // A file sub-type of 170 matches any request. A request consisting only of 170
                    // matches any file. Otherwise the file's sub-type must appear in the requested
                    // list.
                    if (subType == 170)
                    {
                        //RSF is for un-specified submodel - always allow to be loaded
                        return true;
                    }
                    else if (requiredSubTypes.Count == 1 && requiredSubTypes[0] == 170)
                    {
                        //Our required sub-type is un-specified - always allow to be loaded
                        return true;
                    }
                    else
                    {
                        return requiredSubTypes.Contains(subType);
                    }
                }
            }

            // Reads the Data element's bin-hex content into an array sized by its Length
            // attribute. It accepts the bytes only if the decoded count equals that length and the
            // root version is supported.
            bool ReadDataDsf(XmlReader reader, ref byte[] eepromData, ref string errorMsg)
            {
                bool success = false;

                if (reader.MoveToAttribute("Length"))
                {
                    // MoveToContent returns the reader from the Length attribute to the Data
                    // element, so its content can be decoded.
                    byte[] fileEepromData = new byte[int.Parse(reader.Value)];
                    reader.MoveToContent();

                    if (reader.ReadElementContentAsBinHex(fileEepromData, 0, fileEepromData.Length) == fileEepromData.Length)
                    {
                        // A version of RsfFileVersion or above keeps the array exactly as read,
                        // whatever its length.
                        if (!(fileVersion.CompareTo(RsfFileVersion) < 0))
                        {
                            //copy eeprom data directly (as size is correct)
                            eepromData = fileEepromData;
                            success = true;
                        }
                        else if (!(fileVersion.CompareTo(RsfFileOldVersion) < 0))
                        {
                            List<byte> tempEepromData = new List<byte>(fileEepromData);
                            // Pads with zeros up to 128 bytes: 110 bytes read get 18 zero bytes
                            // appended. Math.Max adds nothing when 128 or more bytes were read.
                            tempEepromData.AddRange(new byte[Math.Max(0, 128 - fileEepromData.Length)]);

                            eepromData = tempEepromData.ToArray();
                            success = true;
                        }
                        else
                        {
                            errorMsg = Resources.VersionOfFileNotSupported;
                        }
                    }
                    else
                        errorMsg = "Data length error.";
                }
                return success;
            }
        }

        /// <summary>
        /// Collects every Line child of an ADAS section as (bytes, lane type, start point) and adds
        /// them to extra as one AdasLinesAndCircuits entry.
        /// </summary>
        private static bool ReadAdasLines(XmlReader reader, ref List<(RsfExtraData, object)> extra, ref string errorMsg)
        {
            bool success = true;
            List<(byte[], LaneDefinition.LaneTypeIndicator, int)> roadLines = new List<(byte[], LaneDefinition.LaneTypeIndicator, int)>();

            // The type and start point are reset for each Line, so a missing attribute falls back
            // to Lane and -1 rather than keeping the previous line's value.
            LaneDefinition.LaneTypeIndicator currLineType = LaneDefinition.LaneTypeIndicator.Lane;
            int startPoint = -1;

            while (reader.Read() & success)
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    if (reader.Name == "Line")
                    {
                        // Only integers defined in LaneTypeIndicator are accepted; anything else
                        // is read as Lane.
                        if (reader.MoveToAttribute("LineType") && int.TryParse(reader.Value, out int ispt) && Enum.IsDefined(typeof(LaneDefinition.LaneTypeIndicator), ispt))
                        {
                            //Is a valid lane type
                            currLineType = (LaneDefinition.LaneTypeIndicator)ispt;
                        }
                        else
                            currLineType = LaneDefinition.LaneTypeIndicator.Lane;

                        if (reader.MoveToAttribute("StartPoint") && int.TryParse(reader.Value, out int lsp))
                        {
                            startPoint = lsp;
                        }
                        else startPoint = -1;

                        // A Line without a Length attribute fails the section, and the generic
                        // "Line error." message is used.
                        if (reader.MoveToAttribute("Length"))
                        {
                            byte[] data = new byte[Int32.Parse(reader.Value)];
                            reader.MoveToContent();
                            if (reader.ReadElementContentAsBinHex(data, 0, data.Length) == data.Length)
                            {
                                roadLines.Add((data, currLineType, startPoint));
                            }
                            else
                            {
                                success = false;
                                errorMsg = "Line data length error.";
                            }
                        }
                        else success = false;
                    }
                }
                else if (reader.NodeType == XmlNodeType.EndElement)
                {
                    // The first end tag reached ends the section, which is expected to be the
                    // section's own closing tag.
                    break;
                }
            }

            // The list is added even when it is empty; extra is created on demand because callers
            // may pass null.
            if (success)
            {
                if (extra == null)
                    extra = new List<(RsfExtraData, object)>();
                extra.Add((RsfExtraData.AdasLinesAndCircuits, roadLines));
            }
            else if (errorMsg == String.Empty)
                errorMsg = "Line error.";

            // An ADAS section with no lines returns false, which stops the Load loop, even though
            // an empty entry was already added to extra.
            return success && roadLines.Count > 0;
        }

        /// <summary>
        /// Rebuilds the API module list. Each ApiModule gives its info bytes and a copied list of
        /// channel byte arrays, and the result goes into extra as one ApiModules entry.
        /// </summary>
        private static bool ReadApiModules(XmlReader reader, ref List<(RsfExtraData, object)> extra, ref string errorMsg)
        {
            bool success = true;
            List<(byte[], List<byte[]>)> modules = new List<(byte[], List<byte[]>)>();

            // moduleInfo and channels carry state from an ApiModule start tag through its children
            // to its end tag, and are cleared at both ends.
            byte[] moduleInfo = null;
            List<byte[]> channels = null;

            while (reader.Read() & success)
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    if (reader.Name == "ApiModule")
                    {
                        moduleInfo = null;
                        channels = null;
                    }
                    else if (reader.Name == "ApiModuleInfo")
                    {
                        if (reader.MoveToAttribute("Length"))
                        {
                            // A missing Length attribute on ApiModuleInfo leaves moduleInfo null
                            // without failing the section.
                            moduleInfo = new byte[Int32.Parse(reader.Value)];
                            reader.MoveToContent();
                            if (reader.ReadElementContentAsBinHex(moduleInfo, 0, moduleInfo.Length) != moduleInfo.Length)
                            {
                                moduleInfo = null;
                                success = false;
                            }
                        }
                    }
                    else if (reader.Name == "Channels")
                    {
                        if (moduleInfo?.Length != 0)
                        {
                            channels = new List<byte[]>();
                        }
                    }
                    else if (reader.Name == "Channel")
                    {
                        // Channel elements only count once a Channels element has created the
                        // list; otherwise they are passed over.
                        if (channels != null)
                        {
                            if (reader.MoveToAttribute("Length"))
                            {
                                byte[] data = new byte[Int32.Parse(reader.Value)];
                                reader.MoveToContent();
                                if (reader.ReadElementContentAsBinHex(data, 0, data.Length) == data.Length)
                                {
                                    channels.Add(data);
                                }
                                else
                                {
                                    success = false;
                                    errorMsg = "Module channel data length error";
                                }
                            }
                            else
                            {
                                success = false;
                                errorMsg = "Module channel data length attribute error";
                            }
                        }
                    }
                }
                else if (reader.NodeType == XmlNodeType.EndElement)
                {
                    if (reader.Name == "ApiModule")
                    {
                        // A module is recorded only if a Channels element was seen. The channel
                        // list is copied before the shared variable is cleared.
                        if (channels != null)
                        {
                            modules.Add((moduleInfo, new List<byte[]>(channels)));
                        }
                        moduleInfo = null;
                        channels = null;
                    }
                    else if (reader.Name == "ApiModules")
                    {
                        // The section ends only at the ApiModules end tag. Other end tags, such as
                        // Channels, are passed over.
                        break;
                    }
                }
            }

            if (success)
            {
                if (extra == null)
                    extra = new List<(RsfExtraData, object)>();
                extra.Add((RsfExtraData.ApiModules, modules));
            }
            else if (errorMsg == String.Empty)
                errorMsg = "Module error.";

            // As with ADAS lines, an API module section that yields no modules returns false and
            // so stops Load.
            return success && modules.Count > 0;
        }

        #region Save RSF
        /// <summary>
        /// Saves the specified filename with the EEPROM data.
        /// </summary>
        /// <param name="fileName">The file name containing the RSF file</param>
        /// <param name="unitType">The unit type of the file.</param>
        /// <param name="version">The version of the EEPROM file being written.</param>
        /// <param name="data">The EEPROM data to save in the RSF file.</param>
        /// <param name="extraData">Defined extra data to store with the RSF file (such as ADAS lines)</param>
        /// <returns>
        /// file has been saved successfully.
        /// </returns>
        /// <exception cref="System.ArgumentException">fileName is null or empty</exception>
        public static Tuple<bool, string> Save(
            string fileName, short unitType, byte subType, Version version, int serialNumber, byte[] data, List<(RsfExtraData, object)> extraData = null)
        {
            bool writeSuccessful = false;

            if (String.IsNullOrEmpty(fileName))
            {
                throw new ArgumentException("fileName cannot be null or empty");
            }

            if (!String.IsNullOrEmpty(fileName))
            {
                using (MemoryStream ms = new MemoryStream())
                {
                    // A null version is written as 0.0.0, which a Load with required version 0.0.0
                    // accepts.
                    if (version == null)
                    {
                        version = new Version(0, 0, 0);
                    }

                    XmlWriterSettings setting = new XmlWriterSettings();
                    setting.Indent = true;
                    using (XmlWriter writer = XmlWriter.Create(ms, setting))
                    {
                        writer.WriteStartDocument();
                        //start element
                        writer.WriteStartElement("MelmevoModuleSettings");
                        // The root is always stamped with RsfFileVersion, so Data is never padded
                        // when a file written here is loaded again.
                        writer.WriteAttributeString("version", RsfFileVersion.ToString());

                        //Module element
                        writer.WriteStartElement("Module");
                        writer.WriteAttributeString("ModelNumber", unitType.ToString());
                        writer.WriteAttributeString("SubType", subType.ToString());
                        writer.WriteAttributeString("FirmwareVersion", version.ToString());
                        writer.WriteAttributeString("SerialNumber", serialNumber.ToString());

                        //Data element
                        writer.WriteStartElement("Data");
                        // Length is written before the content because the readers size their
                        // buffers from it. A null data array throws NullReferenceException here.
                        writer.WriteAttributeString("Length", data.Length.ToString());
                        writer.WriteBinHex(data, 0, data.Length);
                        writer.WriteEndElement();

                        // Extra sections are written inside the Module element, after Data; the
                        // next WriteEndElement closes Module, and WriteEndDocument closes the
                        // root.
                        AddRsfExtraData(writer);

                        //Module end element
                        writer.WriteEndElement();

                        writer.WriteEndDocument();
                        writer.Flush();

                        // The writer is flushed and the stream rewound before encryption, so the
                        // encryptor sees the whole document from its start.
                        ms.Position = 0;

                        TripleDESEncryption m_Cryto = new TripleDESEncryption();

                        // Exceptions from writing or encrypting are not caught here; they reach
                        // the caller.
                        m_Cryto.Encrypt(ms, fileName);

                        writeSuccessful = true;
                    }
                }
            }

            // The tuple carries true only once encryption has returned; the file name is passed
            // back unchanged.
            return new Tuple<bool, string>(writeSuccessful, fileName);

            void AddRsfExtraData(XmlWriter writer)
            {
                if (extraData?.Count > 0)
                {
                    foreach (var section in extraData)
                    {
                        // Only the three kinds handled below are written; entries of any other
                        // RsfExtraData value are left out of the file.
                        switch (section.Item1)
                        {
                            case RsfExtraData.AdasLinesAndCircuits:
                                AddLanesAndCircuits(section);
                                break;

                            case RsfExtraData.AdasV2Lines:
                                AddV2Lanes(section);
                                break;

                            case RsfExtraData.ApiModules:
                                AddApiModules(section);
                                break;
                        }
                    }
                }

                void AddLanesAndCircuits((RsfExtraData, object) section)
                {
                    // The payload must be exactly this List type, with List<byte> line data; any
                    // other type makes the section silently skipped.
                    if (section.Item2 is List<(List<byte>, LaneDefinition.LaneTypeIndicator, int)> roadLines)
                    {
                        writer.WriteStartElement($"{section.Item1}");

                        foreach (var line in roadLines)
                        {
                            writer.WriteStartElement("Line");
                            writer.WriteAttributeString("LineType", $"{(int)line.Item2}");
                            writer.WriteAttributeString("StartPoint", $"{line.Item3}");
                            writer.WriteAttributeString("Length", $"{line.Item1.Count}");
                            writer.WriteBinHex(line.Item1.ToArray(), 0, line.Item1.Count);
                            writer.WriteEndElement();
                        }

                        writer.WriteEndElement();
                    }
                }

                void AddV2Lanes((RsfExtraData, object) section)
                {
                    // V2 lines get only a Length attribute. When loaded again, they become
                    // AdasLinesAndCircuits entries with the Lane type and start point -1.
                    if (section.Item2 is List<List<byte>> roadLines)
                    {
                        writer.WriteStartElement($"{section.Item1}");

                        foreach (var line in roadLines)
                        {
                            writer.WriteStartElement("Line");
                            writer.WriteAttributeString("Length", $"{line.Count}");
                            writer.WriteBinHex(line.ToArray(), 0, line.Count);
                            writer.WriteEndElement();
                        }

                        writer.WriteEndElement();
                    }
                }

                void AddApiModules((RsfExtraData, object) section)
                {
                    // This payload type is the same shape ReadApiModules builds, so a loaded
                    // module list can be passed straight back to Save.
                    if (section.Item2 is List<(byte[], List<byte[]>)> modules)
                    {
                        writer.WriteStartElement($"{section.Item1}");

                        foreach (var module in modules)
                        {
                            //Start element
                            writer.WriteStartElement("ApiModule");

                            writer.WriteStartElement("ApiModuleInfo");
                            writer.WriteAttributeString("Length", $"{module.Item1.Length}");
                            writer.WriteBinHex(module.Item1, 0, module.Item1.Length);
                            writer.WriteEndElement();

                            writer.WriteStartElement("Channels");
                            // A Channels element is written even for a module with no channels, so
                            // the reader still records that module.
                            foreach (var channel in module.Item2)
                            {
                                writer.WriteStartElement("Channel");
                                writer.WriteAttributeString("Length", $"{channel.Length}");
                                writer.WriteBinHex(channel, 0, channel.Length);
                                writer.WriteEndElement();
                            }
                            writer.WriteEndElement();

                            //Module end element
                            writer.WriteEndElement();
                        }

                        writer.WriteEndElement();
                    }
                }
            }
        }

        #endregion
    }

    /// <summary>
    /// ADAS settings whose CAN transmit identifiers are rebuilt with their flags packed into the
    /// identifier word.
    /// </summary>
    public struct RcfAdasSettings
    {
        public readonly List<CanTxIdentifier> CanTxId;
        public readonly Int32 Mode;
        public readonly byte MultiTarget;
        public readonly Single SmoothingDistance;
        public readonly Single SmoothingSpeedThreshold;

        internal RcfAdasSettings(int mode, byte multiTarget, Single smoothingDistance, Single smoothingSpeedThreshold, List<CanTxIdentifier> canTxId)
        {
            Mode = mode;
            MultiTarget = multiTarget;
            SmoothingDistance = smoothingDistance;
            SmoothingSpeedThreshold  = smoothingSpeedThreshold;
            // A null or empty input list leaves CanTxId null rather than empty.
            if (canTxId?.Count > 0)
            {
                CanTxId = new List<CanTxIdentifier>(canTxId.Count);
                long trueIdentifier;
                foreach(var i in canTxId)
                {
                    trueIdentifier = i.Identifier;
                    // For example, identifier 0x123 that is extended and in use packs to
                    // 0xC0000123. The CanTxIdentifier constructor unpacks it back to 0x123 with
                    // both flags set.
                    if (i.IsExtended) trueIdentifier |= 0x80000000L;
                    if (i.IsInUse) trueIdentifier |= 0x40000000L;
                    CanTxId.Add(new CanTxIdentifier(i.DefaultIdentifier, trueIdentifier));
                }
            }
            else
                CanTxId = null;
        }
    }

    /// <summary>
    /// Pairs a packed CAN transmit identifier with two channel indexes.
    /// </summary>
    public struct CanPassThroughChannel
    {
        public readonly CanTxIdentifier TxIdentifier;
        public readonly int Channel0Index;
        public readonly int Channel1Index;

        internal CanPassThroughChannel(long identifier, int channel0, int channel1)
        {
            // The identifier is expected in the packed form, with flags in bits 31 and 30.
            // DefaultIdentifier is always 0.
            TxIdentifier = new CanTxIdentifier(0, identifier);
            Channel0Index = channel0;
            Channel1Index = channel1;
        }
    }

    public partial struct CanTxIdentifier
    {
        /// <summary>
        /// Identifier holds only the low 30 bits; the two flags are kept in separate fields.
        /// </summary>
        public readonly UInt32 DefaultIdentifier;
        public readonly UInt32 Identifier;
        public readonly bool IsExtended;
        public readonly bool IsInUse;

        internal CanTxIdentifier(UInt32 defaultIdentifier, long identifier)
        {
            DefaultIdentifier = defaultIdentifier;
            // Bit 31 sets IsExtended and bit 30 sets IsInUse. Any bits above 31 in the long are
            // dropped.
            IsExtended = (identifier & 0x80000000) == 0x80000000;
            IsInUse = (identifier & 0x40000000) == 0x40000000;
            // The mask 0x3FFFFFFF clears both flag bits, so 0xC0000123 gives 0x123.
            Identifier = (UInt32)(identifier & 0x3FFFFFFF); // 30 bits only
        }
    }
}
