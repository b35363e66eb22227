using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using System;
using System.Collections.Generic;

namespace Melmevo.SessionManager
{
    /// <summary>
    /// Session where data is cached in the memory.
    /// Suitable for logger sessions, asc, gpx and vbb files.
    /// </summary>
    public abstract class InMemorySessionBase : SessionBase
    {
        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="hostid"></param>
        /// <param name="sessionKey"></param>
        /// <param name="sessionDisplayName"></param>
        /// <param name="type"></param>
        /// <param name="unitType"></param>
        /// <param name="engineType"></param>
        /// <param name="firmWareVersion"></param>
        /// <param name="logRate"></param>
        /// <param name="gpsGroupRecordCount"></param>
        /// <param name="availableChannels"></param>
        /// <param name="sessiondata"></param>
        /// <param name="creationDateTime"></param>
        /// <param name="startTime"></param>
        /// <param name="endTime"></param>
        /// <param name="unitInfo"></param>
        /// <param name="directFileReadForFirstIteration"></param>
        public InMemorySessionBase(string hostid, string sessionKey, string sessionDisplayName,
        VBoxType type, byte? unitType, GpsEngineType engineType, byte firmWareVersion, double logRate, int gpsGroupRecordCount,
        List<SessionChannelInfo> availableChannels, List<KeyValuePair<String, String>> sessiondata,
        String creationDateTime, TimeSeconds? startTime, TimeSeconds? endTime, UnitInformation unitInfo, IEnumerable<Sample> directFileReadForFirstIteration)
        : base(hostid, sessionKey, sessionDisplayName, type, unitType, engineType, firmWareVersion,
            logRate, gpsGroupRecordCount, availableChannels, creationDateTime, startTime, endTime, unitInfo)
        {
            // The storage is told whether this is a live session so that it can handle data the
            // same way as that session type.
            this.Storage = new SessionDataStorage(sessionKey, logRate, this is OnlineSession, DuplicateChannelNames);
            this.SessionData = sessiondata;
            this.DirectFileReadForFirstIteration = directFileReadForFirstIteration;
            // Only sessions given a first-pass sample sequence need an initial scan.
            this.RequiresInitialScan = this.DirectFileReadForFirstIteration != null;
        }

        /// <summary>
        /// Common session data.
        /// This data is available in EEPROM for logger sessions,
        /// In file sessions it is available in the ASC comment line.
        /// </summary>
        public List<KeyValuePair<String, String>> SessionData { get; private set; }

        internal SessionDataStorage Storage { get; private set; }

        internal IEnumerable<Sample> DirectFileReadForFirstIteration { get; set; }

        internal bool RequiresInitialScan { get; set; }
    }
}
