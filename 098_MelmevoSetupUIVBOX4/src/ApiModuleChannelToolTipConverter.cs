/*
 * Builds the tool-tip text for an ADAS channel shown in a multi-binding. Convert reads a record
 * id, a channel and an ADAS mode from the bound values and picks a helper by the record id's
 * group: moving target, static target, subject line, target line or sign post. It derives a target
 * number or a reference-point letter from the id's offset within that group. Each helper tests the
 * channel name against a fixed chain of prefixes and fills the number into a format string,
 * falling back to "Unknown channel". Input of the wrong types, or a record id outside every group,
 * gives an empty string.
 */
using System;
using System.Globalization;
using System.Windows.Data;

using static Melmevo.FileRoutines.MelmevoDataFile.VbbFile;
using Melmevo.VBox.Setup;
using Melmevo.SetupUI.VBOX4;
using Melmevo.Comms.Serial.ComPort.ApiProtocol;   

namespace Melmevo.SetupUI.VBOX4
{
    /// <summary>
    /// The binding must supply its values in the order record id, channel, ADAS mode, because
    /// Convert reads them by position.
    /// </summary>
    class ApiModuleChannelToolTipConverter : IMultiValueConverter
    {
        /// <summary>
        /// Returns a string in every path: the helper's text when a group matches, otherwise the
        /// empty string set up below.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // These locals start with placeholder values and are overwritten before they are used;
            // the placeholders are never passed to a helper.
            RecordId 
                recordId = 0;
            IVBoxApiChannel
                channel = null;
            AdasMode 
                adasMode = AdasMode.Adas808;
            // Starts empty, so an input that fails a type check or a record id with no case yields
            // no tool tip at all, unlike a helper's "Unknown channel".
            string toolTip = "";
            // values[0] must be a boxed RecordId; null or any other type skips straight to the
            // empty result.
            if (values[0] is RecordId)
            {
                recordId = (RecordId)values[0];   
                // The as cast gives null for a value that is not a channel, and the next check
                // then treats it the same as a missing channel.
                channel = values[1] as IVBoxApiChannel;
                // values[2] is read only after a channel has been found, and it must be an
                // AdasMode for any helper to run.
                if ((channel != null) && values[2] is AdasMode)
                {
                    adasMode = (AdasMode)values[2];
                    // Each group of cases is a family of record ids, and a member's offset from
                    // the family's first id picks the target number or point letter. These offsets
                    // rely on each family's members being consecutive enum values.
                    switch (recordId)
                    {
                        case RecordId.ADASTarget1Data:
                        case RecordId.ADASTarget2Data:
                        case RecordId.ADASTarget3Data:
                            // Example: ADASTarget3Data minus ADASTarget1Data is 2, plus 1 gives
                            // target 3, which fills every placeholder of the moving-target text.
                            toolTip = AdasTargetToolTip(adasMode, (byte)(recordId - RecordId.ADASTarget1Data + 1), channel.Name);
                            break;
                        case RecordId.ADASStaticTarget1Data:
                        case RecordId.ADASStaticTarget2Data:
                        case RecordId.ADASStaticTarget3Data:
                            // The static targets use the same offset scheme, so
                            // ADASStaticTarget2Data gives static target 2.
                            toolTip = AdasStaticTargetToolTip((byte)(recordId - RecordId.ADASStaticTarget1Data + 1), channel.Name);
                            break;
                        case RecordId.ADASLine12SubjectData:
                        case RecordId.ADASLine34SubjectData:
                        case RecordId.ADASLine56SubjectData:
                            // The offset is added to 'A', so ADASLine12SubjectData gives reference
                            // point 'A' and ADASLine56SubjectData gives 'C'. The channel index is
                            // passed so the helper can work out the line number.
                            toolTip = AdasLineSubjectToolTip((char)((recordId - RecordId.ADASLine12SubjectData) + 'A'), channel.Name, channel.Index);
                            break;
                        case RecordId.ADASLine12TargetData:
                        case RecordId.ADASLine34TargetData:
                        case RecordId.ADASLine56TargetData:
                            // The point letter and the target number both come from the same
                            // offset, so ADASLine34TargetData yields point 'B' and target 2.
                            toolTip = AdasLineTargetToolTip((char)((recordId - RecordId.ADASLine12TargetData) + 'A'), (byte)(recordId - RecordId.ADASLine12TargetData + 1), channel.Name, channel.Index);
                            break;
                        case RecordId.ADASSignPostData:
                            // Sign-post channels have no target or point letter; only the channel
                            // index tells one detected sign from another.
                            toolTip = AdasSignPostToolTip(channel.Name, channel.Index);
                            break;
                        // Any other record id, including records that are not ADAS data, leaves
                        // the tool tip empty.
                        default:
                            break;
                    }
                }
            }
            return toolTip;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // Only one-way conversion is supported; a binding that tries to write back gets this
            // exception.
            throw new NotImplementedException();
        }

