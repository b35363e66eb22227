/*
 * Builds eight VIN extraction slots from an EEPROM image and writes them back as fixed-size
 * records starting at byte 16350. Each record holds an ECU index and an OBD request index into the
 * supplied lists, stored one lower than the list position. Property changes on slots and changes
 * to the collection set IsModified. XML reading only records names, which SetEcuList and
 * SetObdRequestList later resolve against the lists. BeginEdit, CancelEdit and EndEdit snapshot
 * and restore the slots through clones.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Collections.ObjectModel;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Melmevo.Core;
using Melmevo.Utilities;
using static Melmevo.VBox.Setup.Model;
using Melmevo.VBox.Setup;
using Melmevo.VBox.Setup.Properties;
using System.Runtime.InteropServices;

namespace Melmevo.VBox.Setup
{
    public class VinExtraction : GalviVan
    {
        private ObservableCollection<EcuDefinition> _availableEcuList;
        private ObservableCollection<ObdRequestDefinition> _availableObdRequest;
        /// <summary>
        /// Clones taken by BeginEdit; null whenever no edit is in progress.
        /// </summary>
        private List<VinExtractionDefinition> _backup;

        VinExtractionDefinition selectedItem;

        internal VinExtraction(EepromDefinition eeprom, ObservableCollection<EcuDefinition> availableEcu, ObservableCollection<ObdRequestDefinition> availableObdRequest)
        {
            _availableEcuList = availableEcu;
            _availableObdRequest = availableObdRequest;
            this.defined = CreateVinExtractionList(eeprom);
            selectedItem = this.defined[0];
            // Reset after building, so a freshly loaded setup counts as unchanged.
            IsModified = false;
        }

        /// <summary>
        /// The same offset is used by CreateVinExtractionList when reading and by AddData when
        /// writing, so both must agree.
        /// </summary>
        public override int AddressLocation => 16350;

        public override int NumberLocation => 0;
        public override int StructureIdLocation => 0;
        public override ushort StructureId => 0;

        [XmlIgnore]
        public VinExtractionDefinition[] Defined
        {
            get
            {
                if(defined == null)
                {
                    this.defined = new ObservableCollection<VinExtractionDefinition>();
                }

                // Each call returns a new array, but its elements are the live slot objects, so
                // changing an element changes the slot while replacing an array entry does not.
                return defined.ToArray();
            }
            set
            {
                // Arrays of any other length are ignored without an event; the new collection
                // carries none of the change handlers attached in CreateVinExtractionList.
                if (value.Length == 8)
                {
                    this.defined = new ObservableCollection<VinExtractionDefinition>(value);
                    RaisePropertyChanged("Defined");
                }
            }
        }
        private ObservableCollection<VinExtractionDefinition> defined;

        [XmlIgnore]
        public VinExtractionDefinition SelectedItem
        {
            get { return selectedItem; }
            set
            {
                selectedItem = value;
                RaisePropertyChanged("SelectedItem");
            }
        }

        public override int GetDataSize()
        {
            // The array is built in full just to measure it, so the size is the slot count times
            // the record size.
            return ReturnDataAsByteArray().Length;
        }

        public override int RequiredStructureSize()
        {
            return Marshal.SizeOf(typeof(VinEcuListDefinition));
        }

        /// <summary>
        /// No address, count or ID header is written for this block; the records sit at a fixed
        /// address.
        /// </summary>
        public override List<byte> AddAddressNumberAndIdData(List<byte> data, int index, ushort count)
        {
            return data;
        }

        public override List<byte> AddData(List<byte> data, ref int index)
        {
            var address = this.AddressLocation;
            // The index argument is neither used nor advanced, and data must already be at least
            // AddressLocation plus GetDataSize bytes long.
            foreach(var d in ReturnDataAsByteArray())
            {
                data[address++] = d;
            }
            return data;
        }

        public void SetEcuList(ObservableCollection<EcuDefinition> availableEcu)
        {
            this._availableEcuList = availableEcu;

            foreach (var vindef in defined.Where(it => it != null))
            {
                // Cleared first, so a slot whose stored name matches no entry ends up without an
                // ECU.
                vindef.Ecu = null;
                vindef.SetEcu(availableEcu);
            }
            IsModified = false;
        }

        public void SetObdRequestList(ObservableCollection<ObdRequestDefinition> availableObdRequest)
        {
            this._availableObdRequest = availableObdRequest;

            foreach (var vindef in defined.Where(it => it != null))
            {
                // Unlike SetEcuList, the current request is kept when no name matches.
                vindef.SetObdRequest(availableObdRequest);
            }
            IsModified = false;
        }

        #region IEditableObject
        public override void BeginEdit()
        {
            // A second BeginEdit during an edit is ignored, so the first snapshot is kept.
            if (!_IsEditing)
            {
                this._IsEditing = true;
                _backup = new List<VinExtractionDefinition>();
                // Every slot is backed up, so a cancel restores all eight entries.
                foreach (var item in defined.Where(it => it != null))
                {
                    _backup.Add((VinExtractionDefinition)item.Clone());
                }
            }
        }

        public override void CancelEdit()
        {
            if (_IsEditing)
            {
                defined.Clear();
                foreach (var item in _backup)
                {
                    defined.Add((VinExtractionDefinition)item.Clone());
                    // Each restored clone gets a fresh handler, since clones carry none; Clear and
                    // Add also raise CollectionChanged on the collection.
                    defined[defined.Count - 1].PropertyChanged += (s, e) => { IsModified = true; };
                }
                _backup = null;
                _IsEditing = false;
                RaisePropertyChanged("Defined");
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
        #endregion
        #region IXmlSerializable
        public override void ReadXml(XmlReader reader)
        {
            // Clearing raises PropertyChanged on each slot, setting IsModified; SetEcuList and
            // SetObdRequestList reset the flag once names are resolved.
            foreach (var it in Defined)
            {
                it.Ecu = null;
                it.ObdRequest = null;
            }
            bool isEmptyElement = reader.IsEmptyElement;

            reader.ReadStartElement();
            if (!isEmptyElement)
            {
                int index = 0;
                // Elements after the eighth VinExtraction, or with another name, are skipped.
                while (reader.MoveToContent() == XmlNodeType.Element)
                {
                    if (reader.LocalName == "VinExtraction" && index < Defined.Length)
                    {
                        // Defined is a copy, but the element is the live slot, so ReadXml stores
                        // the names on the real object.
                        Defined[index++].ReadXml(reader);
                    }
                    else
                    {
                        reader.Skip();
                    }

                    if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "VinExtraction_Definitions")
                    {
                        break;
                    }
                }
                reader.ReadEndElement();
            }
        }

        public override void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("VinExtraction_Definitions");
            foreach (var vinEx in defined)
            {
                writer.WriteStartElement("VinExtraction");
                vinEx.WriteXml(writer);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }
        #endregion

        private ObservableCollection<VinExtractionDefinition> CreateVinExtractionList(EepromDefinition eeprom)
        {
            ObservableCollection<VinExtractionDefinition> adcList = new ObservableCollection<VinExtractionDefinition>();

            byte[] data = new byte[RequiredStructureSize()];
            byte[] eepromData = StructureFunctions.StructureToByteArray(eeprom);

            // Slot i is read from AddressLocation plus i times the record size, the records lying
            // back to back.
            var j = (uint)AddressLocation;

            for (int i = 0; i < 8; i++)
            {
                for (int k = 0; k < data.Length; k++)
                {
                    data[k] = eepromData[j++];
                }

                VinEcuListDefinition def = (VinEcuListDefinition)StructureFunctions.Create(data, typeof(VinEcuListDefinition));

                var vinExtraction = new VinExtractionDefinition(i + 1);

                //Address the Available ECU index to work with the product offset
                if (this._availableEcuList.Count > def.Ecu + 1)
                {
                    vinExtraction.Ecu = this._availableEcuList[def.Ecu + 1];
                    // Clearing the top bit and adding one reverses the write: 0x8004 gives 4 plus
                    // 1, list index 5. An empty 0xffff gives 0x7fff plus 1, which as a short is
                    // -32768, so the check below rejects it.
                    var index = (short)((def.ObdRequest & ~0x8000) + 1);
                    // The request is only looked up when the ECU lookup above succeeded.
                    if (index >= 0 && this._availableObdRequest.Count > index)
                    {
                        vinExtraction.ObdRequest = this._availableObdRequest[index];
                    }
                }

                vinExtraction.PropertyChanged += (s, e) =>
                {
                    IsModified = true;
                };
                adcList.Add(vinExtraction);
            }
            adcList.CollectionChanged += (s, e) => { IsModified = true; };
            return adcList;
        }

        private byte[] ReturnDataAsByteArray()
        {
            List<byte> bytes = new List<byte>(this.defined.Count * Marshal.SizeOf(typeof(VinEcuListDefinition)));

           foreach (var item in defined)
            {
                VinEcuListDefinition ecuRecord = new VinEcuListDefinition();

                // Stored one lower than the list position, so the entry at position 3 is written
                // as 2; 255 marks an empty slot.
                ecuRecord.Ecu = item.Ecu != null && item.Ecu.Name != null ? (byte)(this._availableEcuList.IndexOf(item.Ecu) - 1) : (byte)(255);
                // Request positions are stored one lower with the top bit set, so position 5
                // becomes 0x8004; 0xffff marks an empty slot.
                ecuRecord.ObdRequest = item.ObdRequest != null && item.ObdRequest.Name != null ? (ushort)((this._availableObdRequest.IndexOf(item.ObdRequest) - 1) | 0x8000) : (ushort)0xffff;

                foreach (var b in StructureFunctions.StructureToByteArray(ecuRecord))
                {
                    bytes.Add(b);
                }
            }
            return bytes.ToArray();
        }
    }
}
