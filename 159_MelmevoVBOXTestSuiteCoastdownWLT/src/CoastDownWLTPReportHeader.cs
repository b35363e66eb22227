/*
 * Produces unit-labelled report strings for a coastdown test from the view model's selected
 * session and caller-supplied coefficients, without any calibration flag or wind calibration
 * values. Temperature, coefficients and the wind summaries are fixed in the constructor. The
 * session-backed properties read the stored session on each get. Internal *Val properties hand the
 * raw coefficient doubles to code in the same assembly.
 */
using System;
using System.Linq;
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.TestConditions;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;

namespace Melmevo.VBOXTestSuite.CoastdownWLTPTest;

    public class CoastDownWLTPReportHeader: ReportHeaderBase
    {
        private static readonly DistanceUnitConverter distanceConverter = new DistanceUnitConverter();
        private CoastdownWLTPSessionData session;
        private readonly string temperature;
        private readonly string maxHeadWind;
        private readonly string averageHeadWind;
        private readonly string maxCrossWind;
        private readonly string averageCrossWind;
        private readonly double aMech, bMech, cMech, cAero, cTot, cD;
        /// <summary>
        /// Throws InvalidCastException unless vm is a CoastdownWLTPTestViewModel, its selected
        /// session data is CoastdownWLTPSessionData and every result item is a
        /// CoastdownWLTPTestResult.
        /// </summary>
        public CoastDownWLTPReportHeader(MultipleRunsTestViewModel vm, Func<string> title, double temperatureVal, double amech, double bmech, double cmech, double caero, double ctot, double cd) : base(title)
        {
            aMech = amech;
            bMech = bmech;
            cMech = cmech;
            cAero = caero;
            cTot = ctot;
            cD = cd;
            var parent = (CoastdownWLTPTestViewModel)vm;
            session = (CoastdownWLTPSessionData)vm.SelectedGridSession.SessionData;
            var sessionResults = vm.SelectedGridSession.ResultItems.Cast<CoastdownWLTPTestResult>().ToList();
            temperature = $"{(TemperatureDegreeC)temperatureVal} {FormatOptions.Instance.Temperature.Units.LocalisedString()}";
            // With no result rows the wind strings remain null, and Max is never called on an
            // empty sequence.
            if (parent.SelectedGridArea.Results.Count != 0)
            {
                double headWindTotal = 0, crossWindTotal = 0;
                int count = 0;
                foreach (var row in parent.SelectedGridArea.Results.Where(c => c.IsAggregateRow == false))
                {
                    // This builds a sample-weighted mean: rows with averages 3 and 6 over 20 and
                    // 20 samples give (60 + 120) / 40 = 4.5. Null averages contribute 0 yet keep
                    // their samples in the divisor.
                    headWindTotal += (row.HeadWindSpeedAvg ?? 0) * row.SampleCount;
                    crossWindTotal += (row.CrossWindSpeedAvg ?? 0) * row.SampleCount;
                    count += row.SampleCount;
                }
                // A list holding only aggregate rows leaves count at 0, and the double division
                // then yields NaN.
                averageHeadWind = $"{(SpeedKilometresPerHour)(headWindTotal / count)} {FormatOptions.Instance.Speed.Units.LocalisedString()}";
                averageCrossWind = $"{(SpeedKilometresPerHour)(crossWindTotal/count)} {FormatOptions.Instance.Speed.Units.LocalisedString()}";
                // Unlike the averages, the maxima scan every row including aggregates, reading a
                // null maximum as 0.
                maxHeadWind = $"{parent.SelectedGridArea.Results.Max(c => c.HeadWindSpeedMax ?? 0)} {FormatOptions.Instance.Speed.Units.LocalisedString()}";
                maxCrossWind = $"{parent.SelectedGridArea.Results.Max(c => c.CrossWindSpeedMax ?? 0)} {FormatOptions.Instance.Speed.Units.LocalisedString()}";
            }
        }
        /// <summary>
        /// The '/' is written as the current culture's date separator. The result is an empty
        /// string when the session has no date.
        /// </summary>
        public string TestDate => session.TestDate.HasValue ? session.TestDate.Value.ToString("dd/MM/yyyy") : string.Empty;
        public string Comments => session.Comments;
        public string VehicleConfigNumber => session.VehicleConfigNumber;
        public string LicenceNumber => session.LicenceNumber;
        /// <summary>
        /// The converter is static and shared by all instances. The area's unit is the distance
        /// label with a squared sign appended.
        /// </summary>
        public string FrontalArea => $"{distanceConverter.Convert(session.FrontalArea, null, 2, null)} {FormatOptions.Instance.Distance.Units.LocalisedString()}²";
        public string RollingWeight => $"{(MassKilogram)session.RollingWeight} {FormatOptions.Instance.Mass.Units.LocalisedString()}";
        public string Temperature => temperature;
        public string AverageHeadWind => averageHeadWind;
        public string AverageCrossWind => averageCrossWind;
        public string MaxHeadWind => maxHeadWind;
        public string MaxCrossWind => maxCrossWind;
        public string AtmosphericPressure => $"{(PressurePsi)session.AtmosphericPressure} {FormatOptions.Instance.Pressure.Units.LocalisedString()}";
        public string FrontTyreSize => session.FrontTyreSize;
        public string FrontTyreManufacturer => session.FrontTyreManufacturer;
        public string FrontTyreName => session.FrontTyreName;
        public string FrontTyrePressure => session.FrontTyrePressure;
        public string BackTyreSize => session.BackTyreSize;
        public string BackTyreManufacturer => session.BackTyreManufacturer;
        public string BackTyreName => session.BackTyreName;
        public string BackTyrePressure => session.BackTyrePressure;

        /// <summary>
        /// Coefficient strings are built on each get with fixed precision: two decimals for AMech,
        /// four for BMech and six otherwise. Changes to the FormatOptions units therefore show up
        /// immediately.
        /// </summary>
        public string AMech => $"{aMech:0.00} {FormatOptions.Instance.Mass.Units.LocalisedString()}";
        internal double AMechVal => aMech;
        /// <summary>
        /// Removing '/' from the speed label keeps a single slash in the compound unit; for
        /// example, a label km/h gives mass/kmh.
        /// </summary>
        public string BMech => $"{bMech:0.0000} {FormatOptions.Instance.Mass.Units.LocalisedString()}/{FormatOptions.Instance.Speed.Units.LocalisedString().Replace("/", "")}";
        internal double BMechVal => bMech;
        public string CMech => $"{cMech:0.000000} {FormatOptions.Instance.Mass.Units.LocalisedString()}/{FormatOptions.Instance.Speed.Units.LocalisedString().Replace("/", "")}²";
        internal double CMechVal => cMech;
        public string CAero => $"{cAero:0.000000} {FormatOptions.Instance.Mass.Units.LocalisedString()}/{FormatOptions.Instance.Speed.Units.LocalisedString().Replace("/", "")}²";
        internal double CAeroVal => cAero;
        public string CTotal => $"{cTot:0.000000} {FormatOptions.Instance.Mass.Units.LocalisedString()}/{FormatOptions.Instance.Speed.Units.LocalisedString().Replace("/", "")}²";
        internal double CTotalVal => cTot;
        public string CD => $"{cD:0.000000}";
        internal double CDVal => cD;
    }