        /// <summary>
        /// Picks the text for a moving-target channel from the first prefix in the chain that the
        /// name starts with. No later branch is tested after a match.
        /// </summary>
        private string AdasTargetToolTip(AdasMode adasMode, int target, string channelName)
        {
            // Returned unchanged when no prefix matches, so an unrecognised name shows "Unknown
            // channel" rather than a blank tip.
            string toolTip = "Unknown channel";
            // StartsWith is used instead of an equality test, so names with a suffix after the
            // prefix still match, such as LngRsv-tg1 from the texts below.
            if (channelName.StartsWith("Range-tg"))
            {
                toolTip = string.Format("The direct distance between the nearest point on Subject vehicle and Remote VBOX Target {0}. Result in metres.", target);
            }
            else if (channelName.StartsWith("LngRsv-tg"))
            {
                toolTip = string.Format("Longitudinal distance between the nearest point on the Subject vehicle and Remote VBOX Target {0}, based on Subject vehicles Robot heading. Result in metres. ", target);            
            }
            else if (channelName.StartsWith("LatRsv-tg"))
            {
                toolTip = string.Format("Lateral distance between the nearest point on the Subject vehicle and Remote VBOX Target {0}, based on Subject vehicles Robot heading. Result in metres.", target);            
            }
            else if (channelName.StartsWith("LongRref-tg"))
            {
                toolTip = string.Format("Longitudinal difference between the nearest point on the Subject vehicle and Remote VBOX Target {0}, based on a test track heading reference. Result in metres.", target);            
            }
            else if (channelName.StartsWith("LatRref-tg"))
            {
                toolTip = string.Format("Lateral difference between the nearest point on the Subject vehicle and Remote VBOX Target {0}, based on a test track heading reference.  Result in metres.", target); 
            }
            else if (channelName.StartsWith("T2Csv-tg"))
            {
                // The same target number fills every placeholder, so target 2 cites LngRsv-tg2 and
                // LngSsv-tg2.
                toolTip = string.Format("Time to Collision between the nearest point on the Subject vehicle and Remote VBOX Target {0}, derived from LngRsv-tg{1} and LngSsv-tg{2} channel data.", target, target, target); 
            }
            else if (channelName.StartsWith("T2Ctg-tg"))
            {
                toolTip = string.Format("Time to Collision between the nearest point on the Subject vehicle and Remote VBOX Target {0}, derived from LngRtg-tg1 and LngSsv-tg{1} channel data.", target, target); 
            }
            else if (channelName.StartsWith("T2C2sv-tg"))
            {
                // All four placeholders receive the target number, so target 1 cites LngRsv-tg1,
                // LngSsv-tg1 and Accel-tg1.
                toolTip = string.Format("Time to Collision between the nearest point on the Subject vehicle and Remote VBOX Target {0}, derived from LngRsv-tg{1}, LngSsv-tg{2} and Accel-tg{3} channel data.", target, target, target, target); 
            }
            else if (channelName.StartsWith("RelSpd-tg"))
            {
                toolTip = string.Format("Relative speed between the nearest point on the Subject vehicle and Remote VBOX Target {0}. Result in kilometres per hour.", target); 
            }
            else if (channelName.StartsWith("LngRtg-tg"))
            {
                toolTip = string.Format("Longitudinal distance between the nearest point on the Subject vehicle and Remote VBOX Target {0}, based on Remote VBOX Target {1} robot heading. Result in metres.", target, target); 
            }
            else if (channelName.StartsWith("LatRtg-tg"))
            {
                toolTip = string.Format("Lateral distance between the nearest point on the Subject vehicle and Remote VBOX Target {0}, based on Remote VBOX Target {1} robot heading. Result in metres.", target, target); 
            }
            else if (channelName.StartsWith("Angle-tg"))
            {
                toolTip = string.Format("Angle between the nearest point on the Subject vehicle and Remote VBOX Target {0}, based on Subject vehicle Robot heading. Result in degrees.", target); 
            }
            else if (channelName.StartsWith("Latdiff-tg"))
            {
                toolTip = string.Format("The latitude difference between the nearest point on the Subject vehicle and Remote VBOX Target Vehicle {0}.  Result in minutes.", target);
            }
            else if (channelName.StartsWith("Lngdiff-tg"))
            {
                toolTip = string.Format("The longitude difference between the nearest point on the Subject vehicle and Remote VBOX Target {0}.  Result in minutes.", target);
            }
            else if (channelName.StartsWith("LngSsv-tg"))
            {
                toolTip = string.Format("The speed between the Subject vehicle and Remote VBOX Target {0} in the longitudinal direction, based on Subject vehicle Robot heading. Result in kilometres per hour.", target); 
            }
            else if (channelName.StartsWith("LatSsv-tg"))
            {
                toolTip = string.Format("The speed between the Subject vehicle and Remote VBOX Target {0} in the lateral direction, based on Subject vehicle Robot heading. Result in kilometres per hour.", target); 
            }
            else if (channelName.StartsWith("Pntsv-tg"))
            {
                toolTip = string.Format("Current vehicle point on the Subject vehicle being used for calculations to Remote VBOX Target {0}.", target); 
            }
            else if (channelName.StartsWith("Pnttg"))
            {
                toolTip = string.Format("Current vehicle point on the Remote VBOX Target {0} being used for calculations to Subject vehicle.", target); 
            }
            else if (channelName.StartsWith("Status-sv"))
            {
                // The subject-vehicle status text takes no number, so the target argument has no
                // effect in this branch, as with the subject yaw-rate text below.
                toolTip = "The DGPS status of the Subject vehicle."; 
            }
            else if (channelName.StartsWith("Status-tg"))
            {
                toolTip = string.Format("The DGPS status of the Remote VBOX Target {0}.", target); 
            }
            else if (channelName.StartsWith("Spd-tg"))
            {
                toolTip = string.Format("Remote VBOX Target {0} course over ground speed. Result in kilometres per hour.", target); 
            }
            else if (channelName.StartsWith("Accel-tg"))
            {
                toolTip = string.Format("Remote VBOX Target {0} acceleration, based on Spd-tg{1}.   Result in standard gravity.", target, target); 
            }
            else if (channelName.StartsWith("SepTim-tg"))
            {
                toolTip = string.Format("Separation time between Subject vehicle and Remote VBOX Target {0}.  Result in seconds.", target); 
            }
            else if (channelName.StartsWith("LkTime-tg"))
            {
                toolTip = string.Format("Rolling time sent over 2.4 GHz Radio link, used to indicate the quality of radio link between Subject vehicle and Remote VBOX Target {0}.", target); 
            }
            else if (channelName.StartsWith("Yawdif-tg"))
            {
                toolTip = string.Format("Difference between Subject vehicle Robot heading and Remote VBOX Target {0} Robot heading.  Result in degrees.", target); 
            }
            else if (channelName.StartsWith("YawRat-tg"))
            {
                toolTip = string.Format("Yaw rate of Remote VBOX Target {0}, based off of available IMU data from Remote VBOX Target {1}.  Result in degrees per second.", target, target); 
            }
            else if (channelName.StartsWith("YawRat-sv"))
            {
                toolTip = "Yaw rate of Subject vehicle, based off of available IMU data from Subject vehicle.  Result in degrees per second."; 
            }
            else if (channelName.StartsWith("TargetType-tg"))
            {
                // The text is fixed for every target number and states that the channel indicates
                // a Remote VBOX Target.
                toolTip = "Numerical identifier used to denote if Target is Static Target or Remote VBOX Target.  Will indicate Remote VBOX Target."; 
            }
            else if (channelName.StartsWith("X_Pos-tg"))
            {
                toolTip = string.Format("Difference in metres between local coordinate datum point and Remote VBOX Target {0} position, relative to coordinate frame X axis.", target); 
            }
            else if (channelName.StartsWith("Y_Pos-tg"))
            {
                toolTip = string.Format("Difference in metres between local coordinate datum point and Remote VBOX Target {0} position, relative to coordinate frame Y axis.", target); 
            }

            // Holds either one formatted text or the fallback; exactly one branch can assign it.
            return toolTip;
        }

