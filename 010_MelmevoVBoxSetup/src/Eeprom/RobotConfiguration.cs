/*
 * Holds a packed robot configuration record whose fields sit back to back in declaration order,
 * renders it as three text lines, and adds a conditional AppendLine helper for StringBuilder.
 */
using System;
using System.Text;

namespace Melmevo.VBox.Setup.Eeprom
{
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 1)]
    public struct RobotConfig_t
    {
        public GEODETICpoint_t TrackPt1;
        public GEODETICpoint_t TrackPt2;
        public ENUpoint_t PedestrianOffset;
        public Can02Data_t PedestrianX;
        public Can02Data_t PedestrianY;
        public DataTypes.ByteSwapped.Single Mode;
        public DataTypes.ByteSwapped.Single TrackHeading;

        public override string ToString()
        {
            // Mode is stored as a float; Convert.ToInt32 rounds to the nearest even integer, so
            // 2.5 becomes 2 (HumaneticsUfo).
            int modeValue = Convert.ToInt32((float)Mode);

            // Values outside 0–7, such as 9 or -1, are shown as Off.
            string modeString =
                Enum.IsDefined(typeof(RobotConfig_t.RobotMode), modeValue) ?
                ((RobotConfig_t.RobotMode)modeValue).ToString() : RobotConfig_t.RobotMode.Off.ToString();
            return new StringBuilder()
                .AppendLine($"Mode : {modeString}")
                .AppendLine($"Track points 1 : {TrackPt1}, 2 : {TrackPt2}, Heading {TrackHeading}°")
                .AppendLine($"Pedestrian Offset : {PedestrianOffset}, X : {PedestrianX}, Y : {PedestrianY}")
                .ToString();
        }

        #region Enums

        public enum RobotMode : int
        {
            Off,
            Elririx,
            HumaneticsUfo,
            HumaneticsVehicle,
            AbdPathFollow,
            AbdOpenLoop,
            AbdPedestrianSubject,
            AbdPedestrianTarget
        };

        #endregion

    }

    internal static class StringBuilderExtensionMethods
    {
        /// <summary>
        /// The predicate runs once; when it is false nothing is appended, and the builder is
        /// returned either way for chaining.
        /// </summary>
        internal static StringBuilder AppendWhen(this StringBuilder @this, Func<bool> predicate, string value)
        {
            if (predicate())
            {
                @this.AppendLine(value);
            }
            return @this;
        }
    }
}
