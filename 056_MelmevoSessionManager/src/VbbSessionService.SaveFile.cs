/*
 * Saves a session's vbb data by working on a temporary copy of its file instead of the live one.
 * SaveFileAsync copies the current file while holding the session's upgradeable read lock, then
 * loads the copy. It applies the live dictionaries, offsets, scale and any selected additional
 * channel values to the copy, saves it with the ignored time ranges removed, and deletes the copy.
 * SaveBackAsync writes the in-memory data to a temp file, takes the write lock, replaces the
 * original with it, reloads it and rebinds the session's channels.
 * GetAllChannelValuesFromVbbAndAsc merges several per-group sample streams into one stream ordered
 * by UTC time.
 */
namespace Melmevo.SessionManager
{
    using System;
    using System.IO;
    using Melmevo.FileRoutines;
    using System.Collections.Generic;
    using System.Linq;
    using Melmevo.Core;
    using static Melmevo.FileRoutines.MelmevoDataFile.VbbFile;
    using Polly;
    using System.Threading.Tasks;
    using System.Threading;
    using Melmevo.Utilities;
    using System.IO.MemoryMappedFiles;

    /// <summary>
    /// A file service
    /// </summary>
    /// <seealso cref="Melmevo.SessionManager.SessionBaseService{T}" />
    internal partial class VbbSessionService : SessionBaseService<VbbSession>
    {
        /// <summary>
        /// Saves the dataAsync.
        /// </summary>
        /// <param name="PercentComplete">The percentage save completed.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <param name="addPrefixForAdditionalChannels">if set to <c>true</c> [add prefix for additional channels].</param>
        /// <param name="additionalChannelsToSave">Additional channels to save.</param>
        /// <param name="SaveCompletedCallBack">Called when the save has completed.</param>
        internal override async Task SaveFileAsync(VbbSession session,
            bool addPrefixForAdditionalChannels, List<SessionChannelInfo> additionalChannelsToSave,
            string saveasfileName = null,
            Action<double> PercentComplete = null,
            CancellationToken? cancellationToken = null,
            Action<ValueTuple<Exception, bool>> SaveCompletedCallBack = null)
        {
            // Collects every channel attached as an additional channel in any group of the live
            // file, skipping groups whose AdditionalChannels is null, and reads their values
            // before the copy exists.
            var allChnls = session.VbbFileAccess.ChannelGroups.Where(g => g.AdditionalChannels != null)
                        .SelectMany(f => f.AdditionalChannels).Select(t => t.Channel).ToList();

            // From how it is used below, each entry pairs that group's channel list (Item1) with
            // time-stamped rows (Item2), where row values are indexed by the channel's position in
            // Item1.
            var additionalChannelvals = session.VbbFileAccess.GetChannelValue(allChnls);

            string orifilestr = session.CurrentFileName;
            // GetTempPath ends with a separator, so "Run1.vbb" gives "<temp>Run1_copy.vbb". A
            // stale copy is deleted first because File.Copy without overwrite fails if the target
            // exists.
            string tempFilePath = Path.GetTempPath() + Path.GetFileNameWithoutExtension(session.CurrentFileName) + "_copy.vbb";
            if (File.Exists(tempFilePath))
            {
                File.Delete(tempFilePath);
            }
            // Waits up to 20000 ms for the lock, which is held only for the copy. If the session
            // has no lock, the comparison yields null rather than false, so the copy goes ahead
            // unlocked.
            if (session.VbbDataReadWriteLock?.TryEnterUpgradeableReadLock(20000) == false)
            {
                throw new CoundntEnterReadLockException();
            }
            try
            {
                File.Copy(session.CurrentFileName, tempFilePath);
            }
            finally
            {
                // Runs even if the copy throws, so the lock is always released.
                session.VbbDataReadWriteLock?.ExitUpgradeableReadLock();
            }
            // The reader signals LoadComplete when it has parsed the file. Blocking on this event
            // guarantees FileData is filled before the copy is modified.
            ManualResetEvent waitTillCopiedFileLoad = new ManualResetEvent(false);
            VBOReader copiedFileReader = new VBOReader(tempFilePath, true);
            copiedFileReader.LoadComplete += (o, e) =>
            {
                waitTillCopiedFileLoad.Set();
            };
            try
            {
            copiedFileReader.Load();
            waitTillCopiedFileLoad.WaitOne();
            // The copy holds what was last written to disk; these calls apply the live session's
            // dictionary values and channel offsets and scale onto it.
            CopyDictionaryValues(session.VbbFileAccess.Dictionaries, copiedFileReader.FileData.VbbFile);
            CopyOffsetsAndScale(session.VbbFileAccess, copiedFileReader.FileData.VbbFile);

            // The prefix goes on both the name and the key, so key "Speed2" becomes
            // "Exported_Speed2".
            string pre = addPrefixForAdditionalChannels ? "Exported_" : String.Empty;
            if (additionalChannelsToSave != null && additionalChannelsToSave.Count > 0)
            {
                // The accessor over the copy's memory-mapped data stays open while all values are
                // written, then it is disposed.
                using (MemoryMappedViewAccessor accessor = copiedFileReader.FileData.VbbFile.GetAccessor())
                {
                    foreach (var additionalChnlGroup in additionalChannelvals)
                    {
                        // The target group is found from the GroupId of the entry's first channel,
                        // so every channel in an entry is treated as belonging to that one group.
                        var grp = copiedFileReader.FileData.VbbFile.ChannelGroups.Find(c => c.Id == additionalChnlGroup.Item1[0].GroupId);
                        for (int i = 0; i < additionalChnlGroup.Item1.Count; i++)
                        {
                            var chnl = additionalChnlGroup.Item1[i];
                            // Only channels the caller listed are exported, matched on both group
                            // id and channel key.
                            if (!additionalChannelsToSave.Any(c => c.GroupId == grp.Id && c.ChannelKey == chnl.Key))
                            {
                                continue;
                            }

                            var addChnlKey = pre + chnl.Key;
                            grp.AddChannel(pre + chnl.Name, chnl.Units, null, addChnlKey);
                            var addChnl = grp.AdditionalChannels.Find(c => c.Channel.Key == addChnlKey);
                            // Each channel rewinds the group and walks it again from the start;
                            // Reset followed by Move(1) lands on the first record.
                            grp.Reset();
                            if (grp.Move(1))
                            {
                                foreach (var item in additionalChnlGroup.Item2)
                                {
                                    // Advances to the first record whose time is not earlier than
                                    // the sample's time, then writes the value there. With records
                                    // at 0.0, 0.1 and 0.2, samples at 0.11 and 0.15 both land on
                                    // 0.2, and the later one wins. Once the records run out, every
                                    // remaining sample is written to the last record.
                                    while (grp.Current.GetTime() < item.Item1)
                                    {
                                        if (!grp.Move(1))
                                        {
                                            break;
                                        }
                                    }

                                    grp.SetAdditionalChannelValue(addChnl.Channel, item.Item2[i]);
                                }
                            }
                        }
                    }
                }
            }

            // Ignore ranges are kept in session time, and subtracting UtcTimeOffsetInSeconds turns
            // them into file time. With an offset of 3600, (3700, 3800) becomes (100, 200). A null
            // bound stays null, and a null range list stays null.
            List<ValueTuple<double?, double?>> RangesOfTimeToIgnoreWithoutMetafileOffset = session.RangesOfTimeToIgnore?
                                            .Select(c => (c.Item1.HasValue ? c.Item1.Value - session.UtcTimeOffsetInSeconds : c.Item1,
                                                c.Item2.HasValue ? c.Item2.Value - session.UtcTimeOffsetInSeconds : c.Item2)).ToList();

            // Saves the copy with sample markers deleted and the converted ranges removed,
            // forwarding progress to PercentComplete.
            await copiedFileReader.FileData.VbbFile.SaveAsync(saveasfileName: saveasfileName, deleteSampleMarkers: true, inclusionRangeToDelete: RangesOfTimeToIgnoreWithoutMetafileOffset, progress: (progress) =>
             {
                 PercentComplete?.Invoke(progress);
             }, cancellationToken);

            // Reports no exception plus whether cancellation had been requested; it is reached
            // only when SaveAsync returns without throwing.
            SaveCompletedCallBack?.Invoke((null, cancellationToken.HasValue && cancellationToken.Value.IsCancellationRequested));

            }
            finally
            {
            // Disposes both the reader and its parsed file so the temp copy is no longer held open
            // when it is deleted below.
            copiedFileReader.Dispose();
            copiedFileReader.FileData?.VbbFile?.Dispose();
            }
            try
            {
                // A failure to delete the temp copy is ignored, so it cannot fail a save that has
                // already completed.
                File.Delete(tempFilePath);
            }
            catch
            {

            }

            try
            {
                // Copies files related to the original name across to the save-as name; any
                // failure here is swallowed.
                CopyRelatedFiles(orifilestr, saveasfileName);
            }
            catch { }
        }