        /// <summary>
        /// The static-target counterpart of the chain above, filling staticTarget into the {0} and
        /// {1} slots. It ends with a bare "Status" prefix, tested last, so the more specific names
        /// above take precedence and any remaining name starting with "Status" gets the
        /// subject-vehicle DGPS text.
        /// </summary>
        private string AdasStaticTargetToolTip(int staticTarget, string channelName)
        {
            string toolTip = "Unknown channel";
            if (channelName.StartsWith("Range-st"))
            {
                toolTip = string.Format("The direct distance between the nearest point on Subject vehicle and Static Target {0}. Result in metres.", staticTarget);
            }
            else if (channelName.StartsWith("LngRsv-st"))
            {
                toolTip = string.Format("Longitudinal distance between the nearest point on the Subject vehicle and Static Target {0}, based on Subject vehicles Robot heading. Result in metres.", staticTarget);
            }
            else if (channelName.StartsWith("LatRsv-st"))
            {
                toolTip = string.Format("Lateral distance between the nearest point on the Subject vehicle and Static Target {0}, based on Subject vehicles Robot heading. Result in metres.", staticTarget);
            }
            else if (channelName.StartsWith("LongRref-st"))
            {
                toolTip = string.Format("Longitudinal difference between the nearest point on the Subject vehicle and Static Target {0}, based on a test track heading reference. Result in metres.", staticTarget);
            }
            else if (channelName.StartsWith("LatRref-st"))
            {
                toolTip = string.Format("Lateral difference between the nearest point on the Subject vehicle and Static Target {0}, based on a test track heading reference.\u00A0 Result in metres.", staticTarget);
            }
            else if (channelName.StartsWith("T2Csv-st"))
            {
                // Only {0} takes the static target number; the derivation channels are written
                // with a literal X instead of a number.
                toolTip = string.Format("Time to Collision between the nearest point on the Subject vehicle and Static Target {0}, derived from LngRsv-tgX and LngSsv-tgX channel data.", staticTarget);
            }
            else if (channelName.StartsWith("T2Ctg-st"))
            {
                toolTip = string.Format("Time to Collision between the nearest point on the Subject vehicle and Static Target {0}, derived from LngRtg-tgX and LngSsv-tgX channel data.", staticTarget);
            }
            else if (channelName.StartsWith("LngRtg-st"))
            {
                // Both placeholders receive the same number, so static target 3 reads "Static
                // Target 3, based on Static Target 3 heading reference".
                toolTip = string.Format("Longitudinal distance between the nearest point on the Subject vehicle and Static Target {0}, based on Static Target {1} heading reference. Result in metres.", staticTarget, staticTarget);
            }
            else if (channelName.StartsWith("LatRtg-st"))
            {
                toolTip = string.Format("Lateral distance between the nearest point on the Subject vehicle and Static Target {0}, based on Static Target {1} heading reference. Result in metres.", staticTarget, staticTarget);
            }
            else if (channelName.StartsWith("Angle-st"))
            {
                toolTip = string.Format("Angle between the nearest point on the Subject vehicle and Static Target {0}, based on Subject vehicle Robot heading. Result in degrees.", staticTarget);
            }
            else if (channelName.StartsWith("Latdiff-st"))
            {
                toolTip = string.Format("The latitude difference between the nearest point on the Subject vehicle and Static Target {0}.  Result in minutes.", staticTarget);
            }
            else if (channelName.StartsWith("Lngdiff-st"))
            {
                toolTip = string.Format("The longitude difference between the nearest point on the Subject vehicle and Static Target {0}.  Result in minutes.", staticTarget);
            }
            else if (channelName.StartsWith("LngSsv-st"))
            {
                toolTip = string.Format("The speed between the Subject vehicle and Static Target {0} in the longitudinal direction, based on Subject vehicle Robot heading. Result in kilometres per hour.", staticTarget);
            }
            else if (channelName.StartsWith("LatSsv-st"))
            {
                toolTip = string.Format("The speed between the Subject vehicle and Static Target {0} in the lateral direction, based on Subject vehicle Robot heading. Result in kilometres per hour.", staticTarget);
            }
            else if (channelName.StartsWith("Yawdif-st"))
            {
                toolTip = string.Format("Difference between Subject vehicle Robot heading and Static Target {0} heading reference.\u00A0 Result in degrees.", staticTarget);
            }
            else if (channelName.StartsWith("TargetType-st"))
            {
                toolTip = "Numerical identifier used to denote if Target is Static Target or Remote VBOX Target.\u00A0 Will indicate Static Target.";
            }
            else if (channelName.StartsWith("Status"))
            {
                toolTip = "The DGPS status of the Subject vehicle.";
            }
            return toolTip;
        }

