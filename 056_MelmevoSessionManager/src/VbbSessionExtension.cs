using Polly;
using Polly.Timeout;
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using static Melmevo.FileRoutines.MelmevoDataFile.VbbFile;
using Melmevo.Geodetics;
using Melmevo.SessionManageInterface;
using Melmevo.SessionManager;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Melmevo.SessionManager
{
    /// <summary>
    /// Implements helper extension methods on the <see cref="VbbSession"/>
    /// </summary>
    public static class VbbSessionExtension
    {
        #region private Fields

        /// <summary>
        /// Resolved once when the type first loads. Every extension call shares this one service
        /// instance.
        /// </summary>
        private static VbbSessionService service = (VbbSessionService)SessionServiceMapper.Mapper.Map<VbbSession>();
        #endregion
        #region Methods

        public static async Task ScanAsync(this VbbSession session, List<MelmevoChannel> channelsRequiredForData = null, List<MelmevoChannel> channelsRequiredForTest = null, bool requireDistanceInAllChannelGroup = false, bool requireElapsedTimeInAllChannelGroup = false, Action<bool> ScanFinished = null, List<IVideoSupportingSession> videoSyncSessions = null, double leapSeconds = 0, Action<double> initialisationProgressPercentage = null, CancellationToken? cancellationToken = null)
        {
            await service.ScanAsync(session, channelsRequiredForData, channelsRequiredForTest, requireDistanceInAllChannelGroup, requireElapsedTimeInAllChannelGroup, ScanFinished, videoSyncSessions, leapSeconds, initialisationProgressPercentage, cancellationToken);
        }

        /// <summary>
        /// Refreshes the ASC Channels in Available session channels
        /// </summary>
        /// <param name="session"></param>
        public static void RefreshAscChannels(this VbbSession session)
        {
            // Remove only takes out one entry per call, so the search is repeated until no ASC
            // channel is left.
            var ascChannel = session.AllAvailableChannels.FirstOrDefault(c => c.IsVbbAscChannel);
            while (ascChannel != null)
            {
                session.AllAvailableChannels.Remove(ascChannel);
                ascChannel = session.AllAvailableChannels.FirstOrDefault(c => c.IsVbbAscChannel);
            }

            // The cache is purged on its own because it is a separate list from
            // AllAvailableChannels. Otherwise rebuilt ASC channels would show up there twice.
            ascChannel = session.AvailableSessionLevelChannelsCache.FirstOrDefault(c => c.IsVbbAscChannel);
            while (ascChannel != null)
            {
                session.AvailableSessionLevelChannelsCache.Remove(ascChannel);
                ascChannel = session.AvailableSessionLevelChannelsCache.FirstOrDefault(c => c.IsVbbAscChannel);
            }
            // With no mapping, the ASC channels stay removed and nothing new is added.
            if (session.AscMapping != null)
            {
                List<SessionChannelInfo> chnls = new List<SessionChannelInfo>();
                (from d in session.AscMapping.AvailableSignalList where d.IsSelected == true select d).ToList().ForEach(s =>
                {
                    // Each channel records whether the mapping's files were loaded at the moment
                    // of the refresh.
                    SessionChannelInfo c = new SessionChannelInfo(session.AscMapping, s.Signal, s.BusId, s.BusName) { IsVbbAscChannelLoaded = session.AscMapping.IsFilesLoaded };
                    chnls.Add(c);
                });


                // Signals selected from one mapping can share a bus id and channel name. Each such
                // clash gets its ASC group added in brackets, for example "Speed" becomes "Speed
                // (Group)", so the names differ before they are published.
                var busAndChannelNameSameValuesInSignalsOfSameFile =
                    (from c in chnls
                     group c by new { c.BusId, c.ChannelName } into d
                     where d.Count() > 1
                     select new
                     {
                         d.Key.BusId,
                         d.Key.ChannelName
                     }
                    ).ToList();
                if (busAndChannelNameSameValuesInSignalsOfSameFile.Count > 0)
                {
                    foreach (var item in busAndChannelNameSameValuesInSignalsOfSameFile)
                    {
                        List<SessionChannelInfo> dataToChange = (from c in chnls where c.BusId == item.BusId && c.ChannelName == item.ChannelName select c).ToList();
                        foreach (var ano in dataToChange)
                        {
                            // Every member of a clashing group is renamed, including the first, so
                            // no entry keeps the bare name.
                            ano.ChannelName = ano.ChannelName + " (" + ano.AscSignal.Group + ")";
                        }
                    }
                }

                // The same SessionChannelInfo instances go into both lists, so a later rename
                // shows up in both.
                session.AllAvailableChannels.AddRange(chnls);
                session.AvailableSessionLevelChannelsCache.AddRange(chnls);
            }
        }

        /// <summary>
        /// Stores the next scan data temporarily.
        /// </summary>
        /// <param name="session">The session.</param>
        public static void StoreNextScanDataTemporarily(this VbbSession session)
        {
            session.StoreNextScanDataTemporarily = true;
        }

        /// <summary>
        /// Clears the temporarily stored data.
        /// </summary>
        /// <param name="session">The session.</param>
        public static bool ClearTemporarilyStoredData(this VbbSession session)
        {
            // Returns false and leaves the StoreNextScanDataTemporarily flag set when nothing is
            // stored yet. A pending store request is therefore not cancelled.
            if (session.RecentlyQueriedDataTemporaryStorage != null)
            {
                session.StoreNextScanDataTemporarily = false;
                session.RecentlyQueriedDataTemporaryStorage = null;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Calculates the cep.
        /// </summary>
        /// <param name="session">The session.</param>
        /// <param name="percentage">The percentage.</param>
        public static double CalculateCEP(this VbbSession session, double percentage)
        {
            return service.CalculateCEP(session, percentage);
        }

        public static void AddChannelDefinitionForReplacedChannel(this VbbSession session, string contextId, MelmevoChannel channelReplaced, string customCaption)
        {
            service.AddChannelDefinitionForReplacedChannel(session, contextId, channelReplaced, customCaption);
        }

        public static void AddChannelDefinition(this VbbSession session, string contextId, string additionalChannelName, string additionalChannelUnit, int? channelGroupId = null)
        {
            // The final false marks a user channel. AddChannelDefinitionForAutoCalculatedChannel
            // passes true for the same definition.
            service.AddChannelDefinition(session, contextId, additionalChannelName, additionalChannelUnit, channelGroupId, false);
        }


        internal static IEnumerable<ChannelsRecord> GetAllRecordsOneTime(this VbbSession session)
        {
            return service.GetAllRecordsOneTime(session);
        }

        /// <summary>
        /// Adds the additional channel definition.
        /// </summary>
        /// <param name="session">The session.</param>
        /// <param name="additionalChannelName">Name of the additional channel.</param>
        /// <param name="additionalChannelUnit">The additional channel unit.</param>
        /// <param name="channelGroupId">The channel group id.</param>
        internal static void AddChannelDefinitionForAutoCalculatedChannel(this VbbSession session, string contextId, string additionalChannelName, string additionalChannelUnit, int? channelGroupId = null)
        {
            service.AddChannelDefinition(session, contextId, additionalChannelName, additionalChannelUnit, channelGroupId, true);
        }

        /// <summary>
        /// Saves the SessionData as VBB file.
        /// </summary>
        public static async void SaveAsVbb(this VbbSession sessionToSave, string saveFileName, List<SessionChannelInfo> additionalChannelsToSave, bool addPrefixForAdditionalChannels, Action<double> PercentComplete, Action<(Exception exception, bool ExportInProgress)> SaveCompletedCallBack = null, CancellationToken? cancellationToken = null)
        {
            await service.SaveAsVbbFile(sessionToSave, saveFileName, additionalChannelsToSave, addPrefixForAdditionalChannels, PercentComplete, SaveCompletedCallBack, cancellationToken);
        }

        /// <summary>
        /// Gets the main session channel definition.
        /// </summary>
        /// <param name="session">The session.</param>
        /// <param name="channel">The channel.</param>
        /// <param name="contextId">Context Id</param>
        public static SessionChannelInfo GetSessionChannelInfo(this VbbSession session, MelmevoChannel channel, string contextId)
        {
            return service.GetSessionChannelInfo(session, channel, contextId);
        }

        /// <summary>
        /// Select the Channel group with maximum recordrate
        /// </summary>
        /// <param name="session">Vbb Session</param>
        /// <param name="groupIds">Group ids</param>
        /// <returns>Channel group with maximum recordrate</returns>
        public static (int, string) GetHighFrequencyChannelGroup(this VbbSession session, List<int> groupIds)
        {
            return service.GetHighFrequencyChannelGroup(session, groupIds);
        }

        /// <summary>
        /// Gets all records.
        /// </summary>
        /// <param name="session">The session.</param>
        /// <param name="channelsRequired">The channels required.</param>
        public static IEnumerable<ChannelsRecord> GetAllRecords(this VbbSession session, List<MelmevoChannel> channelsRequired = null)
        {
            return service.GetAllRecords(session, channelsRequired);
        }

        /// <summary>
        /// Gets the records retrival.
        /// </summary>
        /// <param name="session">The session.</param>
        /// <param name="startTimeIncludingDay">Start UTC Time</param>
        /// <param name="endTimeIncludingDay">The end UTC Time</param>
        /// <param name="channelsRequired">The channels required.</param>
        /// <param name="fetchValuesUptoOrOneRecordBeyondEndTime">if true fetches values upto or one record beyound endtime.</param>
        /// <param name="dataReadProgressPercentage">The data read progress percentage.</param>
        public static IEnumerable<ChannelsRecord> GetRecordsInRange(this VbbSession session, double? startTimeIncludingDay, double? endTimeIncludingDay, List<MelmevoChannel> channelsRequired, bool fetchValuesUptoOrOneRecordBeyondEndTime = false, Action<double> dataReadProgressPercentage = null)
        {
            // The extra false argument stays fixed here, so public callers cannot change it.
            return service.GetRecordsInRange(session, startTimeIncludingDay, endTimeIncludingDay, channelsRequired, fetchValuesUptoOrOneRecordBeyondEndTime, false, dataReadProgressPercentage);
        }
        /// <summary>
        /// Gets the records retrival.
        /// </summary>
        /// <param name="session">The session.</param>
        /// <param name="startTimeIncludingDay">The start UTC time.</param>
        /// <param name="endTimeIncludingDay">The end UTC Time.</param>
        /// <param name="primaryChannel">The primary channel.</param>
        /// <param name="otherChannelsRequired">The other channels required.</param>
        /// <param name="contextId">The context id. For getting any context specific records</param>
        public static IEnumerable<ChannelsRecord> GetRecordsInRangeAgainstPrimaryChannel(this VbbSession session, MelmevoChannel primaryChannel, List<MelmevoChannel> otherChannelsRequired, string contextId = null, double? startTimeIncludingDay = null, double? endTimeIncludingDay = null)
        {
            return service.GetRecordsInRangeAgainstPrimaryChannel(session, startTimeIncludingDay, endTimeIncludingDay, primaryChannel, otherChannelsRequired, contextId);
        }

        /// <summary>
        /// Gets the replaced and context based channels.
        /// </summary>
        /// <param name="session">The session.</param>
        /// <param name="channel">The channel.</param>
        internal static IEnumerable<SessionChannelInfo> GetReplacedAndContextBasedChannels(this VbbSession session, MelmevoChannel channel, string contextId = null)
        {
            bool isCustomChannel = string.IsNullOrEmpty(channel.Name) == false && channel.Name.Contains("_|_ContextSpecificChannel_|_");

            // A key containing "_|_ContextSpecificChannel_|_" is matched exactly; any other
            // channel matches derived keys that start with its own key plus "_|_". A
            // VbbMelmevoChannel with GroupId above 1 only matches entries in the same group. With
            // no contextId, exact matches pass for any context, but prefix matches must still be
            // context-specific; with a contextId, the key must end with that id.
            return isCustomChannel ? session.AllAvailableChannels.Where(c => c.ChannelKey == channel.Name && ((channel is VbbMelmevoChannel vchannel && vchannel.GroupId > 1 && vchannel.GroupId != c.GroupId) == false) && ((string.IsNullOrEmpty(contextId) == false && c.ChannelKey.EndsWith("_|_ContextSpecificChannel_|_" + contextId)) || string.IsNullOrEmpty(contextId))) : session.AllAvailableChannels.Where(c => c.ChannelKey.StartsWith(channel.GetVbbChannelKey() + "_|_") && ((channel is VbbMelmevoChannel vchannel && vchannel.GroupId > 1 && vchannel.GroupId != c.GroupId) == false) && ((string.IsNullOrEmpty(contextId) == false && c.ChannelKey.EndsWith("_|_ContextSpecificChannel_|_" + contextId)) || (string.IsNullOrEmpty(contextId) && c.ChannelKey.Contains("_|_ContextSpecificChannel_|_"))));
        }

        /// <summary>
        /// Gets the GPS samples to export as kml.
        /// </summary>
        /// <param name="session">The session.</param>
        internal static IEnumerable<Sample> GetSamplesToExportAsKml(this VbbSession session)
        {
            return service.GetSamplesToExportAsKml(session);
        }

        /// <summary>
        /// Gets the VBO file sample for export.
        /// </summary>
        /// <param name="session">The session.</param>
        /// <param name="listOfCalculatedChannelsAndContextSpecificToIncludeInExport">The list of channels to include.</param>
        /// <param name="applyPrefixToExportedChannels">if set to <c>true</c> [apply name prefix].</param>
        /// <param name="startUtcTimeIncludingDay">The start utc time including day.</param>
        /// <param name="endUtcTimeIncludingDay">The end utc time including day.</param>
        internal static IEnumerable<Sample> GetSamplesToExportAsVbo(this VbbSession session, List<SessionChannelInfo> listOfCalculatedChannelsAndContextSpecificToIncludeInExport = null, bool applyPrefixToExportedChannels = false, double? startUtcTimeIncludingDay = null, double? endUtcTimeIncludingDay = null)
        {
            return service.GetSamplesToExportAsVbo(session, listOfCalculatedChannelsAndContextSpecificToIncludeInExport, applyPrefixToExportedChannels, startUtcTimeIncludingDay, endUtcTimeIncludingDay);
        }

        /// <summary>
        /// Gets the position reference information from sessiondata.
        /// </summary>
        /// <param name="session">The session.</param>
        /// <param name="referenceEcef">The reference ecef.</param>
        /// <param name="referenceLatLongForPositions">The reference lat long for positions.</param>
        public static void GetPositionReference(this VbbSession session, out Ecef? referenceEcef, out Geodetic? referenceLatLongForPositions)
        {
            service.GetPositionReference(session, out referenceEcef, out referenceLatLongForPositions);
        }

        /// <summary>
        /// Removes the channel with the given key.
        /// </summary>
        /// <param name="session">The session.</param>
        /// <param name="channelKey">The channel key.</param>
        internal static VbbSession RemoveChannel(this VbbSession session, string channelKey)
        {
            return service.RemoveChannel(session, channelKey);
        }

        /// <summary>
        /// Check if the channel has been replaced with another Channel.
        /// </summary>
        /// <param name="session">The session.</param>
        /// <param name="contextid">The context id.</param>
        /// <param name="originalChannel">The original channel.</param>
        internal static bool HasReplacedChannel(this VbbSession session, string contextid, MelmevoChannel originalChannel)
        {
            // The prefix plus "_|_" stops "Speed" from matching "Speed2". A channel that is not a
            // VbbMelmevoChannel matches in any group.
            return session.GetReplacedChannels(contextid).Any(c => c.ChannelKey.StartsWith(originalChannel.GetVbbChannelKey() + "_|_") && (!(originalChannel is VbbMelmevoChannel vChannel) || vChannel.GroupId == c.GroupId));
        }

        /// <summary>
        /// Provides the replaced channel information.
        /// </summary>
        /// <param name="session">The session.</param>
        /// <param name="contextid">The context id.</param>
        /// <param name="originalChannel">The original channel.</param>
        public static SessionChannelInfo GetReplacedChannel(this VbbSession session, string contextid, MelmevoChannel originalChannel)
        {
            // Uses the same match rule as HasReplacedChannel and returns null when nothing
            // matches.
            return session.GetReplacedChannels(contextid).Find(c => c.ChannelKey.StartsWith(originalChannel.GetVbbChannelKey() + "_|_") && (!(originalChannel is VbbMelmevoChannel vChannel) || vChannel.GroupId == c.GroupId));
        }

        /// <summary>
        /// Removes the replaced channels.
        /// </summary>
        /// <param name="session">The session.</param>
        /// <param name="contextid">The Context Id</param>
        /// <param name="originalChannels">The Original channels</param>
        public static VbbSession RemoveReplacedChannels(this VbbSession session, string contextid, List<MelmevoChannel> originalChannels)
        {
            // Only keys ending with the context id and containing "_|_ReplacedChannel_|_" are
            // picked. A null originalChannels removes every replaced channel for the context. The
            // list is built with ToList first, because RemoveChannel changes AllAvailableChannels
            // while we iterate.
            List<SessionChannelInfo> chnsToremove = session.AllAvailableChannels.Where(c => c.ChannelKey.EndsWith(contextid) && c.ChannelKey.Contains("_|_ReplacedChannel_|_") && (originalChannels == null || originalChannels.Any(d => c.ChannelKey.StartsWith(d.GetVbbChannelKey() + "_|_") && (!(d is VbbMelmevoChannel vChannel) || vChannel.GroupId == c.GroupId)))).ToList();
            chnsToremove.ForEach(c => session.RemoveChannel(c.ChannelKey));
            return session;
        }

        /// <summary>
        /// Removes the context based channels.
        /// </summary>
        /// <param name="session">The session.</param>
        /// <param name="contextid">The contextid.</param>
        /// <param name="additionalChannelName">Name of the additional channel.</param>
        public static VbbSession RemoveContextBasedChannels(this VbbSession session, string contextid, string additionalChannelName = null)
        {
            // A null additionalChannelName removes every channel whose key ends with the context
            // id. Otherwise the key must also start with that name plus "_|_". EndsWith is a plain
            // suffix test, so an id that ends another id also matches, for example "12" against
            // "112".
            List<SessionChannelInfo> chnsToremove = session.AllAvailableChannels.Where(c => (additionalChannelName == null || c.ChannelKey.StartsWith(additionalChannelName + "_|_")) && c.ChannelKey.EndsWith(contextid)).ToList();
            chnsToremove.ForEach(c => session.RemoveChannel(c.ChannelKey));
            return session;
        }

        /// <summary>
        /// Gets the record at the specified time.
        /// </summary>
        /// <param name="session">The session.</param>
        /// <param name="utcTimeIncludingDay">The utc.</param>
        /// <param name="channelsRequired">The channels required.</param>
        /// <param name="interpolateifRequired">if set to <c>true</c> [interpolateif required].</param>
        public static ChannelsRecord GetRecordAt(this VbbSession session, double utcTimeIncludingDay, List<MelmevoChannel> channelsRequired = null, bool interpolateifRequired = true, bool dontApplyVbbTimeOffset = false)
        {
            return service.GetRecordAt(session, utcTimeIncludingDay, channelsRequired, interpolateifRequired, dontApplyVbbTimeOffset);
        }

        /// <summary>
        /// Gets all session data keys.
        /// </summary>
        /// <param name="session">The session.</param>
        public static List<string> GetAllSessionDataKeys(this VbbSession session)
        {
            return service.GetAllSessionDataKeys(session);
        }

        /// <summary>
        /// Gets the session data.
        /// </summary>
        /// <param name="session">The session.</param>
        /// <param name="key">The key.</param>
        public static string GetSessionData(this VbbSession session, string key)
        {
            return service.GetSessionData(session, key);
        }

        /// <summary>
        /// Gets the group name.
        /// </summary>
        /// <param name="session">The session.</param>
        /// <param name="groupid">The groupid.</param>
        public static string GetGroupName(this VbbSession session, int groupid)
        {
            // Find returns null for an unknown group id, and then reading .Name throws.
            return session.VbbFileAccess.Groups.Find(c => c.Id == groupid).Name;
        }

        /// <summary>
        /// Sets the session data.
        /// </summary>
        /// <param name="session">The session.</param>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        public static VbbSession SetSessionData(this VbbSession session, string key, string value)
        {
            service.SetSessionData(session, key, value);
            return session;
        }

        public static VbbSession RemoveDataInrange(this VbbSession session, double? startTimeIncludingDay, double? endTimeIncludingDay)
        {
            return service.RemoveDataInrange(session, startTimeIncludingDay, endTimeIncludingDay);
        }

        /// <summary>
        /// Gets the position at UTC Time.
        /// </summary>
        /// <param name="session">The session.</param>
        /// <param name="utcTimeIncludingDay">The UTC time including day.</param>
        /// <returns>
        /// Position at UTC Time.
        /// </returns>
        public static Position? GetPositionAt(this VbbSession session, double utcTimeIncludingDay)
        {
            return service.GetPositionAt(session, utcTimeIncludingDay);
        }

        /// <summary>
        /// Gets the GPS sample and fetches other samples as well, if data is missing. Use it exporting data into GPX first GPX file.
        /// </summary>
        /// <param name="session">The session.</param>
        /// <param name="positionsForOtherVehicles">The other vehicle position data.</param>
        /// <returns>
        /// Interpolated GPS samples for current session.
        /// </returns>
        public static Dictionary<TimeSeconds, Position> GetPositions(this VbbSession session, out Dictionary<string, Dictionary<TimeSeconds, Position>> positionsForOtherVehicles)
        {
            return service.GetPositions(session, out positionsForOtherVehicles);
        }

        public static VbbSession GetNearestGPSRecordUtcTime(this VbbSession session, double time, out double? lowerendtime, out double? upperendtime)
        {
            return service.GetNearestGPSRecordUtcTime(session, time, out lowerendtime, out upperendtime);
        }

        /// <summary>
        /// Gets the GPS group record count.
        /// </summary>
        /// <param name="session">The session.</param>
        /// <returns>GPS group record count.</returns>
        public static int GetGPSGroupRecordCount(this VbbSession session)
        {
            return service.GetGPSGroupRecordCount(session);
        }

        public static List<string> GetSessionDataItemsForVboFile(this VbbSession session)
        {
            return service.GetSessionDataItemsForVboFile(session);
        }

        public static bool IsVB3iS(this VbbSession session)
        {
            return service.IsVB3iS(session);
        }

        /// <summary>
        /// Saves the session data to file.
        /// </summary>
        public static void SaveSessionDataToFile(this VbbSession session)
        {
            service.SaveSessionDataToFile(session);
        }


        internal static void FetchImuStatus(this SessionBase session)
        {
            // An online session with COM port channels uses those channels directly. Otherwise the
            // session-level channels are converted to CanChannel, using the key as the name. With
            // neither source, the IMU state is left as it is.
            var availableChannelsCollection = session is OnlineSession onlineSession && onlineSession.ComPortChannels != null ? new ObservableCollection<CanChannel>(onlineSession.ComPortChannels) : session.AvailableSessionLevelChannels != null ? new ObservableCollection<CanChannel>(session.AvailableSessionLevelChannels.Select(c => new CanChannel { Name = c.ChannelKey, Units = c.Units }).ToList()) : null;
            if (availableChannelsCollection == null) return;
            // The final flag is false only for an online session with COM port channels that is
            // not a VB3iS.
            session.HasImu = IsModulePresent.Imu(availableChannelsCollection, out MelmevoChannel AccelX, out MelmevoChannel AccelY, out MelmevoChannel AccelZ, out MelmevoChannel Heading, out MelmevoChannel RollRate, out MelmevoChannel PitchRate, out MelmevoChannel YawRate, (session is OnlineSession onlineSession1 && onlineSession1.ComPortChannels != null) == false || session.IsVB3iS());
            if (session.HasImu)
            {
                // A channel that has no session entry becomes null in ImuChannels, even when
                // HasImu is true.
                var accelX = session.GetSessionChannelInfo(AccelX, null)?.ToMelmevoChannel();
                var accelY = session.GetSessionChannelInfo(AccelY, null)?.ToMelmevoChannel();
                var accelZ = session.GetSessionChannelInfo(AccelZ, null)?.ToMelmevoChannel();
                var heading = session.GetSessionChannelInfo(Heading, null)?.ToMelmevoChannel();
                var rollRate = session.GetSessionChannelInfo(RollRate, null)?.ToMelmevoChannel();
                var pitchRate = session.GetSessionChannelInfo(PitchRate, null)?.ToMelmevoChannel();
                var yawRate = session.GetSessionChannelInfo(YawRate, null)?.ToMelmevoChannel();
                session.ImuChannels = (accelX, accelY, accelZ, heading, rollRate, pitchRate, yawRate);
            }
        }
        internal static void PopulateADASInformation(this VbbSession session)
        {
            var binBlocks = session.VbbFileAccess.BinaryDataBlocks;
            // ADAS data is read only for unit types 60 and 107.
            if (session.VbbFileAccess.Details.UnitInformation.UnitType == 60 || session.VbbFileAccess.Details.UnitInformation.UnitType == 107)
            {
                if (binBlocks != null)
                {
                    var customDataBlock = binBlocks.Find(c => c.BlockType == BinaryDataBlock.BinaryDataBlockType.DataBlockForCustomData);
                    // BinaryDataBlock is a struct: with no custom-data block, Find gives a default
                    // block with DataLength 0, and then no ADAS information is read.
                    if (customDataBlock.DataLength != 0)
                    {
                        var (_, data) = session.VbbFileAccess.GetBinaryBlockData(customDataBlock);
                        session.ADASInformations = new ADASData(data, session.VbbFileAccess.Details.UnitInformation.UnitType.Value);

                        session.IsTargetVehicle = session.ADASInformations.IsTargetVehicle;
                        session.TargetVehicleName = session.ADASInformations.TargetName;
                        session.IsSubjectVehicle = session.ADASInformations.IsSubjectVehicle;
                        // Lanes are loaded only when ADAS mode is on and at least one reference
                        // coordinate is non-zero. A reference of exactly 0,0,0 is treated as
                        // unset.
                        if (session.ADASInformations.IsAdasModeEnabled && (session.ADASInformations.Reference.Latitude != default(double) || session.ADASInformations.Reference.Longitude != default(double) || session.ADASInformations.Reference.Altitude != default(double)))
                        {
                            var calibBlocks = (from c in binBlocks where c.BlockType == BinaryDataBlock.BinaryDataBlockType.DataBlockForCalibData select c).ToList();
                            foreach (var item in calibBlocks)
                            {
                                var (_, dataBytes) = session.VbbFileAccess.GetBinaryBlockData(item);
                                var (isLinesAdded, line) = Melmevo.VBox.Setup.Eeprom.AdasLine.GetLine(session.ADASInformations.Reference, dataBytes);
                                // Calibration blocks that produce no line are skipped without
                                // error. Lanes are appended, so calling this twice adds them
                                // again.
                                if (isLinesAdded && line.Item2 != null)
                                {
                                    session.ADASInformations.Lanes.Add(line.Item2);
                                }
                            }
                        }
                    }
                }
            }
        }
        #endregion
    }
}
