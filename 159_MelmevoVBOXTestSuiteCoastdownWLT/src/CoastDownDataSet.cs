/*
 * Holds the coastdown report's values as plain settable strings plus a calibration flag, filled at
 * construction by copying from a report header. It also holds resource caption strings for the
 * report layout. Its property names and types mirror the public properties of
 * CoastDownReportHeader, so a same-name, same-type copy can fill them all.
 * CoastDownWLTPReportHeader has no HasCalibration or Theta0 to Kr, so those would keep their
 * defaults.
 */
using Melmevo.VBOXTestSuite.CoastdownWLTPTest.Properties;
using Melmevo.VBOXTestSuite.PluginBase;


namespace Melmevo.VBOXTestSuite.CoastdownWLTPTest;

    public class CoastDownDataSet : ReportDataBase
    {
        public CoastDownDataSet(ReportHeaderBase header) : base(header)
        {
            CopyValuesFromPropertyOfSameNameAndType(header);
        }

        public string TestDate { get; set; }
        public string Comments { get; set; }
        public string VehicleConfigNumber { get; set; }
        public string LicenceNumber { get; set; }
        public string FrontalArea { get; set; }
        public string RollingWeight { get; set; }

        public string Temperature { get; set; }

        public string AverageHeadWind { get; set; }

        public string AverageCrossWind { get; set; }

        public string MaxHeadWind { get; set; }

        public string MaxCrossWind { get; set; }

        public string AtmosphericPressure { get; set; }

        public string FrontTyreSize { get; set; }
        public string FrontTyreManufacturer { get; set; }
        public string FrontTyreName { get; set; }
        public string FrontTyrePressure { get; set; }
        public string BackTyreSize { get; set; }
        public string BackTyreManufacturer { get; set; }
        public string BackTyreName { get; set; }
        public string BackTyrePressure { get; set; }

        /// <summary>
        /// The coefficients are stored as text that the header has already formatted with units. No
        /// numeric value is kept here.
        /// </summary>
        public string AMech { get; set; }
        public string BMech { get; set; }
        public string CMech { get; set; }
        public string CAero { get; set; }
        public string CTotal { get; set; }
        public string CD { get; set; }

        /// <summary>
        /// The wind calibration values are six-decimal strings in the header. HasCalibration
        /// carries the header's flag of the same name.
        /// </summary>
        public string Theta0 { get; set; }
        public string Ka { get; set; }
        public string Ky { get; set; }
        public string Ku { get; set; }
        public string Kr { get; set; }
        public bool HasCalibration { get; set; }

        /// <summary>
        /// Captions are read from the resource class on each get, so they follow whatever culture
        /// the resource lookup uses at that moment rather than being fixed at construction.
        /// </summary>
        public string Caption_ForceVsSpeed => Resources.ForceVsSpeed;

        public string Caption_VehicleData => Resources.VehicleData;

        public string Caption_WeatherData => Resources.WeatherData;
        public string Caption_VehicleConfigNumber => Resources.VehicleConfigNumber;

        public string Caption_LicenceNumber => Resources.LicenceNumber;
        public string Caption_RollingWeight => Resources.RollingWeight;

        public string Caption_FrontalArea => Resources.FrontalArea;

        public string Caption_CalibrationCoefficients => Resources.CalibrationCoefficients;
    }
