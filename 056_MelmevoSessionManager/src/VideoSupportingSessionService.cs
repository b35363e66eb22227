/*
 * Adds video file index and sync time channels to sessions that record AVI video, and resolves an
 * index value to a file on disk. A session has one primary AVI base and extension plus parallel
 * lists of additional ones. GetAVIIndexChannel maps each pair to its channel pair, and
 * GetAllAviFileBasesAndExtension walks the pairs in order. VideoMerge first copies the merging
 * sessions' AVI pairs into the main session's header. It then rewrites each main record lazily
 * with index and sync time values taken from time-aligned records of the merging sessions.
 * GetFileNameFromAVIIndex caches resolved paths, misses included, in the session's VideoFileNames
 * dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Melmevo.Core;
using Melmevo.DataSource;

namespace Melmevo.SessionManager
{
	public class VideoSupportingSessionService
	{
		/// <summary>
		/// Gives the channel pair for one AVI base and extension: the standard channels for the
		/// primary pair, numbered named channels for an additional pair, or null for both when the
		/// pair is not found.
		/// </summary>
		internal void GetAVIIndexChannel(
			IVideoSupportingSession session,
			string aviFileBase,
			string aviFileExtension,
			out MelmevoChannel aviIndexChannel,
            out MelmevoChannel aviSyncTimeChannel)
		{
			aviIndexChannel = null;
			aviSyncTimeChannel = null;
			if (session.AviFileBase == aviFileBase &&
				session.AviFileExtension == aviFileExtension)
			{
				// This is the primary AVI.
				aviIndexChannel = new MelmevoChannel(string.Empty, 0, VBoxChannel.VideoFileName);
                aviSyncTimeChannel = new MelmevoChannel(string.Empty, 0, VBoxChannel.VideoSyncTime);
			}
			else if (session.AdditionalAviFileBases != null &&
				session.AdditionalAviFileBases.Count != 0)
			{
				// Takes the first position where base and extension both match; the extension list
				// is read at the same position, so it must be at least as long as the base list.
				int index = -1;
				for (int i = 0; i < session.AdditionalAviFileBases.Count; i++)
				{
					if (session.AdditionalAviFileBases[i] == aviFileBase &&
						session.AdditionalAviFileExtensions[i] == aviFileExtension)
					{
						index = i;
						break;
					}
				}
				if (index != -1)
				{
					// Additional AVI channels are numbered from 2.
					string channelNumber = (index + 2).ToString();
					// Position 0 gives the VideoFileName and VideoSyncTime enum names followed by
					// 2; these channels carry a name and no standard channel.
					aviIndexChannel = new MelmevoChannel(VBoxChannel.VideoFileName.ToString() + channelNumber, 0, string.Empty);
					aviSyncTimeChannel = new MelmevoChannel(VBoxChannel.VideoSyncTime.ToString() + channelNumber, 0, string.Empty);
				}
			}
		}

		/// <summary>
		/// Yields the primary pair only when its base is non-empty, then each additional pair in
		/// list order, pairing bases and extensions by position.
		/// </summary>
		private IEnumerable<(string, string)> GetAllAviFileBasesAndExtension(IVideoSupportingSession session)
		{
			if (!string.IsNullOrEmpty(session.AviFileBase))
			{
				yield return (session.AviFileBase, session.AviFileExtension);
			}
			if (session.AdditionalAviFileBases != null)
			{
				for (int i = 0; i < session.AdditionalAviFileBases.Count; i++)
				{
					yield return (session.AdditionalAviFileBases[i], session.AdditionalAviFileExtensions[i]);
				}
			}
		}

		/// <summary>
		/// Looks for the file in the session file's directory, trying the index zero-padded to 4
		/// digits, then 3, then unpadded; returns null if none of these exists.
		/// </summary>
		internal string GetFileNameFromAVIIndex(IVideoSupportingSession session, MelmevoChannel aviIndexChannel, double aviIndex)
		{
			string indexFormat = "0000";
			string fileName = null;
			// The key joins the channel key and the index text, so each channel and index
			// combination is resolved once and its result stored, even when it is null.
			string key = aviIndexChannel.GetVbbChannelKey() + aviIndex.ToString();
			// A cached hit returns without taking the lock; the check is repeated inside the lock
			// because another thread may have added the key, and Add would throw on a duplicate.
			if (session.VideoFileNames.ContainsKey(key))
				return session.VideoFileNames[key];

			lock (session.VideoFileNames)
			{
				if (session.VideoFileNames.ContainsKey(key))
					return session.VideoFileNames[key];

				// SessionKey is treated as a file path, and candidate AVI files are built in its
				// directory.
				string directory = Path.GetDirectoryName(session.SessionKey);
				do
				{
					string name;
					// Primary channel: the name is base + padded index + extension, with a dot
					// added when the extension lacks one; a null base ends the search with no
					// file.
					if (aviIndexChannel.StandardChannel == VBoxChannel.VideoFileName)
					{
						if (session.AviFileBase == null)
							break;
						name = session.AviFileBase + aviIndex.ToString(indexFormat) +
							(session.AviFileExtension.StartsWith(".") ? session.AviFileExtension : "." + session.AviFileExtension);
					}
					else
					{
						// The additional position is the number left after removing the
						// VideoFileName name, minus 2; a name ending in 3 gives position 1.
						int additionalIndex = Convert.ToInt32(aviIndexChannel.Name.Replace(VBoxChannel.VideoFileName.ToString(), string.Empty)) - 2;
						if (session.AdditionalAviFileBases[additionalIndex] == null)
							break;
						name = session.AdditionalAviFileBases[additionalIndex] + aviIndex.ToString(indexFormat) +
							(session.AdditionalAviFileExtensions[additionalIndex].StartsWith(".")
								? session.AdditionalAviFileExtensions[additionalIndex]
								: "." + session.AdditionalAviFileExtensions[additionalIndex]);
					}
					fileName = Path.Combine(directory, name);
					// Shrinks the padding each pass from "0000" to "000" to "0" (no padding) and
					// then to null, which stops the loop. For base run_, index 7 and extension
					// avi, the names tried are run_0007.avi, run_007.avi and run_7.avi.
					if (indexFormat.Length > 3)
						indexFormat = indexFormat.Substring(0, indexFormat.Length - 1);
					else if (indexFormat.Length == 3)
						indexFormat = "0";
					else
						indexFormat = null;
				}
				while (indexFormat != null && !File.Exists(fileName));

				// The last candidate may not exist, or a break may have left fileName null; in
				// both cases null is cached.
				if (!File.Exists(fileName))
					fileName = null;
				// Storing misses as well means a missing file is not searched for again under this
				// key.
				session.VideoFileNames.Add(key, fileName);
				return fileName;
			}
		}

		/// <summary>
		/// The main session's header is updated immediately, but the returned sequence is lazy:
		/// records change only as the caller enumerates them.
		/// </summary>
		internal IEnumerable<ChannelsRecord> VideoMerge(IVideoSupportingSession mainSession, List<IVideoSupportingSession> mergingSessionsWithVideo, double leapSecond)
		{
			VideoMergeHeaders(mainSession, mergingSessionsWithVideo);
			return VideoMergeData(mainSession, mergingSessionsWithVideo, leapSecond);
		}

		private void VideoMergeHeaders(IVideoSupportingSession mainSession, List<IVideoSupportingSession> mergingSessionsWithVideo)
		{
			// Assumes the main session is also a SessionBase; the standard sync time and file name
			// channels are added to its GPS group before any values are written.
			SessionBase mainSessionBase = mainSession as SessionBase;
			mainSessionBase.AddChannelInGpsGroup(new MelmevoChannel(string.Empty, 0, VBoxChannel.VideoSyncTime), null);
			mainSessionBase.AddChannelInGpsGroup(new MelmevoChannel(string.Empty, 0, VBoxChannel.VideoFileName), null);
			foreach (IVideoSupportingSession mergingSession in mergingSessionsWithVideo)
			{
				foreach (var aviBaseExtension in GetAllAviFileBasesAndExtension(mergingSession))
				{
					// The first pair becomes the primary when the main session has none; later
					// pairs go to the additional lists unless the same base and extension are
					// already present.
					if (string.IsNullOrEmpty(mainSession.AviFileBase))
					{
						mainSession.AviFileBase = aviBaseExtension.Item1;
						mainSession.AviFileExtension = aviBaseExtension.Item2;
					}
					else
					{
						// Checks bases and extensions as pairs at the same position, so a base
						// counts as present only when its base and extension share one entry.
						bool alreadyPresent =
							(mainSession.AviFileBase == aviBaseExtension.Item1 && mainSession.AviFileExtension == aviBaseExtension.Item2) ||
							(mainSession.AdditionalAviFileBases != null &&
							 mainSession.AdditionalAviFileExtensions != null &&
							 Enumerable.Range(0, mainSession.AdditionalAviFileBases.Count).Any(i =>
								mainSession.AdditionalAviFileBases[i] == aviBaseExtension.Item1 &&
								mainSession.AdditionalAviFileExtensions[i] == aviBaseExtension.Item2));
						if (!alreadyPresent)
						{
							// Both lists are created together so bases and extensions stay
							// parallel by position.
							if (mainSession.AdditionalAviFileBases == null)
							{
								mainSession.AdditionalAviFileBases = new List<string>();
								mainSession.AdditionalAviFileExtensions = new List<string>();
							}
							mainSession.AdditionalAviFileBases.Add(aviBaseExtension.Item1);
							mainSession.AdditionalAviFileExtensions.Add(aviBaseExtension.Item2);
						}
					}
				}
			}
			mainSession.IsModified = true;
		}

		/// <summary>
		/// For each merging session, keeps a cursor on two consecutive records whose UTC times,
		/// plus leapSecond, bracket the current main record's time.
		/// </summary>
		private IEnumerable<ChannelsRecord> VideoMergeData(IVideoSupportingSession mainSession, List<IVideoSupportingSession> mergingSessionsWithVideo, double leapSecond)
		{
			// Sessions are sorted by start time, so when two files carry the same AVI pair, the
			// earlier-starting file is tried first.
			List<MergeableData> filesInOrder = mergingSessionsWithVideo
				.Cast<SessionBase>()
				.OrderBy(s => s.StartTime)
				.Select(s => new MergeableData(s as IVideoSupportingSession, s.GetAllRecordsOneTime()))
				.ToList();
			// Primes each cursor so that CurrentRecord holds the first record; PreviousRecord
			// stays null until the next move.
			filesInOrder.ForEach(f => f.MoveToNextSample());

			SessionBase mainSessionInfo = mainSession as SessionBase;
			foreach (ChannelsRecord sourceSample in mainSessionInfo.GetAllRecords(null))
			{
				double currentUtcTimeOfSourceSample = sourceSample.GetUtcTimeIncludingDay();
				// Holds pending values for this main record as base, extension, AVI index and sync
				// time; a sync time of -1 means no video.
				List<Tuple<string, string, double, double>> aviFileBase_Extension_AviIndex_SyncTime_ToBeMerged = new List<Tuple<string, string, double, double>>();

				foreach (MergeableData vboFile in filesInOrder)
				{
					// Once a file runs out of records, CurrentRecord is null and the file adds
					// nothing for later main records.
					while (vboFile.CurrentRecord != null)
					{
						// With no previous record yet the cursor just advances, so the first
						// window is the first two records.
						if (vboFile.PreviousRecord != null)
						{
							double prevUtcTimeChannelOfMergeSample = vboFile.PreviousRecord.GetUtcTimeIncludingDay();
							double prevUtcTimeCorrectedValueOfMergeSample = prevUtcTimeChannelOfMergeSample + leapSecond;
							// The file's window already lies after this main record, so the loop
							// stops without advancing and later main records can still reach the
							// window.
							if (prevUtcTimeCorrectedValueOfMergeSample > currentUtcTimeOfSourceSample)
								break;

							double utcTimeChannelOfMergeSample = vboFile.CurrentRecord.GetUtcTimeIncludingDay();
							double utcTimeCorrectedValueOfMergeSample = utcTimeChannelOfMergeSample + leapSecond;
							// A bracket was found. The cursor stays in place because the next main
							// record may fall in the same window.
							if (utcTimeCorrectedValueOfMergeSample >= currentUtcTimeOfSourceSample)
							{
								foreach (var aviBaseExtension in GetAllAviFileBasesAndExtension(vboFile.Session))
								{
									vboFile.Session.GetAVIIndexChannel(aviBaseExtension.Item1, aviBaseExtension.Item2, out MelmevoChannel aviIndexChannel, out MelmevoChannel aviSyncTimeChannel);
									double aviTimeToBeMergedWithSource = -1;
									double? aviFileIndexOfMergeSample = vboFile.CurrentRecord.GetChannelValue(VBoxChannel.VideoFileName);
									double? aviFileIndexChannelOfPrevMergeSample = vboFile.PreviousRecord.GetChannelValue(VBoxChannel.VideoFileName);
									double? aviTimeChannelOfMergeSample = vboFile.CurrentRecord.GetChannelValue(VBoxChannel.VideoSyncTime);
									// An exact time match takes the current sync time. Otherwise
									// interpolation is used when the current sync time is not -1
									// and both records share a file index; a previous sync time of
									// -1 is replaced by the current one.
									if (utcTimeCorrectedValueOfMergeSample == currentUtcTimeOfSourceSample)
									{
										aviTimeToBeMergedWithSource = aviTimeChannelOfMergeSample.Value;
									}
									else if (aviTimeChannelOfMergeSample.Value != -1 &&
										aviFileIndexOfMergeSample == aviFileIndexChannelOfPrevMergeSample)
									{
										double? prevAviTimeChannel = vboFile.PreviousRecord.GetChannelValue(VBoxChannel.VideoSyncTime);
										aviTimeToBeMergedWithSource = Maths.FindExactValue(
											utcTimeCorrectedValueOfMergeSample,
											prevUtcTimeCorrectedValueOfMergeSample,
											currentUtcTimeOfSourceSample,
											aviTimeChannelOfMergeSample.Value,
											prevAviTimeChannel.Value == -1 ? aviTimeChannelOfMergeSample.Value : prevAviTimeChannel.Value);
									}
									else
									{
										// No usable video at this moment: the sync time is -1 and
										// the file index is 0.
										aviTimeToBeMergedWithSource = -1;
										aviFileIndexOfMergeSample = 0;
									}

									// Tuples cannot be changed, so an entry whose sync time is -1
									// is replaced at the same position. An entry with a real sync
									// time keeps it, so a later file only fills gaps.
									Tuple<string, string, double, double> existingAviBase = aviFileBase_Extension_AviIndex_SyncTime_ToBeMerged.Find(
										c => c.Item1 == aviBaseExtension.Item1 && c.Item2 == aviBaseExtension.Item2);
									if (existingAviBase != null)
									{
										if (existingAviBase.Item4 == -1)
										{
											int exInd = aviFileBase_Extension_AviIndex_SyncTime_ToBeMerged.IndexOf(existingAviBase);
											aviFileBase_Extension_AviIndex_SyncTime_ToBeMerged.Remove(existingAviBase);
											aviFileBase_Extension_AviIndex_SyncTime_ToBeMerged.Insert(exInd, new Tuple<string, string, double, double>(
												aviBaseExtension.Item1, aviBaseExtension.Item2, aviFileIndexOfMergeSample.Value, aviTimeToBeMergedWithSource));
										}
									}
									else
									{
										aviFileBase_Extension_AviIndex_SyncTime_ToBeMerged.Add(new Tuple<string, string, double, double>(
											aviBaseExtension.Item1, aviBaseExtension.Item2, aviFileIndexOfMergeSample.Value, aviTimeToBeMergedWithSource));
									}
									aviIndexChannel = null;
									aviSyncTimeChannel = null;
								}
								break;
							}
						}
						vboFile.MoveToNextSample();
					}
				}

				// Writes values for each pair the main session holds, using index 0 and sync time
				// -1 when no merging file supplied one.
				foreach (var aviBaseExtension in GetAllAviFileBasesAndExtension(mainSession))
				{
					mainSession.GetAVIIndexChannel(aviBaseExtension.Item1, aviBaseExtension.Item2, out MelmevoChannel aviIndexChannelToAdd, out MelmevoChannel aviSyncTimeChannelToAdd);
					Tuple<string, string, double, double> toBeMerged = aviFileBase_Extension_AviIndex_SyncTime_ToBeMerged.Find(
						c => c.Item1 == aviBaseExtension.Item1 && c.Item2 == aviBaseExtension.Item2);
					aviIndexChannelToAdd.Value = toBeMerged != null ? toBeMerged.Item3 : 0;
					aviSyncTimeChannelToAdd.Value = toBeMerged != null ? toBeMerged.Item4 : -1;
					sourceSample.AddOrModifyChannelValue(mainSession as SessionBase, aviIndexChannelToAdd, null, false);
					sourceSample.AddOrModifyChannelValue(mainSession as SessionBase, aviSyncTimeChannelToAdd, null, false);
					aviIndexChannelToAdd = null;
					aviSyncTimeChannelToAdd = null;
				}
				yield return sourceSample;
			}
		}

		/// <summary>
		/// A cursor over one merging session's records that also keeps the previous record, giving
		/// the two-record window used for bracketing.
		/// </summary>
		private class MergeableData
		{
			private IEnumerator<ChannelsRecord> recordsEnumerator;

			public MergeableData(IVideoSupportingSession session, IEnumerable<ChannelsRecord> records)
			{
				Session = session;
				recordsEnumerator = records.GetEnumerator();
			}

			internal IVideoSupportingSession Session { get; }

			internal ChannelsRecord CurrentRecord { get; private set; }

			internal ChannelsRecord PreviousRecord { get; private set; }

			/// <summary>
			/// Shifts the window by one record. At the end, both records become null and the
			/// enumerator is disposed; VideoMergeData moves a cursor only while CurrentRecord is
			/// non-null.
			/// </summary>
			public void MoveToNextSample()
			{
				if (recordsEnumerator.MoveNext())
				{
					PreviousRecord = CurrentRecord;
					CurrentRecord = recordsEnumerator.Current;
				}
				else
				{
					CurrentRecord = null;
					PreviousRecord = null;
					recordsEnumerator.Dispose();
				}
			}
		}
    }
}
