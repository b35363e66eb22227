/*
 * Turns an X/Y offset measured from a reference geodetic position into latitude and longitude, for
 * binding to a WPF view through property-change notifications. The offsets are placed on a local
 * tangent plane at zero height around Reference, converted to ECEF and then to WGS84 geodetic
 * coordinates with the EGM96 geoid, and the result is shown in degrees. Coordinates are produced
 * only once an offset has been assigned and a Reference exists. Otherwise the numeric properties
 * return 0 and the text properties return an empty string.
 */
using Melmevo.DataSource;
using Melmevo.Geodetics;
using Melmevo.Utilities;
using System;
using System.Runtime.Serialization;
using System.Windows.Media;

namespace Melmevo.VBoxFileProcessor.AutoParkingAssistPlugin
{
    [DataContract]
    public class MeasurementPoint : BasePropertyChanged
    {        
        /// <summary>
        /// Only the counter, the offsets and the colour are serialized. A deserialized point
        /// therefore has no Reference and a false valueSet, so it shows no coordinates until
        /// Reference is set and an offset is assigned again.
        /// </summary>
        [DataMember]
        private int counter;
        [DataMember]
        private double xOffset;
        [DataMember]
        private double yOffset;
        [DataMember]
        private Color colour;
        private Melmevo.DataSource.Geodetic reference;
        /// <summary>
        /// Records that an offset setter has been called at least once since construction or the
        /// last Reset.
        /// </summary>
        private bool valueSet;

        public MeasurementPoint()
        {

        }

        public Color Colour
        {
            get
            {
                return colour;
            }

            set
            {
                if (colour != value)
                {
                    colour = value;
                    OnPropertyChanged(nameof(this.Colour));
                }
            }
        }

        public int Counter
        {
            get
            {
                return counter;
            }
            set
            {
                if (counter != value)
                {
                    counter = value;
                    OnPropertyChanged(nameof(this.Counter));
                }
            }
        }

        public double XOffset
        { 
            get
            {
                return xOffset;
            }

            set
            {
                // This flag is set before the equality check, so assigning the current value, even
                // the default 0, still marks the point as set.
                valueSet = true;

                if (xOffset != value)
                {
                    xOffset = value;
                    OnPropertyChanged(nameof(this.XOffset));

                    OnPropertyChanged(nameof(this.Longitude));                   
                }
            }
        }

        public LongitudeMinutes LongitudeValue
        {
            get
            {
                // Without both a set offset and a reference, no conversion is attempted and 0 is
                // returned.
                if (!valueSet || Reference is null)
                {
                    return 0;
                }

                // Create a Plane Geodetic Point
                var plp = new LocalTangentPlane(yOffset, xOffset, 0);
                // The tangent-plane point is built with yOffset first, then xOffset, then a zero
                // height. The reference is explicitly converted from the data-source Geodetic type
                // to the geodetics Geodetic type before being passed by ref.
                Melmevo.Geodetics.Geodetic referencePoint = (Melmevo.Geodetics.Geodetic)Reference;
                Melmevo.Geodetics.Geodetic gpResult = plp.ToEcef(ref referencePoint).ToGeodetic(Datum.WGS84, Geoid.EGM96);
                // The geodetic result is in radians and is scaled to degrees, for example π/4 ×
                // 180 / π = 45.
                return gpResult.Longitude * 180 / Math.PI;
            }
        }

        public string Longitude
        {       
            get
            {
                if (!valueSet || Reference is null)
                {
                    return string.Empty;
                }

                // The text is formatted in degrees and stays empty rather than showing 0 when no
                // coordinate can be computed.
                return LongitudeValue.ToString(LatLongUnit.Degrees);
            }
        }

        public double YOffset
        {
            get
            {
                return yOffset;
            }

            set
            {
                valueSet = true;

                if (yOffset != value)
                {
                    yOffset = value;
                    OnPropertyChanged(nameof(this.YOffset));

                    OnPropertyChanged(nameof(this.Latitude));
                }
            }
        }

        public bool ValueSet
        {
            get
            {
                return valueSet;
            }
        }

        public LatitudeMinutes LatitudeValue
        {
            get
            {
                if (!valueSet || Reference is null)
                {
                    return 0;
                }

                // Create a Plane Geodetic Point
                var plp = new LocalTangentPlane(yOffset, xOffset, 0);
                Melmevo.Geodetics.Geodetic referencePoint = (Melmevo.Geodetics.Geodetic)Reference;
                Melmevo.Geodetics.Geodetic gpResult = plp.ToEcef(ref referencePoint).ToGeodetic(Datum.WGS84, Geoid.EGM96);
                // Each getter repeats the whole conversion chain, so reading both latitude and
                // longitude performs it twice.
                return gpResult.Latitude * 180 / Math.PI;
            }
        }

        public string Latitude
        {
            get
            {
                if (!valueSet || Reference is null)
                {
                    return string.Empty;
                }

                return LatitudeValue.ToString(LatLongUnit.Degrees);
            }
        }

        public Melmevo.DataSource.Geodetic Reference
        {
            get
            {
                return reference;
            }

            set
            {
                // This compares identity rather than value, so a different instance holding the
                // same coordinates still counts as a change.
                if (!ReferenceEquals(reference, value))
                {
                    reference = value;
                    OnPropertyChanged(nameof(this.Reference));

                    // A new reference moves both computed coordinates, so both text properties are
                    // notified.
                    OnPropertyChanged(nameof(this.Latitude));
                    OnPropertyChanged(nameof(this.Longitude));
                }
            }
        }

        internal void Reset()
        {
            // Only the flag is cleared, and the offsets keep their values. No PropertyChanged
            // event is raised here.
            valueSet = false;
        }
    }
}
