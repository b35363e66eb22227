/*
 * Adds a cursor over the group's RecordIndices list of (long, uint) pairs, held in the shared
 * position field, which Reset puts before the first entry at -1. MoveNext and Move change the
 * cursor, and CanMove tests a step before it is taken. Current reads the entry under the cursor
 * and AtOffset reads one relative to it, so neither should be called before the first successful
 * move.
 */
using System;
using System.Collections.Generic;
using System.IO.MemoryMappedFiles;

namespace Melmevo.FileRoutines
{
  namespace MelmevoDataFile
  {
    public partial class VbbFile
    {

      public partial class ChannelGroupDefinition
      {
        public (long, uint secondKey) Current
        {
          get
          {
            try
            {
              // If the indexer rejects position, for example -1 after Reset, the caller gets
              // InvalidOperationException instead.
              return RecordIndices[position];
            }
            catch (ArgumentOutOfRangeException)
            {
              throw new InvalidOperationException();
            }
          }
        }

        public (long, uint) AtOffset(int offset)
        {
          // Clamps to 0..Count-1. With position 3 and Count 10, offset -5 gives index 0 and offset
          // 20 gives index 9. An empty list clamps to -1, which the indexer rejects.
          offset = position + offset;
          if (offset < 0)
          {
            offset = 0;
          }
          if (offset >= RecordIndices.Count)
          {
            offset = RecordIndices.Count - 1;
          }
          try
          {
            return RecordIndices[offset];
          }
          catch (ArgumentOutOfRangeException)
          {
            throw new InvalidOperationException();
          }
        }

        public bool CanMove(int offset = 1)
        {
          // A null RecordIndices makes the lifted comparison false, so no move is possible.
          return position + offset >= 0 && position + offset < RecordIndices?.Count;
        }

        public bool Move(int offset, MemoryMappedViewAccessor accessor)
        {
          var retVal = CanMove(offset);
          if (retVal)
          {
            // When the step is out of range, position is left as it was.
            position += offset;
          }
          return retVal;
        }

        #region IEnumerator

        /// <summary>
        /// Position is incremented even when this returns false, so Current then fails until Reset.
        /// </summary>
        public bool MoveNext() => ++position < RecordIndices?.Count;

        public void Reset() => position = -1;

        #endregion

      }

    }
  }
}
