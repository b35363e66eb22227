using System.Linq;
using Melmevo.DataSource;
using Melmevo.FileRoutines;

namespace VBOXTestSuite
{
    /// <summary>
    /// Picks a per-unit sample filter; only the VboxTouch unit type has one.
    /// </summary>
    public static class SampleFilterFactory
    {
        public static ISampleFilter GetSampleFilter(byte? unitType)
        {
            if(unitType != null)
            {
                if(unitType == (byte)GeneratorUnitTypes.VboxTouch)
                    return new VboxTouchSampleFilter();
            }
            // Callers get null for a missing or unrecognised unit type and must handle it.
            return null;
        }
    }

    public class VboxTouchSampleFilter:ISampleFilter
    {
        /// <summary>
        /// Flag to say if we have got a valid sample
        /// </summary>
        private bool gotOneValidSample = false;
        /// <summary>
        /// Since GNSS should take 18 seconds to get a lock on the true Utc when first putting some live data in, we should record the first UTC 
        /// which will mostly like be a false real time from phone and should be different a minimum of 20 seconds from the first Utc.  
        /// </summary>
        private double? firstUtcTime = null;
        /// <summary>
        /// Once any sample passes for storing, the filter latches open and every later sample
        /// passes both checks.
        /// </summary>
        public void IsFit(Sample sample, out bool fitfordashboard, out bool fitForStoring)
        {

            if(gotOneValidSample)
            {
                fitfordashboard = true;
                fitForStoring = true;
            }
            else
            {
                fitfordashboard = false;
                fitForStoring = false;
                double? lstVal = sample.GetChannelValue(VBoxChannel.Time);
                // Without a satellite time the sample is fit for neither display nor storing.
                if (!lstVal.HasValue)
                    return;
                fitfordashboard = true;
                if (!this.firstUtcTime.HasValue && lstVal.HasValue)
                {
                    this.firstUtcTime = lstVal.Value;
                }
                double diff;
                // A time below the first one is taken as a midnight rollover, e.g. first 86390 and
                // now 5 gives 86400 - 86390 + 5 = 15 seconds.
                if (lstVal.Value < this.firstUtcTime.Value)
                {
                    // if the time wraps over midnight
                    diff = 86400 - firstUtcTime.Value + lstVal.Value;
                }
                else
                {
                    diff = lstVal.Value - this.firstUtcTime.Value;
                }
                // The first time seen may be wrong until satellite time locks, so storing waits
                // for more than 20 seconds to pass.
                if (diff > 20)
                {
                    // if the first time to the current time gap is more than 20 seconds then we are fit for storing
                    fitForStoring = true;
                }
                if (!fitForStoring)
                {
                    // Check this sample has non-zero channel values and a positive speed, then count this as one valid sample
                    var nsa = sample.GetChannelValue("GnssNsa");
                    var ewa = sample.GetChannelValue("GnssEwa");
                    var s3d = sample.GetChannelValue("GPSSpeed3D");
                    // Zero or missing values on any of these channels do not count as a valid
                    // sample.
                    if (nsa.HasValue && nsa.Value != 0 && ewa.HasValue && ewa.Value != 0 && s3d.HasValue && s3d.Value > 0)
                    {
                        fitForStoring = true;
                    }
                }
                if(fitForStoring)
                {
                    gotOneValidSample = true;
                }

            }
        }
    }
}
