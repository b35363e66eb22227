using Melmevo.Core;
using Melmevo.DataSource;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml;
using System.Collections.ObjectModel;
using GalaSoft.MvvmLight.Messaging;
using Melmevo.WPF.Utilities;
using Melmevo.VBox.Setup.Properties;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// Broadcast CAN-signal definitions held in the memory image. Defined always begins with a
    /// blank entry, so the stored count and any index into the list are offset by one.
    /// </summary>
    public class BroadcastRequest : GalviVan
    {
        #region Private Fields

        /// <summary>
        /// Deep copies taken by BeginEdit so that CancelEdit can restore them. It is null whenever
        /// no edit is in progress.
        /// </summary>
        private List<BroadcastRequestDefinition> _backup;
        private ObservableCollection<BroadcastRequestDefinition> defined;
        private BroadcastRequestDefinition selectedItem;

        #endregion

        #region Constructors

        internal BroadcastRequest(Model.EepromDefinition eeprom)
        {
            Defined = CreateBroadcastRequestList(eeprom);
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
                // Byte offset in the image header of the 4-byte little-endian address where these
                // records start.
                return 480;
            }
        }

        /// <summary>
        /// Gets the number location in the eeprom byte array
        /// </summary>
        public override int NumberLocation
        {
            get
            {
                // Byte offset of the 2-byte record count. It sits right after the 4-byte address
                // at 480.
                return 484;
            }
        }

        /// <summary>
        /// Gets or sets the channel settings defined
        /// </summary>
        public ObservableCollection<BroadcastRequestDefinition> Defined
        {
            get
            {
                if (defined == null)
                {
                    defined = new ObservableCollection<BroadcastRequestDefinition>();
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
        /// Gets the structure Id location in the eeprom byte array
        /// </summary>
        public override int StructureIdLocation
        {
            get
            {
                // Byte offset of the 2-byte structure Id. It follows the count, so the header
                // spans 480 to 487.
                return 486;
            }
        }

        /// <summary>
        /// Gets the current structure Id
        /// </summary>
        public override ushort StructureId
        {
            get
            {
                // Must match the Id stored in the image, or the records are not read and an
                // out-of-date message is shown.
                return 1;
            }
        }

        /// <summary>
        /// Gets or sets the location in the eeprom byte array of the selected item
        /// </summary>
        public BroadcastRequestDefinition SelectedItem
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
            // Built from the same bytes AddData writes, so the two always agree. Only named
            // entries count.
            return ReturnDataAsByteArray().Length;
        }

        /// <summary>
        /// Returns the size the eeprom should be for this item. 
        /// </summary>
        /// <returns>Size of the item in the eeprom</returns>
        public override int RequiredStructureSize()
        {
            // Size of one packed record, as opposed to the total that GetDataSize returns.
            return Marshal.SizeOf(typeof(Model.BroadcastRequestDefinition));
        }

        /// <summary>
        /// Adds the address, count and structure Id data to the supplied byte array
        /// </summary>
        /// <param name="data">Data to add the address, count and structure Id data to</param>
        /// <param name="index">The index in data to start adding the data to</param>
        /// <returns>The supplied data with the added data</returns>
        public override List<byte> AddAddressNumberAndIdData(List<byte> data, int index, ushort count)
        {
            // The count passed in includes the blank first entry. AddDefaultData stores count - 1.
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
                // Records overwrite existing bytes in place, so data must already be long enough
                // from index onward. index ends just past the last record.
                data[index++] = item;
            }

            return data;
        }

        /// <summary>
        /// Prepares the eeprom for editing.
        /// </summary>
        public override void BeginEdit()
        {
            // A second BeginEdit keeps the first snapshot, so CancelEdit returns to the state
            // before the first call.
            if (_IsEditing == false)
            {
                _IsEditing = true;
                _backup = new List<BroadcastRequestDefinition>();
                foreach (BroadcastRequestDefinition item in Defined)
                {
                    _backup.Add((BroadcastRequestDefinition)item.Clone());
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
                // The rebuilt items are new objects, so handlers on the old items are lost and
                // each clone is hooked up again below.
                Defined.Clear();
                foreach (BroadcastRequestDefinition item in _backup)
                {
                    Defined.Add((BroadcastRequestDefinition)item.Clone());
                    // A change to any restored item marks the whole set as modified.
                    Defined[defined.Count - 1].PropertyChanged += (s, e) => IsModified = true;
                    Defined[defined.Count - 1].CanSignal.PropertyChanged += (s, e) => IsModified = true;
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
            // With no version given, the file is taken as 1.0.1. That is older than 1.1, so
            // Motorola-backward start bits are always converted.
            ReadXml(reader, new Version(1, 0, 1));
        }

        /// <summary>
        /// From IXmlSerializable, converts an object into its XML representation.
        /// <para>You must explicitly override the WriteXml method in your implementation to customize the way your class is serialized.</para>
        /// </summary>
        /// <param name="writer">Represents a writer that provides fast, non-cached, forward-only way of generating streams or files containing XML data.</param>
        public override void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("BroadcastRequest_Definitions");
            // Entries with no name, such as the blank first entry, are not exported.
            foreach (BroadcastRequestDefinition item in Defined.Where(it => it != null && it.Name != null))
            {
                writer.WriteStartElement("BroadcastRequest");
                item.WriteXml(writer);
                writer.WriteEndElement();
            }

            writer.WriteEndElement();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// From IXmlSerializable, generates an object from its XML representation.
        /// <para>You must explicitly override the ReadXml method in your implementation to customize the way your class is serialized.</para>
        /// </summary>
        /// <param name="reader">Provides stream-like access to XML documents.</param>
        public void ReadXml(XmlReader reader, Version version)
        {
            // Import replaces the whole list, but the blank first entry is put back so indexes
            // keep their offset of one.
            Defined.Clear();
            Defined.Add(new BroadcastRequestDefinition());

            BroadcastRequestDefinition def;
            // Read before ReadStartElement, because an empty element has no end tag to consume.
            bool isEmptyElement = reader.IsEmptyElement;

            reader.ReadStartElement();
            if (!isEmptyElement)
            {
                while (reader.MoveToContent() == XmlNodeType.Element)
                {
                    if (reader.LocalName == "BroadcastRequest")
                    {
                        def = new BroadcastRequestDefinition();
                        def.ReadXml(reader);

                        // Need to use the updated byte start rule
                        if (version.CompareTo(new Version(1, 1)) == -1)
                        {
                            if (def.CanSignal.ByteOrder == ByteOrder.MotorolaBackward)
                            {
                                // Change from Mot B to Mot F
                                int fwd = def.CanSignal.StartBit;
                                // Same conversion as when reading the image. It mirrors the byte
                                // within a 64-bit frame and keeps the bit within the byte. Start 3
                                // gives 56 - 0 + 3 = 59, and start 10 gives 56 - 16 + 10 = 50.
                                fwd = ((64 - 8) - ((fwd / 8) * 16));
                                fwd += def.CanSignal.StartBit;
                                def.CanSignal.StartBit = (byte)fwd;
                            }
                        }

                        Defined.Add(def);
                    }
                    else
                    {
                        reader.Skip();
                    }

                    // Stop reading once we've reached the end of the XmlNode.
                    if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "BroadcastRequest_Definitions")
                    {
                        break;
                    }
                }

                reader.ReadEndElement();
            }
        }

        /// <summary>
        /// Takes data from the eeprom and attempts to generate a list of <seealso cref="BroadcastRequestDefinition"/>
        /// </summary>
        /// <param name="eeprom">EEPROM data</param>
        /// <returns>List of items</returns>
        private ObservableCollection<BroadcastRequestDefinition> CreateBroadcastRequestList(Model.EepromDefinition eeprom)
        {
            ObservableCollection<BroadcastRequestDefinition> tempDefined = new ObservableCollection<BroadcastRequestDefinition>();

            // Add a 'blank' entry
            tempDefined.Add(new BroadcastRequestDefinition());

            // The stored Id is compared with StructureId. Less means the firmware is older,
            // Greater means this software is older. Either way the list keeps only the blank
            // entry.
            ValueIs versionDifference = CheckStructureId(eeprom, StructureIdLocation, StructureId);

            if (versionDifference == ValueIs.Equal)
            {
                // Records are read one after another, starting at this address, for
                // BroadcastNumber records.
                uint dataLocation = eeprom.LayoutStyle.BroadcastAddress;

                // Get a byte array that is the size of each structure
                byte[] tempData = new byte[Marshal.SizeOf(typeof(Model.BroadcastRequestDefinition))];
                // The whole image is converted once, outside the loop.
                byte[] eepromData = StructureFunctions.StructureToByteArray(eeprom);

                for (int i = 0; i < eeprom.LayoutStyle.BroadcastNumber; i++)
                {
                    for (int j = 0; j < tempData.Length; j++)
                    {
                        // tempData is reused for every record. Each pass overwrites every byte of
                        // it before Create reads it.
                        tempData[j] = eepromData[dataLocation++];
                    }

                    Model.BroadcastRequestDefinition data = (Model.BroadcastRequestDefinition)StructureFunctions.Create(tempData, typeof(Model.BroadcastRequestDefinition));
                    BroadcastRequestDefinition temp = new BroadcastRequestDefinition();
                    temp.Name = data.Name.Data ?? string.Empty;
                    // Bit 31 of RxId is the extended-frame flag, so it is masked off the
                    // identifier.
                    temp.CanSignal.Identifier = (int)data.RxId & int.MaxValue;
                    temp.CanSignal.IsExtended = ((data.RxId & 0x80000000) == 0x80000000) ? true : false;
                    // Flag 0x80 set means Motorola forward. Clear means backward, which is
                    // converted below so the signal is always held in forward numbering.
                    temp.CanSignal.ByteOrder = ((data.Flags & 0x80) == 0x80) ? ByteOrder.MotorolaForward : ByteOrder.MotorolaBackward;
                    byte start = data.StartBit;

                    // If backwards convert to forwards
                    if (temp.CanSignal.ByteOrder == ByteOrder.MotorolaBackward)
                    {
                        int fwd = start;
                        // Byte 0 maps to byte 7 and the bit within the byte is kept. For example,
                        // start 3 becomes 59 and start 10 becomes 50.
                        fwd = ((64 - 8) - ((fwd / 8) * 16));
                        fwd += start;
                        start = (byte)fwd;
                    }

                    temp.CanSignal.StartBit = start;
                    int len = data.BitLength;
                    // A stored length of 0 is read as 1, so a signal is never zero bits long.
                    temp.CanSignal.Length = (byte)(len > 0 ? len : 1);
                    temp.CanSignal.Scale = data.Scale;
                    temp.CanSignal.Offset = data.Offset;
                    // The format checks run in this order. If several flag bits are set, the last
                    // match wins, with Bool above UnsignedInt above SignedInt above Float. If none
                    // is set, the default format stays.
                    if ((data.Flags & 0x40) == 0x40)
                    {
                        temp.CanSignal.DataFormat = DataFormat.Float;
                    }

                    if ((data.Flags & 0x20) == 0x20)
                    {
                        temp.CanSignal.DataFormat = DataFormat.SignedInt;
                    }

                    if ((data.Flags & 0x10) == 0x10)
                    {
                        temp.CanSignal.DataFormat = DataFormat.UnsignedInt;
                    }

                    if ((data.Flags & 0x8) == 0x8)
                    {
                        temp.CanSignal.DataFormat = DataFormat.Boolean;
                    }

                    // Edits inside the signal and on the definition itself both mark the set as
                    // modified.
                    temp.CanSignal.PropertyChanged += (s, e) =>
                    {
                        IsModified = true;
                    };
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
                // Sent on the "SlidingInformationMessage" token. Only listeners registered with
                // that token receive it.
                Messenger.Default.Send(new InformationMessage(message, GalviVan_JapanResources.Information), "SlidingInformationMessage");
            }

            // Attached after the list is filled, so loading does not count as a change. The
            // constructor then clears IsModified.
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
            // Create a list to hold all the broadcast request definitions
            List<byte> tempDataList = new List<byte>(Defined.Count * Marshal.SizeOf(typeof(Model.BroadcastRequestDefinition)));

            // Make sure we don't export empty/unused commands
            foreach (BroadcastRequestDefinition data in Defined.Where(d => d.Name != null))
            {
                // Pack all the data into the structure
                Model.BroadcastRequestDefinition loopDefinition = default(Model.BroadcastRequestDefinition);
                // Unnamed entries are filtered out above. The blank first entry is skipped when
                // its Name is null.
                loopDefinition.Name.Data = data.Name ?? string.Empty;
                loopDefinition.RxId = (uint)data.CanSignal.Identifier;
                if (data.CanSignal.IsExtended == true)
                {
                    // Bit 31 carries the extended flag, the inverse of the mask used when reading.
                    loopDefinition.RxId |= 0x80000000;
                }

                loopDefinition.Scale = (float)data.CanSignal.Scale;
                loopDefinition.Offset = (float)data.CanSignal.Offset;
                loopDefinition.BitLength = data.CanSignal.Length;
                loopDefinition.Flags = 0;
                if (data.CanSignal.ByteOrder == ByteOrder.MotorolaForward)
                {
                    // These flag bits must match the bits tested in CreateBroadcastRequestList.
                    loopDefinition.Flags |= 0x80;
                }

                if (data.CanSignal.DataFormat == DataFormat.Float)
                {
                    loopDefinition.Flags |= 0x40;
                }

                if (data.CanSignal.DataFormat == DataFormat.SignedInt)
                {
                    loopDefinition.Flags |= 0x20;
                }

                if (data.CanSignal.DataFormat == DataFormat.UnsignedInt)
                {
                    loopDefinition.Flags |= 0x10;
                }

                if (data.CanSignal.DataFormat == DataFormat.Boolean)
                {
                    loopDefinition.Flags |= 0x08;
                }

                byte start = data.CanSignal.StartBit;
                if (data.CanSignal.ByteOrder == ByteOrder.MotorolaBackward)
                {
                    int fwd = start;
                    // The inverse of the read conversion. For start 59, (4 / 8) * 16 - 56 = -56,
                    // which gives 3. For start 50, 16 - 56 = -40, which gives 10. A negative
                    // offset casts to byte as 256 minus its size, and the byte addition wraps back
                    // to the right value.
                    fwd = ((63 - fwd) / 8) * 16;
                    fwd -= 56;
                    start += (byte)fwd;
                }

                loopDefinition.StartBit = start;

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
