/*
 * Defines a serialisable speed band (SpeedRange) that can be split into SpeedBreak steps of a
 * given width, walking down from StartSpeed to EndSpeed. Changing either bound clears SpeedBreaks
 * under a semaphore, so the next BuildSpeedBreaks call rebuilds the list; a call with an unchanged
 * interval and an existing list keeps that list. While building, a break that matches one already
 * held by another range is reused, so ranges can share the same SpeedBreak object and Id. Only the
 * two bounds are data members, so the id and the semaphore are recreated after deserialisation.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading;
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.Utilities;

namespace Melmevo.VBOXTestSuite.CoastDownABNT_NBRTest
{
    /// <summary>
    /// This class not is visible on the Setting page and align with break down intervals
    /// </summary>
    public class SpeedBreak
    {
        /// <summary>
        /// Initialize.
        /// </summary>
        public SpeedBreak()
        {
            // Each new break gets a fresh GUID; the property has no setter, so the Id stays fixed
            // for the object's lifetime.
            this.Id = System.Guid.NewGuid().ToString();
        }
        /// <summary>
        /// Unique Id.
        /// </summary>
        public string Id { get; }
        /// <summary>
        /// BreakDown Speed
        /// </summary>
        public string Caption
        {
            get; set;
        }

        /// <summary>
        /// BreakDown Speed End
        /// </summary>
        public double Speed
        {
            get; set;
        }
    }

    /// <summary>
    /// This class is visible on the Setting page
    /// </summary>
    [DataContract()]
    public class SpeedRange : INotifyPropertyChanged
    {
        /// <summary>
        /// Sets up the semaphore and id that deserialisation recreates through the same Initialise
        /// call.
        /// </summary>
        public SpeedRange()
        {
            Initialise();
        }
        /// <summary>
        /// Setting break down speed.
        /// </summary>
        double breakDownInterval;
        /// <summary>
        /// A single-slot semaphore that stops a setter from clearing SpeedBreaks while
        /// BuildSpeedBreaks is filling it; each wait gives up after 1000 ms.
        /// </summary>
        private SemaphoreSlim buildSpeedBreaksLocker;

        /// <summary>
        /// Not a data member, so a deserialised range gets a new id from Initialise.
        /// </summary>
        private string id;
        /// <summary>
        /// Unique Id.
        /// </summary>
        public string Id
        {
            get
            {
                return id;
            }
        }

        /// <summary>
        /// Only startSpeed and endSpeed are serialised; the breaks, interval and id are rebuilt at
        /// run time.
        /// </summary>
        [DataMemberAttribute()] //  equals to Start Speed in DD             
        double startSpeed;
        public double StartSpeed
        {
            get
            {
                return this.startSpeed;
            }
            set
            {
                if (this.startSpeed != value)
                {
                    this.startSpeed = value;
                    this.PropertyChanged.Raise(this, "StartSpeed");
                    // Setting SpeedBreaks to null forces the next BuildSpeedBreaks to rebuild; if
                    // the lock is not obtained within 1000 ms the list is left as it was.
                    if (buildSpeedBreaksLocker.Wait(1000))
                    {
                        this.SpeedBreaks = null;
                        buildSpeedBreaksLocker.Release();
                    }
                }
            }
        }

        [DataMemberAttribute()]// equals to  End Speed in DD             
        double endSpeed;
        public double EndSpeed
        {
            get
            {
                return this.endSpeed;
            }
            set
            {
                if (this.endSpeed != value)
                {
                    this.endSpeed = value;
                    this.PropertyChanged.Raise(this, "EndSpeed");
                    if (buildSpeedBreaksLocker.Wait(1000))
                    {
                        this.SpeedBreaks = null;
                        buildSpeedBreaksLocker.Release();
                    }
                }
            }
        }
        /// <summary>
        ///This property hold the break down list it is not serialized
        /// </summary>
        public List<SpeedBreak> SpeedBreaks
        {
            get; set;
        }
        /// <summary>
        /// Requeset to Build BreakDown List
        /// </summary>
        /// <param name="BreakDownIntervalInBaseUnit"></param>
        internal void BuildSpeedBreaks(double BreakDownIntervalInBaseUnit, IEnumerable<SpeedRange> allSpeedRanges)
        {
            // When the lock cannot be obtained within 1000 ms the method returns without building,
            // and SpeedBreaks keeps its current value, possibly null.
            if (!buildSpeedBreaksLocker.Wait(1000)) return;
            try
            {
                if (this.SpeedBreaks == null || this.breakDownInterval != BreakDownIntervalInBaseUnit)
                {
                    this.breakDownInterval = BreakDownIntervalInBaseUnit;
                    this.SpeedBreaks = new List<SpeedBreak>();
                    double toSpeed = this.StartSpeed;
                    // The loop steps down while the next lower bound, rounded to the display
                    // decimal places, is still above EndSpeed. With StartSpeed 100, EndSpeed 20
                    // and an interval of 30, it adds breaks with speeds 70 and 40 and stops at 40,
                    // because 10 is not above 20. If StartSpeed is not above EndSpeed, the loop
                    // never runs and the list stays empty.
                    for (double fromSpeed = this.StartSpeed; System.Math.Round(fromSpeed - BreakDownIntervalInBaseUnit, (int)FormatOptions.Instance.Speed.DecimalPlaces) > System.Math.Round(this.EndSpeed, (int)FormatOptions.Instance.Speed.DecimalPlaces); fromSpeed = fromSpeed - BreakDownIntervalInBaseUnit)
                    {
                        toSpeed = fromSpeed - BreakDownIntervalInBaseUnit;
                        // Both bounds are converted from the default speed unit to the display
                        // unit and rounded before joining, so the caption and the reuse match
                        // below depend on the current format settings.
                        string display = System.Math.Round(SpeedConstants.ConvertFromDefaultSpeedUnit(fromSpeed, FormatOptions.Instance.Speed.Units), (int)FormatOptions.Instance.Speed.DecimalPlaces) + " - " + System.Math.Round(SpeedConstants.ConvertFromDefaultSpeedUnit(toSpeed, FormatOptions.Instance.Speed.Units), (int)FormatOptions.Instance.Speed.DecimalPlaces);
                        // A break from any range with the same lower speed and caption is reused,
                        // keeping its Id; a null allSpeedRanges simply means every break is new.
                        SpeedBreak existingBreak = allSpeedRanges?.Where(j => j.SpeedBreaks != null).SelectMany(c => c.SpeedBreaks).FirstOrDefault(brk => brk.Speed == toSpeed && brk.Caption == display);
                        if (existingBreak == null)
                        {
                            this.SpeedBreaks.Add(new SpeedBreak() { Caption = display, Speed = toSpeed });
                        }
                        else
                        {
                            this.SpeedBreaks.Add(existingBreak);
                        }
                    }
                    // Adds the last, possibly shorter, step down to EndSpeed. In the example above
                    // toSpeed is 40, which is above 20, so a break with speed 20 is added; this
                    // final break is always new and never reused.
                    if (System.Math.Round(toSpeed, (int)FormatOptions.Instance.Speed.DecimalPlaces) > System.Math.Round(this.EndSpeed, (int)FormatOptions.Instance.Speed.DecimalPlaces))
                    {
                        string display = System.Math.Round(SpeedConstants.ConvertFromDefaultSpeedUnit(toSpeed, FormatOptions.Instance.Speed.Units), (int)FormatOptions.Instance.Speed.DecimalPlaces) + " - " + System.Math.Round(SpeedConstants.ConvertFromDefaultSpeedUnit(this.EndSpeed, FormatOptions.Instance.Speed.Units), (int)FormatOptions.Instance.Speed.DecimalPlaces);
                        this.SpeedBreaks.Add(new SpeedBreak() { Caption = display, Speed = this.EndSpeed });
                    }
                }
            }
            finally
            {
                buildSpeedBreaksLocker.Release();
            }
        }

        public string CategoryID
        {
            get
            {
                // Uses the raw base-unit values with no rounding or unit conversion, for example
                // "100-20".
                return this.startSpeed + "-" + this.endSpeed;
            }
        }
        public string CategoryDisplay
        {
            get
            {
                // Shows the display form of the band: both bounds converted to the display unit,
                // rounded, and joined with " - ".
                return System.Math.Round(SpeedConstants.ConvertFromDefaultSpeedUnit(this.startSpeed, FormatOptions.Instance.Speed.Units), (int)FormatOptions.Instance.Speed.DecimalPlaces) + " - " + System.Math.Round(SpeedConstants.ConvertFromDefaultSpeedUnit(this.endSpeed, FormatOptions.Instance.Speed.Units), (int)FormatOptions.Instance.Speed.DecimalPlaces);
            }
        }
        /// <summary>
        /// Initialse not serialized values
        /// </summary>
        void Initialise()
        {
            // The semaphore is created here rather than where it is declared, so that deserialised
            // instances also get one.
            this.buildSpeedBreaksLocker = new SemaphoreSlim(1);
            // An id that is already set is kept; only a missing id gets a new GUID.
            if (string.IsNullOrEmpty(id))
                id = System.Guid.NewGuid().ToString();
        }

        /// <summary>
        /// The data contract serialiser does not run the constructor, so this hook restores the
        /// semaphore and id after loading.
        /// </summary>
        [OnDeserialized()]
        private void OnDataContractDeserialized(StreamingContext context)
        {
            Initialise();
        }

        /// <summary>
        /// Raised by the StartSpeed and EndSpeed setters only when the value actually changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
