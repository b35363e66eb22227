/*
 * Holds 16-bit channel identifiers for GNSS channels, mixing decimal and hex literals. Under the
 * high-byte group, low-byte channel packing used in ChannelInformationDefinition, all of them fall
 * in group 1: Satellites 256 is 0x100 and TriggerEventTime 284 is 0x11C. The nested Override class
 * holds two fixed string keys, for speed and heading, instead of numbers.
 */
using System;

/// <summary>
/// Wrapper class to store all the GNSS keys offered by channel iteration.
/// </summary>
namespace Melmevo.FileRoutines
{
  namespace MelmevoDataFile
  {
    public partial class VbbFile
    {

      public class GnssKey
      {
        public const UInt16 Satellites = 256;
        public const UInt16 Latitude = 0x102;
        public const UInt16 Longitude = 0x103;
        public const UInt16 Speed = 0x104;
        public const UInt16 Heading = 0x105;
        public const UInt16 Height = 0x106;
        public const UInt16 VerticalVelocity = 0x107;
        public const UInt16 LngAcc = 0x108;
        public const UInt16 LatAcc = 0x109;

        public const UInt16 GlonassSatellites = 272;

        public const UInt16 GPSSatellites = 273;

        public const UInt16 ImuKalmanFilter = 278;

        public const UInt16 SolutionType = 279;

        public const UInt16 VelocityQuality = 280;

        public const UInt16 TriggerEventTime = 284;

        public class Override
        {
          public const string Speed = "{C9BA6564-57B7-4F8A-983C-10DAECA2E3DB}";
          public const string Heading = "{C2A1E130-1599-479E-A95F-53281F8045BC}";
            
        }
      }
    }
  }
}
