/*
 * Buffers incoming records per group id in bounded queues, all guarded by one semaphore, so every
 * public method takes and releases the same lock. AddToQueueAndGetLastOne appends a record with
 * its two flags and, once a group's queue grows past the maximum, hands back that group's oldest
 * record. Callers can read a group's queue length or a copy of its records, and GetFinalRecords
 * returns everything still buffered across all groups without removing it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Melmevo.SessionManager;

namespace Melmevo.VBOXTestSuite.PluginBase
{
	public class RecordsAtFrontForSmoothing
	{
		/// <summary>
		/// Keyed by ChannelsRecord.GroupId; each list holds records in arrival order together with
		/// their dashboard and test flags.
		/// </summary>
		private Dictionary<int, List<(ChannelsRecord record, bool passToDashBoard, bool passToTest)>> recordsAtFrontForSmoothing;
		private readonly SemaphoreSlim smoothRecordsLocker = new(1);
		private readonly int maxNumberOfRecordsInQueue;

		public RecordsAtFrontForSmoothing(int maxNumberOfRecordsInQueue)
		{
			recordsAtFrontForSmoothing = new();
			this.maxNumberOfRecordsInQueue = maxNumberOfRecordsInQueue;
		}

		public int FrontQueueCount(ChannelsRecord record)
		{
			smoothRecordsLocker.Wait();
			try
			{
				if (recordsAtFrontForSmoothing.ContainsKey(record.GroupId))
				{
					return recordsAtFrontForSmoothing[record.GroupId].Count;
				}
				return 0;
			}
			finally
			{
				smoothRecordsLocker.Release();
			}
		}

		public List<ChannelsRecord>? GetRecordsInFrontQueue(ChannelsRecord record)
		{
			smoothRecordsLocker.Wait();
			try
			{
				if (recordsAtFrontForSmoothing.ContainsKey(record.GroupId))
				{
					List<ChannelsRecord>? frontRecords = new List<ChannelsRecord>();

					for(int i = 0; i < recordsAtFrontForSmoothing[record.GroupId].Count; i++)
					{
						frontRecords.Add(recordsAtFrontForSmoothing[record.GroupId][i].record);
					}

					return frontRecords;
				}
				// Null means no record with this group id has been added yet, as distinct from an
				// empty list.
				return null;
			}
			finally
			{
				smoothRecordsLocker.Release();
			}
		}

		public ChannelsRecord? AddToQueueAndGetLastOne(ChannelsRecord record, bool passToDashBoard, bool passToTest)
		{
			smoothRecordsLocker.Wait();
			try
			{
				List<(ChannelsRecord record, bool passToDashBoard, bool passToTest)>? recordsAtFront;
				if (recordsAtFrontForSmoothing.ContainsKey(record.GroupId))
				{
					recordsAtFront = recordsAtFrontForSmoothing[record.GroupId];
				}
				else
				{
					recordsAtFront = new();
					recordsAtFrontForSmoothing.Add(record.GroupId, recordsAtFront);
				}

				recordsAtFront.Add(new(record, passToDashBoard, passToTest));
				// Example with a maximum of 3: the fourth add makes the count 4, so the first
				// record is removed and returned, leaving 3; until then the method returns null.
				if (recordsAtFront.Count > maxNumberOfRecordsInQueue)
				{
					var firstRecord = recordsAtFront[0];
					recordsAtFront.RemoveAt(0);
					return firstRecord.record;
				}
				else
				{
					return null;
				}
			}
			finally
			{
				smoothRecordsLocker.Release();
			}
		}
		public List<(ChannelsRecord record, bool dashboard, bool passtotest)> GetFinalRecords()
		{
			smoothRecordsLocker.Wait();
			try
			{
				// Flattens every group's entries, flags included, into one list sorted by
				// GetUtcTimeIncludingDay; the queues themselves are left as they are.
				return recordsAtFrontForSmoothing.SelectMany(c => c.Value).OrderBy(c => c.record.GetUtcTimeIncludingDay()).ToList();
			}
			finally
			{
				smoothRecordsLocker.Release();
			}
		}
	}
}
