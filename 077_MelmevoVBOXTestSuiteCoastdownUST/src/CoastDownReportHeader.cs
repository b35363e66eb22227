/*
 * Builds the header data for a coastdown report. The constructor stores the six drag coefficients
 * it is given, takes the session details from the view model's selected grid session, formats the
 * temperature once, and derives wind statistics from the results of the selected grid area. Most
 * public properties return a value followed by the unit label from FormatOptions, ready to print.
 * The internal properties ending in Val return the raw coefficient doubles. The session-backed
 * getters read the stored session object on each get, while the temperature and wind strings are
 * fixed when the header is built.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;


namespace Melmevo.VBOXTestSuite.CoastdownUSTest
{
    /// <summary>
    /// CustomReport
    /// </summary>
    /// 
    //If you are deriving from ReportHeader class, then 
    //you shouldnt need to override ReoportTitle, FirstPageHeaderReasource,summarysection properties
    //as they depend on the Test and the header derived class object is created inside the test.
    public class CoastDownReportHeader : ReportHeaderBase
    {
        #region <<<<<<<<<  Private Fields  >>>>>>>>>
        /// <summary>
        /// Session data of the grid session that was selected when the header was built; every
        /// session-backed getter below reads from this object.
        /// </summary>
        private CoastdownSessionData session;

        /// <summary>
        /// The temperature
        /// </summary>
        private string temperature;


        /// <summary>
        /// Formatted wind strings, set only when the selected grid area has results; otherwise they
        /// stay null, and so do the matching properties.
        /// </summary>
        private string maxHeadWind, averageHeadWind, maxCrossWind, averageCrossWind;
        #endregion

        /// <summary>
        /// One converter shared by every header instance and used only by FrontalArea.
        /// </summary>
        private static DistanceUnitConverter distanceConverter = new DistanceUnitConverter();
        /// <summary>
        /// The coefficients are stored exactly as passed, so the caller must supply values that are
        /// already computed. The wind statistics read SelectedGridArea through vm cast to
        /// CoastdownUSTestViewModel.
        /// </summary>
        public CoastDownReportHeader(MultipleRunsTestViewModel vm, Func<string> title, double temperatureVal, double amech, double bmech, double cmech, double caero, double ctot, double cd)
            : base(title)
        {
            aMech = amech;
            bMech = bmech;
            cMech = cmech;
            cAero = caero;
            cTot = ctot;
            cD = cd;
            CoastdownUSTestViewModel model = vm as CoastdownUSTestViewModel;
            session = vm.SelectedGridSession.SessionData as CoastdownSessionData;
            List<CoastDownTestResult> runNos = vm.SelectedGridSession.ResultItems.Cast<CoastDownTestResult>().ToList();
            // Formatted once here, so this string does not follow later changes to the unit
            // settings, unlike the getters that format on each call.
            temperature = ((TemperatureDegreeC)temperatureVal).ToString() + " " + FormatOptions.Instance.Temperature.Units.LocalisedString();

            // With no results, the four wind fields are left unset.
            if (model.SelectedGridArea.Results.Count > 0)
            {
                double totalHeadWind = 0, totalCrossWind = 0;
                int sampleCount = 0;
                // Aggregate rows are skipped so that each sample counts once in the weighted
                // average. A run with no head or cross wind average adds zero to the total but
                // still adds its samples to the divisor.
                foreach (CoastDownTestResult result in model.SelectedGridArea.Results.Where(c => c.IsAggregateRow == false))
                {
                    // Example: head wind averages of 10 over 100 samples and 20 over 300 samples
                    // give (1000 + 6000) / 400 = 17.5, not the plain mean of 15.
                    totalHeadWind += (double)(result.HeadWindSpeedAvg ?? 0) * result.SampleCount;
                    totalCrossWind += (double)(result.CrossWindSpeedAvg ?? 0) * result.SampleCount;
                    sampleCount += result.SampleCount;
                }
                // Both averages divide by the same total sample count and are formatted through
                // the SpeedKilometresPerHour type, followed by the user's speed unit label.
                averageHeadWind = ((SpeedKilometresPerHour)(totalHeadWind / sampleCount)).ToString() + " " + FormatOptions.Instance.Speed.Units.LocalisedString();
                averageCrossWind = ((SpeedKilometresPerHour)(totalCrossWind / sampleCount)).ToString() + " " + FormatOptions.Instance.Speed.Units.LocalisedString();
                // The maxima include every result row, aggregate rows too, and count a missing
                // maximum as 0. They are printed with the number's plain ToString, not through the
                // speed unit type used for the averages.
                maxHeadWind = model.SelectedGridArea.Results.Max(c => c.HeadWindSpeedMax ?? 0).ToString() + " " + FormatOptions.Instance.Speed.Units.LocalisedString();
                maxCrossWind = model.SelectedGridArea.Results.Max(c => c.CrossWindSpeedMax ?? 0).ToString() + " " + FormatOptions.Instance.Speed.Units.LocalisedString();
            }
        }

        /// <summary>
        /// Gets the test date.
        /// </summary>
        /// <value></value>
        public string TestDate
        {
            [DebuggerStepThrough]
            get
            {
                // A missing test date gives an empty string rather than a placeholder.
                if (session.TestDate.HasValue == false)
                {
                    return string.Empty;
                }
                DateTime testDate = session.TestDate.Value;
                // In a custom format string the slash stands for the current culture's date
                // separator, so the separator printed depends on the culture.
                return testDate.ToString("dd/MM/yyyy");
            }
        }

        /// <summary>
        /// Gets the comments.
        /// </summary>
        /// <value></value>
        public string Comments
        {
            [DebuggerStepThrough]
            get
            {
                return session.Comments;
            }
        }

        /// <summary>
        /// Gets the VehicleConfigNumber.
        /// </summary>
        /// <value></value>
        public string VehicleConfigNumber
        {
            [DebuggerStepThrough]
            get
            {
                return session.VehicleConfigNumber;
            }
        }

        /// <summary>
        /// Gets the licence number.
        /// </summary>
        /// <value></value>
        public string LicenceNumber
        {
            [DebuggerStepThrough]
            get
            {
                return session.LicenceNumber;
            }
        }





        /// <summary>
        /// Gets the frontal area.
        /// </summary>
        /// <value></value>
        public string FrontalArea
        {
            [DebuggerStepThrough]
            get
            {
                // Formatted by the shared distance converter and followed by the distance unit
                // label and a squared sign, to show an area.
                return distanceConverter.Convert(session.FrontalArea, null, 2, null) + " " + FormatOptions.Instance.Distance.Units.LocalisedString() + "²";
            }
        }

        /// <summary>
        /// Gets the rolling weight.
        /// </summary>
        /// <value></value>
        public string RollingWeight
        {
            [DebuggerStepThrough]
            get
            {
                // Wrapped in the MassKilogram type for formatting and followed by the user's mass
                // unit label.
                return ((MassKilogram)session.RollingWeight).ToString() + " " + FormatOptions.Instance.Mass.Units.LocalisedString();
            }
        }



        /// <summary>
        /// Gets the temperature.
        /// </summary>
        /// <value></value>
        public string Temperature
        {
            [DebuggerStepThrough]
            get
            {
                return temperature;
            }
        }

        /// <summary>
        /// The four wind properties return the strings built in the constructor, not values
        /// recalculated from the current results.
        /// </summary>
        public string AverageHeadWind
        {
            [DebuggerStepThrough]
            get
            {
                return averageHeadWind;
            }
        }
        public string AverageCrossWind
        {
            [DebuggerStepThrough]
            get
            {
                return averageCrossWind;
            }
        }
        public string MaxHeadWind
        {
            [DebuggerStepThrough]
            get
            {
                return maxHeadWind;
            }
        }
        public string MaxCrossWind
        {
            [DebuggerStepThrough]
            get
            {
                return maxCrossWind;
            }
        }
        /// <summary>
        /// Gets the atmospheric pressure.
        /// </summary>
        /// <value></value>
        public string AtmosphericPressure
        {
            [DebuggerStepThrough]
            get
            {
                // Follows the same pattern as RollingWeight, using the PressurePsi type and the
                // pressure unit label.
                return ((PressurePsi)session.AtmosphericPressure).ToString() + " " + FormatOptions.Instance.Pressure.Units.LocalisedString();
            }
        }

        #region Front Tyre

        /// <summary>
        /// Gets the size of the front tyre.
        /// </summary>
        /// <value></value>
        public string FrontTyreSize
        {
            [DebuggerStepThrough]
            get
            {
                return session.FrontTyreSize;
            }
        }

        /// <summary>
        /// Gets the front tyre manufacturer.
        /// </summary>
        /// <value></value>
        public string FrontTyreManufacturer
        {
            [DebuggerStepThrough]
            get
            {
                return session.FrontTyreManufacturer;
            }
        }

        /// <summary>
        /// Gets the name of the front tyre.
        /// </summary>
        /// <value></value>
        public string FrontTyreName
        {
            [DebuggerStepThrough]
            get
            {
                return session.FrontTyreName;
            }
        }

        /// <summary>
        /// Gets the front tyre pressure.
        /// </summary>
        /// <value></value>
        public string FrontTyrePressure
        {
            [DebuggerStepThrough]
            get
            {
                // Tyre pressures are returned as the session's stored text, with no conversion or
                // unit label, unlike AtmosphericPressure.
                return session.FrontTyrePressure;
            }
        }
        #endregion
        #region Rear Tyre

        /// <summary>
        /// Gets the size of the rear tyre.
        /// </summary>
        /// <value></value>
        public string BackTyreSize
        {
            [DebuggerStepThrough]
            get
            {
                return session.BackTyreSize;
            }
        }

        /// <summary>
        /// Gets the rear tyre manufacturer.
        /// </summary>
        /// <value></value>
        public string BackTyreManufacturer
        {
            [DebuggerStepThrough]
            get
            {
                return session.BackTyreManufacturer;
            }
        }

        /// <summary>
        /// Gets the name of the rear tyre.
        /// </summary>
        /// <value></value>
        public string BackTyreName
        {
            [DebuggerStepThrough]
            get
            {
                return session.BackTyreName;
            }
        }

        /// <summary>
        /// Gets the rear tyre pressure.
        /// </summary>
        /// <value></value>
        public string BackTyrePressure
        {
            [DebuggerStepThrough]
            get
            {
                return session.BackTyrePressure;
            }
        }

        #region Mechanical Drag
        /// <summary>
        /// Raw coefficients from the constructor. Each has a formatted public property and an
        /// internal property ending in Val that returns the unformatted double.
        /// </summary>
        private double aMech, bMech, cMech, cAero, cTot, cD;

        public string AMech
        {
            get
            {
                // Two decimals in the current culture, followed by the mass unit label.
                return aMech.ToString("0.00") + " " + FormatOptions.Instance.Mass.Units.LocalisedString();
            }
        }
        internal double AMechVal
        {
            get
            {
                return aMech;
            }
        }

        public string BMech
        {
            get
            {
                // The slash is removed from the speed label so the unit shows a single slash. For
                // example, mass and speed labels of kg and km/h give "kg/kmh".
                return bMech.ToString("0.0000") + " " + FormatOptions.Instance.Mass.Units.LocalisedString() + "/" + FormatOptions.Instance.Speed.Units.LocalisedString().Replace("/", "");
            }
        }
        internal double BMechVal
        {
            get
            {
                return bMech;
            }
        }
        public string CMech
        {
            get
            {
                // Six decimals with a per-speed-squared unit; CAero and CTotal use the same format
                // and unit.
                return cMech.ToString("0.000000") + " " + FormatOptions.Instance.Mass.Units.LocalisedString() + "/" + FormatOptions.Instance.Speed.Units.LocalisedString().Replace("/", "") + "²";
            }
        }
        internal double CMechVal
        {
            get
            {
                return cMech;
            }
        }

        /// <summary>
        /// Gets the aerodynamic coefficient.
        /// </summary>
        /// <value></value>
        public string CAero
        {
            [DebuggerStepThrough]
            get
            {
                return cAero.ToString("0.000000") + " " + FormatOptions.Instance.Mass.Units.LocalisedString() + "/" + FormatOptions.Instance.Speed.Units.LocalisedString().Replace("/", "") + "²";
            }
        }
        internal double CAeroVal
        {
            get
            {
                return cAero;
            }
        }
        /// <summary>
        /// Gets the total coefficient.
        /// </summary>
        /// <value></value>
        public string CTotal
        {
            [DebuggerStepThrough]
            get
            {
                return cTot.ToString("0.000000") + " " + FormatOptions.Instance.Mass.Units.LocalisedString() + "/" + FormatOptions.Instance.Speed.Units.LocalisedString().Replace("/", "") + "²";
            }
        }
        internal double CTotalVal
        {
            get
            {
                return cTot;
            }
        }

        /// <summary>
        /// Gets the cd.
        /// </summary>
        /// <value></value>
        public string CD
        {
            [DebuggerStepThrough]
            get
            {
                // Six decimals with no unit label, unlike the other coefficients.
                return cD.ToString("0.000000");
            }
        }
        internal double CDVal
        {
            get
            {
                return cD;
            }
        }
        #endregion
        #endregion
    }
}
