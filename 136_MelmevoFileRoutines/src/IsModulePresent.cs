/*
 * Finds IMU channels in several kinds of channel source and hands them back through seven out
 * parameters, returning true if at least one was found. The live, non-offline path matches
 * channels sent over serial with UnitType 23 by channel number. Every other path matches by exact,
 * case-sensitive channel name. The offline and VB3iS paths first copy the CAN channels into
 * MelmevoChannel objects and then reuse the private name matchers. The file CanData overload also
 * checks units. Outputs that nothing matched stay null.
 */
using CommunityToolkit.Mvvm.Messaging;
using Melmevo.FileRoutines.MelmevoDataFile.File;
using CanData = Melmevo.FileRoutines.MelmevoDataFile.File.CanData;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Melmevo.DataSource;
using Melmevo.DataSource.CanFd;
using Melmevo.DataSource.CanFd.Interfaces;
using CanChannel = Melmevo.DataSource.CanChannel;

namespace Melmevo.FileRoutines
{
    public static class IsModulePresent
    {
        /// <summary>
        /// isVb3iS takes precedence over isOffline: if both are true, the VB3iS names are used.
        /// </summary>
        public static bool Imu(ObservableCollection<CanChannel> canChannels, out MelmevoChannel yawRate, out MelmevoChannel xAccel, out MelmevoChannel yAccel, out MelmevoChannel temperature, out MelmevoChannel pitch, out MelmevoChannel roll, out MelmevoChannel zAccel, bool isOffline = false, bool isVb3iS = false)
        {
            bool imuPresent = false;
            yawRate = null;
            xAccel = null;
            yAccel = null;
            temperature = null;
            pitch = null;
            roll = null;
            zAccel = null;

            if (!isOffline && !isVb3iS)
            {
                // Channel numbers 0 to 6 fill the outputs, and a repeated number overwrites the
                // earlier channel. A qualifying channel with any other number, for example 7,
                // still sets imuPresent to true but fills no output.
                foreach (CanChannel channel in canChannels.Where(c=>c.IsBeingSentOverSerial && c.UnitType ==23))
                {
                    switch (channel.ChannelNumber)
                    {

                        case 0:
                            yawRate = new MelmevoChannel(channel.Name, channel.Value, channel.Units);
                            break;
                        case 1:
                            xAccel = new MelmevoChannel(channel.Name, channel.Value, channel.Units);
                            break;
                        case 2:
                            yAccel = new MelmevoChannel(channel.Name, channel.Value, channel.Units);
                            break;
                        case 3:
                            temperature = new MelmevoChannel(channel.Name, channel.Value, channel.Units);
                            break;
                        case 4:
                            pitch = new MelmevoChannel(channel.Name, channel.Value, channel.Units);
                            break;
                        case 5:
                            roll = new MelmevoChannel(channel.Name, channel.Value, channel.Units);
                            break;
                        case 6:
                            zAccel = new MelmevoChannel(channel.Name, channel.Value, channel.Units);
                            break;
                    }
                    imuPresent = true;
                }
            }
            else
            {
                // Copies the name, current value and units so the List<MelmevoChannel> matchers
                // below can be used.
                var list = new List<MelmevoChannel>(canChannels.Count);

                foreach (var canChannel in canChannels)
                {
                    list.Add(new MelmevoChannel(canChannel.Name, canChannel.Value, canChannel.Units));
                }

                if(isVb3iS)
                {
                    imuPresent = ImuForVB3iS(list, out yawRate, out xAccel, out yAccel, out temperature, out pitch, out roll, out zAccel);
                }
                else
                {
                    imuPresent = Imu(list, out yawRate, out xAccel, out yAccel, out temperature, out pitch, out roll, out zAccel);
                }
            }

            return imuPresent;

        }

        /// <summary>
        /// These are the same eight names the private name-based Imu matcher recognises, compared
        /// case-sensitively. The VB3iS "…Imu" names are not included.
        /// </summary>
        public static bool IsImuChannel(string channelName)
        {
            return string.Equals(channelName, "YawRate") ||
                   string.Equals(channelName, "X_Accel") ||
                   string.Equals(channelName, "Y_Accel") ||
                   string.Equals(channelName, "Temp") ||
                   string.Equals(channelName, "Pitch") ||
                   string.Equals(channelName, "PitchRate") ||
                   string.Equals(channelName, "RollRate") ||
                   string.Equals(channelName, "Z_Accel");
        }

        /// <summary>
        /// Assigns the sample's own channel objects to the outputs rather than new instances.
        /// </summary>
        public static bool Imu(Sample sample, out MelmevoChannel yawRate, out MelmevoChannel xAccel, out MelmevoChannel yAccel, out MelmevoChannel temperature, out MelmevoChannel pitch, out MelmevoChannel roll, out MelmevoChannel zAccel)
        {
            return Imu(sample.CanChannels.Channels, out yawRate, out xAccel, out yAccel, out temperature, out pitch, out roll, out zAccel);
        }

