/*
 * Describes one speed range by its start and end speeds in the default speed unit, raising
 * PropertyChanged when either changes, and splits it on demand into an ordered list of SpeedBreak
 * intervals. BuildSpeedBreaks creates that list and caches it until a speed setter clears it or a
 * different interval is requested. A one-slot semaphore makes the build and those clears take
 * turns. Breaks with matching speed and caption are shared between ranges, so the same Id appears
 * in each.
 */
using Melmevo.DataSource;
using Melmevo.Utilities;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading;

namespace Melmevo.VBOXTestSuite.CoastdownGTR15Test
{
    /// <summary>
    /// Only startSpeed and endSpeed carry DataMember, so id, the interval and SpeedBreaks are not
    /// serialized; after loading, SpeedBreaks is null until the next build.
    /// </summary>
    [DataContract()]
    public class SpeedRange :INotifyPropertyChanged
    {
        #region Private Fields
        /// <summary>
        /// The interval the current SpeedBreaks were built with; a request with a different value
        /// forces a rebuild.
        /// </summary>
        private double breakDownInterval;
        private SemaphoreSlim buildSpeedBreaksLocker;
        private string id;
        [DataMember()]
        private double startSpeed;
        [DataMember()]
        private double endSpeed;

        #endregion Private Fields

        #region private Methods

        public SpeedRange()
        {
            Initialise();
        }

        private void Initialise()
        {
            buildSpeedBreaksLocker = new SemaphoreSlim(1);

            //here for backward compatibility, if the setting file does not have the id, create new id for this SpeedRange
            if (string.IsNullOrEmpty(id))
            {
                id = System.Guid.NewGuid().ToString();
            }
        }

        /// <summary>
        /// DataContractSerializer does not run the constructor, so this callback must create the
        /// semaphore; without it the speed setters and BuildSpeedBreaks would dereference null.
        /// </summary>
        [OnDeserialized]
        private void OnDataContractDeserialized(StreamingContext context)
        {
            Initialise();
        }

        #endregion private Methods

        public string Id { get => id; }
        #region public Properties

        public double StartSpeed { get => startSpeed; set
            {
                // Assigning an unchanged value neither notifies nor discards the cached breaks.
                if (this.startSpeed != value)
                {
                    startSpeed = value;
                    this.PropertyChanged.Raise(this, nameof(StartSpeed));
                    // The cache is cleared under the semaphore; if it cannot be taken within one
                    // second, the old breaks stay in place.
                    if (this.buildSpeedBreaksLocker.Wait(1000))
                    {
                        SpeedBreaks = null;
                        buildSpeedBreaksLocker.Release();
                    }
                }
            }
        }

        public double EndSpeed { get => endSpeed; set
            {

                if (this.endSpeed != value)
                {
                    endSpeed = value;
                    this.PropertyChanged.Raise(this, nameof(EndSpeed));
                    if (this.buildSpeedBreaksLocker.Wait(1000))
                    {
                        SpeedBreaks = null;
                        buildSpeedBreaksLocker.Release();
                    }
                }
            }
        }

        #endregion public Properties

        #region Internal Properties

        /// <summary>
        /// BuildSpeedBreaks assigns this and the next property only when a containing range is
        /// found and does not clear them otherwise.
        /// </summary>
        internal SpeedBreak OverlappingHighSpeedKmh { get; set; }

        internal SpeedBreak OverlappingLowSpeedKmh { get; set; }

        //needs to be saved in a list to maintain the order the speed is recorded during break down
        public List<SpeedBreak> SpeedBreaks { get; set; }

        #endregion Internal Properties

