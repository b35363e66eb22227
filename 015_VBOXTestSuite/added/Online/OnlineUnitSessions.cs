namespace VBOXTestSuite.Online
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using Melmevo.Comms.Serial;
    using Melmevo.Core;
    using Melmevo.DataSource;
    using Melmevo.SessionManager;
    using static Melmevo.FileRoutines.MelmevoDataFile.VbbFile;

    /// <summary>
    /// The sessions of the unit just connected, made from its logged channels
    /// (<see cref="LoggedChannelsManager"/>) as a file played online makes them from the file's:
    /// the empty session that stands for the connection and the online session that takes the
    /// records of the unit's serial stream (<see cref="VBoxSerialStream"/>), one record a message.
    /// </summary>
    public class OnlineUnitSessions
    {
        /// <summary>
        /// The standard channels whose fields the unit's serial stream carries (those that
        /// <see cref="VBoxSerialStream"/> reads into a message's <see cref="VBoxData"/>).
        /// </summary>
        public const VBoxChannel StreamChannels = VBoxChannel.Satellites | VBoxChannel.Dgps | VBoxChannel.BrakeTrigger | VBoxChannel.DualAntenna
            | VBoxChannel.Time | VBoxChannel.Latitude | VBoxChannel.Longitude | VBoxChannel.Speed | VBoxChannel.Heading | VBoxChannel.Height
            | VBoxChannel.VerticalVelocity | VBoxChannel.LongAccelerationG | VBoxChannel.LatAccelerationG | VBoxChannel.GlonassSatellites
            | VBoxChannel.GpsSatellites | VBoxChannel.SolutionType | VBoxChannel.SpeedQuality | VBoxChannel.TriggerTimeSec;

        /// <summary>
        /// The log rate the online sessions are made with: the unit's logged channels do not give
        /// it and the connection does not ask it (the README lists this chosen value).
        /// </summary>
        public const double UnitLogRate = 20;

        private readonly VBoxSerialStream stream = new VBoxSerialStream();

        /// <summary>Makes the sessions of the unit connected on the port from the unit's logged channels.</summary>
        public OnlineUnitSessions(string hostId, LoggedChannelsManager channels, string portName)
        {
            var available = channels.Loggedchannels
                .Select(c => new SessionChannelInfo(new VbbMelmevoChannel(c.StandardChannel, c.ChannelName, c.Units, c.GroupId, ((RecordId)c.GroupId).ToString()),
                    c.UnitType, c.SerialNumber, c.ChannelIndex, c.SentOverSerial, channels.HasCanHub))
                .ToList();

            // The stream's standard channels that no logged channel names (the time, the satellites...).
            available.AddRange(Enum.GetValues(typeof(VBoxChannel)).Cast<VBoxChannel>()
                .Where(c => c != VBoxChannel.None && (c & (c - 1)) == 0 && (StreamChannels & c) == c)
                .Distinct()
                .Where(c => channels.Loggedchannels.All(l => l.StandardChannel != c))
                .Select(c => new SessionChannelInfo(c)));

            string created = DateTime.Now.ToString("dd/MM/yyyy @ HH:mm:ss", CultureInfo.InvariantCulture);
            var unitInfo = new UnitInformation();
            this.Connection = new OnlineEmptySession(hostId, VBoxType.VBox3i, null, GpsEngineType.Unknown, 0, UnitLogRate, available.ToList(), created, 0,
                unitInfo, new List<CanChannel>())
            {
                PortName = portName,
            };
            this.Session = new OnlineSession(hostId, Guid.NewGuid().ToString(), VBoxType.VBox3i, null, GpsEngineType.Unknown, 0, UnitLogRate, available.ToList(),
                created, 0, unitInfo, new List<CanChannel>())
            {
                PortName = portName,
            };
            this.stream.MessagesReceived += this.MessagesReceived;
        }

        /// <summary>The empty session that stands for the connection (it carries the smoothing the records start from).</summary>
        public OnlineEmptySession Connection { get; }

        /// <summary>The session that takes the unit's records.</summary>
        public OnlineSession Session { get; }

        /// <summary>Reads the bytes received from the unit; each whole message becomes a record of the online session.</summary>
        public void Add(IEnumerable<byte> received)
        {
            this.stream.Add(received);
        }

        private void MessagesReceived(object sender, VBoxSerialMessageEventArgs e)
        {
            foreach (var message in e.Data)
            {
                this.Session.AddRecord(new GNSSGroupChannelsRecord(new VbbOnlineSample(message.VBox, StreamChannels, new List<VbbMelmevoChannel>())));
            }
        }
    }
}
