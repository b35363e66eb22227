/*
 * Turns a raw EEPROM byte image into text for display. The constructor asks
 * EEPROM.GetEepromDefinition for a layout object for the unit type and hands it to the matching
 * Initialise overload, one for VBox3 and one for VBox4 definitions. Any other result leaves every
 * property null. Both overloads take the same steps: the serial number and logger settings strings
 * are kept as given, the dual antenna and IMU integration strings are reflowed by FormatString,
 * and the GNSS settings text is split into caption/value rows by PopulateGNSSData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Melmevo.FileRoutines;
using Melmevo.VBox.Setup;
using Melmevo.Utilities;

using VBox3 = Melmevo.VBox.Setup.Eeprom.VBox3iv3;
using VBox4 = Melmevo.VBox.Setup.Eeprom.VBox4;

namespace Melmevo.SessionManager
{
    /// <summary>
    /// Encapsulates the access to EEPROM data stored in EEPROM
    /// </summary>
    public class EEPROMData
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="eepromBytes"></param>
        /// <param name="unitType"></param>
        public EEPROMData(byte[] eepromBytes, byte unitType)
        {
            object eeprom = EEPROM.GetEepromDefinition(eepromBytes, unitType);
            // The return after this branch keeps a VBox3 definition from also being tested against
            // the VBox4 type.
            if (eeprom is VBox3.EepromDefinition defVBox3i)
            {
                Initialise(defVBox3i);
                return;
            }
            if (eeprom is VBox4.EepromDefinition defVBox4)
            {
                Initialise(defVBox4);
            }
        }

        private void Initialise(VBox3.EepromDefinition defenition)
        {

            this.SerialNumber = defenition.SerialNumber.ToString();
            this.LoggerSettings = defenition.LoggerSettings.ToString();
            this.DualAntennaConfig = this.FormatString(defenition.DantConfig.ToString());
            // The IMU integration text depends on the EEPROM layout, which is passed to the
            // formatter as a ushort.
            this.ImuIntegrationSettings = this.FormatString(defenition.ImuIntegrationSettings.ToString((ushort)defenition.EepromLayout));
            // GNSS settings are not kept as one string. They are parsed into rows, so GnssSettings
            // stays null unless one of the Initialise overloads ran.
            this.PopulateGNSSData(defenition.GnssSettings.ToString());
        }

        private void Initialise(VBox4.EepromDefinition defenition)
        {

            this.SerialNumber = defenition.SerialNumber.ToString();
            this.LoggerSettings = defenition.LoggerSettings.ToString();
            this.DualAntennaConfig = this.FormatString(defenition.DantConfig.ToString());
            this.ImuIntegrationSettings = this.FormatString(defenition.ImuIntegrationSettings.ToString((ushort)defenition.EepromLayout));
            this.PopulateGNSSData(defenition.GnssSettings.ToString());
        }

        /// <summary>
        /// Serial number
        /// </summary>
        public string SerialNumber { get; private set; }

        /// <summary>
        /// Logger Settings
        /// </summary>
        public string LoggerSettings { get; private set; }

        /// <summary>
        /// Dual antenna config
        /// </summary>
        public string DualAntennaConfig { get; private set; }

        /// <summary>
        /// Imu Integration Settings
        /// </summary>
        public string ImuIntegrationSettings { get; private set; }

        /// <summary>
        /// GNSS Settings key value pairs only,
        /// As key value pairs have spaces between them string and so One single row cant handle it.
        /// SO we need to read it and set and parse it accordingly.
        /// </summary>
        public List<CaptionAndData> GnssSettings { get; set; }


        private void PopulateGNSSData(string gnssdata)
        {
            List<CaptionAndData> data = new List<CaptionAndData>();
            // Only CRLF separates entries, and empty lines are dropped. Text separated by a bare
            // newline stays in one entry.
            string[] cap_NValues = gnssdata.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var cap_nVal in cap_NValues)
            {
                // A line must split into exactly two parts, so it needs exactly one colon. For
                // example, "Mode : RTK" gives Caption "Mode" and Value "RTK", while a line with no
                // colon or with two colons adds no row.
                var seg = cap_nVal.Split(':');
                if (seg.Length == 2)
                {
                    data.Add(new CaptionAndData() { Caption = seg[0].Trim(), Value = seg[1].Trim() });
                }
            }
            // The list is assigned even when no line matched, so GnssSettings is then an empty
            // list rather than null.
            this.GnssSettings = data;
        }

        private string FormatString(string inputString)
        {
            // The input is broken on both commas and CRLF. Each piece that holds a colon becomes a
            // caption line followed by its value indented two spaces. For example, "A: 1, B, C: 2"
            // becomes "A:", "  1", "  B", "C:", "  2".
            string[] splitstr = inputString.Split(new string[] { ",", "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            string cnf = string.Empty;
            // Once a piece with a colon has been seen, this flag stays set, so later pieces
            // without a colon are indented. Pieces before the first colon are not indented.
            bool indent = false;
            splitstr.ForEach(s =>
                                    {
                                        if (s.Contains(":"))
                                        {
                                            // Only the text before the first colon and the text
                                            // between the first and second colon are written out.
                                            string[] Objects = s.Split(':');
                                            cnf = cnf + Objects[0].Trim() + ":" + "\r\n";
                                            cnf = cnf + "  " + Objects[1].Trim() + "\r\n";
                                            indent = true;
                                        }
                                        else
                                            cnf = cnf + (indent ? "  " : "") + s.Trim() + "\r\n";
                                    }
            );

            // The last CRLF is removed so the result does not end in a blank line. Empty input
            // returns an empty string.
            if (cnf.EndsWith("\r\n"))
            {
                cnf = cnf.Substring(0, cnf.Length - 2);
            }
            return cnf;
        }
    }


    /// <summary>
    /// Caption and value pair.
    /// </summary>
    public class CaptionAndData
    {
        /// <summary>
        /// Caption
        /// </summary>
        public string Caption { get; set; }

        /// <summary>
        /// Value
        /// </summary>
        public string Value { get; set; }

        /// <summary>
        /// Default Constructor.
        /// </summary>
        public CaptionAndData()
        {

        }
    }
}
