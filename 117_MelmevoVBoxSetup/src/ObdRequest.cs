/*
 * Keeps the list of OBD request definitions for a device setup and moves it between an EEPROM
 * image, XML and the byte block written to the device. The constructor decodes the EEPROM records
 * into ObdRequestDefinition items once its structure id check passes, and it puts a blank item in
 * slot 0 ahead of them. Edits to any item or to the list set IsModified through handlers attached
 * as items are added. WriteXml and ReadXml round-trip the named items. AddData and GetDataSize
 * re-encode Defined through ReturnDataAsByteArray on every call. BeginEdit, CancelEdit and EndEdit
 * keep a cloned backup so a whole edit session can be undone.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.InteropServices;

using System.Xml;

using GalaSoft.MvvmLight.Messaging;

using Melmevo.Core;
using Melmevo.DataSource;
using static Melmevo.VBox.Setup.Model;
using Melmevo.WPF.Utilities;

namespace Melmevo.VBox.Setup
{
    public class ObdRequest : GalviVan
    {
        /// <summary>
        /// ECU list used to turn a stored ECU index into an EcuDefinition and back; it is replaced
        /// by SetEcuList.
        /// </summary>
        private ObservableCollection<EcuDefinition> _availableEcuList;
        /// <summary>
        /// Clones of the named items taken by BeginEdit; null outside an edit session.
        /// </summary>
        private List<ObdRequestDefinition> _backup;
        private ObdRequestDefinition selectedItem;
        private ObservableCollection<ObdRequestDefinition> defined;

        internal ObdRequest(EepromDefinition eeprom, ObservableCollection<EcuDefinition> availableEcu)
        {
            _availableEcuList = availableEcu;
            // IsModified is cleared afterwards, so a freshly loaded list starts out unmodified.
            Defined = CreateObdRequestList(eeprom);
            IsModified = false;
        }

        public override int AddressLocation { get { return 472; } }

        public override int NumberLocation { get { return 476; } }

        public override int StructureIdLocation { get { return 478; } }

        /// <summary>
        /// StructureIdLocation and StructureId are the pair passed to CheckStructureId in
        /// CreateObdRequestList.
        /// </summary>
        public override ushort StructureId { get { return 2; } }

        public ObservableCollection<ObdRequestDefinition> Defined
        {
            get
            {
                // Created on first read, so Defined is never null even before the constructor
                // assigns it.
                return defined ?? (defined = new ObservableCollection<ObdRequestDefinition>());
            }
            set
            {
                defined = value;
                RaisePropertyChanged(nameof(Defined));
            }
        }

        public ObdRequestDefinition SelectedItem
        {
            get
            {
                return selectedItem;
            }
            set
            {
                selectedItem = value;
                RaisePropertyChanged(nameof(SelectedItem));
            }
        }

        public override int GetDataSize()
        {
            // Encodes the whole list each time just to measure it; the result is the marshalled
            // record size times the number of items with a non-null Name.
            return this.ReturnDataAsByteArray().Length;
        }

        public override int RequiredStructureSize()
        {
            // Size of one marshalled record; CreateObdRequestList copies exactly this many bytes
            // per record.
            return Marshal.SizeOf(typeof(Model.ObdRequestDefinition));
        }

        public override List<byte> AddAddressNumberAndIdData(List<byte> data, int index, ushort count)
        {
            return this.AddDefaultData(data, index, count);
        }

        public override List<byte> AddData(List<byte> data, ref int index)
        {
            // The count written to the header is Defined.Count, which includes slot 0. data must
            // already hold at least index plus the encoded length in bytes, because the loop below
            // overwrites by index and does not append. index is left just past the last byte
            // written.
            data = this.AddAddressNumberAndIdData(data, index, (ushort)this.Defined.Count);
            foreach (byte b in this.ReturnDataAsByteArray())
            {
                data[index++] = b;
            }

            return data;
        }

        /// <summary>
        /// Sets the available Ecu list
        /// </summary>
        /// <param name="availableEcu">Available ECU list</param>
        public void SetEcuList(ObservableCollection<EcuDefinition> availableEcu)
        {
            _availableEcuList = availableEcu;
            // Resolves each item's ECU from the name it read from XML. IsModified is reset after
            // the loop because SetEcu raises PropertyChanged, and the handlers attached in ReadXml
            // and CreateObdRequestList then set it.
            foreach (ObdRequestDefinition it in Defined.Where(it => it != null))
            {
                it.SetEcu(availableEcu);
            }

            IsModified = false;
        }

        public override void ReadXml(XmlReader reader)
        {
            // Clear and Add mark IsModified when Defined is still the collection built by
            // CreateObdRequestList, because that collection carries a CollectionChanged handler.
            Defined.Clear();
            Defined.Add(new ObdRequestDefinition());
            ObdRequestDefinition item;
            bool empty = reader.IsEmptyElement;
            reader.ReadStartElement(); // <ObdRequest_Definitions>
            if (!empty)
            {
                while (reader.MoveToContent() == XmlNodeType.Element)
                {
                    // Child elements with other names are skipped. ObdRequestDefinition.ReadXml
                    // advances the reader past a matching element.
                    if (reader.LocalName == "ObdRequest")
                    {
                        item = new ObdRequestDefinition();
                        item.ReadXml(reader);
                        // The handler is attached after item.ReadXml, so parsing the attributes
                        // does not mark the list as modified.
                        item.PropertyChanged += (s, e) => IsModified = true;
                        Defined.Add(item);
                    }
                    else
                    {
                        reader.Skip();
                    }

                    // Stops at the closing tag that WriteXml emits. The reader is then positioned
                    // for ReadEndElement below.
                    if (reader.NodeType == XmlNodeType.EndElement && reader.Name == nameof(ObdRequest) + "_Definitions")
                    {
                        break;
                    }
                }

                reader.ReadEndElement(); // </ObdRequest_Definitions>
            }
        }

        public override void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement(nameof(ObdRequest) + "_Definitions");
            // Items with a null Name are not written, and they are left out of the edit backup as
            // well.
            foreach (ObdRequestDefinition item in Defined.Where(it => it != null && it.Name != null))
            {
                writer.WriteStartElement("ObdRequest");
                item.WriteXml(writer);
                writer.WriteEndElement();
            }

            writer.WriteEndElement();
        }

        public override void BeginEdit()
        {
            if (!_IsEditing)
            {
                _IsEditing = true;
                _backup = new List<ObdRequestDefinition>();
                // Slot 0 and other unnamed items are left out. CancelEdit recreates slot 0 itself.
                foreach (ObdRequestDefinition item in Defined.Where(it => it != null && it.Name != null))
                {
                    _backup.Add((ObdRequestDefinition)item.Clone());
                }
            }
        }

        public override void CancelEdit()
        {
            if (_IsEditing)
            {
                // The blank slot 0 is put back first, so the restored list keeps its shape. The
                // collection handler that sets IsModified still fires on each Add.
                Defined.Clear();
                Defined.Add(new ObdRequestDefinition());
                foreach (ObdRequestDefinition item in _backup)
                {
                    // Each restore adds a clone, so _backup itself is never put into the live list
                    // and stays unchanged while edits continue.
                    Defined.Add((ObdRequestDefinition)item.Clone());
                    Defined[defined.Count - 1].PropertyChanged += (s, e) => IsModified = true;
                }

                _backup = null;
                _IsEditing = false;
            }
        }

        public override void EndEdit()
        {
            if (_IsEditing)
            {
                _backup = null;
                _IsEditing = false;
            }
        }

        /// <summary>
        /// Creates an observable collection of Obd requests from the given EEPROM definition
        /// </summary>
        /// <param name="eeprom">EEPROM definition</param>
        /// <returns><see cref="ObservableCollection{ObdRequestDefinition}"/></returns>
        private ObservableCollection<ObdRequestDefinition> CreateObdRequestList(EepromDefinition eeprom)
        {
            ObservableCollection<ObdRequestDefinition> ObdRequestList = new ObservableCollection<ObdRequestDefinition>();
            ObdRequestList.Add(new ObdRequestDefinition());
            
            // If the check fails, the method returns only the blank slot 0 and the user is
            // notified instead.
            ValueIs result = CheckStructureId(eeprom, StructureIdLocation, StructureId);
            if (result == ValueIs.Valid)
            {
                uint index = eeprom.LayoutStyle.ObdAddress;

                // Reusable buffer for one record. It is refilled with the next run of bytes from
                // the flattened EEPROM image, starting at ObdAddress and advancing index across
                // records.
                byte[] data = new byte[Marshal.SizeOf(typeof(Model.ObdRequestDefinition))];
                byte[] dataStore = StructureFunctions.StructureToByteArray(eeprom);

                for (int i = 0; i < eeprom.LayoutStyle.ObdNumber; i++)
                {
                    for (int j = 0; j < data.Length; j++)
                    {
                        data[j] = dataStore[index++];
                    }

                    var obdRequestDefinition = (Model.ObdRequestDefinition)StructureFunctions.Create(data, typeof(Model.ObdRequestDefinition));

                    var item = new ObdRequestDefinition();
                    if (obdRequestDefinition.Name.Data == null)
                    {
                        item.Name = string.Empty;
                    }
                    else
                    {
                        item.Name = obdRequestDefinition.Name.Data;
                    }

                    // A stored ECU index n maps to list entry n + 1. For example, index 2 needs at
                    // least 4 list entries and yields entry 3; otherwise Ecu stays null.
                    if (this._availableEcuList.Count > obdRequestDefinition.Ecu + 1)
                    {
                        item.Ecu = this._availableEcuList[obdRequestDefinition.Ecu + 1];
                    }

                    // Set before the payload copy: the setter clamps the value to 2..7, and the
                    // TxPayload getter then resizes to that length. Bytes beyond the stored array
                    // are left at the getter's defaults.
                    item.TxPayloadLength = obdRequestDefinition.TxPayloadLength;
                    for (int k = 0; k < item.TxPayload.Count; k++)
                    {
                        if (k < obdRequestDefinition.TxPayload.Length)
                        {
                            item.TxPayload[k] = obdRequestDefinition.TxPayload[k];
                        }
                    }

                    item.RequestPeriod = obdRequestDefinition.RequestPeriod;
                    item.RxStartBit = obdRequestDefinition.RxStartBit;
                    item.RxBitLength = obdRequestDefinition.RxBitLength;
                    // RxPayloadLength is set after RxStartBit and RxBitLength, and its setter may
                    // move them to fit. For example, start 40 and length 8 with payload 4 (32
                    // bits) move the start to 24.
                    item.RxPayloadLength = obdRequestDefinition.RxPayloadLength;
                    item.RxScale = obdRequestDefinition.RxScale;
                    item.RxOffset = obdRequestDefinition.RxOffset;

                    item.RxDataFormat = DataFormat.Default;
                    // Only exact flag values are recognised. A combined value such as 0x48 matches
                    // none of them and leaves Default.
                    if (obdRequestDefinition.Flags == 0x40)
                    {
                        item.RxDataFormat = DataFormat.Signed;
                    }

                    if (obdRequestDefinition.Flags == 0x20)
                    {
                        item.RxDataFormat = DataFormat.Double;
                    }

                    if (obdRequestDefinition.Flags == 0x10)
                    {
                        item.RxDataFormat = DataFormat.Single;
                    }

                    if (obdRequestDefinition.Flags == 0x8)
                    {
                        item.RxDataFormat = DataFormat.PseudoSigned;
                    }

                    item.PropertyChanged += (s, e) =>
                    {
                        IsModified = true;
                    };
                    ObdRequestList.Add(item);
                }
            }
            else
            {
                //Firmware or software too old
                string informationMessage = (result == ValueIs.Invalid) ?
                                       Properties.GalviVan_JapanResources.FirmwareOutOfDate + Environment.NewLine + Properties.GalviVan_JapanResources.UpdateFirmware :
                                       Properties.GalviVan_JapanResources.SoftwareOutOfDate + Environment.NewLine + Properties.GalviVan_JapanResources.UpdateSoftware;
                Messenger.Default.Send(new InformationMessage(informationMessage, Properties.GalviVan_JapanResources.Information), "SlidingInformationMessage");
            }

            // Attached only after the records are added, so loading does not mark the list as
            // modified.
            ObdRequestList.CollectionChanged += (s, e) =>
            {
                IsModified = true;
            };

            return ObdRequestList;
        }

        /// <summary>
        /// Return the Defined collection as byte array that can be written to the device
        /// </summary>
        /// <returns>Byte array containing the request data</returns>
        private byte[] ReturnDataAsByteArray()
        {
            // The capacity is only an estimate. Items without a Name are skipped below, so the
            // result can be shorter.
            List<byte> returnData = new List<byte>(Defined.Count * Marshal.SizeOf(typeof(Model.ObdRequestDefinition)));

            foreach (ObdRequestDefinition item in Defined.Where(d => d.Name != null))
            {
                Model.ObdRequestDefinition obdRequestDefinition = default(Model.ObdRequestDefinition);
                obdRequestDefinition.Name.Data = item.Name ?? string.Empty;
                // Inverse of the n + 1 mapping in CreateObdRequestList: list entry 3 is stored as
                // 2. A missing ECU or one with no name is stored as 0xFF.
                obdRequestDefinition.Ecu = (item.Ecu == null || item.Ecu.Name == null) ? (byte)0xFF : (byte)(_availableEcuList.IndexOf(item.Ecu) - 1);
                obdRequestDefinition.TxPayloadLength = item.TxPayloadLength;
                // Always seven bytes, whatever TxPayloadLength is. Positions past the item's
                // payload are padded with 0xFF, so [1,2,3] is stored as [1,2,3,FF,FF,FF,FF].
                obdRequestDefinition.TxPayload = new byte[7];
                for (int i = 0; i < obdRequestDefinition.TxPayload.Length; i++)
                {
                    obdRequestDefinition.TxPayload[i] = (i < item.TxPayload.Count) ? item.TxPayload[i] : (byte)0xFF;
                }

                obdRequestDefinition.RequestPeriod = item.RequestPeriod;
                obdRequestDefinition.RxStartBit = item.RxStartBit;
                obdRequestDefinition.RxBitLength = item.RxBitLength;
                obdRequestDefinition.RxPayloadLength = item.RxPayloadLength;
                // Scale and offset are narrowed to float for the device record, so precision
                // beyond float is lost.
                obdRequestDefinition.RxScale = (float)item.RxScale;
                obdRequestDefinition.RxOffset = (float)item.RxOffset;
                // Each format sets a single bit, matching the exact values decoded in
                // CreateObdRequestList. Default leaves Flags at 0.
                obdRequestDefinition.Flags = 0;
                if (item.RxDataFormat == DataFormat.Signed)
                {
                    obdRequestDefinition.Flags |= 64;
                }

                if (item.RxDataFormat == DataFormat.Double)
                {
                    obdRequestDefinition.Flags |= 32;
                }

                if (item.RxDataFormat == DataFormat.Single)
                {
                    obdRequestDefinition.Flags |= 16;
                }

                if (item.RxDataFormat == DataFormat.PseudoSigned)
                {
                    obdRequestDefinition.Flags |= 8;
                }

                foreach (byte b in (byte[])StructureFunctions.StructureToByteArray(obdRequestDefinition))
                {
                    returnData.Add(b);
                }
            }

            return returnData.ToArray();
        }
    }
}
