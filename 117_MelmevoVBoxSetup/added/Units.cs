namespace Melmevo.VBox.Setup
{
    using System;
    using System.Configuration;
    using System.Xml;
    using Melmevo.DataSource;

    /// <summary>
    /// The units the module shows its settings in (speed, distance, tyre pressure). The choice is
    /// kept in the user's settings; the settings file of the module carries it in its "Units"
    /// section. Property changes are raised under the setting names, which the vehicle and test
    /// settings listen for to rescale their values.
    /// </summary>
    public class Units : ApplicationSettingsBase
    {
        [UserScopedSetting]
        [DefaultSettingValue("KilometresPerHour")]
        public SpeedUnit SpeedUnits
        {
            get { return (SpeedUnit)this["SpeedUnits"]; }
            set { this["SpeedUnits"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("Metres")]
        public DistanceUnit DistanceUnits
        {
            get { return (DistanceUnit)this["DistanceUnits"]; }
            set { this["DistanceUnits"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("Kpa")]
        public PressureUnit PressureUnits
        {
            get { return (PressureUnit)this["PressureUnits"]; }
            set { this["PressureUnits"] = value; }
        }

        /// <summary>
        /// True until the user's settings of this version have been saved once: settings of an
        /// earlier version are then still to be upgraded.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool UpgradeRequired
        {
            get { return (bool)this["UpgradeRequired"]; }
            set { this["UpgradeRequired"] = value; }
        }

        /// <summary>
        /// Reads the "Units" section of a settings file: one attribute per unit, by name.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            reader.MoveToContent();
            string value = reader.GetAttribute("Speed");
            if (!string.IsNullOrEmpty(value))
            {
                this.SpeedUnits = (SpeedUnit)Enum.Parse(typeof(SpeedUnit), value);
            }

            value = reader.GetAttribute("Distance");
            if (!string.IsNullOrEmpty(value))
            {
                this.DistanceUnits = (DistanceUnit)Enum.Parse(typeof(DistanceUnit), value);
            }

            value = reader.GetAttribute("Pressure");
            if (!string.IsNullOrEmpty(value))
            {
                this.PressureUnits = (PressureUnit)Enum.Parse(typeof(PressureUnit), value);
            }

            // The section has no content; an end tag written for it is read past.
            bool isEmpty = reader.IsEmptyElement;
            reader.ReadStartElement();
            if (!isEmpty)
            {
                reader.ReadEndElement();
            }
        }

        /// <summary>
        /// Writes the "Units" section of a settings file.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("Units");
            writer.WriteAttributeString("Speed", this.SpeedUnits.ToString());
            writer.WriteAttributeString("Distance", this.DistanceUnits.ToString());
            writer.WriteAttributeString("Pressure", this.PressureUnits.ToString());
            writer.WriteEndElement();
        }
    }
}
