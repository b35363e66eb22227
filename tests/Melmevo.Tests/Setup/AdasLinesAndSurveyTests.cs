using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;
using Melmevo.Comms.Serial.ComPort;
using Melmevo.FileRoutines;
using Melmevo.Geodetics;
using Melmevo.VBox.Setup;
using Melmevo.VBox.Setup.Eeprom;
using Xunit;
using static Melmevo.FileRoutines.LaneDefinition;

namespace Melmevo.Tests.Setup
{
    /// <summary>
    /// The ADAS page's lines kept in the unit's flash: a line written as the line settings give
    /// its bytes, in the slot layout the port writes, is read back as the same line; and the
    /// vehicle survey's points in the vehicle's frame.
    /// </summary>
    public class AdasLinesAndSurveyTests
    {
        private static readonly Geodetic Reference = new Geodetic(52.0, -1.0, 100.0);

        private static (string FilePath, LaneDefinition Line) Line(LaneTypeIndicator type, int startPoint) =>
            ("test track.vbc", new LaneDefinition(VBoxConfigurationFiles.VbcStructureType.SingleTrack, "test track.vbc", Reference,
                new List<LocalTangentPlane> { new LocalTangentPlane(0, 0, 0), new LocalTangentPlane(10, 0, 0.5), new LocalTangentPlane(20, 5, 1) },
                type, startPoint));

        private static List<byte> Slot((string FilePath, LaneDefinition Line) line)
        {
            var settings = new LineSettings(GEODETICpoint_t.PointNotSet, null, Dispatcher.CurrentDispatcher);
            return SetupProtocol.LaneSlot(line.Line.LaneType, line.Line.ExpectedStartPoint, settings.GetLineAsBytes(line));
        }

        [Fact]
        public void LineWrittenToTheFlash_IsReadBackWithItsNameTypeStartAndPoints()
        {
            var written = Line(LaneTypeIndicator.Circuit, 2);

            var (success, result) = AdasLine.GetLine(Reference, Slot(written));

            Assert.True(success);
            Assert.Equal("test track.vbc", result.FilePath);
            Assert.Equal(LaneTypeIndicator.Circuit, result.Line.LaneType);
            Assert.Equal(2, result.Line.ExpectedStartPoint);
            Assert.Equal(written.Line.NewData.Select(p => (p.North, p.East, p.Down)), result.Line.NewData.Select(p => (p.North, p.East, p.Down)));
        }

        [Fact]
        public void ErasedSlot_HoldsNoLine_AndIsNotCleared()
        {
            var (success, result) = AdasLine.GetLine(Reference, Enumerable.Repeat((byte)0xFF, SetupProtocol.LaneHeaderLength).ToList());

            Assert.True(success);
            Assert.Null(result.Line);
        }

        [Fact]
        public void SlotCutShort_IsNotALine_SoTheLineSettingsClearIt()
        {
            var slot = Slot(Line(LaneTypeIndicator.Lane, 0));

            var (success, _) = AdasLine.GetLine(Reference, slot.Take(slot.Count - 4).ToList());

            Assert.False(success);
        }

        [Fact]
        public void PointSurveyedNorthOfTheOrigin_IsToTheLeft_WhenTheVehicleFacesEast()
        {
            Geodetic north = new LocalTangentPlane(10, 0, 0).ToEcef(Reference).ToGeodetic();

            var point = new SurveyedPoint(SurveyedPointType.Vehicle, Reference, 90, north);

            Assert.Equal(-10, point.Point.X, 2);
            Assert.Equal(0, point.Point.Y, 2);
        }

        // The names of the signals that the lines' CAN output puts in a message other than their own.
        private static IEnumerable<string> SignalsOutsideTheirMessage(VBoxCanChannel[] output) =>
            output.SelectMany(m => m.Signals.Where(s => s.Signal.Identifier != m.Identifier).Select(s => $"{s.Signal.Name} ({s.Signal.Identifier:X} in {m.Identifier:X})"));

        [Fact]
        public void LinesCanOutput_OfTheSubjectsThreePointLine_PutsTheStatusInItsOwnMessage()
        {
            Assert.Empty(SignalsOutsideTheirMessage(DefaultAdasV2CanOutput.Lines(1, 3, 0)));
        }

        [Fact]
        public void LinesCanOutput_OfATargetsThreeLines_PutsEachSignalInItsOwnMessage()
        {
            Assert.Empty(SignalsOutsideTheirMessage(DefaultAdasV2CanOutput.LinesTargetMode(3, 1)));
        }
    }
}
