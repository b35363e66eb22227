using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Melmevo.Core;
using static Melmevo.FileRoutines.MelmevoDataFile.VbbFile;

namespace Melmevo.VBox.Setup.Eeprom
{
    /// <summary>
    /// The settings of a multi-function display (DSP03) as the unit's API reads and writes them:
    /// the display module's memory image (<see cref="Eeprom"/>), its parameter names and the
    /// channels the unit sends to it over CAN.
    /// The layout is written from its callers: the preset tests start at byte 244 and the
    /// beep-at-speed value at byte 492 (the RCF strings of <see cref="MultiFunctionDisplay.MfdData"/>
    /// read them there), a preset test is 23 bytes (the RCF PreSet line has 23 tokens a test),
    /// and the other fields are in the order and sizes of the display's serial-link layout
    /// (<see cref="MultiFunctionDisplayModel"/>); the 16 lap times fill the 64 bytes between the
    /// preset tests and the beep-at-speed value.
    /// </summary>
    public class Dsp03ApiModel
    {
        /// <summary>Time allowed for the unit to answer a write of the settings.</summary>
        const int WriteTimeoutMilliseconds = 2500;

        /// <summary>The memory image; a field, so that the wrappers can set its parts by reference.</summary>
        internal EepromDefinition Eeprom;

        /// <summary>The image as last read from or written to the unit.</summary>
        byte[] imageOnUnit;

        internal Dsp03ApiModel(byte[] data, IVBoxApi vboxApi, RecordId moduleId)
        {
            this.Eeprom = (EepromDefinition)StructureFunctions.Create(data, typeof(EepromDefinition));
            this.imageOnUnit = this.EepromAsByteArray;
            this.VBoxApi = vboxApi;
            this.ModuleId = moduleId;

            // The display's own parameters are the channels of its module, in their order, so that
            // an index in the memory image (module id 0) is an index in this list.
            this.Parameters = vboxApi?.ApiModuleChannels(moduleId)?.Select(c => c.Name).ToList() ?? new List<string>();
        }

        /// <summary>The unit the display is connected to.</summary>
        internal IVBoxApi VBoxApi { get; }

        /// <summary>The display module's record id in the unit's data.</summary>
        internal RecordId ModuleId { get; }

        /// <summary>The names of the display's own parameters.</summary>
        internal List<string> Parameters { get; }

        /// <summary>The memory image as bytes, laid out as the unit holds it.</summary>
        internal byte[] EepromAsByteArray => StructureFunctions.StructureToByteArray(this.Eeprom);

        internal (byte startIndex, byte endIndex) GeneralParameters => (this.Eeprom.GeneralParameterStart, this.Eeprom.GeneralParameterEnd);

        internal (byte startIndex, byte endIndex) AccelParameters => (this.Eeprom.AccelParameterStart, this.Eeprom.AccelParameterEnd);

        internal (byte startIndex, byte endIndex) DecelParameters => (this.Eeprom.DecelParameterStart, this.Eeprom.DecelParameterEnd);

        internal (byte startIndex, byte endIndex) LapTimingParameters => (this.Eeprom.LapParameterStart, this.Eeprom.LapParameterEnd);

        /// <summary>
        /// The names of the channels that the unit's other modules send over CAN, which the display
        /// can show, module by module in the unit's order.
        /// </summary>
        internal List<string> CanParameters => this.CanChannels.Select(c => c.name).ToList();

        /// <summary>
        /// The module and index of the channel sent over CAN with the name; module <see cref="RecordId.None"/>
        /// and index 0 when no such channel is sent.
        /// </summary>
        internal ChannelInfo_t GetCanChannelInfo_t(string name) =>
            this.CanChannels.Where(c => string.Equals(c.name, name)).Select(c => c.channel).FirstOrDefault();

        /// <summary>
        /// Writes the settings to the display when they differ from what the unit holds.
        /// </summary>
        internal void UpdateUnit()
        {
            byte[] image = this.EepromAsByteArray;
            if (this.VBoxApi != null && !image.SequenceEqual(this.imageOnUnit)
                && this.VBoxApi.SetModuleEeprom(this.ModuleId, 0, image.ToList(), WriteTimeoutMilliseconds))
            {
                this.imageOnUnit = image;
            }
        }

        IEnumerable<(string name, ChannelInfo_t channel)> CanChannels =>
            this.VBoxApi?.Modules?
                .Where(m => m.VbbId != this.ModuleId)
                .SelectMany(m => m.Channels.Where(c => c.IsBeingSentOverCan)
                    .Select(c => (c.Name, new ChannelInfo_t { ModuleId = m.VbbId, Index = c.Index })))
            ?? Enumerable.Empty<(string, ChannelInfo_t)>();

