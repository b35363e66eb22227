using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using Melmevo.VBox.Setup;
using Melmevo.VBox.Setup.Eeprom;
using Xunit;
using static Melmevo.FileRoutines.MelmevoDataFile.VbbFile;

namespace Melmevo.Tests.Setup
{
    /// <summary>
    /// The display module (DSP03) set up through the unit's API: its settings, edited through the
    /// display's wrappers, are the bytes of its memory image that the unit is sent and reads back.
    /// </summary>
    public class Dsp03ApiModelTests
    {
        private static byte[] NewImage()
        {
            var image = new byte[System.Runtime.InteropServices.Marshal.SizeOf(typeof(Dsp03ApiModel.EepromDefinition))];
            // the beep-at-speed value, three digits at 492: 80
            Encoding.ASCII.GetBytes("080").CopyTo(image, 492);
            return image;
        }

        private static MultiFunctionDisplay.MfdData Wrap(byte[] image) =>
            new MultiFunctionDisplay.MfdData(new Dsp03ApiModel(image, null, RecordId.None), null, _ => { });

        [Fact]
        public void SettingsEditedThroughTheDisplayAreReadBackFromTheImage()
        {
            var data = Wrap(NewImage());
            Assert.True(data.BeepAtSpeedIsEnabled);
            Assert.Equal(80u, data.BeepAtSpeed);

            data.Configuration.Display.Brightness = 12;
            data.AccelerationTest.EndSpeedKmh = 100;
            data.PreSetTests[1].Name = "Brake 100";
            data.BeepAtSpeed = 120;

            byte[] image = data.ApiModel.EepromAsByteArray;
            Assert.Equal(12, image[22]);
            Assert.Equal("100", Encoding.ASCII.GetString(image, 44, 3));
            Assert.Equal("120", Encoding.ASCII.GetString(image, 492, 3));

            var readBack = Wrap(image);
            Assert.Equal(12, readBack.Configuration.Display.Brightness);
            Assert.Equal(100u, readBack.AccelerationTest.EndSpeedKmh);
            Assert.Equal("Brake 100", readBack.PreSetTests[1].Name);
            Assert.Equal(120u, readBack.BeepAtSpeed);
        }

        [Fact]
        public void SettingsEditedAfterTheDisplayIsReboundGoToTheNewImage()
        {
            var data = Wrap(NewImage());
            Assert.Equal(0, data.Configuration.Display.Brightness);

            // a later read of the display's memory rebinds the wrappers to the image read
            var reread = new Dsp03ApiModel(NewImage(), null, RecordId.None);
            data.Initialise(reread);
            data.Configuration.Display.Brightness = 12;

            Assert.Equal(12, reread.EepromAsByteArray[22]);
        }

        [Fact]
        public void BeepAtSpeedStoredOffIsTurnedOnAt100()
        {
            byte[] image = NewImage();
            Encoding.ASCII.GetBytes("000").CopyTo(image, 492);
            var data = Wrap(image);
            data.Initialise(data.ApiModel);

            data.BeepAtSpeedIsEnabled = true;

            Assert.Equal(100u, data.BeepAtSpeed);
        }

        [Fact]
        public void ResetClearsTheLapTimesOfTheImage()
        {
            var data = Wrap(NewImage());
            data.LapTiming.LapTimes = new ObservableCollection<Tuple<int, float>> { Tuple.Create(1, 65.5f) };

            data.Reset();

            Assert.All(data.LapTiming.LapTimes, lap => Assert.Equal(0f, lap.Item2));
        }

        [Fact]
        public void PresetLineOfAnRcfFileHasTheTokensItsReaderTakes()
        {
            var data = Wrap(NewImage());
            data.PreSetTests[0].Name = "Accel";

            // 8 presets of 23 bytes and the 6 beep-at-speed tokens, as the "PreSet - {...}" line is read
            string[] tokens = data.PreSetTestAsRcfString.Split(' ');
            Assert.Equal(190, tokens.Length);
            Assert.Equal("Accel", Encoding.ASCII.GetString(tokens.Take(5).Select(t => byte.Parse(t)).ToArray()));
            Assert.Equal(new[] { "48", "56", "48", "0", "0", "0" }, tokens.Skip(184));
        }
    }
}
