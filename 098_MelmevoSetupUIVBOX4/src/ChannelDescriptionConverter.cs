/*
 * Turns a channel's record identifier, channel object and ADAS mode into help content for the
 * setup UI. Most channels get a descriptive string, and a few ADAS range channels get a bitmap
 * when an image is requested. Convert checks that the three bound values have the expected types
 * and picks a helper by record identifier. It passes that helper a target number, line letter or
 * channel index worked out from the identifier's offset within its group. Each helper walks a
 * chain of name tests and returns the first match, falling back to "Unknown channel", or to null
 * for an image request on a moving target. The class holds no state, so one instance can serve any
 * number of bindings.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using static Melmevo.FileRoutines.MelmevoDataFile.VbbFile;
using Melmevo.VBox.Setup;

namespace Melmevo.SetupUI.VBOX4;

/// <summary>
/// One-way multi-binding converter. The binding must pass record identifier, channel and mode in
/// that order, and the converter parameter decides between image and text output.
/// </summary>
internal class ChannelDescriptionConverter : IMultiValueConverter
{
    /// <summary>
    /// Returns null whenever the three values lack the expected types, for example while a binding
    /// still delivers DependencyProperty.UnsetValue, and also for record identifiers with no case
    /// below. Fewer than three values would make the indexing throw before any type test runs.
    /// </summary>
    public object? Convert(object[] values, Type targetType, object? parameter, CultureInfo culture)
    {
        // Only a boxed boolean true selects image mode; a string "True" written as a plain XAML
        // parameter, false, or null all give text mode. The flag is passed on only to the
        // moving-target helper, so every other record type yields text whatever the parameter.
        var imageRequired = parameter is true;
        // Stays null unless a case below assigns it, which makes null the result for unhandled
        // record identifiers.
        object? imageSource = null;

        // All three type tests must pass together; a correct record identifier and channel with a
        // missing or mistyped mode still yields null.
        if (values[0] is RecordId recordId && values[1] is VBoxApiChannelBase channel && values[2] is AdasMode mode)
        {
            // There is no default branch, so record identifiers not listed here leave the result
            // null rather than "Unknown channel".
            switch (recordId)
            {
                case RecordId.AdasTargetVehicleValues1:
                case RecordId.AdasTargetVehicleValues2:
                case RecordId.AdasTargetVehicleValues3:
                    // The target number is the identifier's offset from the first target record
                    // plus one, relying on the three members being consecutive.
                    // AdasTargetVehicleValues3 sits two above AdasTargetVehicleValues1, so 2 + 1
                    // gives target 3. The mode and the image flag are handed on as well.
                    imageSource = AdasTargetToolTip(mode, (byte)(recordId - RecordId.AdasTargetVehicleValues1 + 1), channel.Name, imageRequired);
                    break;
                case RecordId.AdasStaticTargetVehicleValues1:
                case RecordId.AdasStaticTargetVehicleValues2:
                case RecordId.AdasStaticTargetVehicleValues3:
                    // Same offset rule for static targets, giving 1 to 3. No image flag is passed,
                    // so static targets always produce text.
                    imageSource = AdasStaticTargetToolTip((byte)(recordId - RecordId.AdasStaticTargetVehicleValues1 + 1), channel.Name);
                    break;
                case RecordId.AdasLineSubjectVehicleValuesA:
                case RecordId.AdasLineSubjectVehicleValuesB:
                case RecordId.AdasLineSubjectVehicleValuesC:
                    // Offset 0, 1 or 2 plus 65 becomes the character 'A', 'B' or 'C', naming the
                    // line reference point. For example, ValuesB gives 1 + 65 = 66, which is 'B'.
                    // The channel index picks the line number inside the helper.
                    imageSource = AdasLineSubjectToolTip((char)((byte)(recordId - RecordId.AdasLineSubjectVehicleValuesA) + 65), channel.Name, channel.Index);
                    break;
                case RecordId.AdasLineTargetVehicleValues1A:
                case RecordId.AdasLineTargetVehicleValues1B:
                case RecordId.AdasLineTargetVehicleValues1C:
                    // One offset yields both a letter and a target number, so
                    // AdasLineTargetVehicleValues1B gives point 'B' and target 2.
                    imageSource = AdasLineTargetToolTip((char)((byte)(recordId - RecordId.AdasLineTargetVehicleValues1A) + 65), (byte)(recordId - RecordId.AdasLineTargetVehicleValues1A) + 1, channel.Name, channel.Index);
                    break;
                case RecordId.AdasSignPostValues:
                    // The sign post record carries no slot number of its own, so the slot is
                    // derived from the channel index inside the helper.
                    imageSource = AdasSignPostToolTip(channel.Name, channel.Index);
                    break;
                case RecordId.ImuDualAntennaStatus:
                case RecordId.DualAntennaValues:
                    // Both dual-antenna record kinds share one name table, matched by exact name
                    // rather than by prefix.
                    imageSource = DualAntennaToolTip(channel.Name);
                    break;
                case RecordId.ImuAttitudeValues:
                    // IMU attitude names are compared ignoring case, unlike the other helpers,
                    // which are case-sensitive.
                    imageSource = ImuAttitudeToolTip(channel.Name);
                    break;
            }
        }

        return imageSource;
    }

    /// <summary>
    /// Help content cannot be turned back into record, channel and mode. Only one-way bindings may
    /// use this converter; a two-way binding would throw here.
    /// </summary>
    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }

    /// <summary>
    /// Matches the channel name against a fixed series of prefixes, most ending in "-tg", and
    /// inserts the target number into the text. Only four range channels (LngRsv, LatRsv, LngRtg,
    /// LatRtg) return a bitmap in image mode. The other prefixes assign text unconditionally, so an
    /// image request for a Range-tg channel still gets a string back. The single-argument
    /// StartsWith used here compares with the current culture and is case-sensitive.
    /// </summary>
    private object? AdasTargetToolTip(AdasMode adasMode, int target, string channelName, bool imageRequired)
    {
        // Image mode starts from null so that an unmatched name shows no image instead of the
        // words "Unknown channel".
        object? imageSource = imageRequired ? null : "Unknown channel";

        // Each branch assigns once and the chain stops at the first prefix that fits, so later
        // branches are never consulted for a name that already matched.
        if (channelName.StartsWith("Range-tg"))
        {
            imageSource = $"The direct distance between the nearest Vehicle points of the Subject vehicle and Target {target}.";
        }
        else if (channelName.StartsWith("LngRsv-tg"))
        {
            // The longitudinal and lateral bitmaps are shared with the target-heading channels
            // further down, so one image file serves both the subject and the target heading
            // variants.
            imageSource = imageRequired
                ? LoadAdasImage("maxi_adas_3.0_help_lngTTC.png")
                : $"The Longitudinal distance between the nearest Vehicle points of the Subject vehicle and Target {target}, measured in the direction of the Subject Vehicle heading.{Environment.NewLine}The heading source used will be the \"RobotHead\" when in Dual antenna mode or when IMU integration is enabled, otherwise it will use the position derived heading when in Single antenna only.";
        }
        else if (channelName.StartsWith("LatRsv-tg"))
        {
            imageSource = imageRequired
                ? LoadAdasImage("maxi_adas_3.0_help_latTTC.png")
                : $"The Lateral distance between the nearest Vehicle points of the Subject vehicle and Target {target}, measured at right angles to the Subject Vehicle heading.{Environment.NewLine}The heading source used will be the \"RobotHead\" when in Dual antenna mode or when IMU integration is enabled, otherwise it will use the position derived heading when in Single antenna only.";
        }
        else if (channelName.StartsWith("LongRref-tg"))
        {
            imageSource = $"The Longitudinal distance between the nearest Vehicle points of the Subject vehicle and Target {target}, measured with reference to the configured reference heading.";
        }
        else if (channelName.StartsWith("LatRref-tg"))
        {
            imageSource = $"The Lateral distance between the nearest Vehicle points of the Subject vehicle and Target {target} measured, with reference to the configured reference heading.";
        }
        else if (channelName.StartsWith("T2Csv-tg"))
        {
            imageSource = $"The time to collision between the subject vehicle and Target {target}, based on the subject vehicles heading.{Environment.NewLine}The heading source used will be the \"RobotHead\" when in Dual antenna mode or when IMU integration is enabled, otherwise it will use the position derived heading when in Single antenna only.";
        }
        else if (channelName.StartsWith("T2C2sv-tg"))
        {
            imageSource = $"The time to collision between the subject vehicle and a decelerating Target {target}, based on the subject vehicles heading and as defined in the NHTSA regulations.{Environment.NewLine}The heading source used will be the \"RobotHead\" when in Dual antenna mode or when IMU integration is enabled, otherwise it will use the position derived heading when in Single antenna only.";
        }
        else if (channelName.StartsWith("RelSpd-tg"))
        {
            imageSource = $"The Relative speed of the Subject and Target vehicle {target} in the longitudinal direction.";
        }
        else if (channelName.StartsWith("LngRtg-tg"))
        {
            imageSource = imageRequired
                ? LoadAdasImage("maxi_adas_3.0_help_lngTTC.png")
                : $"The Longitudinal distance between the nearest Vehicle points of the Subject vehicle and Target {target}, measured in the direction of the Target Vehicle heading.{Environment.NewLine}The heading source used will be the \"RobotHead\" when in Dual antenna mode or when IMU integration is enabled, otherwise it will use the position derived heading when in Single antenna only.";
        }
        else if (channelName.StartsWith("LatRtg-tg"))
        {
            imageSource = imageRequired
                ? LoadAdasImage("maxi_adas_3.0_help_latTTC.png")
                : $"The Lateral distance between the nearest Vehicle points of the Subject vehicle and Target {target},  measured at right angles to the Target Vehicle heading.{Environment.NewLine}The heading source used will be the \"RobotHead\" when in Dual antenna mode or when IMU integration is enabled, otherwise it will use the position derived heading when in Single antenna only.";
        }
        else if (channelName.StartsWith("Angle-tg"))
        {
            imageSource = $"The angle between the nearest Vehicle points of the Subject vehicle and Target {target}, with respect to the Subject Vehicles heading.{Environment.NewLine}The heading source used will be the \"RobotHead\" when in Dual antenna mode or when IMU integration is enabled, otherwise it will use the position derived heading when in Single antenna only.";
        }
        else if (channelName.StartsWith("Latdiff-tg"))
        {
            // The latitude and longitude difference texts do not insert the target number, so
            // every target gets the same wording for these channels.
            imageSource = $"The difference in latitudes of the Subject and Target.{Environment.NewLine}Note this is the difference in vehicle position and not the Vehicle offset point.";
        }
        else if (channelName.StartsWith("Lngdiff-tg"))
        {
            imageSource = $"The difference in longitude of the Subject and Target.{Environment.NewLine}Note this is the difference in vehicle position and not the Vehicle offset point.";
        }
        else if (channelName.StartsWith("Spd-tg"))
        {
            imageSource = $"The current course over ground speed of Target {target}.";
        }
        else if (channelName.StartsWith("Accel-tg"))
        {
            imageSource = $"The current acceleration of Target {target}. This channel is calculated from Target vehicle speed and time.";
        }
        else if (channelName.StartsWith("LngSsv-tg"))
        {
            imageSource = $"The speed between the Subject and Target Vehicle {target} in the longitudinal direction, with respect to Subject vehicle heading.{Environment.NewLine}Calculated from the rate of change of Longitudinal Range.";
        }
        else if (channelName.StartsWith("LatSsv-tg"))
        {
            imageSource = $"The speed between the Subject and Target Vehicle {target} in the lateral direction, at right angles to the Subject vehicle heading.{Environment.NewLine}Calculated from the rate of change of Lateral Range.";
        }
        else if (channelName.StartsWith("Status-tg"))
        {
            // Status-tg and Status-sv share the same code table in their text and differ only in
            // naming the target or the subject.
            imageSource = $"The DGPS Status of Target vehicle {target}.{Environment.NewLine}0 = No Fix{Environment.NewLine}1 = GNSS Standalone{Environment.NewLine}3 = RTK Float{Environment.NewLine}4 = RTK Fix{Environment.NewLine}5 = ABD Pedestrian mode{Environment.NewLine}6 = IMU Coast";
        }
        else if (channelName.StartsWith("Status-sv"))
        {
            imageSource = $"The DGPS Status of the Subject vehicle.{Environment.NewLine}0 = No Fix{Environment.NewLine}1 = GNSS Standalone{Environment.NewLine}3 = RTK Float{Environment.NewLine}4 = RTK Fix{Environment.NewLine}5 = ABD Pedestrian mode{Environment.NewLine}6 = IMU Coast";
        }
        else if (channelName.StartsWith("LkTime-sv"))
        {
            // Subject and target link-time channels produce identical text, so either suffix gives
            // the same tooltip.
            imageSource = $"A Rolling time sent over 2.4 GHz Radio Link, used to indicate the quality of radio link between vehicles.{Environment.NewLine}This channel will read zero when there is no valid ADAS link between the vehicles.";
        }
        else if (channelName.StartsWith("LkTime-tg"))
        {
            imageSource = $"A Rolling time sent over 2.4 GHz Radio Link, used to indicate the quality of radio link between vehicles.{Environment.NewLine}This channel will read zero when there is no valid ADAS link between the vehicles.";
        }
        else if (channelName.StartsWith("SepTim-tg"))
        {
            imageSource = $"The separation time between the nearest Vehicle points of Subject and Target {target}, defined as the time it would take the Subject vehicle to reach the current location of the Target vehicle at the current speed.";
        }
        else if (channelName.StartsWith("T2Ctg-tg"))
        {
            imageSource = $"The time to collision between the subject vehicle and Target {target}, based on Target {target}'s heading.{Environment.NewLine}The heading source used will be the \"RobotHead\" when in Dual antenna mode or when IMU integration is enabled, otherwise it will use the position derived heading when in Single antenna only.";
        }
        else if (channelName.StartsWith("Yawdif-tg"))
        {
            imageSource = $"The difference between the heading of the Subject vehicle and Target {target}.{Environment.NewLine}The heading source will be the \"RobotHead\" when in Dual antenna mode or when IMU integration is enabled, otherwise it will use the position derived heading when in Single antenna only mode.";
        }
        else if (channelName.StartsWith("YawRat-tg"))
        {
            imageSource = $"The Yaw Rate of Target {target}. This Yaw rate will be the channel \"Yaw_Rate\" when the Target VBOX has an IMU connected.";
        }
        else if (channelName.StartsWith("Pntsv-tg"))
        {
            // The two contact-point texts omit the target number and read the same for every
            // target.
            imageSource = "The current Subject vehicle contact point being referenced in the Subject to target vehicle ADAS calculations.";
        }
        else if (channelName.StartsWith("Pnttg"))
        {
            // The bare "Pnttg" prefix has no suffix, so any name beginning with those five letters
            // lands here.
            imageSource = "The current Target vehicle contact point being referenced in the Subject to target vehicle ADAS calculations.";
        }
        else if (channelName.StartsWith("TargetType"))
        {
            // TargetType carries no target suffix, so the same text comes back for any target
            // record that contains such a channel.
            imageSource = "Defines whether the target is a VBOX target or a Static Target. Will read 1 for VBOX Target and 2 for a Static Target.";
        }
        else if (channelName.StartsWith("X_Pos-tg"))
        {
            // The X and Y position texts insert the target number computed in Convert, 1 to 3 for
            // the three target records.
            imageSource = $"The position of Target Vehicle {target} on the x-axis, as defined by the local coordinate frame.";
        }
        else if (channelName.StartsWith("Y_Pos-tg"))
        {
            imageSource = $"The position of Target Vehicle {target} on the y-axis, as defined by the local coordinate frame.";
        }

        // The result is null, a bitmap from LoadAdasImage, or a string. Callers must accept all
        // three, which is why the return type is object.
        return imageSource;
    }

    /// <summary>
    /// Static-target counterpart of the moving-target helper. Its prefixes mostly end in "-st", it
    /// never produces an image, and any unmatched name yields "Unknown channel". The static target
    /// number is inserted wherever the text names a target.
    /// </summary>
    private string AdasStaticTargetToolTip(int staticTarget, string channelName)
    {
        // Typed as string rather than object because this helper has no image branch.
        var imageSource = "Unknown channel";

        // None of the prefixes in this chain is a prefix of another, so reordering the branches
        // would not change which text a name receives.
        if (channelName.StartsWith("Range-st"))
        {
            imageSource = $"The direct distance between the nearest Vehicle points of the Subject vehicle and Static Target {staticTarget}.";
        }
        else if (channelName.StartsWith("LngRsv-st"))
        {
            imageSource = $"The Longitudinal distance between the nearest Vehicle points of the Subject vehicle and Static Target {staticTarget}, measured in the direction of the Subject Vehicle heading.{Environment.NewLine}The heading source used will be the \"RobotHead\" when in Dual antenna mode or when IMU integration is enabled, otherwise it will use the position derived heading when in Single antenna only.";
        }
        else if (channelName.StartsWith("LatRsv-st"))
        {
            imageSource = $"The Lateral distance between the nearest Vehicle points of the Subject vehicle and Static Target {staticTarget}, measured at right angles to the Subject Vehicle heading.{Environment.NewLine}The heading source used will be the \"RobotHead\" when in Dual antenna mode or when IMU integration is enabled, otherwise it will use the position derived heading when in Single antenna only.";
        }
        else if (channelName.StartsWith("LongRref-st"))
        {
            imageSource = $"The Longitudinal distance between the nearest Vehicle points of the Subject vehicle and Static Target {staticTarget}, measured with reference to the configured reference heading.";
        }
        else if (channelName.StartsWith("LatRref-st"))
        {
            imageSource = $"The Lateral distance between the nearest Vehicle points of the Subject vehicle and Static Target {staticTarget} measured, with reference to the configured reference heading.";
        }
        else if (channelName.StartsWith("T2Csv-st"))
        {
            imageSource = $"The time to collision between the subject vehicle and Static Target {staticTarget}, based on the subject vehicles heading.{Environment.NewLine}The heading source used will be the \"RobotHead\" when in Dual antenna mode or when IMU integration is enabled, otherwise it will use the position derived heading when in Single antenna only.";
        }
        else if (channelName.StartsWith("LngRtg-st"))
        {
            imageSource = $"The Longitudinal distance between the nearest Vehicle points of the Subject vehicle and Static Target {staticTarget}, measured in the direction of the Static Target heading.{Environment.NewLine}The heading source used will be the \"RobotHead\" when in Dual antenna mode or when IMU integration is enabled, otherwise it will use the position derived heading when in Single antenna only.";
        }
        else if (channelName.StartsWith("LatRtg-st"))
        {
            imageSource = $"The Lateral distance between the nearest Vehicle points of the Subject vehicle and Static Target {staticTarget},  measured at right angles to the Static Target heading.{Environment.NewLine}The heading source used will be the \"RobotHead\" when in Dual antenna mode or when IMU integration is enabled, otherwise it will use the position derived heading when in Single antenna only.";
        }
        else if (channelName.StartsWith("Angle-st"))
        {
            imageSource = $"The angle between the nearest Vehicle points of the Subject vehicle and Static Target {staticTarget}, with respect to the Subject Vehicles heading.{Environment.NewLine}The heading source used will be the \"RobotHead\" when in Dual antenna mode or when IMU integration is enabled, otherwise it will use the position derived heading when in Single antenna only.";
        }
        else if (channelName.StartsWith("Latdiff-st"))
        {
            imageSource = $"The difference in latitudes of the Subject and Static Target {staticTarget}.{Environment.NewLine}Note this is the difference in vehicle position and not the Vehicle offset point.";
        }
        else if (channelName.StartsWith("Lngdiff-st"))
        {
            imageSource = $"The difference in longitude of the Subject and Static Target {staticTarget}.{Environment.NewLine}Note this is the difference in vehicle position and not the Vehicle offset point.";
        }
        else if (channelName.StartsWith("LngSsv-st"))
        {
            imageSource = $"The speed between the Subject and Static Target {staticTarget} in the longitudinal direction, with respect to Subject vehicle heading. Calculated from the rate of change of Longitudinal Range.";
        }
        else if (channelName.StartsWith("LatSsv-st"))
        {
            imageSource = $"The speed between the Subject and Static Target {staticTarget} in the lateral direction, at right angles to the Subject vehicle heading. Calculated from the rate of change of Lateral Range.";
        }
        else if (channelName.StartsWith("T2Ctg-st"))
        {
            imageSource = $"The time to collision between the subject vehicle and Static Target {staticTarget}, based on Static Target {staticTarget}'s heading.{Environment.NewLine}The heading source used will be the \"RobotHead\" when in Dual antenna mode or when IMU integration is enabled, otherwise it will use the position derived heading when in Single antenna only.";
        }
        else if (channelName.StartsWith("Yawdif-st"))
        {
            imageSource = $"The difference between the heading of the Subject vehicle and Static Target {staticTarget}.{Environment.NewLine}The heading source will be the \"RobotHead\" when in Dual antenna mode or when IMU integration is enabled, otherwise it will use the position derived heading when in Single antenna only mode.";
        }
        else if (channelName.StartsWith("Pntsv_tg"))
        {
            imageSource = "The current Subject vehicle contact point being referenced in the Subject to target vehicle ADAS calculations.";
        }
        else if (channelName.StartsWith("Pnttg_tg"))
        {
            imageSource = "The current Target vehicle contact point being referenced in the Subject to target vehicle ADAS calculations.";
        }
        else if (channelName.StartsWith("TargetType"))
        {
            imageSource = "Defines whether the target is a VBOX target or a Static Target. Will read 1 for VBOX Target and 2 for a Static Target.";
        }
        else if (channelName.StartsWith("X_Pos-tg"))
        {
            imageSource = $"The position of Target Vehicle {staticTarget} on the x-axis, as defined by the local coordinate frame";
        }
        else if (channelName.StartsWith("Y_Pos-tg"))
        {
            imageSource = $"The position of Target Vehicle {staticTarget} on the y-axis, as defined by the local coordinate frame";
        }

        return imageSource;
    }

    /// <summary>
    /// Describes subject-vehicle line channels. The reference point letter comes from Convert and
    /// the line number from the channel index. Unlike the target helpers, these prefixes carry no
    /// suffix, so any name beginning with Range, TTC and so on is caught.
    /// </summary>
    private string AdasLineSubjectToolTip(char point, string name, byte index)
    {
        var imageSource = "Unknown channel";
        if (name.StartsWith("Range"))
        {
            imageSource = $"The lateral distance between Line reference point {point} to Line {(int)(index / 6) + 1}.{Environment.NewLine}This channel is measured perpendicularly to the surveyed line.";
        }
        else if (name.StartsWith("TTC"))
        {
            imageSource = $"The Time to line Cross of Line Reference Point {point} crossing Line {(int)(index / 6) + 1} given the vehicle's current lateral speed towards to the line.";
        }
        else if (name.StartsWith("LatSpdsv"))
        {
            imageSource = $"The Lateral speed of Line Reference point {point} towards Line {(int)(index / 6) + 1}.";
        }
        else if (name.StartsWith("Anglesv"))
        {
            imageSource = $"The Angle between the Line Reference point {point} and the tangent of Line {(int)(index / 6) + 1}.";
        }
        else if (name.StartsWith("Curvature"))
        {
            imageSource = $"The Curvature of Line {(int)(index / 6) + 1} at the point closest to Line Reference Point {point}.";
        }
        else if (name.StartsWith("Status-sv"))
        {
            // The subject status text is repeated here so that line records holding a Status-sv
            // channel get the same description as the target records.
            imageSource = $"The DGPS Status of the Subject Vehicle.{Environment.NewLine}0 = No Fix{Environment.NewLine}1 = GNSS Standalone{Environment.NewLine}3 = RTK Float{Environment.NewLine}4 = RTK Fix{Environment.NewLine}5 = ABD Pedestrian mode{Environment.NewLine}6 = IMU Coast";
        }

        return imageSource;
    }

    /// <summary>
    /// Describes target-vehicle line channels. The line number comes from the last character of the
    /// channel name rather than from the index. Last is reached only after a prefix test has
    /// matched, so the name can never be empty at that point.
    /// </summary>
    private string AdasLineTargetToolTip(char point, int targetNum, string name, int index)
    {
        var imageSource = "Unknown channel";
        if (name.StartsWith("Range"))
        {
            imageSource = $"The lateral distance between the Line reference point on target vehicle {targetNum} to Line {name.Last()}.{Environment.NewLine}This channel is measured perpendicularly to the surveyed line.";
        }
        else if (name.StartsWith("TTC"))
        {
            imageSource = $"The Time to line Cross of the Line reference point on target vehicle {targetNum} crossing Line {name.Last()} given the vehicle's current lateral speed towards to the line.";
        }
        else if (name.StartsWith("LatSpdtg"))
        {
            imageSource = $"The Lateral speed of the Line reference point on target vehicle {targetNum} towards Line {name.Last()}.";
        }
        else if (name.StartsWith("Angletg"))
        {
            imageSource = $"The Angle between the Line reference point on target vehicle {targetNum} and the tangent of Line {name.Last()}.";
        }

        return imageSource;
    }

    /// <summary>
    /// Sign post channels use the same index / 6 + 1 slot rule as the subject line channels, so
    /// index 7 gives ID2. The ID text quotes sibling channel names, such as Range2 and TTC2, built
    /// from that same number.
    /// </summary>
    private string AdasSignPostToolTip(string name, byte index)
    {
        var imageSource = "Unknown channel";
        // ID is tested first, and "Range" is tested before "Lat_Range" and "Lng_Range". That order
        // is harmless because those longer names do not start with "Range".
        if (name.StartsWith("ID"))
        {
            imageSource = $"The ID number of the Sign post that is currently being referenced by all channels suffixed by \"{(int)(index / 6) + 1}\" (I.e. Range{(int)(index / 6) + 1}, TTC{(int)(index / 6) + 1} etc).{Environment.NewLine}A new sign post that comes into the detection range will always occupy the lowest possible ID slot.";
        }
        else if (name.StartsWith("Range"))
        {
            imageSource = $"The direct distance between the sign post in ID{(int)(index / 6) + 1} and the Sensor offset location.";
        }
        else if (name.StartsWith("Lat_Range"))
        {
            imageSource = $"The Lateral distance between the sign post in ID{(int)(index / 6) + 1} and the Sensor Offset location measured perpendicularly to the Subject Vehicle's Heading.{Environment.NewLine}The heading source used will be the \"Robot_Head\" when in Dual antenna mode or when IMU integration is enabled, otherwise it will use the position derived heading when in Single antenna only.";
        }
        else if (name.StartsWith("Lng_Range"))
        {
            imageSource = $"The Longitudinal distance between the sign post in ID{(int)(index / 6) + 1} and the Sensor Offset location measured in the direction of the Subject Vehicle's Heading.{Environment.NewLine}The heading source used will be the \"Robot_Head\" when in Dual antenna mode or when IMU integration is enabled, otherwise it will use the position derived heading when in Single antenna only.";
        }
        else if (name.StartsWith("TTC"))
        {
            imageSource = $"The time required to cross the Sign post in ID{(int)(index / 6) + 1} , based on the subject vehicles heading and current speed.{Environment.NewLine}The heading source used will be the \"Robot_Head\" when in Dual antenna mode or when IMU integration is enabled, otherwise it will use the position derived heading when in Single antenna only.";
        }
        else if (name.StartsWith("Angle"))
        {
            imageSource = $"The Angle between the Sign Post in ID{(int)(index / 6) + 1} and the Sensor offset location.";
        }

        return imageSource;
    }

    /// <summary>
    /// Dual-antenna names are matched by exact, case-sensitive equality, with several spellings
    /// accepted for most channels (underscore, space, or none). A final prefix rule covers named
    /// slip locations.
    /// </summary>
    private string DualAntennaToolTip(string name)
    {
        var imageSource = "Unknown channel";
        if (name.Equals("DualStatus") || name.Equals("Dual Status"))
        {
            imageSource = $"An indication of whether the Dual antenna has a valid signal lock or not.{Environment.NewLine}This will be represented by a \"1\" when valid and \"0\" when not valid.";
        }
        else if (name.Equals("True_Head") || name.Equals("True Heading"))
        {
            imageSource = $"This is a measurement of the heading from the reference antenna to the secondary antenna with respect to north.{Environment.NewLine}When mounted on a vehicle it becomes the measurement of heading that the vehicle is facing.{Environment.NewLine}This channel includes any offset applied after performing a \"True Heading Alignment\".";
        }
        else if (name.Equals("TrueHeadFil"))
        {
            imageSource = "A Filtered True Heading signal that uses the Yaw Rate from an IMU to reduce the noise in the True_Head Signal.";
        }
        else if (name.Equals("Lat._Vel.") || name.Equals("Lat Vel"))
        {
            imageSource = "The speed of the vehicle with respect to the lateral direction of the vehicle body (90° to the direction of travel), derived from Speed and Slip angle.";
        }
        else if (name.Equals("Lng._Vel.") || name.Equals("Lng Vel") || name.Equals("Long Vel"))
        {
            imageSource = "The speed of the vehicle with respect to the longitudinal direction of the vehicle body, derived from Speed and Slip angle.";
        }
        else if (name.Equals("RobotHead"))
        {
            imageSource = $"The Vehicle's body heading that is used for Robot Control and all ADAS calculations.{Environment.NewLine}When IMU integration is enabled, this channel will be populated by the \"Head_IMU\" channel, otherwise it will use a yaw assisted \"True Heading\" signal to provide a low noise body heading signal.";
        }
        else if (name.Equals("SlipIMU") || name.Equals("Slip_IMU") || name.Equals("Slip IMU"))
        {
            imageSource = $"The Slip angle defined by the difference between \"Heading\" and \"Head_IMU\" channels.{Environment.NewLine}This channel will show a Zero value whenever the IMU is not enabled.";
        }
        else if (name.Equals("SlipDANT") || name.Equals("Slip_DANT") || name.Equals("Slip DANT"))
        {
            imageSource = $"The Slip angle defined by the difference between \"Heading\" and \"TrueHeadFil\" channels.{Environment.NewLine}This channel will show a Zero value whenever the Dual antenna is not enabled or the VBOX does not have a value Dual antenna lock.";
        }
        else if (name.Equals("Pitch_Ang") || name.Equals("Pitch Ang"))
        {
            imageSource = $"Pitch Angle is the angle between the two GNSS antennas when configured in “Pitch mode”.{Environment.NewLine}This channel gives an accurate measurement of absolute vehicle pitch relative to a zero line. As it is a direct angular measurement, it does not suffer drift over time.";
        }
        else if (name.Equals("Roll_Angle") || name.Equals("Roll Angle"))
        {
            imageSource = $"Roll Angle is the angle between the two GNSS antennas when configured in 'Roll mode'.{Environment.NewLine}This channel gives an accurate measurement of absolute vehicle roll relative to a zero line. As it is a direct angular measurement it does not suffer drift over time.";
        }
        else if (name.Equals("Yaw_Rate") || name.Equals("Yaw Rate"))
        {
            imageSource = $"The Yaw Rate measurement derived from the rate of change of \"True Heading\".";
        }
        else if (name.StartsWith("Slip_") || name.StartsWith("Slip "))
        {
            // This prefix test must stay last. Slip_IMU, Slip IMU, Slip_DANT and Slip DANT also
            // start with "Slip_" or "Slip ", and only the exact matches above keep them from this
            // generic text. Any other such name, for example "Slip_Rear", is quoted back in the
            // description.
            imageSource = $"The Slip angle at the nominated \"{name}\" location.{Environment.NewLine}This channel will be zero whenever \"SlipIMU\" or \"SlipDant\" is not valid, for example when The dual antenna lock is lost and IMU integration is not enabled.";
        }

        return imageSource;
    }

    /// <summary>
    /// Compares with ordinal rules while ignoring case, so "HEAD_IMU" and "head_imu" both reach the
    /// first branch. Any other name yields "Unknown channel".
    /// </summary>
    private string ImuAttitudeToolTip(string name)
    {
        var imageSource = "Unknown channel";
        if (name.Equals("Head_IMU", StringComparison.OrdinalIgnoreCase))
        {
            imageSource = $"Head_imu is the heading of the body of the vehicle generated by the Kalman filter using GNSS and Inertial data.{Environment.NewLine}This channel will be affected by any misalignment of the IMU and as such care should be taken to align the IMU with the direction of travel";
        }
        else if (name.Equals("Pitch_IMU", StringComparison.OrdinalIgnoreCase))
        {
            imageSource = $"Pitch_imu is the pitch angle measured in degrees, generated from the Kalman filter using GNSS and inertial data.{Environment.NewLine}This channel includes any offset applied after performing a \"Pitch Angle\" calibration.";
        }
        else if (name.Equals("Roll_IMU", StringComparison.OrdinalIgnoreCase))
        {
            imageSource = $"Roll_imu is the Roll angle measured in degrees, generated from the Kalman filter using GNSS and inertial data.{Environment.NewLine}This channel includes any offset applied after performing a \"Pitch Angle\" calibration.";
        }
        else if (name.Equals("Pos.Qual.", StringComparison.OrdinalIgnoreCase))
        {
            // The numeric codes are part of the displayed text only; nothing in this class
            // interprets them.
            imageSource = $"An estimate of the current positional accuracy.{Environment.NewLine}10 = Less than 5cm{Environment.NewLine}9 = Between 5cm and 10cm{Environment.NewLine}8 = Between 10cm and 1m{Environment.NewLine}7 = Between 1m and 2m{Environment.NewLine}6 = Between 2m and 10m{Environment.NewLine}5 = Greater than 10m{Environment.NewLine}2 = IMU is waiting for intialisation{Environment.NewLine}1 = IMU is not yet synchronised";
        }
        else if (name.Equals("Lng_Jerk", StringComparison.OrdinalIgnoreCase))
        {
            imageSource = $"The Longitudinal Jerk as defined by the rate of change of the longitudinal acceleration as generated by the Kalman filter.{Environment.NewLine}This channel is smoothed by 0.5s for compliance with UN R79 testing.";
        }
        else if (name.Equals("Lat_jerk", StringComparison.OrdinalIgnoreCase))
        {
            imageSource = $"The Lateral Jerk as defined by the rate of change of the lateral acceleration as generated by the Kalman filter.{Environment.NewLine}This channel is smoothed by 0.5s for compliance with UN R79 testing.";
        }

        return imageSource;
    }

    /// <summary>
    /// Builds a pack URI into the Images/Adas folder of the Melmevo.SetupUI.VBOX4 assembly and
    /// decodes it with BitmapFrame.Create. Nothing is cached, so each image request decodes the
    /// file again. The file name must match a resource compiled into that assembly. Because the
    /// method is internal and static, other classes in the same assembly can call it without an
    /// instance.
    /// </summary>
    internal static object LoadAdasImage(string image) => BitmapFrame.Create(new Uri("pack://application:,,,/Melmevo.SetupUI.VBOX4;Component/Images/Adas/" + image));
}
