/*
 * Holds one group record: its raw bytes, optional extra doubles and a time value. The constructor
 * copies both arrays, so later changes to the caller's buffers do not reach the record. A null
 * additionalData stays null. Copy is a shallow clone, so a copy shares its arrays with the
 * original.
 */
using System;

namespace Melmevo.FileRoutines
{
  namespace MelmevoDataFile
  {
    public partial class VbbFile
    {
      public class GroupRecord
      {
        public byte[] FileData { get; private set; }

        public double[] AdditionalData { get; private set; }

        public uint Time { get; private set; }

        internal GroupRecord(byte[] fileData, double[] additionalData, uint time)
        {
          Time = time;
          FileData = new byte[fileData.Length];
          Array.Copy(fileData, FileData, fileData.Length);
          if (additionalData != null)
          {
            AdditionalData = new double[additionalData.Length];
            Array.Copy(additionalData, AdditionalData, additionalData.Length);
            Array.Copy(additionalData, AdditionalData, additionalData.Length);
          }
          else
          {
            AdditionalData = null;
          }
        }

        public GroupRecord Copy()
        {
          return (GroupRecord) MemberwiseClone();
        }
      }
    }
  }
}