        #pragma warning disable SA1134 // Attributes should not share line

        /// <summary>
        /// The display's memory image: 495 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
        internal struct EepromDefinition
        {
            /// <summary>The channels of the four places of main screen 1 (bytes 0-7).</summary>
            internal ChannelInfo_t Screen1TL;
            internal ChannelInfo_t Screen1TR;
            internal ChannelInfo_t Screen1BL;
            internal ChannelInfo_t Screen1BR;

            /// <summary>The channels of main screen 2 (bytes 8-15).</summary>
            internal ChannelInfo_t Screen2TL;
            internal ChannelInfo_t Screen2TR;
            internal ChannelInfo_t Screen2BL;
            internal ChannelInfo_t Screen2BR;

            /// <summary>The channel of the target screen (bytes 16-17).</summary>
            internal ChannelInfo_t ScreenTarget;

            /// <summary>Indices of the display's own parameters on the lap timing screen (bytes 18-21).</summary>
            internal byte ScreenLapTimingTL;
            internal byte ScreenLapTimingTR;
            internal byte ScreenLapTimingBL;
            internal byte ScreenLapTimingBR;

            /// <summary>Brightness and contrast, 0 to 19 (bytes 22, 23).</summary>
            internal byte BrightnessPosition;
            internal byte ContrastPosition;
            internal byte VelocityIsMph;
            internal byte DistanceIsMetres;
            internal byte FourParamsPerPage;

            /// <summary>0 English, otherwise <see cref="OtherLanguage"/>.</summary>
            internal byte DefaultLanguage;
            internal byte OtherLanguage;
            internal byte SplitFromStart;
            internal byte PulseDigitalOutput;
            internal byte CanBaudRate;
            internal byte BraketriggerNotify;

            /// <summary>Bytes 33-43.</summary>
            internal Target_t Target;

            /// <summary>Bytes 44-60.</summary>
            internal StringThreeBytes AccelTestEndSpeed;
            internal StringThreeBytes AccelTestStartSpeed;
            internal StringThreeBytes DecelTestEndSpeed;
            internal StringThreeBytes DecelTestStartSpeed;
            internal StringFiveBytes AccelTestDistance;

            /// <summary>First and last index of each group of the display's parameters (bytes 61-68).</summary>
            internal byte GeneralParameterStart;
            internal byte GeneralParameterEnd;
            internal byte AccelParameterStart;
            internal byte AccelParameterEnd;
            internal byte DecelParameterStart;
            internal byte DecelParameterEnd;
            internal byte LapParameterStart;
            internal byte LapParameterEnd;

            /// <summary>Start/finish line (0), splits (1-6) and finish line (7): bytes 69-196.</summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            internal Split_t[] Splits;

            /// <summary>Bytes 197-243, which no caller names.</summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 47)]
            internal byte[] Reserved;

            /// <summary>Bytes 244-427.</summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            internal PreSetTest_t[] PreSetTest;

            /// <summary>Lap times in hundredths of a second (bytes 428-491).</summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            internal uint[] LapTimes;

            /// <summary>Speed, as three digits, at which the display beeps; "000" off (bytes 492-494).</summary>
            internal StringThreeBytes BeepAtSpeed;
        }

        /// <summary>
        /// A split line: two points, longitudes (with the opposite sign) and latitudes in minutes
        /// times 100000, in the order x2, y2, x1, y1 (16 bytes).
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 16)]
        internal struct Split_t
        {
            internal int X2;
            internal int Y2;
            internal int X1;
            internal int Y1;
        }

        /// <summary>
        /// The target screen's settings: 1 + 5 + 5 = 11 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi, Size = 11)]
        internal struct Target_t
        {
            internal byte IsBuzzerEnabled;
            internal StringFiveBytes Minimum;
            internal StringFiveBytes Target;
        }

        /// <summary>
        /// A preset test: 11 + 5 + 3 + 3 + 1 = 23 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi, Size = 23)]
        internal struct PreSetTest_t
        {
            internal StringElevenBytes Name;
            internal StringFiveBytes Distance;
            internal StringThreeBytes StartSpeed;
            internal StringThreeBytes EndSpeed;
            internal byte Trigger;
        }

        #pragma warning restore SA1134 // Attributes should not share line
    }
}

// the display module also imports the namespace of the API models by name; the model is
// declared beside the EEPROM records, where the display's other files look for it
namespace Melmevo.VBox.Setup.Eeprom.ApiModels
{
}