        internal void BuildSpeedBreaks(double BreakDownIntervalInBaseUnit, IEnumerable<SpeedRange> allSpeedRanges)
        {
            // Gives up after one second without the semaphore and returns with SpeedBreaks
            // unchanged.
            if (!buildSpeedBreaksLocker.Wait(1000))
            {
                return;
            }

            try
            {
                // Rebuilds only when the cache was cleared or the interval differs, so repeated
                // calls with the same interval do no work.
                if ((SpeedBreaks == null || this.breakDownInterval != BreakDownIntervalInBaseUnit))
                {
                    // Ranges run from high to low speed; with this range 100 to 50, another range
                    // 120 to 80 contains the start, so its end 80 becomes OverlappingHighSpeedKmh,
                    // and a range 70 to 30 contains the end, so its start 70 becomes
                    // OverlappingLowSpeedKmh.
                    var overlappingSpeedRange = allSpeedRanges.FirstOrDefault(c => c.StartSpeed > this.StartSpeed && c.EndSpeed < this.StartSpeed);

                    if (overlappingSpeedRange != null)
                    {
                        this.OverlappingHighSpeedKmh = new SpeedBreak { Speed = overlappingSpeedRange.EndSpeed };
                    }

                    var overlappingSpeedRangeForEnd = allSpeedRanges.FirstOrDefault(c => c.EndSpeed < this.EndSpeed && c.StartSpeed > this.EndSpeed);

                    if (overlappingSpeedRangeForEnd != null)
                    {
                        this.OverlappingLowSpeedKmh = new SpeedBreak { Speed = overlappingSpeedRangeForEnd.StartSpeed };
                    }

                    this.breakDownInterval = BreakDownIntervalInBaseUnit;
                    this.SpeedBreaks = new List<SpeedBreak> { };
                    double toSpeed = StartSpeed;
                    // Steps down from StartSpeed, comparing values rounded to the display decimal
                    // places so drift from repeated subtraction does not add or drop a step.
                    // Example with no decimals, start 125, end 20, interval 10: breaks end at 115,
                    // 105 and so on down to 25, and the loop stops because 25 minus 10 is not
                    // above 20.
                    for (var speed = StartSpeed; Math.Round(speed - BreakDownIntervalInBaseUnit, FormatOptions.Instance.Speed.DecimalPlaces) > Math.Round(EndSpeed, FormatOptions.Instance.Speed.DecimalPlaces); speed -= BreakDownIntervalInBaseUnit)
                    {
                        // Each break stores the lower speed of its step, and its caption shows
                        // both bounds converted to display units and rounded.
                        toSpeed = speed - BreakDownIntervalInBaseUnit;
                        var title = Math.Round(SpeedConstants.ConvertFromDefaultSpeedUnit(speed, FormatOptions.Instance.Speed.Units), FormatOptions.Instance.Speed.DecimalPlaces) + " - " + Math.Round(SpeedConstants.ConvertFromDefaultSpeedUnit(toSpeed, FormatOptions.Instance.Speed.Units), FormatOptions.Instance.Speed.DecimalPlaces);
                        //if the SpeedBreak has already been used by another speed range, reuse it
                        var SpeedBreak = allSpeedRanges == null ? null :
                            allSpeedRanges.Where(c => c.SpeedBreaks != null).SelectMany(c => c.SpeedBreaks).
                            FirstOrDefault(brk => brk.Speed == toSpeed && brk.Caption == title);

                        // Reuse matches on exact, unrounded Speed and on the caption, so a reused
                        // break covers the same interval and keeps its Id.
                        if (SpeedBreak == null)
                        {
                            this.SpeedBreaks.Add(new SpeedBreak { Caption = title, Speed = toSpeed });
                        }
                        else
                        {
                            this.SpeedBreaks.Add(SpeedBreak);
                        }
                    }

                    // Adds the closing step down to EndSpeed, 25 to 20 in the example, created
                    // without the reuse lookup; when StartSpeed is within one interval of EndSpeed
                    // this is the only break, and when StartSpeed is not above EndSpeed the list
                    // stays empty.
                    if (Math.Round(toSpeed, FormatOptions.Instance.Speed.DecimalPlaces) > Math.Round(EndSpeed, FormatOptions.Instance.Speed.DecimalPlaces))
                    {
                        var title = Math.Round(SpeedConstants.ConvertFromDefaultSpeedUnit(toSpeed, FormatOptions.Instance.Speed.Units), FormatOptions.Instance.Speed.DecimalPlaces) + " - " + Math.Round(SpeedConstants.ConvertFromDefaultSpeedUnit(EndSpeed, FormatOptions.Instance.Speed.Units), FormatOptions.Instance.Speed.DecimalPlaces);
                        this.SpeedBreaks.Add(new SpeedBreak { Caption = title, Speed = EndSpeed });
                    }
                }
            }
            finally
            {
                // Released in finally so an exception from the conversions or lookups does not
                // leave the semaphore held and stall later builds and setters.
                buildSpeedBreaksLocker.Release();
            }
        }

        /// <summary>
        /// Built from the raw stored doubles with default formatting, such as "130-20", so it
        /// changes whenever either speed is edited.
        /// </summary>
        public string CategoryID => startSpeed + "-" + endSpeed;

        /// <summary>
        /// Display form: both speeds converted to the FormatOptions speed unit and rounded to its
        /// decimal places.
        /// </summary>
        public string CategoryDisplay => 
            Math.Round(SpeedConstants.ConvertFromDefaultSpeedUnit(startSpeed, FormatOptions.Instance.Speed.Units), FormatOptions.Instance.Speed.DecimalPlaces) + " - " +
            Math.Round(SpeedConstants.ConvertFromDefaultSpeedUnit(endSpeed, FormatOptions.Instance.Speed.Units), FormatOptions.Instance.Speed.DecimalPlaces);

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
