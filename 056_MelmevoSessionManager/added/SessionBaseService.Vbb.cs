using Melmevo.DataSource;
using Melmevo.FileRoutines.MelmevoDataFile.AscFile;
using System;
using System.Collections.Generic;

namespace Melmevo.SessionManager
{
    /// <summary>
    /// The steps of reading a session kept in a file of records (VBB): a record by its index, the
    /// values of channel groups, the positions of a group and the values of the logs kept beside the
    /// file. A session service whose session is kept that way gives them; other sessions are not
    /// read this way.
    /// </summary>
    internal abstract partial class SessionBaseService<SessionClass>
    {
        protected virtual void DecodeRecordCore(SessionClass session, int recordIndex, out Tuple<double, ChannelsRecord.ChannelRecord, Position?> recordData)
        {
            throw NotReadByRecords(session);
        }

        protected virtual void DecodeRecordFromTempStorageCore(SessionClass session, int recordIndex, IDictionary<int, List<SessionChannelInfo>> sessionChannels, List<SessionChannelInfo> sessionChannelsRequired, out List<Tuple<double, double>> recordedTimes, out Tuple<double, ChannelsRecord.ChannelRecord, Position?> recordData)
        {
            throw NotReadByRecords(session);
        }

        protected virtual void DecodeRecordFromVideoCore(SessionClass session, int recordIndex, SessionChannelInfo channel, List<Tuple<double, double>> recordedTimes, out Tuple<double, ChannelsRecord.ChannelRecord, Position?> recordData)
        {
            throw NotReadByRecords(session);
        }

        protected virtual void DecodeRecordFromTempStorageAndInterpolateExtendedChannelGroupDataCore(SessionClass session, int recordIndex, IDictionary<int, List<SessionChannelInfo>> sessionChannels, List<SessionChannelInfo> sessionChannelsRequired, Func<int, int> extendedChannelGroupIdsToPrimaryGourpIdsMapping, Func<int, double> overgroundSpeedChannelGroupIdsToUtcTimesLookup, out List<Tuple<double, double>> recordedTimes, out Tuple<double, ChannelsRecord.ChannelRecord, Position?> recordData)
        {
            throw NotReadByRecords(session);
        }

        protected virtual void DecodeRecordFromVideoAndInterpolateExtendedChannelGroupDataCore(SessionClass session, int recordIndex, SessionChannelInfo channel, List<Tuple<double, double>> recordedTimes, Func<int, int> extendedChannelGroupIdsToPrimaryGourpIdsMapping, Func<int, double> overgroundSpeedChannelGroupIdsToUtcTimesLookup, out Tuple<double, ChannelsRecord.ChannelRecord, Position?> recordData)
        {
            throw NotReadByRecords(session);
        }

        protected virtual ChannelsDataHelper GetChannelsDataCore(SessionClass session, IDictionary<int, List<SessionChannelInfo>> sessionChannelsByGroup, List<SessionChannelInfo> sessionChannelsRequired, bool dataGotFromTemporaryStorage)
        {
            throw NotReadByRecords(session);
        }

        protected virtual (List<Tuple<double, double>> recordedTimes, int firstrecord, int lastrecord) GetTimeIndexesAndChannelDataGroupCore(SessionClass session, SessionChannelInfo channel, out List<ChannelGroupDataHelper> groupData)
        {
            throw NotReadByRecords(session);
        }

        protected virtual List<SessionChannelInfo> GetExtendedChannelGroupChannelsCore(SessionClass session, List<SessionChannelInfo> sessionChannels)
        {
            throw NotReadByRecords(session);
        }

        protected virtual void GetAscPropertyValueTimes(SessionClass session, IEnumerable<Tuple<double, AscPropertyValue>> ascTimeValsForEveryProperty, ulong startIndex, Dictionary<string, List<(double, double)>> tmpVals)
        {
            throw NotReadByRecords(session);
        }

        protected virtual void GetCanSignalReadValueTimes(SessionClass session, List<CanFullSignal> signalsToRead, ulong startIndex, Dictionary<string, List<(double, double)>> tmpVals)
        {
            throw NotReadByRecords(session);
        }

        protected virtual void GetAscAndCanDataTimes(SessionClass session, List<SessionChannelInfo> ascOrCanChannelDataTimeToGet, ulong startIndex, Dictionary<string, List<(double, double)>> tmpVals)
        {
            throw NotReadByRecords(session);
        }

        protected virtual void GetPositionData(SessionClass session, int latLongChannelGroupId, Dictionary<TimeSeconds, Position> currPositions, Dictionary<string, (int, MelmevoChannel, MelmevoChannel, MelmevoChannel)> otherVehicleChannels, Dictionary<string, Dictionary<TimeSeconds, Position>> positionsForOtherVehiclesTemp)
        {
            throw NotReadByRecords(session);
        }

        private static NotSupportedException NotReadByRecords(SessionClass session) => new NotSupportedException($"A {session?.GetType().Name} is not read record by record from a file.");
    }
}
