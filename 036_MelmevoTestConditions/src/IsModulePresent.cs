/*
 * Finds up to seven inertial channels (yaw rate, X/Y/Z acceleration, temperature, pitch and roll)
 * in different kinds of channel collections and reports whether any was found. Live CanChannel
 * collections are matched by slot: a channel counts only if it is being sent over serial and has
 * unit type 23, and its channel number 0 to 6 picks the output. Offline collections,
 * MelmevoChannel lists and CanData lists are matched by exact channel name, and the CanData
 * overload also requires exact units. The MelmevoChannel-returning CanChannel overload copies the
 * offline channels into a list and hands the name matching to the List overload. The Sample
 * overload forwards the sample's channels to another overload.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using CanData = Melmevo.FileRoutines.MelmevoDataFile.File.CanData;

namespace Melmevo.TestConditions
{
    /// <summary>
    /// Stateless helpers. Each overload resets all of its outputs and keeps nothing between calls,
    /// so results depend only on the collection passed in.
    /// </summary>
    public static class IsModulePresent
    {
        /// <summary>
        /// Determines if the Imu is present from the specified channels
        /// </summary>
        /// <param name="canChannels">Channels to search in</param>
        /// <param name="yawRate">Found YawRate channel</param>
        /// <param name="xAccel">Found X_Accel channel</param>
        /// <param name="yAccel">Found Y_Accel channel</param>
        /// <param name="temperature">Found Temp channel</param>
        /// <param name="pitch">Found Pitch channel</param>
        /// <param name="roll">Found RollRate channel</param>
        /// <param name="zAccel">Found Z_Accel channel</param>
        /// <param name="isOffline">Set to true if looking at offline channels</param>
        /// <returns>True if at least one channel was found</returns>
        public static bool Imu(ObservableCollection<CanChannel> canChannels, out CanChannel yawRate, out CanChannel xAccel, out CanChannel yAccel, out CanChannel temperature, out CanChannel pitch, out CanChannel roll, out CanChannel zAccel, bool isOffline = false)
        {
            // The result is true once any single channel matches, not when all seven do, so
            // callers must still null-check each output they use.
            bool found = false;
            // Every output starts as null, which the language requires for out parameters. Any
            // role that is not matched is returned as null.
            yawRate = null;
            xAccel = null;
            yAccel = null;
            temperature = null;
            pitch = null;
            roll = null;
            zAccel = null;

            if (isOffline == false)
            {
                // Live mode looks only at channels that are sent over serial and have unit type
                // 23. The name is ignored here, so the slot comes purely from the channel number.
                foreach (CanChannel sensorChannel in canChannels.Where(c => c.IsBeingSentOverSerial && c.UnitType == 23))
                {
                    // If two filtered channels share a channel number, the later one in the
                    // collection overwrites the earlier one.
                    switch (sensorChannel.ChannelNumber)
                    {
                        case 0:
                            yawRate = sensorChannel;
                            break;
                        case 1:
                            xAccel = sensorChannel;
                            break;
                        case 2:
                            yAccel = sensorChannel;
                            break;
                        case 3:
                            temperature = sensorChannel;
                            break;
                        case 4:
                            pitch = sensorChannel;
                            break;
                        case 5:
                            roll = sensorChannel;
                            break;
                        case 6:
                            zAccel = sensorChannel;
                            break;
                    }
                    // This is set for every filtered channel, even when its number is outside 0 to
                    // 6 and no output is filled. For example, a channel numbered 7 makes the
                    // method return true while all seven outputs stay null.
                    found = true;
                }
            }
            else
            {
                // Offline mode has no serial or unit-type filter. Every channel is checked by
                // name, and a later duplicate name replaces an earlier match.
                foreach (CanChannel sensorChannel in canChannels)
                {
                    // string.Equals(string, string) is ordinal and case-sensitive, so "yawrate" or
                    // "YawRate " would not match.
                    if (string.Equals(sensorChannel.Name, "YawRate"))
                    {
                        yawRate = sensorChannel;
                        found = true;
                    }
                    else if (string.Equals(sensorChannel.Name, "X_Accel"))
                    {
                        xAccel = sensorChannel;
                        found = true;
                    }
                    else if (string.Equals(sensorChannel.Name, "Y_Accel"))
                    {
                        yAccel = sensorChannel;
                        found = true;
                    }
                    else if (string.Equals(sensorChannel.Name, "Temp"))
                    {
                        temperature = sensorChannel;
                        found = true;
                    }
                    else if (string.Equals(sensorChannel.Name, "Pitch") || string.Equals(sensorChannel.Name, "PitchRate"))
                    {
                        pitch = sensorChannel;
                        found = true;
                    }
                    else if (string.Equals(sensorChannel.Name, "RollRate"))
                    {
                        roll = sensorChannel;
                        found = true;
                    }
                    else if (string.Equals(sensorChannel.Name, "Z_Accel"))
                    {
                        zAccel = sensorChannel;
                        found = true;
                    }
                }
            }
            // True if at least one channel matched under the mode's rule, otherwise false with all
            // outputs null.
            return found;
        }

        /// <summary>
        /// Determines if the Imu is present from the specified channels
        /// </summary>
        /// <param name="canChannels">Channels to search in</param>
        /// <param name="yawRate">Found YawRate channel</param>
        /// <param name="xAccel">Found X_Accel channel</param>
        /// <param name="yAccel">Found Y_Accel channel</param>
        /// <param name="temperature">Found Temp channel</param>
        /// <param name="pitch">Found Pitch channel</param>
        /// <param name="roll">Found RollRate channel</param>
        /// <param name="zAccel">Found Z_Accel channel</param>
        /// <param name="isOffline">Set to true if looking at offline channels</param>
        /// <returns>True if at least one channel was found</returns>
        public static bool Imu(ObservableCollection<CanChannel> canChannels, out MelmevoChannel yawRate, out MelmevoChannel xAccel, out MelmevoChannel yAccel, out MelmevoChannel temperature, out MelmevoChannel pitch, out MelmevoChannel roll, out MelmevoChannel zAccel, bool isOffline = false)
        {
            bool found = false;
            yawRate = null;
            xAccel = null;
            yAccel = null;
            temperature = null;
            pitch = null;
            roll = null;
            zAccel = null;

            if (isOffline == false)
            {
                // Same live rules as the CanChannel overload, but each hit is copied into a new
                // MelmevoChannel holding its name, value and units at this moment, so later
                // changes to the live channel are not seen through the result.
                foreach (CanChannel sensorChannel in canChannels.Where(c => c.IsBeingSentOverSerial && c.UnitType == 23))
                {
                    // The slot mapping is identical to the CanChannel overload: 0 is yaw rate, 1
                    // is X, 2 is Y, 3 is temperature, 4 is pitch, 5 is roll and 6 is Z.
                    switch (sensorChannel.ChannelNumber)
                    {
                        case 0:
                            yawRate = new MelmevoChannel(sensorChannel.Name, sensorChannel.Value, sensorChannel.Units);
                            break;
                        case 1:
                            xAccel = new MelmevoChannel(sensorChannel.Name, sensorChannel.Value, sensorChannel.Units);
                            break;
                        case 2:
                            yAccel = new MelmevoChannel(sensorChannel.Name, sensorChannel.Value, sensorChannel.Units);
                            break;
                        case 3:
                            temperature = new MelmevoChannel(sensorChannel.Name, sensorChannel.Value, sensorChannel.Units);
                            break;
                        case 4:
                            pitch = new MelmevoChannel(sensorChannel.Name, sensorChannel.Value, sensorChannel.Units);
                            break;
                        case 5:
                            roll = new MelmevoChannel(sensorChannel.Name, sensorChannel.Value, sensorChannel.Units);
                            break;
                        case 6:
                            zAccel = new MelmevoChannel(sensorChannel.Name, sensorChannel.Value, sensorChannel.Units);
                            break;
                    }
                    // As in the CanChannel overload, found becomes true for any filtered channel,
                    // whether or not its number fell into one of the cases.
                    found = true;
                }
            }
            else
            {
                // The capacity is sized to the source count because every channel is copied, not
                // only the matching ones.
                List<MelmevoChannel> channels = new List<MelmevoChannel>(canChannels.Count);

                foreach (CanChannel sensorChannel in canChannels)
                {
                    channels.Add(new MelmevoChannel(sensorChannel.Name, sensorChannel.Value, sensorChannel.Units));
                }

                // The name rules come from the List overload, so offline matching stays in one
                // place. Its return value becomes this method's result.
                found = Imu(channels, out yawRate, out xAccel, out yAccel, out temperature, out pitch, out roll, out zAccel);
            }
            return found;
        }

        /// <summary>
        /// This dereferences sample.CanChannels, so both sample and its CanChannels must be
        /// non-null or a NullReferenceException is thrown.
        /// </summary>
        public static bool Imu(Sample sample, out MelmevoChannel yawRate, out MelmevoChannel xAccel, out MelmevoChannel yAccel, out MelmevoChannel temperature, out MelmevoChannel pitch, out MelmevoChannel roll, out MelmevoChannel zAccel)
        {
            return Imu(sample.CanChannels.Channels, out yawRate, out xAccel, out yAccel, out temperature, out pitch, out roll, out zAccel);
        }

        /// <summary>
        /// This returns the list's own MelmevoChannel instances rather than copies, so changes made
        /// through an output are visible in the list.
        /// </summary>
        public static bool Imu(List<MelmevoChannel> channels, out MelmevoChannel yawRate, out MelmevoChannel xAccel, out MelmevoChannel yAccel, out MelmevoChannel temperature, out MelmevoChannel pitch, out MelmevoChannel roll, out MelmevoChannel zAccel)
        {
            bool found = false;
            yawRate = null;
            xAccel = null;
            yAccel = null;
            temperature = null;
            pitch = null;
            roll = null;
            zAccel = null;

            // Every entry is visited in order, so a later entry with a matching name overwrites an
            // earlier one.
            foreach (MelmevoChannel sensorChannel in channels)
            {
                if (string.Equals(sensorChannel.Name, "YawRate"))
                {
                    yawRate = sensorChannel;
                    found = true;
                }
                else if (string.Equals(sensorChannel.Name, "X_Accel"))
                {
                    xAccel = sensorChannel;
                    found = true;
                }
                else if (string.Equals(sensorChannel.Name, "Y_Accel"))
                {
                    yAccel = sensorChannel;
                    found = true;
                }
                else if (string.Equals(sensorChannel.Name, "Temp"))
                {
                    temperature = sensorChannel;
                    found = true;
                }
                else if (string.Equals(sensorChannel.Name, "Pitch") || string.Equals(sensorChannel.Name, "PitchRate"))
                {
                    pitch = sensorChannel;
                    found = true;
                }
                else if (string.Equals(sensorChannel.Name, "RollRate"))
                {
                    roll = sensorChannel;
                    found = true;
                }
                else if (string.Equals(sensorChannel.Name, "Z_Accel"))
                {
                    zAccel = sensorChannel;
                    found = true;
                }
            }

            return found;
        }

        /// <summary>
        /// The CanData overload requires both the name and the exact units, and the outputs it
        /// builds carry a value of 0 rather than a reading.
        /// </summary>
        public static bool Imu(List<CanData> canChannels, out MelmevoChannel yawRate, out MelmevoChannel xAccel, out MelmevoChannel yAccel, out MelmevoChannel temperature, out MelmevoChannel pitch, out MelmevoChannel roll, out MelmevoChannel zAccel)
        {
            bool found = false;
            yawRate = null;
            xAccel = null;
            yAccel = null;
            temperature = null;
            pitch = null;
            roll = null;
            zAccel = null;

            foreach (CanData canChannel in canChannels)
            {
                // The units must match character for character. For example, a "YawRate" channel
                // with units "deg/s" is skipped and yawRate stays null.
                if (string.Equals(canChannel.Name, "YawRate") && string.Equals(canChannel.Units, "°/s"))
                {
                    yawRate = new MelmevoChannel(canChannel.Name, 0, canChannel.Units);
                    found = true;
                }
                else if (string.Equals(canChannel.Name, "X_Accel") && string.Equals(canChannel.Units, "g"))
                {
                    xAccel = new MelmevoChannel(canChannel.Name, 0, canChannel.Units);
                    found = true;
                }
                else if (string.Equals(canChannel.Name, "Y_Accel") && string.Equals(canChannel.Units, "g"))
                {
                    yAccel = new MelmevoChannel(canChannel.Name, 0, canChannel.Units);
                    found = true;
                }
                else if (string.Equals(canChannel.Name, "Temp") && string.Equals(canChannel.Units, "°C"))
                {
                    temperature = new MelmevoChannel(canChannel.Name, 0, canChannel.Units);
                    found = true;
                }
                else if ((string.Equals(canChannel.Name, "Pitch") || string.Equals(canChannel.Name, "PitchRate")) && string.Equals(canChannel.Units, "°/s"))
                {
                    pitch = new MelmevoChannel(canChannel.Name, 0, canChannel.Units);
                    found = true;
                }
                else if (string.Equals(canChannel.Name, "RollRate") && string.Equals(canChannel.Units, "°/s"))
                {
                    roll = new MelmevoChannel(canChannel.Name, 0, canChannel.Units);
                    found = true;
                }
                else if (string.Equals(canChannel.Name, "Z_Accel") && string.Equals(canChannel.Units, "g"))
                {
                    zAccel = new MelmevoChannel(canChannel.Name, 0, canChannel.Units);
                    found = true;
                }
            }
            // True if at least one name-and-units pair matched. Each output holds the last
            // matching channel, with its value always 0.
            return found;
        }
    }
}
