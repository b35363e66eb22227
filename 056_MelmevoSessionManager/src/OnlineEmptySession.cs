/*
 * An online session that is created before any GNSS readings exist, always under one fixed session
 * key. The constructor scans the available channels for an IMU yaw rate channel and for vertical
 * velocity and heading channels. It also builds a smoothing filter for relative height, and builds
 * a yaw-rate smoother only when no IMU yaw rate channel is found. Each new instance records itself
 * in the static LastInstance and stamps the UTC time it was created. PreviousRecord carries the
 * last GNSS record between calculations, and ClearCalculations drops it when switching between
 * files.
 */
using Melmevo.Core;
using Melmevo.Core.Filters;
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using Melmevo.Utilities;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Melmevo.SessionManager
{
    /// <summary>
    /// Online session, However with not readings from GNSS.
    /// </summary>
    public class OnlineEmptySession: OnlineSession
    {
        /// <summary>
        /// KEy for this type of empty sesion.
        /// </summary>
        public const string OnlineEmptySessionKey = "OnlineEmptySession";

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="hostid"></param>
        /// <param name="type"></param>
        /// <param name="unitType"></param>
        /// <param name="engineType"></param>
        /// <param name="firmWareVersion"></param>
        /// <param name="logRate"></param>
        /// <param name="availableChannels"></param>
        /// <param name="creationDateTime"></param>
        /// <param name="startUtcTime"></param>
        /// <param name="unitInfo"></param>
        /// <param name="ComPortChannels"></param>
        public OnlineEmptySession(
            string hostid,
            VBoxType type,
            byte? unitType,
            GpsEngineType engineType,
            byte firmWareVersion,
            double logRate,
            List<SessionChannelInfo> availableChannels,
            string creationDateTime,
            double startUtcTime,
            UnitInformation unitInfo,
            List<CanChannel> ComPortChannels): base(
                hostid,
                OnlineEmptySessionKey,
                type,
                unitType,
                engineType,
                firmWareVersion,
                logRate,
                availableChannels,
                creationDateTime,
                startUtcTime,
                unitInfo,
                ComPortChannels )
        {
            // Find returns null when no channel has this name, and that null selects the
            // calculated yaw-rate path below.
            this.ImuYawRateChannel = this.AllAvailableChannels.Find(c => c.ChannelName == ChannelNames.IMUYawRate);
            this.HasVerticalVelocity = this.AllAvailableChannels.Any(c => c.StandardChannel == VBoxChannel.VerticalVelocity);
            // Rate of turn counts as available when either the IMU yaw rate channel or a standard
            // heading channel is present.
            this.HasROT = this.ImuYawRateChannel != null || this.AllAvailableChannels.Any(c => c.StandardChannel == VBoxChannel.Heading);
            // The relative height smoother uses a fixed window of 4, whatever the log rate.
            this.RelativeHeightSmoother = new WindowsmoothFilter(4);
            base.Colour = Color.LimeGreen;
            if (this.ImuYawRateChannel == null)
            {
                // The window is a quarter of the log rate, rounded up: 10 Hz gives ceil(2.5) = 3,
                // and 100 Hz gives 25. Math.Max keeps the window at least 1 when the log rate is
                // zero.
                int maxYawrateSize = (int)Math.Ceiling(this.LogRate / 4);
                this.CalculatedYawRateSmoother = new WindowsmoothFilter(Math.Max(maxYawrateSize, 1));
            }
            // Each new instance overwrites this static, so it refers to the most recently
            // constructed empty session.
            LastInstance = this;
            // This is the wall-clock time at construction, not the startUtcTime passed in for the
            // data.
            this.onlineModeConnectionTime = DateTime.UtcNow;
        }

        readonly DateTime onlineModeConnectionTime;

        /// <summary>
        /// To get when the online mode connection was made
        /// </summary>
        public DateTime OnlineModeConnectionTime { get => onlineModeConnectionTime;  }

        internal WindowsmoothFilter RelativeHeightSmoother { get; private set; }

        internal WindowsmoothFilter CalculatedYawRateSmoother { get; private set; }

        internal SessionChannelInfo ImuYawRateChannel { get; private set; }

        internal bool HasVerticalVelocity { get; private set; }

        internal bool HasROT { get; private set; }

        internal GNSSGroupChannelsRecord PreviousRecord { get; set; }

        internal static OnlineEmptySession LastInstance { get; private set; }

        /// <summary>
        /// ClearCalculations done in the code when switching between files.
        /// </summary>
        public void ClearCalculations()
        {
            // With no previous record, the next calculation starts without any earlier sample to
            // compare against.
            PreviousRecord = null;
        }
    }
}
