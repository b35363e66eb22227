/*
 * Builds the tool-tip text for an API module channel from a three-value binding: the module's
 * record id, the channel and an ADAS mode. Convert sorts the record id into a group (remote
 * targets, static targets, line subject, line targets or sign post). It turns the id's offset
 * within that group into a target number or a reference-point letter. The matching helper tests
 * the channel name against a fixed chain of prefixes and fills in that number, that letter or a
 * line number taken from the channel index. Record ids outside these groups give an empty string,
 * and names that match no prefix give "Unknown channel".
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Melmevo.Comms.Serial.ComPort.ApiProtocol;
using static Melmevo.FileRoutines.MelmevoDataFile.VbbFile;
using Melmevo.VBox.Setup;

namespace Melmevo.SetupUI.VBOX3iv2
{
    /// <summary>
    /// Holds no fields, so nothing carries over between calls. ConvertBack throws, so it can only
    /// serve one-way bindings.
    /// </summary>
    internal class ApiModuleChannelToolTipConverter : IMultiValueConverter
    {
        /// <summary>
        /// values must have at least three entries, or indexing throws before any type test runs.
        /// If any of the three pattern tests fails, the switch is skipped and the initial value of
        /// s is returned.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            var s = "";
            // The bound values are positional: record id first, then channel, then ADAS mode. A
            // binding that supplies them in another order fails every pattern.
            if (values[0] is RecordId recordId && values[1] is IVBoxApiChannel channel && values[2] is AdasMode adasMode)
            {
                // Record ids with no case below leave s unchanged.
                switch (recordId)
                {
                    case RecordId.AdasTarget_1:
                    case RecordId.AdasTarget_2:
                    case RecordId.AdasTarget_3:
                        // The enum difference is the position within the remote-target group.
                        // Casting it to byte and adding one makes it one-based, so AdasTarget_1
                        // gives target 1.
                        s = AdasTargetToolTip(adasMode, (byte)(recordId - RecordId.AdasTarget_1) + 1, channel.Name);
                        break;
                    case RecordId.AdasStaticTarget_1:
                    case RecordId.AdasStaticTarget_2:
                    case RecordId.AdasStaticTarget_3:
                        // Same one-based numbering as the remote targets: AdasStaticTarget_1 has
                        // offset 0 and gives static target 1.
                        s = AdasStaticTargetToolTip((byte)(recordId - RecordId.AdasStaticTarget_1) + 1, channel.Name);
                        break;
                    case RecordId.AdasLineSubjectTargetA:
                    case RecordId.AdasLineSubjectTargetB:
                    case RecordId.AdasLineSubjectTargetC:
                        // The offset from AdasLineSubjectTargetA is added to the code of 'A' and
                        // cast back to char, so offset 0 gives 'A' and offset 2 gives 'C'.
                        s = AdasLineSubjectToolTip((char)(((byte)(recordId - RecordId.AdasLineSubjectTargetA)) + 'A'), channel.Name, channel.Index);
                        break;
                    case RecordId.AdasLineTargetA_1:
                    case RecordId.AdasLineTargetB_1:
                    case RecordId.AdasLineTargetC_1:
                        // A single offset from AdasLineTargetA_1 drives two arguments: it is added
                        // to 'A' for the point letter and to 1 for the target number. Offset 0
                        // therefore yields point 'A' and target 1.
                        s = AdasLineTargetToolTip((char)(((byte)(recordId - RecordId.AdasLineTargetA_1)) + 'A'), (byte)(recordId - RecordId.AdasLineTargetA_1) + 1, channel.Name, channel.Index);
                        break;
                    case RecordId.AdasSignPostTarget:
                        // Sign-post text needs only the channel name and index; no group offset is
                        // worked out.
                        s = AdasSignPostToolTip(channel.Name, channel.Index);
                        break;
                }
            }

            return s;
        }

        /// <summary>
        /// Tool tips are display-only, so converting back is not supported and throws.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture) => throw new NotImplementedException();

        /// <summary>
        /// Each branch is a case-sensitive prefix test on channelName, so any digits after a prefix
        /// are not read. The number shown always comes from target. Branches are tried top to
        /// bottom and the first match wins; a name matching none keeps the default text.
        /// </summary>
        private string AdasTargetToolTip(AdasMode adasMode, int target, string channelName)
        {
            var toolTipText = "Unknown channel";
            if (channelName.StartsWith("Range-tg"))
            {
                toolTipText = $"The direct distance between the nearest point on Subject vehicle and Remote VBOX Target {target}. Result in metres.";
            }
            else if (channelName.StartsWith("LngRsv-tg"))
            {
                toolTipText = $"Longitudinal distance between the nearest point on the Subject vehicle and Remote VBOX Target {target}, based on Subject vehicles Robot heading. Result in metres. ";
            }
            else if (channelName.StartsWith("LatRsv-tg"))
            {
                toolTipText = $"Lateral distance between the nearest point on the Subject vehicle and Remote VBOX Target {target}, based on Subject vehicles Robot heading. Result in metres.";
            }
            else if (channelName.StartsWith("LongRref-tg"))
            {
                toolTipText = $"Longitudinal difference between the nearest point on the Subject vehicle and Remote VBOX Target {target}, based on a test track heading reference. Result in metres.";
            }
            else if (channelName.StartsWith("LatRref-tg"))
            {
                toolTipText = $"Lateral difference between the nearest point on the Subject vehicle and Remote VBOX Target {target}, based on a test track heading reference.  Result in metres.";
            }
            else if (channelName.StartsWith("T2Csv-tg"))
            {
                // The channel names quoted in the text carry the same target number, so target 2
                // yields LngRsv-tg2 and LngSsv-tg2.
                toolTipText = $"Time to Collision between the nearest point on the Subject vehicle and Remote VBOX Target {target}, derived from LngRsv-tg{target} and LngSsv-tg{target} channel data.";
            }
            else if (channelName.StartsWith("T2Ctg-tg"))
            {
                toolTipText = $"Time to Collision between the nearest point on the Subject vehicle and Remote VBOX Target {target}, derived from LngRtg-tg1 and LngSsv-tg{target} channel data.";
            }
            else if (channelName.StartsWith("T2C2sv-tg"))
            {
                toolTipText = $"Time to Collision between the nearest point on the Subject vehicle and Remote VBOX Target {target}, derived from LngRsv-tg{target}, LngSsv-tg{target} and Accel-tg{target} channel data.";
            }
            else if (channelName.StartsWith("RelSpd-tg"))
            {
                toolTipText = $"Relative speed between the nearest point on the Subject vehicle and Remote VBOX Target {target}. Result in kilometres per hour.";
            }
            else if (channelName.StartsWith("LngRtg-tg"))
            {
                toolTipText = $"Longitudinal distance between the nearest point on the Subject vehicle and Remote VBOX Target {target}, based on Remote VBOX Target {target} robot heading. Result in metres.";
            }
            else if (channelName.StartsWith("LatRtg-tg"))
            {
                toolTipText = $"Lateral distance between the nearest point on the Subject vehicle and Remote VBOX Target {target}, based on Remote VBOX Target {target} robot heading. Result in metres.";
            }
            else if (channelName.StartsWith("Angle-tg"))
            {
                toolTipText = $"Angle between the nearest point on the Subject vehicle and Remote VBOX Target {target}, based on Subject vehicle Robot heading. Result in degrees.";
            }
            else if (channelName.StartsWith("Latdiff-tg"))
            {
                toolTipText = $"The latitude difference between the nearest point on the Subject vehicle and Remote VBOX Target Vehicle {target}.  Result in minutes.";
            }
            else if (channelName.StartsWith("Lngdiff-tg"))
            {
                toolTipText = $"The longitude difference between the nearest point on the Subject vehicle and Remote VBOX Target {target}.  Result in minutes.";
            }
            else if (channelName.StartsWith("LngSsv-tg"))
            {
                toolTipText = $"The speed between the Subject vehicle and Remote VBOX Target {target} in the longitudinal direction, based on Subject vehicle Robot heading. Result in kilometres per hour.";
            }
            else if (channelName.StartsWith("LatSsv-tg"))
            {
                toolTipText = $"The speed between the Subject vehicle and Remote VBOX Target {target} in the lateral direction, based on Subject vehicle Robot heading. Result in kilometres per hour.";
            }
            else if (channelName.StartsWith("Pntsv-tg"))
            {
                toolTipText = $"Current vehicle point on the Subject vehicle being used for calculations to Remote VBOX Target {target}.";
            }
            else if (channelName.StartsWith("Pnttg"))
            {
                // Pnttg has no hyphen after Pnt, while the branch above tests Pntsv-tg. The two
                // prefixes differ at the fourth character, so neither branch can catch the other's
                // names.
                toolTipText = $"Current vehicle point on the Remote VBOX Target {target} being used for calculations to Subject vehicle.";
            }
            else if (channelName.StartsWith("Status-sv"))
            {
                // Subject-vehicle status text is the same for every target number.
                toolTipText = "The DGPS status of the Subject vehicle.";
            }
            else if (channelName.StartsWith("Status-tg"))
            {
                toolTipText = $"The DGPS status of the Remote VBOX Target {target}.";
            }
            else if (channelName.StartsWith("Spd-tg"))
            {
                toolTipText = $"Remote VBOX Target {target} course over ground speed. Result in kilometres per hour.";
            }
            else if (channelName.StartsWith("Accel-tg"))
            {
                toolTipText = $"Remote VBOX Target {target} acceleration, based on Spd-tg{target}.   Result in standard gravity.";
            }
            else if (channelName.StartsWith("SepTim-tg"))
            {
                toolTipText = $"Separation time between Subject vehicle and Remote VBOX Target {target}.  Result in seconds.";
            }
            else if (channelName.StartsWith("LkTime-tg"))
            {
                toolTipText = $"Rolling time sent over 2.4 GHz Radio link, used to indicate the quality of radio link between Subject vehicle and Remote VBOX Target {target}.";
            }
            else if (channelName.StartsWith("Yawdif-tg"))
            {
                toolTipText = $"Difference between Subject vehicle Robot heading and Remote VBOX Target {target} Robot heading.  Result in degrees.";
            }
            else if (channelName.StartsWith("YawRat-tg"))
            {
                toolTipText = $"Yaw rate of Remote VBOX Target {target}, based off of available IMU data from Remote VBOX Target {target}.  Result in degrees per second.";
            }
            else if (channelName.StartsWith("YawRat-sv"))
            {
                toolTipText = "Yaw rate of Subject vehicle, based off of available IMU data from Subject vehicle.  Result in degrees per second.";
            }
            else if (channelName.StartsWith("TargetType-tg"))
            {
                // Fixed text with no number: this helper is only reached for remote-target record
                // ids, so it always names a Remote VBOX Target.
                toolTipText = "Numerical identifier used to denote if Target is Static Target or Remote VBOX Target.  Will indicate Remote VBOX Target.";
            }
            else if (channelName.StartsWith("X_Pos-tg"))
            {
                toolTipText = $"Difference in metres between local coordinate datum point and Remote VBOX Target {target} position, relative to coordinate frame X axis.";
            }
            else if (channelName.StartsWith("Y_Pos-tg"))
            {
                toolTipText = $"Difference in metres between local coordinate datum point and Remote VBOX Target {target} position, relative to coordinate frame Y axis.";
            }

            return toolTipText;
        }

        /// <summary>
        /// Mirrors the remote-target chain for names using -st prefixes. staticTarget comes from
        /// the static-target record id offset, and unmatched names keep the default text.
        /// </summary>
        private string AdasStaticTargetToolTip(int staticTarget, string channelName)
        {
            var toolTipText = "Unknown channel";
            if (channelName.StartsWith("Range-st"))
            {
                toolTipText = $"The direct distance between the nearest point on Subject vehicle and Static Target {staticTarget}. Result in metres.";
            }
            else if (channelName.StartsWith("LngRsv-st"))
            {
                toolTipText = $"Longitudinal distance between the nearest point on the Subject vehicle and Static Target {staticTarget}, based on Subject vehicles Robot heading. Result in metres.";
            }
            else if (channelName.StartsWith("LatRsv-st"))
            {
                toolTipText = $"Lateral distance between the nearest point on the Subject vehicle and Static Target {staticTarget}, based on Subject vehicles Robot heading. Result in metres.";
            }
            else if (channelName.StartsWith("LongRref-st"))
            {
                toolTipText = $"Longitudinal difference between the nearest point on the Subject vehicle and Static Target {staticTarget}, based on a test track heading reference. Result in metres.";
            }
            else if (channelName.StartsWith("LatRref-st"))
            {
                toolTipText = $"Lateral difference between the nearest point on the Subject vehicle and Static Target {staticTarget}, based on a test track heading reference.\u00A0 Result in metres.";
            }
            else if (channelName.StartsWith("T2Csv-st"))
            {
                // These two texts quote the related channels with a literal X instead of the
                // static-target number.
                toolTipText = $"Time to Collision between the nearest point on the Subject vehicle and Static Target {staticTarget}, derived from LngRsv-tgX and LngSsv-tgX channel data.";
            }
            else if (channelName.StartsWith("T2Ctg-st"))
            {
                toolTipText = $"Time to Collision between the nearest point on the Subject vehicle and Static Target {staticTarget}, derived from LngRtg-tgX and LngSsv-tgX channel data.";
            }
            else if (channelName.StartsWith("LngRtg-st"))
            {
                toolTipText = $"Longitudinal distance between the nearest point on the Subject vehicle and Static Target {staticTarget}, based on Static Target {staticTarget} heading reference. Result in metres.";
            }
            else if (channelName.StartsWith("LatRtg-st"))
            {
                toolTipText = $"Lateral distance between the nearest point on the Subject vehicle and Static Target {staticTarget}, based on Static Target {staticTarget} heading reference. Result in metres.";
            }
            else if (channelName.StartsWith("Angle-st"))
            {
                toolTipText = $"Angle between the nearest point on the Subject vehicle and Static Target {staticTarget}, based on Subject vehicle Robot heading. Result in degrees.";
            }
            else if (channelName.StartsWith("Latdiff-st"))
            {
                toolTipText = $"The latitude difference between the nearest point on the Subject vehicle and Static Target {staticTarget}.  Result in minutes.";
            }
            else if (channelName.StartsWith("Lngdiff-st"))
            {
                toolTipText = $"The longitude difference between the nearest point on the Subject vehicle and Static Target {staticTarget}.  Result in minutes.";
            }
            else if (channelName.StartsWith("LngSsv-st"))
            {
                toolTipText = $"The speed between the Subject vehicle and Static Target {staticTarget} in the longitudinal direction, based on Subject vehicle Robot heading. Result in kilometres per hour.";
            }
            else if (channelName.StartsWith("LatSsv-st"))
            {
                toolTipText = $"The speed between the Subject vehicle and Static Target {staticTarget} in the lateral direction, based on Subject vehicle Robot heading. Result in kilometres per hour.";
            }
            else if (channelName.StartsWith("Yawdif-st"))
            {
                toolTipText = $"Difference between Subject vehicle Robot heading and Static Target {staticTarget} heading reference.\u00A0 Result in degrees.";
            }
            else if (channelName.StartsWith("TargetType-st"))
            {
                toolTipText = "Numerical identifier used to denote if Target is Static Target or Remote VBOX Target.\u00A0 Will indicate Static Target.";
            }
            else if (channelName.StartsWith("Status"))
            {
                toolTipText = "The DGPS status of the Subject vehicle.";
            }

            return toolTipText;
        }

        private string AdasLineSubjectToolTip(char point, string name, byte index)
        {
            var toolTipText = "Unknown channel";
            if (name.StartsWith("Range"))
            {
                toolTipText = $"Lateral Distance of Line Reference Point {point} on the subject vehicle to nearest point on line {(index / 6) + 1}.";
            }
            else if (name.StartsWith("TTC"))
            {
                toolTipText = $"Time to crossing nearest point on line {(index / 6) + 1}, with regards to Line Reference Point {point} of the subject vehicle.";
            }
            else if (name.StartsWith("LatSpdsv"))
            {
                toolTipText = $"Lateral speed of the subject toward line {(index / 6) + 1} with regards to Line Reference Point {point}.";
            }
            else if (name.StartsWith("Anglesv"))
            {
                toolTipText = $"The Angle between the subject Vehicle robot heading and the tangent of line {(index / 6) + 1} from Line Reference Point {point}.";
            }
            else if (name.StartsWith("Status"))
            {
                toolTipText = "DGPS status of Subject vehicle.";
            }
            else if (name.StartsWith("Curvature"))
            {
                toolTipText = $"Curvature of line, at nearest point of line {(index / 6) + 1} to Line Reference Point {point}.";
            }

            return toolTipText;
        }

        /// <summary>
        /// point and targetNum both come from the same record-id offset in Convert. index arrives
        /// as an int holding the channel's index.
        /// </summary>
        private string AdasLineTargetToolTip(char point, int targetNum, string name, int index)
        {
            var toolTipText = "Unknown channel";
            if (name.StartsWith("Range"))
            {
                toolTipText = $"Lateral Distance of Line Reference Point {point} on the Remote VBOX Target {targetNum} vehicle to nearest point on line {index + 1}, measured at right angles to the line.";
            }
            else if (name.StartsWith("TTC"))
            {
                toolTipText = $"Time to crossing nearest point on line {(index / 6) + 1}, with regards to Line Reference Point {point} of the Remote VBOX Target.";
            }
            else if (name.StartsWith("LatSpdtg"))
            {
                toolTipText = $"Lateral speed of the Remote VBOX Target toward line {(index / 6) + 1} with regards to Line Reference Point {point}.";
            }
            else if (name.StartsWith("Angletg"))
            {
                toolTipText = $"The Angle between the Remote VBOX Target robot heading and the tangent of line {(index / 6) + 1} from Line Reference Point {point}.";
            }

            return toolTipText;
        }

        /// <summary>
        /// The detected feature number uses the same six-per-block grouping, so index 12 gives 12 /
        /// 6 + 1 = 3.
        /// </summary>
        private string AdasSignPostToolTip(string name, byte index)
        {
            var toolTipText = "Unknown channel";
            if (name.StartsWith("ID"))
            {
                toolTipText = $"ID of detected sign post {(index / 6) + 1}";
            }
            else if (name.StartsWith("Range"))
            {
                toolTipText = $"Distance to feature (detected in ID {(index / 6) + 1}) from the origin of the field of vision.";
            }
            else if (name.StartsWith("Lat_Range"))
            {
                toolTipText = $"Lateral distance to feature (detected in ID {(index / 6) + 1}) from the origin of the field of vision.";
            }
            else if (name.StartsWith("Lng_Range"))
            {
                toolTipText = $"Longitudinal distance to feature (detected in ID {(index / 6) + 1}) from the origin of the field of vision.";
            }
            else if (name.StartsWith("TTC"))
            {
                toolTipText = $"Time to collision wrt the feature (detected in ID {(index / 6) + 1}) point (seconds).";
            }
            else if (name.StartsWith("Angle"))
            {
                toolTipText = $"Angle to the feature (detected in ID {(index / 6) + 1}) wrt the robot heading channel.";
            }

            return toolTipText;
        }
    }
}