        /// <summary>
        /// Thrown by SaveBackAsync when the session's write lock cannot be taken straight away.
        /// </summary>
        private class CoundntEnterWriteLockException : Exception
        {
            public CoundntEnterWriteLockException() : base("Couldn't enter write lock")
            {
            }
        }

        internal override async Task SaveBackAsync(VbbSession session,
                    List<ValueTuple<List<ChannelDefinition>, List<ValueTuple<double, List<double>>>>> additionalChannelvals, List<ChannelInformationDefinition> sessionChannels,
                    Action<double> PercentComplete = null)
        {
            // This uses the same temp name as SaveFileAsync's copy, but here it is the target of
            // the save. A separate "_copy_before_comparewithcopy" file holds the on-disk snapshot
            // that is loaded for comparison.
            string tempFilePath = Path.GetTempPath() + Path.GetFileNameWithoutExtension(session.CurrentFileName) + "_copy.vbb";
            string copyFilePath = Path.GetTempPath() + Path.GetFileNameWithoutExtension(session.CurrentFileName) + "_copy_before_comparewithcopy.vbb";
            if (File.Exists(copyFilePath))
            {
                File.Delete(copyFilePath);
            }
            if (session.VbbDataReadWriteLock?.TryEnterUpgradeableReadLock(20000) == false)
            {
                throw new CoundntEnterReadLockException();
            }
            try
            {
                File.Copy(session.CurrentFileName, copyFilePath);
            }
            finally
            {
                session.VbbDataReadWriteLock?.ExitUpgradeableReadLock();
            }

            ManualResetEvent waitTillCopiedFileLoad = new ManualResetEvent(false);
            VBOReader copiedFileReader = new VBOReader(copyFilePath, true);
            copiedFileReader.LoadComplete += (o, e) =>
            {
                waitTillCopiedFileLoad.Set();
            };
            copiedFileReader.Load();

            waitTillCopiedFileLoad.WaitOne();
            bool SessionHasBeenReproccessedWhileSaving = false;

            foreach (var grpFromOriFile in session.VbbFileAccess.ChannelGroups)
            {
                var grpFromCopiedFile = copiedFileReader.FileData.VbbFile.ChannelGroups.Find(f => f.Id == grpFromOriFile.Id);
                if (grpFromOriFile.ChannelsCount != grpFromCopiedFile.ChannelsCount)
                {
                    SessionHasBeenReproccessedWhileSaving = true;
                    break;
                }
                for (int i = 0; i < grpFromOriFile.ChannelsCount; i++)
                {
                    var chnlFromOriFile = grpFromOriFile.Channels[i].Channel;
                    var chnlFromCopiedFile = grpFromCopiedFile.Channels[i].Channel;
                    if (chnlFromOriFile.Key != chnlFromCopiedFile.Key)
                    {
                        SessionHasBeenReproccessedWhileSaving = true;
                        break;
                    }
                }
                if (SessionHasBeenReproccessedWhileSaving)
                {
                    break;
                }
            }

            // The comparison copy is released and deleted before the real save begins.
            copiedFileReader.Dispose();
            copiedFileReader.FileData.VbbFile.Dispose();
            File.Delete(copyFilePath);

            List<ValueTuple<double?, double?>> RangesOfTimeToIgnoreWithoutMetafileOffset = session.RangesOfTimeToIgnore?
                                            .Select(c => (c.Item1.HasValue ? c.Item1.Value - session.UtcTimeOffsetInSeconds : c.Item1,
                                                c.Item2.HasValue ? c.Item2.Value - session.UtcTimeOffsetInSeconds : c.Item2)).ToList();
            // Writes the live data to the temp file before the write lock is taken, so readers are
            // not blocked during the slow save.
            await session.VbbFileAccess.SaveAsync(tempFilePath, false, RangesOfTimeToIgnoreWithoutMetafileOffset, (progress) =>
            {
                PercentComplete?.Invoke(progress);
            });

            SaveCompletedCallBack?.Invoke((null, false));

            // A timeout of 0 does not wait: if any reader or writer holds the lock, or the session
            // has no lock at all (null is not true), the method throws and leaves the temp file in
            // place.
            if (session.VbbDataReadWriteLock?.TryEnterWriteLock(0) == true)
            {
                try
                {
                    List<DictionaryItemDefinition> dictionaryItemDefinitions = null;
                    // Dictionaries are snapshotted before the live file is disposed, but only when
                    // another save is queued; otherwise null is passed on.
                    if (session.SessionSavingAttemptWaitingInQueue)
                    {
                        dictionaryItemDefinitions = session.VbbFileAccess.Dictionaries.ToList();
                    }

                    // Disposing the live file releases its handle on the original so that the
                    // delete below can succeed.
                    session.VbbFileAccess.Dispose();

                    // Retries the delete up to 10 times, one second apart, but only on
                    // IOException; any other exception propagates.
                    Policy.Handle<IOException>()
                  .WaitAndRetry(10, c => new TimeSpan(0, 0, 1))
                  .Execute(() => File.Delete(session.CurrentFileName));
                    // If the original survives every retry, the temp file is removed and the save
                    // fails, even though the live file has already been disposed.
                    if (File.Exists(session.CurrentFileName))
                    {
                        try
                        {
                            File.Delete(tempFilePath);
                        }
                        catch
                        {

                        }
                        throw new Exception($"Couldn't overwrite {session.CurrentFileName}");
                    }
                    File.Move(tempFilePath, session.CurrentFileName);
                    ManualResetEvent waitTillLoad = new ManualResetEvent(false);
                    VBOReader fileReader = new VBOReader(session.CurrentFileName, true);
                    // The handler swaps the newly parsed file into session.VbbFileAccess before
                    // releasing the wait below.
                    fileReader.LoadComplete += (o, e) =>
                    {
                        session.VbbFileAccess = e.ParsedData.VbbFile;
                        waitTillLoad.Set();
                    };
                    fileReader.Load();
                    waitTillLoad.WaitOne();

                    // Points each entry in AllAvailableChannels that matches via SameAs at the
                    // reloaded channel definition. Entries with no match keep their previous
                    // definition.
                    foreach (var origrp in session.VbbFileAccess.ChannelGroups)
                    {
                        foreach (var chnl in origrp.Channels)
                        {
                            var match = session.AllAvailableChannels.Find(c => c.SameAs(chnl.Channel));
                            if (match != null)
                            {
                                match.VbbChannelDefinition = chnl.Channel;
                            }
                        }
                    }

                    try
                    {
                        // Puts the additional channel values back into the reloaded file, using
                        // the dictionary snapshot when one was taken.
                        CopyAdditionalChannelValues(session, additionalChannelvals, sessionChannels, dictionaryItemDefinitions);
                    }
                    finally
                    {
                        fileReader.Dispose();
                    }
                    session.ClearChannelsCache();
                }
                finally
                {
                    // Releases the write lock on every path, including the throw when the original
                    // could not be deleted.
                    session.VbbDataReadWriteLock?.ExitWriteLock();
                }
            }
            else
            {
                throw new CoundntEnterWriteLockException();
            }
        }

