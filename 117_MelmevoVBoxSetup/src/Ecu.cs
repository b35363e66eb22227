using Melmevo.Core;
using System.Collections.Generic;
using System.Xml;
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Collections.ObjectModel;
using GalaSoft.MvvmLight.Messaging;
using Melmevo.WPF.Utilities;
using Melmevo.VBox.Setup.Properties;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// ECU definitions held in the memory image. Defined always begins with a blank entry, so the
    /// stored count and any OBD request index are offset by one.
    /// </summary>
    public class Ecu : GalviVan
    {
        #region Private Fields

        /// <summary>
        /// Copies taken by BeginEdit for CancelEdit. Null entries are kept as null so positions
        /// line up.
        /// </summary>
        private List<EcuDefinition> _backup;
        private EcuDefinition selectedItem;
        private ObservableCollection<EcuDefinition> defined;
        /// <summary>
        /// OBD request list set by SetObdRequest. ReturnDataAsByteArray converts references into
        /// positions in this list, so it must be set before data is written.
        /// </summary>
        private ObservableCollection<ObdRequestDefinition> _availableObdRequestList;

        #endregion

        #region Constructors

        internal Ecu(Model.EepromDefinition eeprom)
        {
            Defined = CreateEcuList(eeprom);
            IsModified = false;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the address location in the eeprom byte array
        /// </summary>
        public override int AddressLocation
        {
            get
            {
                // Byte offset in the image header of the 4-byte little-endian address where the
                // ECU records start.
                return 464;
            }
        }

        /// <summary>
        /// Gets or sets the channel settings defined
        /// </summary>
        public ObservableCollection<EcuDefinition> Defined
        {
            get
            {
                if (defined == null)
                {
                    defined = new ObservableCollection<EcuDefinition>();
                }

                return defined;
            }

            set
            {
                defined = value;
                RaisePropertyChanged("Defined");
            }
        }

        /// <summary>
        /// Gets the number location in the eeprom byte array
        /// </summary>
        public override int NumberLocation
        {
            get
            {
                // Byte offset of the 2-byte record count, right after the 4-byte address at 464.
                return 468;
            }
        }

        /// <summary>
        /// Gets the structure Id location in the eeprom byte array
        /// </summary>
        public override int StructureIdLocation
        {
            get
            {
                // Byte offset of the 2-byte structure Id, after the count. The header spans 464 to
                // 471.
                return 470;
            }
        }

        /// <summary>
        /// Gets the current structure Id
        /// </summary>
        public override ushort StructureId
        {
            get
            {
                // Must match the Id stored in the image, or no ECUs are read.
                return 2;
            }
        }

        /// <summary>
        /// Gets or sets the location in the eeprom byte array of the selected item
        /// </summary>
        public EcuDefinition SelectedItem
        {
            get
            {
                return selectedItem;
            }

            set
            {
                selectedItem = value;
                RaisePropertyChanged("SelectedItem");
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Returns the size of the data in bytes that {Add} will add.
        /// </summary>
        /// <returns>Size of the data in bytes</returns>
        public override int GetDataSize()
        {
            return ReturnDataAsByteArray().Length;
        }

        /// <summary>
        /// Returns the size the eeprom should be for this item. 
        /// </summary>
        /// <returns>Size of the item in the eeprom</returns>
        public override int RequiredStructureSize()
        {
            return Marshal.SizeOf(typeof(Model.EcuDefinition));
        }

        /// <summary>
        /// Adds the address, count and structure Id data to the supplied byte array
        /// </summary>
        /// <param name="data">Data to add the address, count and structure Id data to</param>
        /// <param name="index">The index in data to start adding the data to</param>
        /// <returns>The supplied data with the added data</returns>
        public override List<byte> AddAddressNumberAndIdData(List<byte> data, int index, ushort count)
        {
            // The count includes the blank first entry. AddDefaultData stores count - 1.
            return AddDefaultData(data, index, count);
        }

        /// <summary>
        /// Adds the data to the supplied data array
        /// </summary>
        /// <param name="data">Data for adding this data to</param>
        /// <param name="index">The index into the array</param>
        /// <returns>Array with data added</returns>
        public override List<byte> AddData(List<byte> data, ref int index)
        {
            // Add the address, count and structure Id data
            data = AddAddressNumberAndIdData(data, index, (ushort)Defined.Count);

            // Add the data
            foreach (byte item in ReturnDataAsByteArray())
            {
                // Overwrites bytes in place, so data must already reach index plus GetDataSize.
                // index is advanced past the records.
                data[index++] = item;
            }

            return data;
        }

        /// <summary>
        /// Prepares the eeprom for editing.
        /// </summary>
        public override void BeginEdit()
        {
            // Nested BeginEdit calls keep the first snapshot.
            if (_IsEditing == false)
            {
                _IsEditing = true;
                _backup = new List<EcuDefinition>();
                foreach (EcuDefinition item in Defined)
                {
                    if (item == null)
                    {
                        _backup.Add(null);
                    }
                    else
                    {
                        _backup.Add((EcuDefinition)item.Clone());
                    }
                }
            }
        }

        /// <summary>
        /// Cancels the editing of the eeprom.
        /// </summary>
        public override void CancelEdit()
        {
            if (_IsEditing == true)
            {
                Defined.Clear();
                foreach (EcuDefinition item in _backup)
                {
                    Defined.Add(item == null ? null : (EcuDefinition)item.Clone());
                    // Clones are new objects, so the modified handler is attached again to each
                    // one.
                    if (item != null)
                    {
                        Defined[defined.Count - 1].PropertyChanged += (s, e) => IsModified = true;
                    }
                }

                _backup = null;
                _IsEditing = false;
            }
        }

        /// <summary>
        /// Saves the current changes to the eeprom.
        /// </summary>
        public override void EndEdit()
        {
            if (_IsEditing == true)
            {
                _backup = null;
                _IsEditing = false;
            }
        }

        /// <summary>
        /// From IXmlSerializable, generates an object from its XML representation.
        /// <para>You must explicitly override the ReadXml method in your implementation to customize the way your class is serialized.</para>
        /// </summary>
        /// <param name="reader">Provides stream-like access to XML documents.</param>
        public override void ReadXml(XmlReader reader)
        {
            // With no version given, the file is taken as 1.0.1. The version is passed on to each
            // EcuDefinition.
            ReadXml(reader, new Version(1, 0, 1));
        }

        /// <summary>
        /// From IXmlSerializable, generates an object from its XML representation.
        /// <para>You must explicitly override the ReadXml method in your implementation to customize the way your class is serialized.</para>
        /// </summary>
        /// <param name="reader">Provides stream-like access to XML documents.</param>
        public void ReadXml(XmlReader reader, Version version)
        {
            Defined.Clear();
            // The blank first entry is restored so that OBD request indexes keep their offset of
            // one.
            Defined.Add(new EcuDefinition());

            EcuDefinition def;
            // Must be read before ReadStartElement, because an empty element has no end tag to
            // consume.
            bool isEmptyElement = reader.IsEmptyElement;

            reader.ReadStartElement();
            if (!isEmptyElement)
            {
                while (reader.MoveToContent() == XmlNodeType.Element)
                {
                    if (reader.LocalName == "ECU")
                    {
                        def = new EcuDefinition();
                        def.ReadXml(reader, version);
                        def.PropertyChanged += (s, e) => IsModified = true;
                        Defined.Add(def);
                    }
                    else
                    {
                        reader.Skip();
                    }

                    // Stop reading once we've reached the end of the XmlNode.
                    if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "ECU_Definitions")
                    {
                        break;
                    }
                }

                reader.ReadEndElement();
            }
        }

        /// <summary>
        /// From IXmlSerializable, converts an object into its XML representation.
        /// <para>You must explicitly override the WriteXml method in your implementation to customize the way your class is serialized.</para>
        /// </summary>
        /// <param name="writer">Represents a writer that provides fast, non-cached, forward-only way of generating streams or files containing XML data.</param>
        public override void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("ECU_Definitions");
            // Unnamed entries, such as the blank one, are not exported.
            foreach (EcuDefinition item in Defined.Where(it => it != null && it.Name != null))
            {
                writer.WriteStartElement("ECU");
                item.WriteXml(writer);
                writer.WriteEndElement();
            }

            writer.WriteEndElement();
        }

        /// <summary>
        /// Stores the available Obd requests and sets them on each defined ECU
        /// </summary>
        public void SetObdRequest(ObservableCollection<ObdRequestDefinition> availableObdRequest, bool setIsConfigured = false)
        {
            _availableObdRequestList = availableObdRequest;

            // Set to OBD list
            foreach (EcuDefinition item in Defined.Where(it => it != null))
            {
                // Each ECU resolves its stored request indexes against this list.
                item.SetObdRequest(availableObdRequest, setIsConfigured);
            }

            // Setting requests counts as loading, not editing, so the modified flag is cleared.
            IsModified = false;
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Takes data from the eeprom and attempts to generate a list of <seealso cref="EcuDefinition"/>
        /// </summary>
        /// <param name="eeprom">EEPROM data</param>
        /// <returns>List of items</returns>
        private ObservableCollection<EcuDefinition> CreateEcuList(Model.EepromDefinition eeprom)
        {
            ObservableCollection<EcuDefinition> tempDefined = new ObservableCollection<EcuDefinition>();

            // Add a 'blank' entry
            tempDefined.Add(new EcuDefinition());

            // Less means the firmware is older, Greater means the software is older. In both cases
            // only the blank entry is returned.
            ValueIs versionDifference = CheckStructureId(eeprom, StructureIdLocation, StructureId);

            if (versionDifference == ValueIs.Equal)
            {
                uint dataLocation = eeprom.LayoutStyle.EcuAddress;

                // Get a byte array that is the size of each structure
                byte[] tempData = new byte[Marshal.SizeOf(typeof(Model.EcuDefinition))];
                byte[] eepromData = StructureFunctions.StructureToByteArray(eeprom);

                for (int i = 0; i < eeprom.LayoutStyle.EcuNumber; i++)
                {
                    for (int j = 0; j < tempData.Length; j++)
                    {
                        // The buffer is reused for every record and fully overwritten each pass.
                        tempData[j] = eepromData[dataLocation++];
                    }

                    Model.EcuDefinition data = (Model.EcuDefinition)StructureFunctions.Create(tempData, typeof(Model.EcuDefinition));

                    EcuDefinition temp = new EcuDefinition();
                    temp.Name = data.Name.Data ?? string.Empty;
                    // Bit 31 of TxId alone decides the 29-bit flag. It is masked off both
                    // identifiers.
                    temp.Is29Bit = ((data.TxId & 0x80000000) == 0x80000000) ? true : false;
                    temp.TxId = data.TxId & 0x7FFFFFFF;
                    temp.RxId = data.RxId & 0x7FFFFFFF;
                    // Raw stored request values are kept here and resolved later by SetObdRequest.
                    temp.InitialObdWakeupRequest = data.WakeupRequest;
                    temp.InitialObdKeepAliveRequest = data.KeepAliveRequest;
                    temp.InitialObdCloseSessionRequest = data.CloseSession;
                    temp.PropertyChanged += (s, e) =>
                    {
                        IsModified = true;
                    };

                    tempDefined.Add(temp);
                }
            }
            else
            {
                string message = (versionDifference == ValueIs.Less ? GalviVan_JapanResources.FirmwareOutOfDate + Environment.NewLine + GalviVan_JapanResources.UpdateFirmware : GalviVan_JapanResources.SoftwareOutOfDate + Environment.NewLine + GalviVan_JapanResources.UpdateSoftware);
                Messenger.Default.Send(new InformationMessage(message, GalviVan_JapanResources.Information), "SlidingInformationMessage");
            }

            // Attached after loading, so filling the list does not mark it as modified.
            tempDefined.CollectionChanged += (s, e) =>
            {
                IsModified = true;
            };

            return tempDefined;
        }

        /// <summary>
        /// Generates a byte array from the channels specified
        /// <para>This is useful as the structure is not always the size of the amount of data within in it</para>
        /// </summary>
        private byte[] ReturnDataAsByteArray()
        {
            // Create a list to hold all the ECUs
            List<byte> tempDataList = new List<byte>(Defined.Count * Marshal.SizeOf(typeof(Model.EcuDefinition)));

            // Make sure we don't export empty/unused Ecus
            foreach (EcuDefinition data in Defined.Where(d => d.Name != null))
            {
                // The index is off by one due to the empty entry.
                // Load a ECU from the structure
                Model.EcuDefinition loopDefinition = default(Model.EcuDefinition);
                loopDefinition.Name.Data = data.Name ?? string.Empty;
                loopDefinition.TxId = data.TxId;
                loopDefinition.RxId = data.RxId;
                // -1 means no request. Otherwise the value is the request's position minus one, to
                // skip the blank first entry, with bit 15 set. For example, position 3 is stored
                // as 2 | 0x8000, which is 0x8002.
                loopDefinition.WakeupRequest = data.ObdWakeupRequest == null || data.ObdWakeupRequest.Name == null ? (short)-1 : (short)((_availableObdRequestList.IndexOf(data.ObdWakeupRequest) - 1) | 0x8000);
                loopDefinition.KeepAliveRequest = data.ObdKeepAliveRequest == null || data.ObdKeepAliveRequest.Name == null ? (short)-1 : (short)((_availableObdRequestList.IndexOf(data.ObdKeepAliveRequest) - 1) | 0x8000);
                loopDefinition.CloseSession = data.ObdCloseSessionRequest == null || data.ObdCloseSessionRequest.Name == null ? (short)-1 : (short)((_availableObdRequestList.IndexOf(data.ObdCloseSessionRequest) - 1) | 0x8000);

                // Is it a 29 bit ecu?
                if (data.Is29Bit)
                {
                    // A 29-bit ECU sets bit 31 on both identifiers, matching how TxId is read
                    // back.
                    loopDefinition.TxId |= 0x80000000;
                    loopDefinition.RxId |= 0x80000000;
                }

                // Pack the structure into a byte array
                byte[] tempData = StructureFunctions.StructureToByteArray(loopDefinition);

                // Add each item in the byte array to the list
                foreach (byte item in tempData)
                {
                    tempDataList.Add(item);
                }
            }

            // Return the list as a byte array
            byte[] finalArray = tempDataList.ToArray();

            return finalArray;
        }

        #endregion
    }
}
