using System;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// The heading the VBOX 4 module's local datum survey reports: the bearing from the surveyed
    /// datum to the reference heading point.
    /// </summary>
    public abstract partial class SurveyBase
    {
        /// <summary>
        /// The bearing in degrees (0 to 360) from <see cref="Datum"/> to <see cref="ReferenceHeading"/>,
        /// or null until both are surveyed.
        /// </summary>
        public virtual float? Heading
        {
            get
            {
                if (Datum is Geodetic datum && ReferenceHeading is Geodetic reference)
                {
                    datum.SurfaceDistance(reference, out double bearing, out _);
                    var degrees = bearing * 180 / Math.PI;
                    return (float)(degrees < 0 ? degrees + 360 : degrees);
                }

                return null;
            }
        }
    }
}