        /// <summary>
        /// Main idea is to get the sessionChannelInfo for a ValueTuple<ChannelGroupPositionPointer, double, List<SessionChannelInfo>, List<double>>
        /// which best represents that particular ValueTuple<ChannelGroupPositionPointer, double, List<SessionChannelInfo>, List<double>>
        /// </summary>
        /// <param name="vbbvals"></param>
        /// <param name="ascVals"></param>
        private IEnumerable<ValueTuple<ChannelGroupPositionPointer, double, List<SessionChannelInfo>, List<double>>> GetAllChannelValuesFromVbbAndAsc(VbbSession session,
                                List<ValueTuple<List<SessionChannelInfo>, List<ValueTuple<double, List<double>>>>> vbbvals,
                                List<ValueTuple<SessionChannelInfo, List<ValueTuple<double, double>>>> ascVals,
                                Dictionary<int, List<SessionChannelInfo>> sessionChannelsByGroup,
                                bool dataGotFromTemporaryStorage = false)
        {
            // Each vbb group that has at least one row becomes a cursor helper, and helpers that
            // come back null are dropped. The ASC values, which may be null, are handled the same
            // way and appended.
            List<ChannelGroupDataHelper> groupData = vbbvals.Where(c => c.Item2 != null && c.Item2.Count > 0)
                                        .Select(c => GetChannelGroupDataHelper(session, c, dataGotFromTemporaryStorage))
                                        .Where(g => g != null).ToList();
            List<ChannelGroupDataHelper> ascChannelGroupData = ascVals?.Where(c => c.Item2 != null && c.Item2.Count > 0)
                                                               .Select(c => GetChannelGroupDataHelper(session, c))
                                                               .Where(g => g != null).ToList();

            if (ascChannelGroupData != null)
            {
                groupData.AddRange(ascChannelGroupData);
            }

            // Performs a merge: each pass takes the helper with the smallest CurrentUtcTime,
            // yields its row and advances it. With group A at times 1 and 3 and group B at time 2,
            // the output is A@1, B@2, A@3. On a tie, Find returns the earliest helper, so vbb
            // groups come before ASC ones. Being an iterator, none of this runs until the result
            // is enumerated.
            while (groupData.Count > 0)
            {
                ChannelGroupDataHelper mintChannelGroupData;
                if (groupData.Count == 1)
                {
                    mintChannelGroupData = groupData[0];
                }
                else
                {
                    mintChannelGroupData = groupData.Find(g => g.CurrentUtcTime == groupData.Select(h => h.CurrentUtcTime).Min());
                }
                // Yields a row only when it has values for every channel, and at least one; rows
                // failing the check are skipped but the cursor still advances.
                if (mintChannelGroupData?.ChannelValues != null && mintChannelGroupData.ChannelsCount > 0 &&
                    mintChannelGroupData.ChannelsCount == mintChannelGroupData.ChannelValues.Count)
                {
                    yield return (mintChannelGroupData.GroupPointer, mintChannelGroupData.CurrentUtcTime,
                                mintChannelGroupData.SessionChannels, mintChannelGroupData.ChannelValues);
                }

                // A helper that cannot move further is removed, so the loop ends once every stream
                // is exhausted.
                if (!mintChannelGroupData.MoveNext())
                {
                    groupData.Remove(mintChannelGroupData);
                }
            }
        }
    }
}
