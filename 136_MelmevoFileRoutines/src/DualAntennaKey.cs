/*
 * Holds the 16-bit channel identifier 0xE00 for dual antenna status.
 */
using System;

namespace Melmevo.FileRoutines
{
  namespace MelmevoDataFile
  {
    public partial class VbbFile
    {
      public class DualAntennaKey
      {
        public const UInt16 DualAntennaStatus = 0xE00;
      }
    }
  }
}
