using Melmevo.Core;
using System;
using System.IO.MemoryMappedFiles;
using System.IO;
using Melmevo.Setup.Eeprom;
using System.Linq;
using Melmevo.Compression;
using Melmevo.FileRoutines.VbbFileEnums;
using static Melmevo.FileRoutines.MelmevoDataFile.VbbFile.HelperMethods;
using Melmevo.FileRoutines.MelmevoDataFile.File;

namespace Melmevo.FileRoutines
{
    /// <summary>
    /// Class to encapsulate routines to load and save data from .dvbbin files.
    /// </summary>
    namespace MelmevoDataFile
    {
        /// <summary>
        /// Class to encapsulate a .vbb file.
        /// </summary>
        public partial class VbbFile
        {
            /// <summary>
            /// The available channel keys to then use to get the required channels.
            /// </summary>
            /// 
            public enum ChannelKey
            {
                //Group 0x02 - Output specific Data
                EventMarker = 10240,

                //Group 0x08 - Nvs Specific Data
                GnssExtraGPSSatellites = 10260,
                /// <summary>
                /// These values are channel keys stored in the file, so they must not be
                /// renumbered.
                /// </summary>
                GnssExtraGlonassSatellites = 10261,
                GnssExtraGalileoSatellites = 10262,
                GnssExtraBeiDouSatellites = 10263,

                //Rack IO
                DualAntennaStatus = 3584,
                PitchAngle = 3585,
                RollAngle = 3586,
                TrueHeading = 3588,
                /// <summary>
                /// Values from 256 upward are a separate key range from the 3584 rack values, so
                /// the numbers are not ordered by group.
                /// </summary>
                GnssSatellites = 256,
                GnssSpeed = 260,
                GnssGlonassSatellites = 272,
                GnssGPSSatellites = 273,

                // the VBOX 4 module's (091) key of the first channel of the module whose id the dual
                // antenna calibrations send on completion (RecordId.VboxTrueHeading, 201): chosen
                RawImuAccelerationX = 201 << 8,
            }

            /// <summary>
            /// The avaailable datatypes
            /// </summary>
            public enum DataType : byte
            {
                /// <summary>
                /// No data specified.
                /// </summary>
                None = (byte)0,
                /// <summary>
                /// One byte data type.
                /// </summary>
                Byte,
                /// <summary>
                /// Unsigned two byte.
                /// </summary>
                UInt16,
                /// <summary>
                /// Signed two byte.
                /// </summary>
                Int16,
                /// <summary>
                /// Unsigned four byte.
                /// </summary>
                UInt32,
                /// <summary>
                /// Signed four byte.
                /// </summary>
                Int32,
                /// <summary>
                /// Unsigned eight byte.
                /// </summary>
                UInt64,
                /// <summary>
                /// Signed eight byte.
                /// </summary>
                Int64,
                /// <summary>
                /// Single - four byte.
                /// </summary>
                Single,
                /// <summary>
                /// Double - eight byte.
                /// </summary>
                Double,

                /// <summary>
                /// Time - four byte - Milliseconds.
                /// </summary>
                Time,
                /// <summary>
                /// Date - eight byte - internally held as a Windows Date.
                /// </summary>
                DateTime,
                /// <summary>
                /// String - only allowed for 80 byte channels
                /// </summary>
                String,
                /// <summary>
                /// Channel is an array of bytes
                /// </summary>
                ByteArray,
            }

#pragma warning disable 1591
            /// <summary>
            /// Enum to define which time to use
            /// </summary>
            public enum FileTime
            {
                /// <summary>
                /// GPS time
                /// </summary>
                Gps = 0,
                /// <summary>
                /// UTC time
                /// </summary>
                Utc,
            }

            /// <summary>
            /// Enum to define which type of datetime to use
            /// </summary>
            public enum DateTimeType
            {
                /// <summary>
                /// Creation time (default)
                /// </summary>
                Creation = 0,
                /// <summary>
                /// Date time 
                /// </summary>
                Date,
                /// <summary>
                /// Append time
                /// </summary>
                Append,
                // the names the session manager gives them: a date item alone, and an appended
                // recording (a new date with its time)
                NewDateOnly = Date,
                NewDateWithTime = Append
            }

#pragma warning restore 1591

            /// <summary>
            /// Interface to provide routines and properties to a channel definition.
            /// i.e. not a group.
            /// </summary>
            public interface IChannelDefinition
            {
                /// <summary>
                /// The name of the channel
                /// </summary>
                string Name
                {
                    // This is the only member the interface requires of a channel.
                    get;
                }
            }

            /// <summary>
            /// This enum contains flags that indicate which of the controllable settings,
            /// that is:
            /// <list type="bullet">
            /// <Style>
            /// </Style>
            /// <item>
            /// <term><see cref="Log"/></term>
            /// </item>
            /// <item>
            /// <term><see cref="SendOverCan"/></term>
            /// </item>
            /// <item>
            /// <term><see cref="NameAndUnits"/></term>
            /// </item>
            /// </list>
            /// can be used for a particular record.
            /// </summary>
            [Flags]
            public enum ModifibleSettings
            {
                /// <summary>
                /// None of the controllable settings can be modified.
                /// </summary>
                None = 0,
                /// <summary>
                /// The Log settings for that record can be modified. i.e. switch the logging on or off.
                /// </summary>
                Log = 1,
                /// <summary>
                /// The Can settings can be modified.
                /// </summary>
                SendOverCan = 2,
                /// <summary>
                /// The name and/or the units in the channel definition can be modified.
                /// </summary>
                NameAndUnits = 4,
            }
        }
    }
}
