using Melmevo.FileRoutines.VbbFileEnums;
using System;
using System.Collections.Generic;
using System.Collections;

namespace Melmevo.FileRoutines
{
    /// <summary>
    /// Class to encapsulate routines to load and save data from .dvbbin files.
    /// </summary>
    namespace MelmevoDataFile
    {
        /// <summary>
        /// Class to encapsulate a .vbb file.
        /// </summary>
        public partial class VbbFile
        {
            /// <summary>
            /// This struct implements the IEnumerator and allows access to the filedata
            /// using a foreach statement.
            /// </summary>
            public struct RecordEnumerator : IEnumerator
            {
                /// <summary>
                /// The data
                /// </summary>
                public List<(int recordId, long index, uint internalSerialNumber, uint sequenceNumber)> RecordIndices;

                /// <summary>
                /// A position of -1 means before the first record, so Current throws until MoveNext
                /// has been called.
                /// </summary>
                private int position;

                /// <summary>
                /// The constructor
                /// </summary>
                /// <param name="recordIndices"></param>
                public RecordEnumerator(List<(int recordId, long index, uint internalSerialNumber, uint sequenceNumber)> recordIndices)
                {
                    this.RecordIndices = recordIndices;
                    position = -1;
                }

                /// <summary>
                /// This method moves the index to the next record.
                /// </summary>
                /// <returns></returns>
                public bool MoveNext()
                {
                    // Every call increments the position, even past the end, so Reset is needed
                    // before the records can be walked again.
                    position++;
                    return position < RecordIndices.Count;
                }

                /// <summary>
                /// This method resets the index
                /// </summary>
                public void Reset() => position = -1;

                /// <summary>
                /// The non-generic Current boxes the tuple on every access.
                /// </summary>
                object IEnumerator.Current => Current;

                /// <summary>
                /// This method returns the record at the index passed in offset whilst
                /// constrining it to the bounds of the underlying data structure.
                /// </summary>
                /// <param name="offset"></param>
                /// <returns></returns>
                public (int recordId, long index, uint internalSerialNumber, uint sequenceNumber) GetRecord(int offset)
                {
                    // The offset is relative to the current position and is clamped into range.
                    // For example, at position 5 with 8 records, an offset of 10 gives record 7.
                    // An empty list still throws ArgumentOutOfRangeException.
                    offset += position;
                    if (offset < 0) offset = 0;
                    if (offset > RecordIndices.Count - 1) offset = RecordIndices.Count - 1;
                    return RecordIndices[offset];
                }

                /// <summary>
                /// This method returns true if it is possible to move to the index supplied
                /// in offset, that is the data structure has an element in that position.
                /// </summary>
                /// <param name="offset"></param>
                /// <returns></returns>
                public bool CanMove(int offset)
                {
                    bool Result = false;

                    // The target is relative to the current position. Nothing is clamped, so any
                    // target outside the list gives false.
                    offset = position + offset;
                    if (offset >= 0 && offset < RecordIndices.Count)
                    {
                        Result = true;
                    }
                    return Result;
                }

                /// <summary>
                /// This method returns true if the index can be moved to the 
                /// required offset, that is the data structure has a record
                /// at that location.
                /// </summary>
                /// <param name="offset"></param>
                /// <returns></returns>
                public bool Move(int offset)
                {
                    bool Result = CanMove(offset);
                    // The position only changes when a record exists at the target, so a failed
                    // Move leaves it where it was.
                    if (Result) position += offset;
                    return Result;
                }

                /// <summary>
                /// This property provides access to the current record or
                /// throws an InvalidOperationException if the underlying
                /// file does not contain such a record
                /// </summary>
                public (int recordId, long index, uint internalSerialNumber, uint sequenceNumber) Current
                {
                    get
                    {
                        try
                        {
                            // An out-of-range position, before the first call to MoveNext or after
                            // the end, surfaces as InvalidOperationException in line with
                            // IEnumerator.
                            return RecordIndices[position];
                        }
                        catch (ArgumentOutOfRangeException)
                        {
                            throw new InvalidOperationException();
                        }
                    }
                }

                /// <summary>
                /// This method returns the record at the position specified in offset
                /// </summary>
                /// <param name="offset"></param>
                /// <returns></returns>
                public (int recordId, long index, uint internalSerialNumber, uint sequenceNumber) AtOffset(int offset)
                {
                    // This uses the same clamping as GetRecord, but an empty list gives
                    // InvalidOperationException instead.
                    offset = position + offset;
                    if (offset < 0) offset = 0;

                    if (offset >= RecordIndices.Count) offset = RecordIndices.Count - 1;
                    try
                    {
                        return RecordIndices[offset];
                    }
                    catch (ArgumentOutOfRangeException)
                    {
                        throw new InvalidOperationException();
                    }
                }
            }
        }
    }
}
