/*
 * Holds six radio configuration bytes, a three-byte module id then channel, system id and retry
 * count, loaded from an EEPROM definition and edited through properties that raise change notices.
 * AddData writes them at fixed offset 368 of an existing byte image, GetData returns them as a new
 * list, and WriteXml and ReadXml use matching attributes. BeginEdit snapshots the values so
 * CancelEdit can restore them, while EndEdit keeps the current ones.
 */
using System.Collections.Generic;
using System.Xml;
using Melmevo.Utilities;
using System;

namespace Melmevo.VBox.Setup
{
    public class RadioSettings : GalviVan
    {
        /// <summary>
        /// Copies the module id element by element, so this instance keeps its own array instead of
        /// sharing the definition's.
        /// </summary>
        internal RadioSettings(Model.EepromDefinition eeprom)
        {
            for (var i = 0; i < eeprom.ModuleId.Length; i++)
            {
                moduleId[i] = eeprom.ModuleId[i];
            }
            rfChannelNumber = eeprom.RfChannelNumber;
            systemId = eeprom.SystemId;
            radioRetryCount = eeprom.RadioRetryCount;
        }

        #region Variables

        /// <summary>
        /// Snapshot taken by BeginEdit and put back by CancelEdit.
        /// </summary>
        private byte[] _moduleId = new byte[3];
        private byte _rfChannelNumber;
        private byte _systemId;
        private byte _radioRetryCount;

        private byte[] moduleId = new byte[3];
        private byte rfChannelNumber;
        private byte systemId;
        private byte radioRetryCount;

        #endregion

        /// <summary>
        /// The getter hands out the live array, so writing into it changes the stored id without
        /// raising a change notice.
        /// </summary>
        public byte[] ModuleId
        {
            get { return moduleId; }
            set
            {
                // An array of any other length is ignored and the old id stays, but the change
                // notice is still raised.
                if (value.Length == moduleId.Length)
                {
                    for (var i = 0; i < moduleId.Length; i++)
                    {
                        moduleId[i] = value[i];
                    }
                }
                RaisePropertyChanged(nameof(ModuleId));
            }
        }

        public byte RfChannelNumber
        {
            get { return rfChannelNumber; }
            set
            {
                rfChannelNumber = value;
                RaisePropertyChanged(nameof(RfChannelNumber));
            }
        }

        public byte SystemId
        {
            get { return systemId; }
            set
            {
                systemId = value;
                RaisePropertyChanged(nameof(SystemId));
            }
        }

        public byte RadioRetryCount
        {
            get { return radioRetryCount; }
            set
            {
                radioRetryCount = value;
                RaisePropertyChanged(nameof(RadioRetryCount));
            }
        }

        #region Abstract Members Implementation

        /// <summary>
        /// These layout members all return 0; only AddressLocation gives a real offset.
        /// </summary>
        public override ushort StructureId
        {
            get
            {
                return 0;
            }
        }

        public override int StructureIdLocation
        {
            get
            {
                return 0;
            }
        }

        public override int NumberLocation
        {
            get
            {
                return 0;
            }
        }

        public override int AddressLocation
        {
            get
            {
                return 368;
            }
        }

        /// <summary>
        /// Returns the list unchanged, because this block adds no address, number or id header.
        /// </summary>
        public override List<byte> AddAddressNumberAndIdData(List<byte> data, int index, ushort count)
        {
            return data;
        }

        /// <summary>
        /// Overwrites six bytes starting at 368: module id at 368 to 370, then channel at 371,
        /// system id at 372 and retry count at 373. The list must already hold at least 374 bytes,
        /// and index is neither read nor advanced.
        /// </summary>
        public override List<byte> AddData(List<byte> data, ref int index)
        {
            var pos = AddressLocation;
            foreach (var module in moduleId)
                data[pos++] = module;
            data[pos++] = rfChannelNumber;
            data[pos++] = systemId;
            data[pos++] = radioRetryCount;
            return data;
        }

        public override void BeginEdit()
        {
            // The guard stops a second BeginEdit from overwriting the first snapshot.
            if (!_IsEditing)
            {
                _IsEditing = true;
                for (var i = 0; i < moduleId.Length; i++)
                {
                    _moduleId[i] = moduleId[i];
                }
                _rfChannelNumber = rfChannelNumber;
                _systemId = systemId;
                _radioRetryCount = radioRetryCount;
            }
        }

        public override void CancelEdit()
        {
            if (_IsEditing)
            {
                // Restores through the setters so each property raises its change notice; the flag
                // is cleared only after all four are back.
                ModuleId = _moduleId;
                RfChannelNumber = _rfChannelNumber;
                SystemId = _systemId;
                RadioRetryCount = _radioRetryCount;
                _IsEditing = false;
            }
        }

        public override void EndEdit()
        {
            if (_IsEditing)
            {
                _IsEditing = false;
            }
        }

        /// <summary>
        /// Same byte order as AddData, but in a fresh list with no offset.
        /// </summary>
        internal List<byte> GetData()
        {
            var p = new List<byte>();
            foreach (var module in moduleId)
                p.Add(module);
            p.Add(rfChannelNumber);
            p.Add(systemId);
            p.Add(radioRetryCount);
            return p;
        }

        public override int GetDataSize()
        {
            return 0;
        }

        public override void ReadXml(XmlReader reader)
        {
            reader.MoveToContent();
            // byte.Parse throws if an attribute is missing or outside 0 to 255, and a decoded id
            // that is not three bytes long is dropped by the setter.
            ModuleId = Convert.FromBase64String(reader.GetAttribute("ModuleId"));
            RfChannelNumber = byte.Parse(reader.GetAttribute("RfChannelNumber"));
            SystemId = byte.Parse(reader.GetAttribute("SystemId"));
            RadioRetryCount = byte.Parse(reader.GetAttribute("RadioRetryCount"));
        }

        public override int RequiredStructureSize()
        {
            return 0;
        }

        public override void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("RadioSettings");
            writer.WriteAttributeString("ModuleId", Convert.ToBase64String(moduleId));
            writer.WriteAttributeString("RfChannelNumber", rfChannelNumber.ToString());
            writer.WriteAttributeString("SystemId", systemId.ToString());
            writer.WriteAttributeString("RadioRetryCount", radioRetryCount.ToString());
            writer.WriteEndElement();
        }


        #endregion
    }
}
