using System;
using System.Xml;
using System.Globalization;
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.Utilities;
using Melmevo.VBox.Setup;
using System.Xml.Serialization;
using System.Xml.Schema;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// Decorates an acceptance value with a tolerance ie. Value = 50mph +/-5mph
    /// </summary>
    public class ToleranceValue : BasePropertyChanged, ICloneable, IXmlSerializable
    {
        private double scale = 1;

        /// <summary>
        /// Default constructor provided for serialization
        /// </summary>
        internal ToleranceValue()
        {
        }

        /// <summary>
        /// Construct a ToleranceValue
        /// </summary>
        /// <param name="value">The value with no scaling applied</param>
        /// <param name="tolerance">The tolerance with no scaling applied</param>
        /// <param name="scale">The scaling factor to apply eg. if the value is being specified in Km/h, the scale might be 1.852 to present the value in the user units (knots)</param>
        internal ToleranceValue(double value, double tolerance, double scale=1)
        {
            rawValue = Maths.Round(value, Dp.ThreeDp);
            rawTolerance = Maths.Round(tolerance, Dp.ThreeDp);

            Scale = scale;
        }

        /// <summary>
        /// Gets or sets the Scale factor applied to raw Value and Tolerance
        /// Use this to scale eg. km/h to knots or metres to feet, by specifying a scale factor for conversion
        /// Change to a scale factor will raise the PropertyChanged event for both the Value and Tolerance properties
        /// </summary>
        public double Scale
        {
            get
            {
                return this.scale;
            }
            set
            {
                // A scale of zero is ignored, because the setters divide by Scale.
                if (value != 0)
                {
                    this.scale = value;
                    RaisePropertyChanged("Value");
                    RaisePropertyChanged("Tolerance");
                }
            }
        }

        /// <summary>
        /// Gets the value scaled by the scale factor
        /// </summary>
        public double Value
        {
            get
            {
                return Maths.Round(rawValue * Scale, Dp.ThreeDp);
            }
            set
            {
                // Input is divided back to raw units and kept at 4 dp. Output is rounded to 3 dp.
                // For example, with scale 1.852, entering 50 stores 26.9978 and reads back as
                // 49.999.
                rawValue = Maths.Round(value / Scale, Dp.FourDp);
                RaisePropertyChanged("Value");
            }
        }

        /// <summary>
        /// Gets or sets the tolerance scaled by the scale factor
        /// </summary>
        public double Tolerance
        {
            get
            {
                return Maths.Round(rawTolerance * Scale, Dp.ThreeDp);
            }
            set
            {
                rawTolerance = Maths.Round(value / Scale, Dp.FourDp);
                RaisePropertyChanged("Tolerance");
            }
        }

        internal double rawValue { get; private set; }

        internal double rawTolerance { get; private set; }

        /// <summary>
        /// Create a copy
        /// </summary>
        /// <returns></returns>
        public object Clone()
        {
            // The clone is built from the raw values, with the same scale applied.
            return new ToleranceValue(this.rawValue, this.rawTolerance, this.Scale);
        }

        public object Clone(SpeedUnit units)
        {
            return new ToleranceValue(GpsUnitsConverter.SpeedUserUnitsToKmh(Value, units), GpsUnitsConverter.SpeedUserUnitsToKmh(Tolerance, units), Scale);
        }

        #region IXmlSerializable Members

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            reader.MoveToContent();
            bool isEmptyElement = reader.IsEmptyElement;
            // Both attributes are required and parsed in the invariant culture, falling back to the
            // current culture. They are applied through the setters, so they are divided by the
            // scale in effect at read time.
            Value = ParseDouble(reader.GetAttribute("Value"));
            Tolerance = ParseDouble(reader.GetAttribute("Tolerance"));
            reader.ReadStartElement();
            if (!isEmptyElement)
            {
                reader.ReadEndElement();
            }
        }

        public void WriteXml(XmlWriter writer)
        {
            writer.WriteAttributeString("Value", Value.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("Tolerance", Tolerance.ToString(CultureInfo.InvariantCulture));
        }

        private static double ParseDouble(string text)
        {
            double result;
            if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out result))
            {
                return result;
            }
            return double.Parse(text);
        }
        #endregion
    }
}
