/*
 * Holds the values for one coastdown report entry (run count, start and end times, interval,
 * direction, notes, accuracy, end speed) and reads time and speed decimal places from the shared
 * format options.
 */
using System;
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.Maths;
using Melmevo.TestConditions;
using Melmevo.Utilities;
using Melmevo.VBOXTestSuite.PluginBase;
namespace Melmevo.VBOXTestSuite.CoastdownGTR15Test
{
    public class CoastDownCustomReportDataSet : ReportDataBase
    {
        /// <summary>
        /// The header goes to the base; nothing else is set here, so every property starts at
        /// false, zero or null.
        /// </summary>
        public CoastDownCustomReportDataSet(ReportHeaderBase header)
            : base(header)
        {
            
        }

        public bool IsSelected { get; set; }

        public int Runs { get; set; }

        public string StartTime { get; set; }

        public string EndTime { get; set; }

        public string IntervalCaption { get; set; }

        public double Interval { get; set; }

        public int Direction { get; set; }

        public string Notes { get; set; }

        public bool HasNotes { get; set; }

        public String Accuracy { get; set; }

        internal string BindingPropertyName { get; set; }

        public double EndSpeedInUserUnit { get; set; }

        /// <summary>
        /// Read from the FormatOptions singleton on every access, so later changes to those options
        /// apply here too.
        /// </summary>
        public int TimeDecimals
        {
            get { return ((GpsDataTypeOptions)FormatOptions.Instance.TimeAlwaysInSeconds).DecimalPlaces; }
        }

        public int SpeedDecimals
        {
            get { return ((GpsDataTypeOptions)FormatOptions.Instance.Speed).DecimalPlaces; }
        }
    }
}