        /// <summary>
        /// Later matches overwrite earlier ones. Both "Pitch" and "PitchRate" feed pitch, so
        /// whichever comes last in the list wins, and roll is filled only by "RollRate".
        /// </summary>
        private static bool Imu(List<MelmevoChannel> channels, out MelmevoChannel yawRate, out MelmevoChannel xAccel, out MelmevoChannel yAccel, out MelmevoChannel temperature, out MelmevoChannel pitch, out MelmevoChannel roll, out MelmevoChannel zAccel)
        {
            var imuPresent = false;

            yawRate = null;
            xAccel = null;
            yAccel = null;
            temperature = null;
            pitch = null;
            roll = null;
            zAccel = null;


            foreach (var channel in channels)
            {
                if (string.Equals(channel.Name, "YawRate"))
                {
                    yawRate = channel;
                    imuPresent = true;
                }
                else if (string.Equals(channel.Name, "X_Accel"))
                {
                    xAccel = channel;
                    imuPresent = true;
                }
                else if (string.Equals(channel.Name, "Y_Accel"))
                {
                    yAccel = channel;
                    imuPresent = true;
                }
                else if (string.Equals(channel.Name, "Temp"))
                {
                    temperature = channel;
                    imuPresent = true;
                }
                else if (string.Equals(channel.Name, "Pitch") || string.Equals(channel.Name, "PitchRate"))
                {
                    pitch = channel;
                    imuPresent = true;
                }
                else if (string.Equals(channel.Name, "RollRate"))
                {
                    roll = channel;
                    imuPresent = true;
                }
                else if (string.Equals(channel.Name, "Z_Accel"))
                {
                    zAccel = channel;
                    imuPresent = true;
                }
            }
            return imuPresent;
        }

        /// <summary>
        /// No VB3iS name maps to temperature, so that output is always null here, even when this
        /// method returns true.
        /// </summary>
        private static bool ImuForVB3iS(List<MelmevoChannel> channels, out MelmevoChannel yawRate, out MelmevoChannel xAccel, out MelmevoChannel yAccel, out MelmevoChannel temperature, out MelmevoChannel pitch, out MelmevoChannel roll, out MelmevoChannel zAccel)
        {
            var imuPresent = false;

            yawRate = null;
            xAccel = null;
            yAccel = null;
            temperature = null;
            pitch = null;
            roll = null;
            zAccel = null;


            foreach (var channel in channels)
            {
                if (string.Equals(channel.Name, "YawRateImu"))
                {
                    yawRate = channel;
                    imuPresent = true;
                }
                else if (string.Equals(channel.Name, "XAccelImu"))
                {
                    xAccel = channel;
                    imuPresent = true;
                }
                else if (string.Equals(channel.Name, "YAccelImu"))
                {
                    yAccel = channel;
                    imuPresent = true;
                }
                else if (string.Equals(channel.Name, "PitchRateImu"))
                {
                    pitch = channel;
                    imuPresent = true;
                }
                else if (string.Equals(channel.Name, "RollRateImu"))
                {
                    roll = channel;
                    imuPresent = true;
                }
                else if (string.Equals(channel.Name, "ZAccelImu"))
                {
                    zAccel = channel;
                    imuPresent = true;
                }
            }
            return imuPresent;
        }

        /// <summary>
        /// Unlike the other matchers, a name counts only together with its exact unit string. For
        /// example, "YawRate" in anything other than "°/s" is skipped, and "X_Accel" must be in
        /// "g". The outputs are new channels with value 0 because file CanData gives only names and
        /// units here.
        /// </summary>
        public static bool Imu(List<CanData> canChannels, out MelmevoChannel yawRate, out MelmevoChannel xAccel, out MelmevoChannel yAccel, out MelmevoChannel temperature, out MelmevoChannel pitch, out MelmevoChannel roll, out MelmevoChannel zAccel)
        {
            var imuPresent = false;

            yawRate = null;
            xAccel = null;
            yAccel = null;
            temperature = null;
            pitch = null;
            roll = null;
            zAccel = null;

            foreach (var channel in canChannels)
            {
                if (string.Equals(channel.Name, "YawRate") && string.Equals(channel.Units, "°/s"))
                {
                    yawRate = new MelmevoChannel(channel.Name, 0, channel.Units);
                    imuPresent = true;
                }
                else if (string.Equals(channel.Name, "X_Accel")  && string.Equals(channel.Units, "g"))
                {
                    xAccel = new MelmevoChannel(channel.Name, 0, channel.Units);
                    imuPresent = true;
                }
                else if (string.Equals(channel.Name, "Y_Accel")  && string.Equals(channel.Units, "g"))
                {
                    yAccel = new MelmevoChannel(channel.Name, 0, channel.Units);
                    imuPresent = true;
                }
                else if (string.Equals(channel.Name, "Temp")  && string.Equals(channel.Units, "°C"))
                {
                    temperature = new MelmevoChannel(channel.Name, 0, channel.Units);
                    imuPresent = true;
                }
                else if ((string.Equals(channel.Name, "Pitch") || string.Equals(channel.Name, "PitchRate"))  && string.Equals(channel.Units, "°/s"))
                {
                    pitch = new MelmevoChannel(channel.Name, 0, channel.Units);
                    imuPresent = true;
                }
                else if (string.Equals(channel.Name, "RollRate")  && string.Equals(channel.Units, "°/s"))
                {
                    roll = new MelmevoChannel(channel.Name, 0, channel.Units);
                    imuPresent = true;
                }
                else if (string.Equals(channel.Name, "Z_Accel")  && string.Equals(channel.Units, "g"))
                {
                    zAccel = new MelmevoChannel(channel.Name, 0, channel.Units);
                    imuPresent = true;
                }
            }
            return imuPresent;
        }
    }
}
