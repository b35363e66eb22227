namespace Melmevo.VBox.Setup
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Xml;

    using Melmevo.Core;
    using static Melmevo.VBox.Setup.Model;

    /// <summary>
    /// <see cref="Users"/>
    /// </summary>
    /// <seealso cref="Melmevo.VBox.Setup.GalviVan" />
    public class Users : GalviVan
    {
        /// <summary>
        /// Stores the selected item.
        /// </summary>
        private UserDefinition selectedItem;

        /// <summary>
        /// Stores <see cref="Defined"/> values
        /// </summary>
        private ObservableCollection<UserDefinition> defined;

        /// <summary>
        /// Stores the backup for editing data
        /// </summary>
        private List<UserDefinition> _backup;

        /// <summary>
        /// Stores Max. length of a user name
        /// </summary>
        private const int maxUserNameLength = 50;

        /// <summary>
        /// Initializes a new instance of the <see cref="Users"/> class.
        /// </summary>
        /// <param name="eeprom">The eeprom object</param>
        internal Users(EepromDefinition eeprom)
        {
            this.Defined = this.CreateUsersList(eeprom);
            // The list builder raises CollectionChanged, which sets IsModified, so it is cleared
            // after loading from the device.
            this.IsModified = false;
        }

        #region Structure properties

        /// <summary>
        /// Gets Address location as per userxml structure
        /// </summary>
        public override int AddressLocation
        {
            get { return 0x1F8; }
        }

        /// <summary>
        /// Gets Number of users's
        /// </summary>
        public override int NumberLocation
        {
            get { return 0x1FC; }
        }

        /// <summary>
        /// Gets Structure Id location of user
        /// </summary>
        public override int StructureIdLocation
        {
            get { return 0x1FE; }
        }

        /// <summary>
        /// Gets Structure Id of user
        /// </summary>
        public override ushort StructureId
        {
            get { return 1; }
        }

        #endregion

        /// <summary>
        /// Gets the size of the user data
        /// </summary>
        public override int GetDataSize()
        {
            // The size depends on the current names, so it changes whenever Defined changes.
            return this.ReturnDataAsByteArray().Length;
        }

        /// <summary>
        /// Stores <see cref="Defined"/> values
        /// </summary>
        public ObservableCollection<UserDefinition> Defined
        {
            get
            {
                return defined ?? (defined = new ObservableCollection<UserDefinition>());
            }

            set
            {
                defined = value;
                this.RaisePropertyChanged(() => this.Defined);
            }
        }

        /// <summary>
        /// Stores the selected item.
        /// </summary>
        public UserDefinition SelectedItem
        {
            get
            {
                return this.selectedItem;
            }

            set
            {
                this.selectedItem = value;
                this.RaisePropertyChanged(() => this.SelectedItem);
            }
        }

        /// <summary>
        /// Gets Max. length of a user name
        /// </summary>
        public int MaxUserNameLength
        {
            get
            {
                return maxUserNameLength;
            }
        }

        private int _userLocation
        {
            get { return 0x112; }
        }

        /// <summary>
        /// To get the device structure size.
        /// </summary>
        /// <returns>Max. length of a user name</returns>
        public override int RequiredStructureSize()
        {
            return this.MaxUserNameLength;
        }

        /// <summary>
        /// Adds the address number and identifier data.
        /// </summary>
        /// <returns>Data values</returns>
        public override List<byte> AddAddressNumberAndIdData(List<byte> data, int index, ushort count)
        {
            // The stored operator byte is the list position minus one, because position 0 holds
            // the empty entry; 0xFF means no operator. Example: the third real name sits at
            // position 3 and is written as 2.
            data[_userLocation] = (this.SelectedItem == null || string.IsNullOrEmpty(this.SelectedItem.Name)) ? (byte)0xFF : (byte)(this.Defined.IndexOf(this.SelectedItem) - 1);
            return this.AddDefaultData(data, index, count);
        }

        /// <summary>
        /// To AddData firmware Structure
        /// </summary>
        /// <param name="data">Stores Data</param>
        /// <param name="index">Stores Index</param>
        /// <returns>Data in byte list</returns>
        public override List<byte> AddData(List<byte> data, ref int index)
        {
            // The header and the selected-operator byte are written before the name bytes, which
            // start at index and advance it.
            data = this.AddAddressNumberAndIdData(data, index, (ushort)this.Defined.Count);
            foreach (byte udata in this.ReturnDataAsByteArray())
            {
                data[index++] = udata;
            }

            return data;
        }

        /// <summary>
        /// Marks the beginning of an edit transaction.
        /// This is because we manually save the definitions out to the xml,
        /// and so we need to back-up the data before entering edit
        /// preview mode (as we cannot preview using save).
        /// </summary>
        public override void BeginEdit()
        {
            if (!this._IsEditing)
            {
                this._IsEditing = true;
                this._backup = new List<UserDefinition>();
                foreach (UserDefinition item in this.Defined)
                {
                    // Only references are copied; this restores the list membership on cancel, but
                    // edits to an existing item's Name are not undone.
                    this._backup.Add(item);
                }
            }
        }

        /// <summary>
        /// Marks the end of an edit transaction. Reverts back to the
        /// backed up data.
        /// </summary>
        public override void CancelEdit()
        {
            if (this._IsEditing)
            {
                // The backup replaces the contents of the same collection instance, so bindings to
                // Defined stay attached.
                this.Defined.Clear();
                foreach (UserDefinition item in this._backup)
                {
                    this.Defined.Add(item);
                }

                this._backup = null;
                this._IsEditing = false;
            }
        }

        /// <summary>
        /// Marks the end of an edit transaction.  Assumes that the user wants
        /// to keep any changes made, and so clears the back-up.
        /// </summary>
        public override void EndEdit()
        {
            if (this._IsEditing)
            {
                this._backup = null;
                this._IsEditing = false;
            }
        }

        /// <summary>
        /// Reads the XML file.
        /// </summary>
        /// <param name="reader">The reader.</param>
        public override void ReadXml(XmlReader reader)
        {
            this.Defined.Clear();

            // Add empty entry
            this.Defined.Add(new UserDefinition());

            // Read before the loop because the attribute sits on the current Operator_Definitions
            // element.
            string selectedUserName = reader.GetAttribute("CurrentOperator") ?? string.Empty;

            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    switch (reader.LocalName)
                    {
                        case "Operators":
                            while (reader.Read())
                            {
                                // Operators has only empty child elements, so the first end
                                // element reached is the close of Operators.
                                if (reader.NodeType == XmlNodeType.EndElement)
                                {
                                    break;
                                }

                                if (reader.NodeType == XmlNodeType.Element)
                                {
                                    UserDefinition definition = new UserDefinition();
                                    // Element names cannot contain spaces, so WriteXml stores them
                                    // as underscores and escapes what else a name cannot hold; both
                                    // are turned back here; a name that already held an underscore
                                    // comes back with a space.
                                    definition.Name = XmlConvert.DecodeName(reader.LocalName).Replace('_', ' ');
                                    this.Defined.Add(definition);
                                }
                            }

                            break;
                    }
                }

                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "Operator_Definitions")
                {
                    break;
                }
            }

            // Consumes the closing Operator_Definitions tag the loop stopped on.
            reader.ReadEndElement();

            // An operator name not in the list selects a new empty entry that is not in Defined.
            this.SelectedItem = this.Defined.FirstOrDefault(u => u.Name == selectedUserName) ?? new UserDefinition();
        }

        /// <summary>
        /// Writes to an XML file.
        /// </summary>
        /// <param name="writer">The writer.</param>
        public override void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("Operator_Definitions");

            writer.WriteAttributeString("CurrentOperator", this.SelectedItem != null ? this.SelectedItem.Name : null);
            writer.WriteStartElement("Operators");
            // Entries with a null or empty Name, including the empty entry at position 0, are not written.
            foreach (UserDefinition d in this.Defined.Where(it => it != null && !string.IsNullOrEmpty(it.Name)))
            {
                // Spaces become underscores because element names cannot contain spaces, and other
                // characters a name cannot hold (a leading digit, an apostrophe) are escaped.
                writer.WriteStartElement(XmlConvert.EncodeLocalName(d.Name.Replace(' ', '_')));
                writer.WriteEndElement();
            }

            writer.WriteEndElement();
            writer.WriteEndElement();
        }

        /// <summary>
        /// Creates the users list.
        /// </summary>
        /// <param name="eeprom">The eeprom.</param>
        /// <returns>The User Definition Collection.</returns>
        private ObservableCollection<UserDefinition> CreateUsersList(EepromDefinition eeprom)
        {
            ObservableCollection<UserDefinition> result = new ObservableCollection<UserDefinition>();
            result.Add(new UserDefinition());

            byte[] data = eeprom.StructureToByteArray();
            int selectedIndex = 0;
            // Names are read only when the device structure id matches; otherwise only the empty
            // entry is kept and a message says whether firmware or software needs updating.
            var versionCheck = CheckStructureId(eeprom, this.StructureIdLocation, this.StructureId);
            if (versionCheck == ValueIs.Relevant)
            {
                uint address = eeprom.LayoutStyle.OperatorListAddress;
                List<byte> line = new List<byte>(); 
                for (int counter = 0; counter < eeprom.LayoutStyle.OperatorListNumber; counter++)
                {
                    line.Clear();
                    // Each name is stored zero-terminated. The scan relies on a zero byte existing
                    // before the end of the data; a zero-length name consumes one byte and is
                    // skipped.
                    while (data[(int)address] != 0)
                    {
                        line.Add(data[address++]);
                    }

                    // Steps past the terminator so the next name starts on the following byte.
                    address++;
                    if (line.Count > 0)
                    {
                        result.Add(new UserDefinition { Name = line.ToArray().ByteArrayToString() ?? string.Empty });
                        selectedIndex++;
                    }
                }
            }
            else
            {
                string message = versionCheck == ValueIs.TooOld
                    ? Properties.GalviVan_JapanResources.FirmwareOutOfDate + Environment.NewLine + Properties.GalviVan_JapanResources.UpdateFirmware
                    : Properties.GalviVan_JapanResources.SoftwareOutOfDate + Environment.NewLine + Properties.GalviVan_JapanResources.UpdateSoftware;

                GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(new WPF.Utilities.InformationMessage(message, Properties.GalviVan_JapanResources.Information), "SlidingInformationMessage");
            }

            // The handler runs only when items are added, removed or moved, not when a name is
            // edited in place, so trimming and IsModified follow collection changes only.
            result.CollectionChanged += (s, e) =>
            {
                // Enforce string length
                foreach (UserDefinition ud in result.Where(ud => ud.Name != null))
                {
                    if (!string.IsNullOrEmpty(ud.Name))
                    {
                        // Names are cut to one character below the maximum, so a 50-character name
                        // becomes 49; the remaining byte is left for the zero terminator written
                        // by ReturnDataAsByteArray.
                        while (ud.Name.Length >= this.MaxUserNameLength)
                        {
                            ud.Name = ud.Name.Substring(0, this.MaxUserNameLength - 1);
                        }
                    }
                }

                this.IsModified = true;
            };

            // selectedIndex counts only non-empty names read from the device, so a stored index at
            // or beyond that count, including 0xFF, selects the empty entry.
            if (selectedIndex > data[_userLocation])
            {
                // The stored byte is zero-based over real names, so one is added to skip the empty
                // entry at position 0. A stored 2 selects position 3. The check above keeps this
                // inside the list; 0xFF is never below the count of names read, so it falls back
                // to the empty entry.
                this.SelectedItem = result[data[_userLocation] + 1]; // 0 is default empty element
            }
            else
            {
                this.SelectedItem = result[0]; // 0 is default empty element
            }

            return result;
        }

        /// <summary>
        /// Converting returned byte value into array
        /// </summary>
        /// <returns>Converts data as byte array.</returns>
        private byte[] ReturnDataAsByteArray()
        {
            List<byte> tempData = new List<byte>();
            foreach (UserDefinition d in this.Defined.Where(it => it != null && it.Name != null))
            {
                if (!string.IsNullOrWhiteSpace(d.Name))
                {
                    // Each name takes its length plus one byte, the extra byte being the
                    // terminator; "Ann" gives four bytes. Blank and whitespace-only names,
                    // including the leading empty entry, write nothing.
                    tempData.AddRange(d.Name.StringToByteArray((uint)(d.Name.Length + 1), true));
                }
            }

            return tempData.ToArray();
        }
    }
}