        private string AdasLineSubjectToolTip(char point, string name, byte index)
        {
            string toolTip = "Unknown channel";
            if (name.StartsWith("Range"))
            {
                toolTip = string.Format("Lateral Distance of Line Reference Point {0} on the subject vehicle to nearest point on line {1}.", point, index / 6 + 1);
            }
            else if (name.StartsWith("TTC"))
            {
                toolTip = string.Format("Time to crossing nearest point on line {0}, with regards to Line Reference Point {1} of the subject vehicle.", index / 6 + 1, point);
            }
            else if (name.StartsWith("LatSpdsv"))
            {
                toolTip = string.Format("Lateral speed of the subject toward line {0} with regards to Line Reference Point {1}.", index / 6 + 1, point);
            }
            else if (name.StartsWith("Anglesv"))
            {
                toolTip = string.Format("The Angle between the subject Vehicle robot heading and the tangent of line {0} from Line Reference Point {1}.", index / 6 + 1, point);
            }
            else if (name.StartsWith("Status"))
            {
                // The status text carries no point or line number, so it is the same for every
                // line and reference point.
                toolTip = "DGPS status of Subject vehicle.";
            }
            else if (name.StartsWith("Curvature"))
            {
                toolTip = string.Format("Curvature of line, at nearest point of line {0} to Line Reference Point {1}.", index / 6 + 1, point);
            }
            return toolTip;
        }

