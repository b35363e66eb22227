/*
 * Enumerations of set-up choices for digital input and output, robot mode, slave mode and
 * satellite constellation, each member given an explicit value. Members marked
 * LocalizableDescription name a key in VB3iSpeedSensorResources for their display text.
 */
using Melmevo.Core;

namespace Melmevo.VBox.Setup
{
    public enum DigitalInputMode : int
    {
        [LocalizableDescription("BrakeTrigger", typeof(Properties.VB3iSpeedSensorResources))]
        BrakeTrigger = 0,
        [LocalizableDescription("TrackMarker", typeof(Properties.VB3iSpeedSensorResources))]
        TrackMarker = 1,
    }

    public enum DigitalOutputMode : int
    {
        [LocalizableDescription("Speed", typeof(Properties.VB3iSpeedSensorResources))]
        Speed = 0,
        [LocalizableDescription("LapPulse", typeof(Properties.VB3iSpeedSensorResources))]
        LapPulse = 1,
    }

    /// <summary>
    /// Values are not contiguous (0 to 11, then 100 and 101, then 200 to 202), so loops or range
    /// checks must not assume a dense range.
    /// </summary>
    public enum RobotSetupMode : int
    {
        /// <summary>
        /// Below every described mode and has no display text.
        /// </summary>
        Unknown = -1,
        [LocalizableDescription("Off", typeof(Properties.VB3iSpeedSensorResources))]
        Off = 0,
        [LocalizableDescription("Elririx", typeof(Properties.VB3iSpeedSensorResources))]
        Elririx = 1,
        [LocalizableDescription("DsdUfo", typeof(Properties.VB3iSpeedSensorResources))]
        DsdUfo = 2,
        [LocalizableDescription("DsdVehicle", typeof(Properties.VB3iSpeedSensorResources))]
        DsdVehicle = 3,
        [LocalizableDescription("AbdPathFollow", typeof(Properties.VB3iSpeedSensorResources))]
        AbdPathFollow = 4,
        [LocalizableDescription("AbdOpenLoop", typeof(Properties.VB3iSpeedSensorResources))]
        AbdOpenLoop = 5,
        /// <summary>
        /// No member from here on carries a LocalizableDescription, so only Off through AbdOpenLoop
        /// get display text.
        /// </summary>
        AbdPedestrianSubject = 6,
        AbdPedestrianTarget = 7,
        AbdPedestrianSubjectSetDatum = 8,
        AbdPedestrianSubjectSetHeadingRef = 9,
        ElririxEnable = 10,
        ElririxConfigure = 11,
        ElririxTrackHeadingPoint1 = 100,
        ElririxTrackHeadingPoint2 = 101,
        ElririxClearSettings = 200,
        ElririxSetLocalDatum = 201,
        ElririxSetBaseStation_Datum = 202,
        // the robot set-up's mode for a stored value it does not know: no robot mode
        Manual = Off,
    }

    /// <summary>
    /// Backed by a byte, and a cast from 2 to 7 gives an unnamed SlaveMode.
    /// </summary>
    public enum SlaveMode : byte
    {
        Off = 0,

        Abd = 1,

        Melmevo = 8,
    }

    public enum ConstellationType : int
    {
        Glonass = 0,
        Beidou = 1
    }
}
