using Melmevo.Core;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// Base for each block of records in the image. Each subclass supplies its header offsets and
    /// structure Id, and packs its own records.
    /// </summary>
    public abstract class GalviVan : Utilities.Win.BasePropertyChanged, IGalviVan, IEditableObject, IXmlSerializable
    {
        #region Public Properties

        /// <summary>
        /// Gets the address location in the eeprom byte array
        /// </summary>
        public abstract Int32 AddressLocation
        {
            get;
        }

        /// <summary>
        /// Gets the number location in the eeprom byte array
        /// </summary>
        public abstract Int32 NumberLocation
        {
            get;
        }

        /// <summary>
        /// Gets the current structure Id
        /// </summary>
        public abstract UInt16 StructureId
        {
            get;
        }

        /// <summary>
        /// Gets the structure Id location in the eeprom byte array
        /// </summary>
        public abstract Int32 StructureIdLocation
        {
            get;
        }
        #endregion

        #region Public Methods

        public abstract List<byte> AddAddressNumberAndIdData(List<byte> data, Int32 location, UInt16 count);

        /// <summary>
        /// Adds the data to the supplied data array
        /// </summary>
        /// <param name="data">Data for adding this data to</param>
        /// <param name="index">The index into the array</param>
        /// <returns>Array with data added</returns>
        public abstract List<byte> AddData(List<byte> data, ref int index);

        /// <summary>
        /// Prepares the eeprom for editing.
        /// </summary>
        public abstract void BeginEdit();

        /// <summary>
        /// Cancels the editing of the eeprom.
        /// </summary>
        public abstract void CancelEdit();

        /// <summary>
        /// Saves the current changes to the eeprom.
        /// </summary>
        public abstract void EndEdit();

        /// <summary>
        /// Returns the size of the data in bytes that {Add} will add.
        /// </summary>
        /// <returns>Size of the data in bytes</returns>
        public abstract int GetDataSize();

        /// <summary>
        /// From IXmlSerializable, generates an object from its XML representation.
        /// <para>You must explicitly override the ReadXml method in your implementation to customize the way your class is serialized.</para>
        /// </summary>
        /// <param name="reader">Provides stream-like access to XML documents.</param>
        public abstract void ReadXml(XmlReader reader);

        /// <summary>
        /// Returns the size the eeprom should be for this item. 
        /// </summary>
        /// <returns>Size of the item in the eeprom</returns>
        public abstract Int32 RequiredStructureSize();

        /// <summary>
        /// From IXmlSerializable, converts an object into its XML representation.
        /// <para>You must explicitly override the WriteXml method in your implementation to customize the way your class is serialized.</para>
        /// </summary>
        /// <param name="writer">Represents a writer that provides fast, non-cached, forward-only way of generating streams or files containing XML data.</param>
        public abstract void WriteXml(XmlWriter writer);
        #endregion

        #region Included From IXmlSerializable
        /// <summary>
        /// This method is reserved and should not be used. When implementing the IXmlSerializable interface, you should return null (Nothing in Visual Basic) from this method, and instead, if specifying a custom schema is required, apply the <see cref="XmlSchemaProviderAttribute"/> to the class.
        /// </summary>
        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }
        #endregion

        #region IEditableObject Interface
        /// <summary>
        /// True between BeginEdit and either EndEdit or CancelEdit. It stops nested calls from
        /// taking a new snapshot.
        /// </summary>
        protected Boolean _IsEditing
        {
            get;
            set;
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Set by subclasses on any change to their list or items, and cleared after loading.
        /// </summary>
        public Boolean IsModified
        {
            get;
            protected set;
        }
        #endregion

        #region Private and proteced methods
        protected virtual List<byte> AddDefaultData(List<byte> data, Int32 location, UInt16 count)
        {
            // count must be saved as count - 1
            if (count > 0)
            {
                --count;
            }

            // Add the message address
            Int32 index = AddressLocation;
            // Little-endian 4-byte address. For example, location 0x1234 is written as 34 12 00
            // 00.
            for (Int32 i = 0; i < 4; i++)
            {
                data[index++] = (byte)(location >> (i * 8));
            }

            //Add the message count
            index = NumberLocation;
            for (Int32 i = 0; i < 2; i++)
            {
                // Little-endian 2-byte count, with the low byte first.
                data[index++] = (byte)(count >> (i * 8));
            }

            // Add the structure Id
            index = StructureIdLocation;
            for (Int32 i = 0; i < 2; i++)
            {
                // Little-endian Id. The same order is read back by CheckStructureId.
                data[index++] = (byte)(StructureId >> (i * 8));
            }

            return data;
        }

        protected ValueIs CheckStructureId(Model.EepromDefinition eeprom, Int32 structureIdLocation, UInt16 requiredStructureId)
        {
            ValueIs result = ValueIs.Error;
            byte[] eepromBytes = StructureFunctions.StructureToByteArray(eeprom);
            if ((eepromBytes.Length + 1) > structureIdLocation)
            {
                // Little-endian: the high byte is at location + 1. Bytes 02 00 give 2.
                UInt16 val = (UInt16)eepromBytes[structureIdLocation + 1];
                val <<= 8;
                val |= (UInt16)eepromBytes[structureIdLocation];

                // Compared as floats with a small tolerance. The result is Less when the stored Id
                // is lower than the required one, and Error when the Id could not be read.
                result = Maths.Compare((float)val, (float)requiredStructureId, 1e-05);
            }

            return result;
        }
        #endregion
    }
}