        /// <summary>
        /// The target-line variant. The point letter and the target number arrive from Convert, and
        /// the channel's index is passed in as an int.
        /// </summary>
        private string AdasLineTargetToolTip(char point, int targetNum, string name, int index)
        {
            string toolTip = "Unknown channel";
            if (name.StartsWith("Range"))
            {
                toolTip = string.Format("Lateral Distance of Line Reference Point {0} on the Remote VBOX Target {1} vehicle to nearest point on line {2}, measured at right angles to the line.", point, targetNum, index + 1);
            }
            else if (name.StartsWith("TTC"))
            {
                toolTip = string.Format("Time to crossing nearest point on line {0}, with regards to Line Reference Point {1} of the Remote VBOX Target.", index / 6 + 1, point);
            }
            else if (name.StartsWith("LatSpdtg"))
            {
                toolTip = string.Format("Lateral speed of the Remote VBOX Target toward line {0} with regards to Line Reference Point {1}.", index / 6 + 1, point);
            }
            else if (name.StartsWith("Angletg"))
            {
                toolTip = string.Format("The Angle between the Remote VBOX Target robot heading and the tangent of line {0} from Line Reference Point {1}.", index / 6 + 1, point); 
            }
             return toolTip;
        }

        /// <summary>
        /// Sign-post channels: index / 6 + 1 gives the sign number, so index 13 gives 13 / 6 = 2,
        /// plus 1, making sign 3.
        /// </summary>
        private string AdasSignPostToolTip(string name, byte index)
        {
            string toolTip = "Unknown channel";
            // "ID" is tested first. The "Range", "Lat_Range" and "Lng_Range" prefixes cannot
            // shadow one another, because each starts with different characters.
            if (name.StartsWith("ID"))
            {
                toolTip = string.Format("ID of detected sign post {0}", index/6 + 1);
            }
            else if (name.StartsWith("Range"))
            {
                toolTip = string.Format("Distance to feature (detected in ID {0}) from the origin of the field of vision.", index / 6 + 1);
            }
            else if (name.StartsWith("Lat_Range"))
            {
                toolTip = string.Format("Lateral distance to feature (detected in ID {0}) from the origin of the field of vision.", index / 6 + 1);
            }
            else if (name.StartsWith("Lng_Range"))
            {
                toolTip = string.Format("Longitudinal distance to feature (detected in ID {0}) from the origin of the field of vision.", index / 6 + 1);
            }
            else if (name.StartsWith("TTC"))
            {
                toolTip = string.Format("Time to collision wrt the feature (detected in ID {0}) point (seconds).", index / 6 + 1);
            }
            else if (name.StartsWith("Angle"))
            {
                toolTip = string.Format("Angle to the feature (detected in ID {0}) wrt the robot heading channel.", index / 6 + 1);
            }
            // Remains "Unknown channel" when none of the six prefixes match.
            return toolTip;
        }
    }
}
