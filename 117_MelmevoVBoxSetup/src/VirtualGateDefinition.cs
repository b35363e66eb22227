using System;
using System.Globalization;
using Melmevo.Core;
using Melmevo.DataSource;
using System.Xml;
using System.Xml.Serialization;
using static Melmevo.VBox.Setup.Model;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// Represents a virtual gate defined in the DataSource application
    /// </summary>
    public class VirtualGateDefinition : SplitPoint
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public VirtualGateDefinition()
        {
        }

        /// <summary>
        /// Copy constructor
        /// </summary>
        /// <param name="gate"></param>
        public VirtualGateDefinition(VirtualGateDefinition gate)
        {
            this.GateWidth = gate.GateWidth;
            this.Type = gate.Type;
            this.LatitudeMinutes = gate.LatitudeMinutes;
            this.LongitudeMinutes = gate.LongitudeMinutes;
            this.LatitudeMinutesMinus10 = gate.LatitudeMinutesMinus10;
            this.LongitudeMinutesMinus10 = gate.LongitudeMinutesMinus10;
        }

        /// <summary>
        /// Constructor with SplitPoint specified
        /// </summary>
        /// <param name="split"></param>
        /// <param name="gateWidth"></param>
        public VirtualGateDefinition(SplitPoint split, double gateWidth) : base(split)
        {
            this.GateWidth = gateWidth;
        }
        /// <summary>
        /// The width is held internally in metres. The default is 50 m, which is about 164 ft.
        /// </summary>
        private double gateWidthMetres = 50; // corresponds to 164 feet
       
        /// <summary>
        /// Gets or sets the gate width in the current distance units
        /// The width is stored in metres, rounded to 4dp
        /// </summary>
        [XmlAttribute("GateWidth")]
        public double GateWidth
        {
            get
            {
                // Despite its name, GateWidthInMetres returns the width in user units, rounded to
                // 2 dp.
                return this.GateWidthInMetres;
            }
            set
            {
                //Ensure value is always rounded to 4dp
                var roundedValue = Maths.Round(GpsUnitsConverter.DistanceUserUnitsToMetres(value, FormatOptions.Instance.Distance.Units), Dp.FourDp);
                // PropertyChanged is raised only when the stored metres actually change, so
                // re-entering the displayed value does not fire it again.
                if (Maths.Compare(this.gateWidthMetres, roundedValue, 1e-11) != 0)
                {
                    this.gateWidthMetres = roundedValue;                    
                    this.OnPropertyChanged("GateWidth", false);
                }
            }
        }

        [XmlIgnore]
        internal double GateWidthInMetres => Maths.Round(GpsUnitsConverter.DistanceMetresToUserUnits(this.gateWidthMetres, FormatOptions.Instance.Distance.Units), Dp.TwoDp);        

        #region IXmlSerializable Members
        /// <summary>
        /// Read from XmlReader
        /// </summary>
        /// <param name="reader"></param>
        public void ReadXml(XmlReader reader)
        {
            reader.MoveToContent();
            this.Type = (SplitType)Enum.Parse(typeof(SplitType), reader.GetAttribute("Type"));
            this.Name = reader.GetAttribute("Name");
            this.FileName = reader.GetAttribute("FileName");

            // The width is reset to 50 m, so a missing or unparsable GateWidthMetres does not keep
            // the previous gate's width.
            this.gateWidthMetres = 50;
            // TryParse and ToString both use the current culture, so a file written under one
            // decimal separator may not read back under another.
            if (double.TryParse(reader.GetAttribute("GateWidthMetres"), out double width))
            {
                this.gateWidthMetres = width;
            }

            this.OnPropertyChanged("GateWidth", false);
            bool isEmpty = reader.IsEmptyElement;
            reader.ReadStartElement();
            if (!isEmpty)
            {
                // The four coordinates are read in the fixed order that WriteXml writes them.
                // Element names are not checked.
                this.LongitudeMinutes = (LongitudeMinutes)ParseCoordinate(reader.ReadElementString());
                this.LongitudeMinutesMinus10 = (LongitudeMinutes)ParseCoordinate(reader.ReadElementString());
                this.LatitudeMinutes = (LatitudeMinutes)ParseCoordinate(reader.ReadElementString());
                this.LatitudeMinutesMinus10 = (LatitudeMinutes)ParseCoordinate(reader.ReadElementString());
                reader.ReadEndElement();
            }
            this.OnPropertyChanged("IsValid", false);
        }

        /// <summary>
        /// Parses a coordinate written with either a dot or a comma as the decimal separator
        /// </summary>
        /// <param name="text"></param>
        private static double ParseCoordinate(string text)
        {
            return double.Parse(text.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Write xml contents to provided XmlWriter
        /// </summary>
        /// <param name="writer"></param>
        public void WriteXml(XmlWriter writer)
        {
            writer.WriteAttributeString("Type", this.Type.ToString());
            writer.WriteAttributeString("Name", this.Name);
            if (!string.IsNullOrWhiteSpace(this.FileName))
            {
                writer.WriteAttributeString("FileName", this.FileName);
            }
            writer.WriteAttributeString("GateWidthMetres", this.gateWidthMetres.ToString());
            writer.WriteElementString("LongitudeMinutes", ((double)this.LongitudeMinutes).ToString());
            writer.WriteElementString("LongitudeMinutesMinus10", ((double)this.LongitudeMinutesMinus10).ToString());
            writer.WriteElementString("LatitudeMinutes", ((double)this.LatitudeMinutes).ToString());
            writer.WriteElementString("LatitudeMinutesMinus10", ((double)this.LatitudeMinutesMinus10).ToString());
        }
        #endregion

        #region Methods
        /// <summary>
        /// Set the ISplitDefinition interface to the specified split point
        /// </summary>
        /// <param name="split"></param>
        internal void SetSplitPoint(SplitPoint split)
        {
            this.LatitudeMinutes = split.LatitudeMinutes;
            this.LongitudeMinutes = split.LongitudeMinutes;
            this.LatitudeMinutesMinus10 = split.LatitudeMinutesMinus10;
            this.LongitudeMinutesMinus10 = split.LongitudeMinutesMinus10;
        }

        /// <summary>
        /// Set the Virtual gate width and ISplitDefinition interface to the specified virtual gate
        /// </summary>
        /// <param name="gate"></param>
        internal void SetSplitPoint(Model.VirtualGateDefinition gate)
        {
            // Radians are converted to minutes: degrees times 60. For example, 0.5 rad is about
            // 28.648° and about 1718.87'.
            this.LatitudeMinutes = (LatitudeMinutes)(Maths.RadianToDegree(gate.Point1.LatitudeRadians) * 60);
            this.LongitudeMinutes = (LongitudeMinutes)(Maths.RadianToDegree(gate.Point1.LongitudeRadians) * 60);
            this.LatitudeMinutesMinus10 = (LatitudeMinutes)(Maths.RadianToDegree(gate.Point2.LatitudeRadians) * 60);
            this.LongitudeMinutesMinus10 = (LongitudeMinutes)(Maths.RadianToDegree(gate.Point2.LongitudeRadians) * 60);
            // The width is copied in metres directly, which skips the user-unit conversion and
            // rounding done in the GateWidth setter.
            this.gateWidthMetres = gate.GateWidthMetres;
            this.OnPropertyChanged("GateWidth", false);
        }
        #endregion
    }
}
