/*
 * Builds the display strings for a coastdown report from the selected session in a coastdown test
 * view model, plus drag coefficients passed in by the caller. The constructor fixes the
 * coefficients, temperature and wind summaries once. Session fields, tyre data and calibration
 * values are instead read on every property get, so they track later changes to the session or the
 * calibration singleton. Public properties give unit-labelled strings, while the internal *Val
 * properties expose the raw coefficients to code in the same assembly.
 */
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.TestConditions;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
using System;
using System.Linq;

namespace Melmevo.VBOXTestSuite.CoastdownWLTPTest;

    public class CoastDownReportHeader : ReportHeaderBase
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
        /// vm must be a CoastdownWLTPTestViewModel whose selected grid session holds
        /// CoastdownWLTPSessionData and only CoastdownWLTPTestResult items; otherwise a cast throws
        /// InvalidCastException.
        /// </summary>
        public CoastDownReportHeader(MultipleRunsTestViewModel vm, Func<string> title, double temperatureVal, double amech, double bmech, double cmech, double caero, double ctot, double cd) : base(title)
        {
            aMech = amech;
            bMech = bmech;
            cMech = cmech;
            cAero = caero;
            cTot = ctot;
            cD = cd;
            // This is false when the setting object is absent or is not a CoastDownWLTPSettings.
            HasCalibration = (vm?.MySetting as CoastDownWLTPSettings)?.SkipWindSpeedCallibraion ?? false;
            var parent = (CoastdownWLTPTestViewModel)vm;
            session = (CoastdownWLTPSessionData)vm.SelectedGridSession.SessionData;
            // ToList forces Cast to check every result item now, during construction.
            var sessionResults = vm.SelectedGridSession.ResultItems.Cast<CoastdownWLTPTestResult>().ToList();
            temperature = $"{(TemperatureDegreeC)temperatureVal} {FormatOptions.Instance.Temperature.Units.LocalisedString()}";
            // This check guards the Max calls below, which throw on an empty sequence. With no
            // rows, the four wind strings stay null.
            if (parent.SelectedGridArea.Results.Count != 0)
            {
                double headWindTotal = 0, crossWindTotal = 0;
                int count = 0;
                foreach (var row in parent.SelectedGridArea.Results.Where(c => c.IsAggregateRow == false))
                {
                    // Each run's average is weighted by its sample count, so rows with averages 2
                    // and 5 over 10 and 30 samples give (20 + 150) / 40 = 4.25. A null average
                    // adds nothing to the total, but its samples still enter the divisor.
                    headWindTotal += (row.HeadWindSpeedAvg ?? 0) * row.SampleCount;
                    crossWindTotal += (row.CrossWindSpeedAvg ?? 0) * row.SampleCount;
                    count += row.SampleCount;
                }
                // If every row is an aggregate, count stays 0 and the double division gives NaN
                // rather than throwing.
                averageHeadWind = $"{(SpeedKilometresPerHour)(headWindTotal / count)} {FormatOptions.Instance.Speed.Units.LocalisedString()}";
                averageCrossWind = $"{(SpeedKilometresPerHour)(crossWindTotal/count)} {FormatOptions.Instance.Speed.Units.LocalisedString()}";
                // The maxima take in all rows, aggregate ones included, with a null maximum
                // counted as 0.
                maxHeadWind = $"{parent.SelectedGridArea.Results.Max(c => c.HeadWindSpeedMax ?? 0)} {FormatOptions.Instance.Speed.Units.LocalisedString()}";
                maxCrossWind = $"{parent.SelectedGridArea.Results.Max(c => c.CrossWindSpeedMax ?? 0)} {FormatOptions.Instance.Speed.Units.LocalisedString()}";
            }
        }

        public bool HasCalibration { get; set; }

        /// <summary>
        /// The '/' in the format is replaced by the current culture's date separator. An unset date
        /// gives an empty string.
        /// </summary>
        public string TestDate => session.TestDate.HasValue ? session.TestDate.Value.ToString("dd/MM/yyyy") : string.Empty;
        public string Comments => session.Comments;
        public string VehicleConfigNumber => session.VehicleConfigNumber;
        public string LicenceNumber => session.LicenceNumber;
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
        /// Each coefficient is read from the calibration singleton on every get and shown to six
        /// decimals.
        /// </summary>
        public string Theta0 => $"{((CoastdownWLTPWindSpeedAndDirectionCalibration)CoastdownWLTPWindSpeedAndDirectionCalibration.Instance).Theta0:0.000000}";
        public string Ka => $"{((CoastdownWLTPWindSpeedAndDirectionCalibration)CoastdownWLTPWindSpeedAndDirectionCalibration.Instance).Ka:0.000000}";
        public string Ky => $"{((CoastdownWLTPWindSpeedAndDirectionCalibration)CoastdownWLTPWindSpeedAndDirectionCalibration.Instance).Ky:0.000000}";
        public string Ku => $"{((CoastdownWLTPWindSpeedAndDirectionCalibration)CoastdownWLTPWindSpeedAndDirectionCalibration.Instance).Ku:0.000000}";
        public string Kr => $"{((CoastdownWLTPWindSpeedAndDirectionCalibration)CoastdownWLTPWindSpeedAndDirectionCalibration.Instance).Kr:0.000000}";

        /// <summary>
        /// Decimal places differ by coefficient: two for AMech, four for BMech and six for the
        /// rest. So 123.456 would show as 123.46 here.
        /// </summary>
        public string AMech => $"{aMech:0.00} {FormatOptions.Instance.Mass.Units.LocalisedString()}";
        internal double AMechVal => aMech;
        /// <summary>
        /// The slash is stripped from the speed unit label so the per-speed unit reads as one
        /// token; for example, a label km/h would give mass/kmh.
        /// </summary>
        public string BMech => $"{bMech:0.0000} {FormatOptions.Instance.Mass.Units.LocalisedString()}/{FormatOptions.Instance.Speed.Units.LocalisedString().Replace("/","")}";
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
