/*
 * Holds one friction test report's values as strings: header fields copied from a
 * FrictionTestReportHeader at construction, captions read from Resources, and tyre and measurement
 * values that callers assign afterwards through setters.
 */
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.Core;
using Melmevo.VBOXTestSuite.FrictionTest.Properties;

namespace Melmevo.VBOXTestSuite.FrictionTest
{
    public class FrictionTestReportData : ReportDataBase
    {
        public FrictionTestReportData(ReportHeaderBase header) : base(header)
        {
            // The cast is unchecked, so any header that is not a FrictionTestReportHeader throws
            // InvalidCastException here.
            var h = (FrictionTestReportHeader)header;

            // Values are copied once; later changes to the header's properties do not reach this
            // object.
            Car = h.Car;
            Date = h.Date;
            Driver = h.Driver;
            RequestNo = h.RequestNo;
            Track = h.Track;
        }
        
        #region captions

        /// <summary>
        /// Each caption is read from Resources on every access rather than stored.
        /// </summary>
        public string Caption_AreaUnderCurve => Resources.Caption_AreaUnderCurve;
        public string Caption_AverageForce => Resources.Caption_AverageForce;
        public string Caption_Car => Resources.Caption_Car;
        public string Caption_Driver => Resources.Caption_Driver;
        public string Caption_ForceMaxN => Resources.Caption_ForceMaxN;
        public string Caption_PatternName => Resources.Caption_PatternName;
        public string Caption_Purpose => Resources.Caption_Purpose;
        public string Caption_RequestNo => Resources.Caption_RequestNo;
        public string Caption_RimSize => Resources.Caption_RimSize;
        public string Caption_TyreSize => Resources.Caption_TyreSize;
        public string Caption_TyreTraction => Resources.Caption_TyreTraction;

        #endregion
        
        /// <summary>
        /// The constructor sets none of these, so they stay null until assigned.
        /// </summary>
        public string Session { get; set; }
        public string TyreSize { get; set; }
        public string Pattern { get; set; }
        public string RimSize { get; set; }
        public string Pressure { get; set; }
        public string ForceMax { get; set; }
        public string AverageForce { get; set; }
        public string AreaUnderCurve { get; set; }
        public string Purpose { get; set; }
        public string Comments { get; set; }
        public string RequestNo { get; set; }
        public string Date { get; set; }
        public string Track { get; set; }
        public string Driver { get; set; }
        public string Car { get; set; }
    }
}
