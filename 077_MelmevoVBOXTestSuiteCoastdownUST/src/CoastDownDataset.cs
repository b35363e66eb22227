/*
 * Holds every value shown on a coastdown report, taking its initial values from a report header.
 * All data values are plain strings, so any formatting happens before assignment. The caption
 * properties return localised labels from the assembly's resources, which lets a report layout
 * bind labels and values by property name.
 */
using Melmevo.DataSource;
using Melmevo.Maths.Unit;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.CoastdownUSTest.Properties;

namespace Melmevo.VBOXTestSuite.CoastdownUSTest
{
    public class CoastDownDataSet : ReportDataBase
    {
        public CoastDownDataSet(ReportHeaderBase header)
            : base(header)
        {
            // Runs after the base constructor has taken the header, passing the same header to the
            // base helper to fill this object's properties.
            base.CopyValuesFromPropertyOfSameNameAndType(header);
        }

        public string TestDate { get; set; }
        public string Comments { get; set; }

        public string VehicleConfigNumber { get; set; }
        public string LicenceNumber { get; set; }
        public string RollingWeight { get; set; }
        public string FrontalArea { get; set; }
        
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
        /// These result values are kept as preformatted strings, so nothing here checks or converts
        /// them.
        /// </summary>
        public string AMech { get; set; }
        public string BMech { get; set; }
        public string CMech { get; set; }
        public string CAero { get; set; }
        public string CTotal { get; set; }
        public string CD { get; set; }

        /// <summary>
        /// Captions have no setter and are read from resources on every get, so they follow
        /// whatever resource culture is active when the report reads them.
        /// </summary>
        public string Caption_ForceVsSpeed { get { return Resources.ForceVsSpeed; } }
        public string Caption_VehicleData { get { return Resources.VehicleData; } }
        public string Caption_WeatherData { get { return Resources.WeatherData; } }

        public string Caption_VehicleConfigNumber {  get { return Resources.VehicleConfigNumber; } }
        public string Caption_LicenceNumber {  get {  return Resources.LicenceNumber; } }
        public string Caption_RollingWeight { get { return Resources.RollingWeight; } }
        public string Caption_FrontalArea { get { return Resources.FrontalArea; } }
     }

}
