using System;

/// <summary>
/// Wrapper class to store all the GNSS EXTRA keys offered by channel iteration.
/// </summary>
namespace Melmevo.FileRoutines
{
  namespace MelmevoDataFile
  {
    public partial class VbbFile
    {

      public class GnssExtraKey
      {
        /// <summary>
        /// 10240 is 0x2800, so these keys sit in group 0x28.
        /// </summary>
        public const UInt16 EventMarker = 10240;

        public const UInt16 GPSSatellites = 10260;

        public const UInt16 GlonassSatellites = 10261;

        public const UInt16 GalileoSatellites = 10262;

        public const UInt16 BeiDouSatellites = 10263;
      }
    }
  }
}
