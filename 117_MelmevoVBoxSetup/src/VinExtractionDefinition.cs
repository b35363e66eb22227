/*
 * Holds one slot's ECU and OBD request choice, identified by a 1-based slot number used only for
 * its display name. XML stores the two names, which SetEcu and SetObdRequest later match against
 * the available lists.
 */
using System;
using System.Collections.ObjectModel;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Melmevo.Utilities;
using static Melmevo.VBox.Setup.Model;
using Melmevo.Core;
using Melmevo.VBox.Setup;
using Melmevo.VBox.Setup.Properties;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// Vin Extraction information
    /// </summary>
    public class VinExtractionDefinition : BasePropertyChanged, ICloneable, IXmlSerializable
    {
        private EcuDefinition ecu;
        private ObdRequestDefinition obdRequest;

        internal VinExtractionDefinition(int index)
        {
            this.Index = index;
        }

        public EcuDefinition Ecu
        {
            get
            {
                return ecu;
            }
            set
            {
                this.ecu = value;
                RaisePropertyChanged("Ecu");
            }
        }

        public ObdRequestDefinition ObdRequest
        {
            get
            {
                return obdRequest;
            }
            set
            {
                this.obdRequest = value;
                RaisePropertyChanged("ObdRequest");
            }
        }

        /// <summary>
        /// Index is the 1-based slot number given by VinExtraction.
        /// </summary>
        [XmlIgnore]
        public string Name => String.Format(GalviVan_JapanResources.Slot, Index);

        [XmlIgnore]
        public bool IsValid => (this.ecu != null && !string.IsNullOrEmpty(this.ecu.Name)) || (this.obdRequest != null && !string.IsNullOrEmpty(this.obdRequest.Name));

        [XmlIgnore]
        private int Index { get; set; }

        /// <summary>
        /// Null until ReadXml runs, so before then SetEcu only matches an entry whose Name is null.
        /// </summary>
        [XmlIgnore]
        private string InitialEcu { get; set; }

        [XmlIgnore]
        private string InitialObdRequest { get; set; }

        public object Clone()
        {
            // The clone shares the same ECU and request objects and does not copy the stored
            // names.
            VinExtractionDefinition item = new VinExtractionDefinition(Index);
            item.ecu = this.Ecu;
            item.ObdRequest = this.ObdRequest;
            return item;
        }

        #region IXmlSerializable Members
        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            reader.MoveToContent();
            // A missing attribute stores null; the ECU itself is not set here.
            this.InitialEcu = reader.GetAttribute("Ecu");
            this.InitialObdRequest = reader.GetAttribute("ObdRequest");
            bool isEmptyElement = reader.IsEmptyElement;

            reader.ReadStartElement();
            if (!isEmptyElement)
            {
                reader.ReadEndElement();
            }
        }

        public void WriteXml(XmlWriter writer)
        {
            // An unset choice is written as an empty string, which on reading matches only an
            // entry with an empty Name.
            writer.WriteAttributeString("Ecu", this.Ecu != null ? this.Ecu.Name : string.Empty);
            writer.WriteAttributeString("ObdRequest", this.ObdRequest != null ? this.ObdRequest.Name : string.Empty);
        }
        #endregion

        internal void SetEcu(ObservableCollection<EcuDefinition> ecuList)
        {
            foreach (var ecu in ecuList)
            {
                // The first entry with an equal name wins; with no match the current ECU is left
                // unchanged.
                if (string.Equals(ecu.Name, this.InitialEcu))
                {
                    this.Ecu = ecu;
                    break;
                }
            }
        }

        internal void SetObdRequest(ObservableCollection<ObdRequestDefinition> obdRequestList)
        {
            foreach (var obdReq in obdRequestList)
            {
                if (string.Equals(obdReq.Name, this.InitialObdRequest))
                {
                    this.ObdRequest = obdReq;
                    break;
                }
            }
        }
    }
}
