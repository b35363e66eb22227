/*
 * Turns a line-based motion script into sampled positions and velocities, together with satellite
 * timeline events and a list of errors and warnings. ParseScript reads each lowercased line as a
 * command with an optional value and an amount whose suffix marks a distance (m) or a time (s). It
 * hands each motion command to a helper that builds a jerk-limited profile for planar speed,
 * vertical speed, acceleration, height or a turn. Every helper advances the trajectory one sample
 * at a time through StepPosition, which reads and updates the shared MotionModel's heading and
 * running totals, so commands must be applied in script order. Helpers collect limit violations
 * and throw them together, and ParseScript stops at the first exception and records it against the
 * current line.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Melmevo.Geodetics;
using Melmevo.Gnss;

namespace Melmevo.SatGen.Core
{
    /// <summary>
    /// Has no fields: the running state of a parse lives in ParseScript's locals and in the
    /// MotionModel that every motion helper receives, reads limits from and writes heading and
    /// totals back to.
    /// </summary>
    internal static class SatGenScriptParser
    {
        /// <summary>
        /// Command keywords in the lower case that every script line is converted to; ParseScript's
        /// switch matches the same words written as literals.
        /// </summary>
        private const string StartLatitudeCommand = "startlatitude";

        private const string StartLongitudeCommand = "startlongitude";

        private const string StartHeightCommand = "startheight";

        private const string StartHeadingCommand = "startheading";

        private const string HeightCommand = "height";

        private const string HeadingCommand = "heading";

        private const string SpeedCommand = "speed";

        private const string VerticalSpeedCommand = "vspeed";

        private const string AccelerationCommand = "accel";

        private const string WaitCommand = "wait";

        private const string RepeatCommand = "repeat";

        private const string EndCommand = "end";

        private const string SatelliteCommand = "satellite";

        /// <summary>
        /// Suffix letters on an amount: m marks a distance and s a time in seconds, the two cases
        /// that ParseScript's suffix checks test with literal characters.
        /// </summary>
        private const char DistanceSuffix = 'm';

        private const char TimeSuffix = 's';

        /// <summary>
        /// A line whose first part starts with this character is treated as a comment and produces
        /// nothing.
        /// </summary>
        private const char CommentPrefix = '#';

        /// <summary>
        /// Parses the whole script in order. Returns every sample generated before the first
        /// failing line, the satellite events, the model in its final state, a status and all
        /// collected messages. Parsing stops at the first exception, but warnings added earlier by
        /// TurnByRadius are kept and do not turn the status into an error. The same MotionModel
        /// instance is returned, so its heading and totals describe the end of the part that was
        /// processed.
        /// </summary>
        public static SatGenScriptParsedOutput ParseScript(List<string> scriptLines, SatGenScriptParserInputParameters inputParameters)
        {
            // Built from the input parameters. Every motion helper reads its jerk, acceleration
            // and sample-period limits and writes back Heading, TotalDistance and TotalTime, which
            // is why commands must be applied in script order.
            MotionModel model = new MotionModel(inputParameters);
            var positions = new List<SatGenScriptPosition>();
            var errors = new List<SatGenScriptParsingError>();
            var timelineEvents = new List<SatGenScriptTimelineEvent>();
            // Only lines with two or more parts set these flags, from the last character of the
            // amount; a one-part line such as end leaves the previous line's values in place.
            bool isTimeBased = false;
            bool isDistanceBased = false;
            // Only one repeat level is tracked: a repeat inside another repeat overwrites both the
            // remaining count and the start line.
            int repeatsRemaining = 0;
            int repeatStartLine = 0;
            // The trajectory starts from a default position; before the first motion command only
            // startheight changes it, by setting Z.
            SatGenScriptPosition currentPosition = new SatGenScriptPosition();
            int lineIndex = 0;
            try
            {
                // lineIndex lives outside the loop so the catch blocks can report the failing
                // line, and so an end line can move it back to a repeat.
                for (; lineIndex < scriptLines.Count; lineIndex++)
                {
                    bool isHandled = false;
                    // Lowercasing makes commands and the satellite fields case-insensitive, and
                    // trimming lets an indented or padded line match; a line that is blank after
                    // trimming is skipped.
                    string line = scriptLines[lineIndex].ToLower().Trim();
                    if (!string.IsNullOrEmpty(line))
                    {
                        // Commas and spaces are both separators. Any doubled separator, such as ",
                        // ", yields an empty part and is rejected just below. A satellite line is
                        // split only at its first separator, so its braced field stays whole.
                        string[] parts = line.StartsWith("satellite") ? line.Split(new[] { ',', ' ' }, 2) : line.Split(',', ' ');
                        foreach (string part in parts)
                        {
                            if (string.IsNullOrEmpty(part))
                            {
                                throw new SatGenScriptParsingErrorException(ViewModelLocator.Localisation.GetString("ErrorExtraneousWhitespaceMessage"), ViewModelLocator.Localisation.GetString("ErrorCommaSeparatedMessage"), lineIndex);
                            }
                        }

                        // For a three-part line the suffix belongs to the amount: "speed,36,10s"
                        // sets isTimeBased, clears isDistanceBased and leaves "10" to parse.
                        // TrimEnd removes every trailing m or s, so "10ms" also becomes "10" with
                        // the time flag set.
                        if (parts.Length > 2)
                        {
                            isDistanceBased = parts[2].Last() == 'm';
                            isTimeBased = parts[2].Last() == 's';
                            parts[2] = parts[2].TrimEnd('m', 's');
                        }

                        // A two-part line such as "wait,10s" carries its suffix on the value
                        // itself. A satellite line also lands here, and because its field ends in
                        // a closing brace it sets neither flag.
                        if (parts.Length == 2)
                        {
                            isDistanceBased = parts[1].Last() == 'm';
                            isTimeBased = parts[1].Last() == 's';
                            parts[1] = parts[1].TrimEnd('m', 's');
                        }

                        // Both stay at -1 when the line has no such part; the changeAmount <= 0
                        // checks below then turn a missing amount into an error.
                        double value = -1.0;
                        double changeAmount = -1.0;
                        bool isParsed = true;
                        // Satellite lines carry a braced field that is not a number, and comment
                        // lines carry free text, so a failed parse is tolerated only for them.
                        bool needsNumbers = parts[0] != "satellite" && !parts[0].StartsWith('#');
                        // TryParseNumber uses the invariant culture, so a decimal point is always
                        // a period.
                        if (parts.Length > 1 && parts[1] != string.Empty)
                        {
                            isParsed = TryParseNumber(parts[1], out value);
                        }

                        if (parts.Length > 2)
                        {
                            isParsed = TryParseNumber(parts[2], out changeAmount);
                        }

                        if (!isParsed && needsNumbers)
                        {
                            throw new SatGenScriptParsingErrorException(ViewModelLocator.Localisation.GetString("ErrorExtraneousWhitespaceMessage"), ViewModelLocator.Localisation.GetString("ErrorCommaSeparatedMessage"), lineIndex);
                        }

                        if (parts[0].StartsWith('#'))
                        {
                            isHandled = true;
                        }
                        else
                        {
                            switch (parts[0])
                            {
                                // Latitude is accepted from -90 to 90 inclusive and stored on the
                                // model only; it does not move currentPosition.
                                case "startlatitude":
                                    if (Math.Abs(value) > 90.0)
                                    {
                                        throw new SatGenScriptParsingErrorException(ViewModelLocator.Localisation.GetString("ErrorStartLatitudeInvalidMessage"), ViewModelLocator.Localisation.GetString("ErrorStartLatitudeOutsideRangeMessage"), lineIndex);
                                    }

                                    model.StartLatitude = value;
                                    isHandled = true;
                                    break;
                                // Longitude is accepted from -180 to 180 inclusive.
                                case "startlongitude":
                                    if (Math.Abs(value) > 180.0)
                                    {
                                        throw new SatGenScriptParsingErrorException(ViewModelLocator.Localisation.GetString("ErrorStartLongitudeInvalidMessage"), ViewModelLocator.Localisation.GetString("ErrorStartLongitudeOutsideRangeMessage"), lineIndex);
                                    }

                                    model.StartLongitude = value;
                                    isHandled = true;
                                    break;
                                // Sets both the model's start altitude and the Z of the position
                                // that the next motion command starts from, so later height
                                // commands measure their change from this value.
                                case "startheight":
                                    currentPosition.Z = value;
                                    parts[0] = string.Empty;
                                    model.StartAltitude = value;
                                    isHandled = true;
                                    break;
                                // The heading is taken in degrees. StepPosition uses its sine for
                                // X and its cosine for Y, so 0 moves along +Y and 90 along +X.
                                case "startheading":
                                    model.Heading = value;
                                    parts[0] = string.Empty;
                                    isHandled = true;
                                    break;
                                // Form: height,target,amount with an m or s suffix;
                                // "height,120,30s" reaches 120 over 30 seconds, and
                                // "height,120,300m" reaches it over 300 of horizontal travel.
                                case "height":
                                {
                                    double targetHeight = value;
                                    double changeDistance = -1.0;
                                    double changeTime = -1.0;
                                    if (isTimeBased)
                                    {
                                        changeTime = changeAmount;
                                    }

                                    if (isDistanceBased)
                                    {
                                        changeDistance = changeAmount;
                                    }

                                    // An amount with neither suffix, or no amount at all, is
                                    // rejected here. Both flags cannot be true at once, since they
                                    // test the same last character.
                                    if (!isTimeBased && !isDistanceBased)
                                    {
                                        throw new SatGenScriptParsingErrorException(ViewModelLocator.Localisation.GetString("ErrorInvalidParameterCombinationMessage"), ViewModelLocator.Localisation.GetString("ErrorNotDefinedMessage"), lineIndex);
                                    }

                                    // A missing amount is still -1, so it fails this check just as
                                    // a zero or negative one does.
                                    if (changeAmount <= 0.0)
                                    {
                                        string readableMessage = isTimeBased ? ViewModelLocator.Localisation.GetString("ErrorChangeTimeReadableMessage") : ViewModelLocator.Localisation.GetString("ErrorChangeDistanceReadableMessage");
                                        throw new SatGenScriptParsingErrorException(ViewModelLocator.Localisation.GetString("ErrorInvalidParameterCombinationMessage"), readableMessage, lineIndex);
                                    }

                                    // The next command starts from a position built from the last
                                    // generated sample. An empty list makes Last() throw, and the
                                    // general catch below reports that on this line.
                                    List<SatGenScriptPosition> heightPositions = ChangeHeight(currentPosition, targetHeight, changeDistance, changeTime, model);
                                    positions.AddRange(heightPositions);
                                    currentPosition = new SatGenScriptPosition(heightPositions.Last());
                                    isHandled = true;
                                    break;
                                }
                                // Form: heading,change,amount. The change is signed and relative,
                                // in degrees; an m amount is a turn radius and an s amount is the
                                // time the turn should take.
                                case "heading":
                                {
                                    double headingChange = value;
                                    if (headingChange == 0.0)
                                    {
                                        throw new SatGenScriptParsingErrorException(ViewModelLocator.Localisation.GetString("ErrorInvalidHeadingValueMessage"), ViewModelLocator.Localisation.GetString("ErrorHeadingZeroMessage"), lineIndex);
                                    }

                                    double turnRadius = -1.0;
                                    double turnTime = -1.0;
                                    if (isTimeBased)
                                    {
                                        turnTime = changeAmount;
                                    }

                                    if (isDistanceBased)
                                    {
                                        turnRadius = changeAmount;
                                    }

                                    if (!isTimeBased && !isDistanceBased)
                                    {
                                        throw new SatGenScriptParsingErrorException(ViewModelLocator.Localisation.GetString("ErrorInvalidHeadingValueMessage"), ViewModelLocator.Localisation.GetString("ErrorNotDefinedMessage"), lineIndex);
                                    }

                                    if (changeAmount <= 0.0)
                                    {
                                        string readableMessage = isTimeBased ? ViewModelLocator.Localisation.GetString("ErrorChangeTimeReadableMessage") : ViewModelLocator.Localisation.GetString("ErrorChangeDistanceReadableMessage");
                                        throw new SatGenScriptParsingErrorException(ViewModelLocator.Localisation.GetString("ErrorInvalidHeadingValueMessage"), readableMessage, lineIndex);
                                    }

                                    // turnTime keeps its -1 for an m suffix, which selects
                                    // TurnByRadius. That path gets the error list by reference
                                    // because it can add a warning and carry on instead of
                                    // throwing.
                                    List<SatGenScriptPosition> headingPositions = ((turnTime < 0.0) ? TurnByRadius(currentPosition, headingChange, turnRadius, turnTime, model, lineIndex, ref errors) : TurnByTime(currentPosition, headingChange, turnRadius, turnTime, model));
                                    positions.AddRange(headingPositions);
                                    currentPosition = new SatGenScriptPosition(headingPositions.Last());
                                    isHandled = true;
                                    break;
                                }
                                // The value is read as km/h and converted to m/s, so 36 becomes
                                // 10; the amount sets the time or distance over which the change
                                // happens.
                                case "speed":
                                {
                                    double targetSpeed = value / 3.6;
                                    double targetDistance = -1.0;
                                    double targetTime = -1.0;
                                    if (isTimeBased)
                                    {
                                        targetTime = changeAmount;
                                    }

                                    if (isDistanceBased)
                                    {
                                        targetDistance = changeAmount;
                                    }

                                    if (!isTimeBased && !isDistanceBased)
                                    {
                                        throw new SatGenScriptParsingErrorException(ViewModelLocator.Localisation.GetString("ErrorInvalidSpeedValueMessage"), ViewModelLocator.Localisation.GetString("ErrorNotDefinedMessage"), lineIndex);
                                    }

                                    // Zero passes this check, so a script can bring the vehicle to
                                    // a stop; only negative speeds are rejected.
                                    if (value < 0.0)
                                    {
                                        throw new SatGenScriptParsingErrorException(ViewModelLocator.Localisation.GetString("ErrorInvalidSpeedValueMessage"), ViewModelLocator.Localisation.GetString("ErrorNegativeSpeedMessage"), lineIndex);
                                    }

                                    if (changeAmount <= 0.0)
                                    {
                                        string readableMessage = isTimeBased ? ViewModelLocator.Localisation.GetString("ErrorChangeTimeReadableMessage") : ViewModelLocator.Localisation.GetString("ErrorChangeDistanceReadableMessage");
                                        throw new SatGenScriptParsingErrorException(ViewModelLocator.Localisation.GetString("ErrorInvalidSpeedValueMessage"), readableMessage, lineIndex);
                                    }

                                    List<SatGenScriptPosition> speedPositions = ChangeSpeed(currentPosition, targetSpeed, targetDistance, targetTime, model);
                                    positions.AddRange(speedPositions);
                                    currentPosition = new SatGenScriptPosition(speedPositions.Last());
                                    isHandled = true;
                                    break;
                                }
                                // Same conversion and checks as speed, applied to the vertical
                                // speed. Because negative values are rejected, a target vertical
                                // speed is always zero or positive.
                                case "vspeed":
                                {
                                    double targetVerticalSpeed = value / 3.6;
                                    double targetDistance = -1.0;
                                    double targetTime = -1.0;
                                    if (isTimeBased)
                                    {
                                        targetTime = changeAmount;
                                    }

                                    if (isDistanceBased)
                                    {
                                        targetDistance = changeAmount;
                                    }

                                    if (!isTimeBased && !isDistanceBased)
                                    {
                                        throw new SatGenScriptParsingErrorException(ViewModelLocator.Localisation.GetString("ErrorInvalidVerticalSpeedValueMessage"), ViewModelLocator.Localisation.GetString("ErrorNotDefinedMessage"), lineIndex);
                                    }

                                    if (value < 0.0)
                                    {
                                        throw new SatGenScriptParsingErrorException(ViewModelLocator.Localisation.GetString("ErrorInvalidVerticalSpeedValueMessage"), ViewModelLocator.Localisation.GetString("ErrorVerticalSpeedZeroMessage"), lineIndex);
                                    }

                                    if (changeAmount <= 0.0)
                                    {
                                        string readableMessage = isTimeBased ? ViewModelLocator.Localisation.GetString("ErrorChangeTimeReadableMessage") : ViewModelLocator.Localisation.GetString("ErrorChangeDistanceReadableMessage");
                                        throw new SatGenScriptParsingErrorException(ViewModelLocator.Localisation.GetString("ErrorInvalidVerticalSpeedValueMessage"), readableMessage, lineIndex);
                                    }

                                    List<SatGenScriptPosition> verticalSpeedPositions = ChangeVerticalSpeed(currentPosition, targetVerticalSpeed, targetDistance, targetTime, model);
                                    positions.AddRange(verticalSpeedPositions);
                                    currentPosition = new SatGenScriptPosition(verticalSpeedPositions.Last());
                                    isHandled = true;
                                    break;
                                }
                                // Form: accel,value,amount, with the value used directly as an
                                // acceleration and no km/h conversion. Only an s amount produces
                                // motion: an m amount passes the first check but leaves isHandled
                                // false, so the line ends in the unknown-command error below.
                                case "accel":
                                {
                                    double targetAcceleration = 0.0;
                                    double accelerationTime = 0.0;
                                    if (!isTimeBased && !isDistanceBased)
                                    {
                                        throw new SatGenScriptParsingErrorException(ViewModelLocator.Localisation.GetString("ErrorInvalidAccelerationValueMessage"), ViewModelLocator.Localisation.GetString("ErrorNotDefinedMessage"), lineIndex);
                                    }

                                    if (isTimeBased)
                                    {
                                        targetAcceleration = value;
                                        accelerationTime = changeAmount;
                                        // A zero acceleration is rejected; a negative one
                                        // decelerates through the second branch of Accelerate.
                                        if (value == 0.0)
                                        {
                                            throw new SatGenScriptParsingErrorException(ViewModelLocator.Localisation.GetString("ErrorInvalidAccelerationValueMessage"), ViewModelLocator.Localisation.GetString("ErrorAccelZeroMessage"), lineIndex);
                                        }

                                        if (changeAmount <= 0.0)
                                        {
                                            throw new SatGenScriptParsingErrorException(ViewModelLocator.Localisation.GetString("ErrorInvalidAccelerationValueMessage"), ViewModelLocator.Localisation.GetString("ErrorChangeTimeReadableMessage"), lineIndex);
                                        }

                                        List<SatGenScriptPosition> accelerationPositions = Accelerate(currentPosition, targetAcceleration, accelerationTime, model);
                                        positions.AddRange(accelerationPositions);
                                        currentPosition = new SatGenScriptPosition(accelerationPositions.Last());
                                        isHandled = true;
                                    }

                                    break;
                                }

                                // Form: wait,seconds, e.g. "wait,10s"; the suffix sits on the
                                // value because the line has only two parts. The current planar
                                // speed, heading and vertical speed are held for the whole wait.
                                case "wait":
                                {
                                    if (!isTimeBased)
                                    {
                                        throw new SatGenScriptParsingErrorException(ViewModelLocator.Localisation.GetString("ErrorInvalidWaitValueMessage"), ViewModelLocator.Localisation.GetString("ErrorSuffixSMessage"), lineIndex);
                                    }

                                    double waitTime = value;
                                    List<SatGenScriptPosition> waitPositions = Wait(currentPosition, waitTime, model);
                                    positions.AddRange(waitPositions);
                                    currentPosition = new SatGenScriptPosition(waitPositions.Last());
                                    isHandled = true;

                                    break;
                                }

                                // "repeat,3" stores 2 remaining passes and its own line. Each end
                                // line with passes left jumps back, so the block between them runs
                                // 3 times: 2 passes are left after the first run, then 1, then 0,
                                // and the third end falls through.
                                case "end":
                                case "repeat":
                                    if (parts[0] == "repeat" && parts.Length > 1 && value != 0.0)
                                    {
                                        // The count is truncated after one is subtracted, so
                                        // "repeat,2.5" gives 1 extra pass and the block runs
                                        // twice. A count of zero skips this, and because the line
                                        // has two parts it then leaves isHandled false.
                                        repeatsRemaining = (int)(value - 1.0);
                                        repeatStartLine = lineIndex;
                                        isHandled = true;
                                    }

                                    // A repeat line with a count stops here; only a one-part line,
                                    // end or a bare repeat, goes on to the jump.
                                    if (parts.Length > 1)
                                    {
                                        break;
                                    }

                                    if (repeatsRemaining > 0)
                                    {
                                        // Setting lineIndex to the repeat line means the for
                                        // loop's increment resumes on the line after it.
                                        lineIndex = repeatStartLine;
                                        repeatsRemaining--;
                                    }

                                    isHandled = true;
                                    break;

                                // Form: satellite followed by a braced field of four
                                // comma-separated values: a constellation or all, a satellite
                                // number or all, true or false, and a signal level, e.g.
                                // "satellite {all,all,false,0}".
                                case "satellite":
                                    {
                                        bool allSatellites = false;
                                        int prn;
                                        bool isEnabled;
                                        double signalLevel;

                                        // Strips the outer braces, splits on commas, drops empty
                                        // entries, and trims spaces and stray closing braces from
                                        // each value, so spaces around the commas inside the
                                        // braces are allowed.
                                        string[] parameters = parts[1]
                                            .TrimStart('{')
                                            .TrimEnd('}')
                                            .Split(",", StringSplitOptions.RemoveEmptyEntries)
                                            .Select(parameter => parameter.Trim().Trim('}'))
                                            .ToArray();
                                        bool allConstellations = false;

                                        // The brace check runs on the field after the suffix step
                                        // has already trimmed any trailing m or s.
                                        if (!parts[1].StartsWith('{') || !parts[1].EndsWith('}'))
                                        {
                                            throw new SatGenScriptParsingErrorException( ViewModelLocator.Localisation.GetString("Error_Invalid_Satellite_Timeline_Event__Display_Message"),ViewModelLocator.Localisation.GetString("Error_Invalid_Satellite_Event_Event_Needs_Three_Parameters_Readable_Message"), lineIndex);
                                        }

                                        // Exactly four values are required; any other count,
                                        // measured after empty entries are dropped, fails here.
                                        if (parameters.Length != 4)
                                        {
                                            throw new SatGenScriptParsingErrorException( ViewModelLocator.Localisation.GetString("Error_Invalid_Satellite_Timeline_Event__Display_Message"), string.Format(ViewModelLocator.Localisation.GetString("Error_Invalid_Satellite_Event__Event_Needs_5_Parameters_Readable_Message_Format_String"),4), lineIndex);
                                        }

                                        // Enum.TryParse ignores case here. A failure is accepted
                                        // only for the word all, which later expands to every
                                        // constellation type.
                                        if (!Enum.TryParse<ConstellationType>(parameters[0], true, out var parsedConstellation))
                                        {
                                            if (string.Equals(parameters[0], "all", StringComparison.InvariantCultureIgnoreCase))
                                            {
                                                allConstellations = true;
                                            }
                                            else
                                            {
                                                // The message lists each constellation's localised
                                                // name between quote strings, so the user sees the
                                                // accepted choices.
                                                string constellationList = string.Join(", ", SatellitesService.GetConstellationTypes().Select((ConstellationType constellationType) =>
                                                {
                                                    string quote = "{";
                                                    return quote + ViewModelLocator.Localisation.GetString($"{constellationType}") + quote;
                                                }));
                                                throw new SatGenScriptParsingErrorException( ViewModelLocator.Localisation.GetString("Error_Invalid_Satellite_Timeline_Event__Display_Message"), string.Format(ViewModelLocator.Localisation.GetString("Error_Invalid_Satellite_Event_Constellation_Type_ReadableMessage_Format_String"), constellationList), lineIndex);
                                            }
                                        }

                                        // all is passed on as -1 in place of a satellite number.
                                        if (!int.TryParse(parameters[1], out prn))
                                        {
                                            if (string.Equals(parameters[1], "all", StringComparison.InvariantCultureIgnoreCase))
                                            {
                                                allSatellites = true;
                                            }
                                            else
                                            {
                                                throw new SatGenScriptParsingErrorException( ViewModelLocator.Localisation.GetString("Error_Invalid_Satellite_Timeline_Event__Display_Message"), ViewModelLocator.Localisation.GetString("Error_Invalid_Satellite_Event__Index_ReadableMessage_Format_String"), lineIndex);
                                            }
                                        }

                                        // bool.TryParse accepts only true or false, in any letter
                                        // case.
                                        if (!bool.TryParse(parameters[2], out isEnabled))
                                        {
                                            throw new SatGenScriptParsingErrorException( ViewModelLocator.Localisation.GetString("Error_Invalid_Satellite_Timeline_Event__Display_Message"),  ViewModelLocator.Localisation.GetString("Error_Satellite_Must_Be_True_False_ReadableMessage_Format_String"), lineIndex);
                                        }

                                        // The level must parse and lie between
                                        // NumericConstants.acv(6) and 0, both inclusive. This
                                        // overload takes no culture argument, so it follows the
                                        // current culture, unlike TryParseNumber.
                                        if (!double.TryParse(parameters[3], out signalLevel) || signalLevel < NumericConstants.acv(6) || signalLevel > 0.0)
                                        {
                                            throw new SatGenScriptParsingErrorException( ViewModelLocator.Localisation.GetString("Error_Invalid_Satellite_Timeline_Event__Display_Message"),  ViewModelLocator.Localisation.GetString("Error_Satellite_Visibility_Should_Be_Number_ReadableMessage_Format_String"), lineIndex);
                                        }

                                        List<SatelliteTimelineChange> changes;
                                        // Builds one change for the named constellation, or one
                                        // per type returned by
                                        // SatellitesService.GetConstellationTypes() when all was
                                        // given.
                                        if (!allConstellations)
                                        {
                                            changes = new List<SatelliteTimelineChange>(1)
                                            {
                                                new SatelliteTimelineChange(parsedConstellation, allSatellites ? (-1) : prn, isEnabled, signalLevel)
                                            };
                                        }
                                        else
                                        {
                                            changes = SatellitesService.GetConstellationTypes().Select((ConstellationType constellationType) => new SatelliteTimelineChange(constellationType, allSatellites ? (-1) : prn, isEnabled, signalLevel)).ToList();
                                        }

                                        foreach (SatelliteTimelineChange change in changes)
                                        {
                                            // Both flags are false unless the field ended in m or
                                            // s before trimming, as in "{all,all,false,0}s"; a
                                            // satellite line with such a suffix is rejected here.
                                            if (isTimeBased | isDistanceBased)
                                            {
                                                throw new SatGenScriptParsingErrorException( ViewModelLocator.Localisation.GetString("Error_Invalid_Satellite_Timeline_Event__Display_Message"), ViewModelLocator.Localisation.GetString("Error_Satellite_Event_Cannot_Last_Any_Time_ReadableMessage_Format_String"), lineIndex);
                                            }

                                            // The event is keyed to positions.Count, the index the
                                            // next generated sample will have, so it takes effect
                                            // at the point in the trajectory where the script line
                                            // sits; a satellite line adds no samples itself.
                                            SatGenScriptTimelineEvent timelineEvent = new SatGenScriptTimelineEvent((uint)positions.Count, change);
                                            timelineEvents.Add(timelineEvent);
                                        }

                                        isHandled = true;
                                        break;
                                    }
                            }
                        }

                        // Any first word not matched above ends here, along with the accel and
                        // repeat cases that leave isHandled false.
                        if (!isHandled)
                        {
                            throw new SatGenScriptParsingErrorException(
                                ViewModelLocator.Localisation.GetString("ErrorExtraneousWhitespaceMessage"),
                                ViewModelLocator.Localisation.GetString("Error_Command_Does_Not_Exist_ ReadableMessage_Format_String"), lineIndex);
                        }
                    }
                }
            }
            catch (SatGenScriptParsingErrorException sateGenErrEx)
            {
                // An entry whose Line is negative is rebuilt with the line being parsed when the
                // exception was thrown. The helpers build their errors with the two-argument
                // constructor, which carries no line, so this is where those errors get their
                // line. After a repeat jump, this is the line of the current pass.
                SatGenScriptParsingError[] parsingErrors = sateGenErrEx.Errors;
                foreach (SatGenScriptParsingError sateGenParseErr in parsingErrors)
                {
                    SatGenScriptParsingError reportedError = sateGenParseErr;
                    if (sateGenParseErr.Line < 0)
                    {
                        reportedError = new SatGenScriptParsingError(sateGenParseErr.Message, lineIndex, true);
                    }

                    errors.Add(reportedError);
                }
            }
            catch (Exception ex)
            {
                // Any other exception, such as Last() on an empty sample list, is recorded as an
                // error at the current line with its own message.
                errors.Add(new SatGenScriptParsingError(ex.Message, lineIndex, true));
            }

            // A script with no motion and no messages, such as one holding only comments or start
            // values, is reported as an error.
            if (positions.Count == 0 && errors.Count == 0)
            {
                errors.Add(new SatGenScriptParsingError(ViewModelLocator.Localisation.GetString("ScriptNotFoundErrorMessageReadableMessage_Format_String"), true));
            }

            // Only entries with IsError count against the status, so a TurnByRadius warning on its
            // own leaves the status OK.
            return new SatGenScriptParsedOutput(positions, timelineEvents, model, (errors.Count((SatGenScriptParsingError error) => error.IsError) == 0) ? ScriptStatus.OK : ScriptStatus.Error, errors.ToArray());
        }

        /// <summary>
        /// Horizontal speed magnitude from the X and Y velocity; Vx 3 and Vy 4 give 5. Vz is
        /// ignored.
        /// </summary>
        internal static double GetPlanarSpeed(SatGenScriptPosition positionVelocity)
        {
            return Math.Sqrt(positionVelocity.Vx * positionVelocity.Vx + positionVelocity.Vy * positionVelocity.Vy);
        }

        /// <summary>
        /// One sample of the jerk-limited ramp. Acceleration rises by MaxJerk times the sample
        /// period, capped at the target, and then distance, time and velocity advance using that
        /// new acceleration. With MaxJerk 2 and a period of 0.1, acceleration climbs 0.2 per call.
        /// </summary>
        private static void RampAccelerationUp(ref double currentAcceleration, double targetAcceleration, ref double currentDistance, ref double currentVelocity, ref double currentTime, MotionModel model)
        {
            currentAcceleration += model.MaxJerk * model.SamplePeriod;
            if (currentAcceleration > targetAcceleration)
            {
                currentAcceleration = targetAcceleration;
            }

            currentDistance += currentVelocity * model.SamplePeriod + 0.5 * currentAcceleration * model.SamplePeriod * model.SamplePeriod;
            currentTime += model.SamplePeriod;
            currentVelocity += currentAcceleration * model.SamplePeriod;
        }

        /// <summary>
        /// One sample at constant acceleration, advancing distance, time and velocity in the same
        /// way as the ramp steps.
        /// </summary>
        private static void HoldAcceleration(double currentAcceleration, ref double currentDistance, ref double currentVelocity, ref double currentTime, MotionModel model)
        {
            currentDistance += currentVelocity * model.SamplePeriod + 0.5 * currentAcceleration * model.SamplePeriod * model.SamplePeriod;
            currentTime += model.SamplePeriod;
            currentVelocity += currentAcceleration * model.SamplePeriod;
        }

        /// <summary>
        /// Mirror of RampAccelerationUp: acceleration falls by MaxJerk times the sample period,
        /// floored at the target. The target is 0 when a ramp is ending, or a negative peak when a
        /// deceleration is starting.
        /// </summary>
        private static void RampAccelerationDown(ref double currentAcceleration, double targetAcceleration, ref double currentDistance, ref double currentVelocity, ref double currentTime, MotionModel model)
        {
            currentAcceleration -= model.MaxJerk * model.SamplePeriod;
            if (currentAcceleration < targetAcceleration)
            {
                currentAcceleration = targetAcceleration;
            }

            currentDistance += currentVelocity * model.SamplePeriod + 0.5 * currentAcceleration * model.SamplePeriod * model.SamplePeriod;
            currentTime += model.SamplePeriod;
            currentVelocity += currentAcceleration * model.SamplePeriod;
        }

        /// <summary>
        /// Produces the next sample. The planar velocity is set to new2DSpeed along model.Heading,
        /// Vz is kept from the input, and each coordinate advances by the mean of the old and new
        /// velocity over one period. It also adds the planar distance and one period to the model's
        /// totals; every sample in the trajectory is produced here.
        /// </summary>
        private static SatGenScriptPosition StepPosition(SatGenScriptPosition currentPositionVelocity, double new2DSpeed, MotionModel model)
        {
            SatGenScriptPosition satGenScriptPosition = new SatGenScriptPosition
            {
                Vx = new2DSpeed * Math.Sin(model.Heading * Math.PI / 180.0),
                Vy = new2DSpeed * Math.Cos(model.Heading * Math.PI / 180.0),
                Vz = currentPositionVelocity.Vz
            };
            // Each axis uses a constant acceleration equal to its velocity change over the period,
            // which makes the position step equal to the average velocity times the period: Vx
            // going from 0 to 2 over a 1 s period moves X by 1. Vz is unchanged here, so Z simply
            // advances by Vz times the period.
            double accelerationX = (satGenScriptPosition.Vx - currentPositionVelocity.Vx) / model.SamplePeriod;
            double accelerationY = (satGenScriptPosition.Vy - currentPositionVelocity.Vy) / model.SamplePeriod;
            double accelerationZ = (satGenScriptPosition.Vz - currentPositionVelocity.Vz) / model.SamplePeriod;
            satGenScriptPosition.X = currentPositionVelocity.X + currentPositionVelocity.Vx * model.SamplePeriod + 0.5 * accelerationX * model.SamplePeriod * model.SamplePeriod;
            satGenScriptPosition.Y = currentPositionVelocity.Y + currentPositionVelocity.Vy * model.SamplePeriod + 0.5 * accelerationY * model.SamplePeriod * model.SamplePeriod;
            satGenScriptPosition.Z = currentPositionVelocity.Z + currentPositionVelocity.Vz * model.SamplePeriod + 0.5 * accelerationZ * model.SamplePeriod * model.SamplePeriod;
            // The total distance applies the same averaging to planar speed alone, so vertical
            // motion is not counted: speeds of 10 then 12 m/s over 0.1 s add 1.1.
            double previousSpeed = GetPlanarSpeed(currentPositionVelocity);
            double planarAcceleration = (GetPlanarSpeed(satGenScriptPosition) - previousSpeed) / model.SamplePeriod;
            model.TotalDistance += previousSpeed * model.SamplePeriod + 0.5 * planarAcceleration * model.SamplePeriod * model.SamplePeriod;
            model.TotalTime += model.SamplePeriod;
            return satGenScriptPosition;
        }

        /// <summary>
        /// Changes planar speed to targetSpeed over a given time or distance using an S-shaped
        /// profile: acceleration ramps at MaxJerk up to a peak, holds, then ramps back to zero, and
        /// the two ramps are equal. Limit violations are collected and thrown together after the
        /// samples are built, so a failing command contributes no samples to the script.
        /// </summary>
        private static List<SatGenScriptPosition> ChangeSpeed(SatGenScriptPosition currentPositionVelocity, double targetSpeed, double targetDistance, double targetTime, MotionModel model)
        {
            List<SatGenScriptPosition> list = new List<SatGenScriptPosition>();
            double currentAcceleration = 0.0;
            double currentTime = 0.0;
            double currentVelocity = GetPlanarSpeed(currentPositionVelocity);
            double new2DSpeed = currentVelocity;
            double peakAcceleration = 0.0;
            double maxJerk = model.MaxJerk;
            double startSpeed = currentVelocity;
            double endSpeed = targetSpeed;
            double speedAfterRamp = 0.0;
            double speedBeforeRelease = 0.0;
            double releaseMargin = 0.0;
            List<SatGenScriptParsingError> errors = new List<SatGenScriptParsingError>();
            double currentDistance = 0.0;
            // Already at the target and moving, so the vehicle just cruises. The sample count is
            // the time divided by the period, or the distance divided by speed and period; 105 at
            // 10 m/s with a 0.1 s period gives 105 samples. Comparing the int loop counter with a
            // double count rounds a fraction up.
            if (Math.Abs(targetSpeed - currentVelocity) < 1E-05 && currentVelocity != 0.0)
            {
                double sampleCount = 0.0;
                if (targetTime > 0.0)
                {
                    sampleCount = targetTime / model.SamplePeriod;
                }

                if (targetDistance > 0.0)
                {
                    sampleCount = targetDistance / new2DSpeed / model.SamplePeriod;
                }

                for (int i = 0; i < sampleCount; i++)
                {
                    currentPositionVelocity = StepPosition(currentPositionVelocity, currentVelocity, model);
                    list.Add(currentPositionVelocity);
                }

                return list;
            }

            if (targetSpeed > currentVelocity)
            {
                currentAcceleration = 0.0;
                currentDistance = 0.0;
                currentTime = 0.0;
                if (targetTime > 0.0)
                {
                    // With a ramp time of a/J, the speed gained over a total time T is a(T - a/J),
                    // which gives a² - JTa + JΔv = 0; this is the smaller root. For J 1, T 11 s
                    // and a change from 10 to 20 m/s it gives (11 - 9)/2 = 1: a 1 s ramp, a 9 s
                    // hold and a 1 s ramp. If Δv is too large for T, the square root is taken of a
                    // negative number and the result is NaN.
                    peakAcceleration = (targetTime * maxJerk - Math.Sqrt(maxJerk * (targetTime * targetTime * maxJerk + 4.0 * startSpeed - 4.0 * endSpeed))) / 2.0;
                }

                if (targetDistance > 0.0)
                {
                    // The distance form solves the same profile so that it covers targetDistance
                    // instead of a duration; a negative square-root argument again yields NaN.
                    peakAcceleration = (maxJerk * targetDistance - Math.Sqrt(maxJerk * (maxJerk * targetDistance * targetDistance - (startSpeed + endSpeed) * (endSpeed * endSpeed - startSpeed * startSpeed)))) / (startSpeed + endSpeed);
                }

                // Each ramp changes speed by J·t²/2, so the hold must end that amount below the
                // target; in the example above the hold runs from 10.5 to 19.5 m/s. If the two
                // points cross, the ramps alone would overshoot, and the change is reported as an
                // error.
                double rampTime = peakAcceleration / maxJerk;
                speedAfterRamp = 0.5 * (maxJerk * rampTime * rampTime) + startSpeed;
                speedBeforeRelease = endSpeed - (speedAfterRamp - startSpeed);
                if (double.IsNaN(peakAcceleration) || speedBeforeRelease < speedAfterRamp)
                {
                    errors.Add(new SatGenScriptParsingError(ViewModelLocator.Localisation.GetString("ErrorExceededMaximumAccelerationReadableMessage_Format_String"), true));
                }

                // The peak is also checked against the model's longitudinal acceleration limit,
                // which the message shows with up to two decimals.
                if (Math.Abs(peakAcceleration) > model.MaxLongAcc)
                {
                    errors.Add(new SatGenScriptParsingError(string.Format(ViewModelLocator.Localisation.GetString("ErrorExceededMaximumLongAccelerationReadableMessage_Format_String"), model.MaxLongAcc.ToString("0.##")), true));
                }

                currentAcceleration = 0.0;
                currentDistance = 0.0;
                // Each loop emits one sample per period. The hold ends once speed passes
                // speedBeforeRelease, and the ramp-down emits samples only while acceleration is
                // still positive.
                while (currentAcceleration < peakAcceleration)
                {
                    RampAccelerationUp(ref currentAcceleration, peakAcceleration, ref currentDistance, ref currentVelocity, ref currentTime, model);
                    currentPositionVelocity = StepPosition(currentPositionVelocity, currentVelocity, model);
                    list.Add(currentPositionVelocity);
                }

                while (currentVelocity <= speedBeforeRelease)
                {
                    HoldAcceleration(currentAcceleration, ref currentDistance, ref currentVelocity, ref currentTime, model);
                    currentPositionVelocity = StepPosition(currentPositionVelocity, currentVelocity, model);
                    list.Add(currentPositionVelocity);
                }

                while (currentAcceleration > 0.0)
                {
                    RampAccelerationDown(ref currentAcceleration, 0.0, ref currentDistance, ref currentVelocity, ref currentTime, model);
                    if (currentAcceleration > 0.0)
                    {
                        currentPositionVelocity = StepPosition(currentPositionVelocity, currentVelocity, model);
                        list.Add(currentPositionVelocity);
                    }
                }

                // The last sample is set to exactly targetSpeed, so the next command starts from
                // the requested speed rather than from the result of the step-by-step integration.
                currentVelocity = targetSpeed;
                currentPositionVelocity = StepPosition(currentPositionVelocity, currentVelocity, model);
                list.Add(currentPositionVelocity);
            }
            else
            {
                // Slowing down: the same solution with the sign reversed, which gives a negative
                // peak. For J 1, T 11 s and a change from 20 to 10 m/s it gives -(11 - 9)/2 = -1.
                if (targetTime > 0.0)
                {
                    peakAcceleration = (0.0 - (targetTime * maxJerk - Math.Sqrt(maxJerk * (targetTime * targetTime * maxJerk - 4.0 * startSpeed + 4.0 * endSpeed)))) / 2.0;
                }

                if (targetDistance > 0.0)
                {
                    peakAcceleration = (maxJerk * targetDistance - Math.Sqrt(maxJerk * (maxJerk * targetDistance * targetDistance - (endSpeed * endSpeed - startSpeed * startSpeed) * (0.0 - startSpeed - endSpeed)))) / (0.0 - startSpeed - endSpeed);
                }

                // These are the speed after the first ramp and the speed at which the release ramp
                // must start, each a²/(2J) from its end of the change: 19.5 and 10.5 m/s in the
                // example. A release point above the end of the first ramp is reported as not
                // enough jerk.
                speedAfterRamp = (-0.5 * peakAcceleration * peakAcceleration + maxJerk * startSpeed) / maxJerk;
                speedBeforeRelease = (0.5 * peakAcceleration * peakAcceleration + maxJerk * endSpeed) / maxJerk;
                if (double.IsNaN(peakAcceleration) || speedBeforeRelease > speedAfterRamp)
                {
                    errors.Add(new SatGenScriptParsingError(ViewModelLocator.Localisation.GetString("ErrorNotEnoughJerkReadableMessage_Format_String"), true));
                }

                // releaseMargin is the speed shed by one ramp, 0.5 in the example, so the hold
                // below stops at targetSpeed plus that margin, the same point as
                // speedBeforeRelease.
                releaseMargin = currentVelocity - speedAfterRamp;
                if (Math.Abs(peakAcceleration) > model.MaxLongAcc)
                {
                    errors.Add(new SatGenScriptParsingError(string.Format(ViewModelLocator.Localisation.GetString("ErrorExceededMaximumLongAccelerationReadableMessage_Format_String"), model.MaxLongAcc.ToString("0.##")), true));
                }

                currentAcceleration = 0.0;
                currentDistance = 0.0;
                while (currentAcceleration > peakAcceleration)
                {
                    RampAccelerationDown(ref currentAcceleration, peakAcceleration, ref currentDistance, ref currentVelocity, ref currentTime, model);
                    currentPositionVelocity = StepPosition(currentPositionVelocity, currentVelocity, model);
                    list.Add(currentPositionVelocity);
                }

                while (currentVelocity > targetSpeed + releaseMargin)
                {
                    HoldAcceleration(currentAcceleration, ref currentDistance, ref currentVelocity, ref currentTime, model);
                    currentPositionVelocity = StepPosition(currentPositionVelocity, currentVelocity, model);
                    list.Add(currentPositionVelocity);
                }

                while (currentAcceleration < 0.0)
                {
                    RampAccelerationUp(ref currentAcceleration, 0.0, ref currentDistance, ref currentVelocity, ref currentTime, model);
                    if (currentAcceleration < 0.0)
                    {
                        currentPositionVelocity = StepPosition(currentPositionVelocity, currentVelocity, model);
                        list.Add(currentPositionVelocity);
                    }
                }

                currentVelocity = targetSpeed;
                currentPositionVelocity = StepPosition(currentPositionVelocity, currentVelocity, model);
                list.Add(currentPositionVelocity);
            }

            // Throwing after the loops discards the generated samples, because ParseScript adds
            // them only when the helper returns.
            if (errors.Count > 0)
            {
                throw new SatGenScriptParsingErrorException(errors.ToArray());
            }

            return list;
        }

        /// <summary>
        /// Changes the vertical speed Vz the way ChangeSpeed changes planar speed, with MaxVertJerk
        /// as the jerk limit and the same formulas, while planar speed and heading stay as they
        /// were. Vertical speed is integrated directly in the loops rather than through the ramp
        /// helpers.
        /// </summary>
        private static List<SatGenScriptPosition> ChangeVerticalSpeed(SatGenScriptPosition currentPositionVelocity, double targetVerticalSpeed, double targetDistance, double targetTime, MotionModel model)
        {
            List<SatGenScriptPosition> list = new List<SatGenScriptPosition>();
            double verticalAcceleration = 0.0;
            double currentVerticalSpeed = currentPositionVelocity.Vz;
            double planarSpeed = GetPlanarSpeed(currentPositionVelocity);
            double startVerticalSpeed = currentPositionVelocity.Vz;
            double peakAcceleration = 0.0;
            double maxVertJerk = model.MaxVertJerk;
            double initialVerticalSpeed = startVerticalSpeed;
            double finalVerticalSpeed = targetVerticalSpeed;
            double rampTime = 0.0;
            double speedAfterRamp = 0.0;
            double speedBeforeRelease = 0.0;
            double releaseMargin = 0.0;
            List<SatGenScriptParsingError> errors = new List<SatGenScriptParsingError>();
            // Already at the target and moving vertically, so the vehicle cruises. Here a distance
            // amount is divided by the vertical speed, not by the planar speed.
            if (Math.Abs(targetVerticalSpeed - startVerticalSpeed) < 1E-05 && startVerticalSpeed != 0.0)
            {
                double sampleCount = 0.0;
                if (targetTime > 0.0)
                {
                    sampleCount = targetTime / model.SamplePeriod;
                }

                if (targetDistance > 0.0)
                {
                    sampleCount = targetDistance / currentVerticalSpeed / model.SamplePeriod;
                }

                for (int i = 0; i < sampleCount; i++)
                {
                    currentPositionVelocity = StepPosition(currentPositionVelocity, planarSpeed, model);
                    list.Add(currentPositionVelocity);
                }

                return list;
            }

            if (targetVerticalSpeed > startVerticalSpeed)
            {
                verticalAcceleration = 0.0;
                if (targetTime > 0.0)
                {
                    peakAcceleration = (targetTime * maxVertJerk - Math.Sqrt(maxVertJerk * (targetTime * targetTime * maxVertJerk + 4.0 * initialVerticalSpeed - 4.0 * finalVerticalSpeed))) / 2.0;
                }

                if (targetDistance > 0.0)
                {
                    peakAcceleration = (maxVertJerk * targetDistance - Math.Sqrt(maxVertJerk * (maxVertJerk * targetDistance * targetDistance - (initialVerticalSpeed + finalVerticalSpeed) * (finalVerticalSpeed * finalVerticalSpeed - initialVerticalSpeed * initialVerticalSpeed)))) / (initialVerticalSpeed + finalVerticalSpeed);
                }

                rampTime = peakAcceleration / maxVertJerk;
                speedAfterRamp = 0.5 * (maxVertJerk * rampTime * rampTime) + initialVerticalSpeed;
                speedBeforeRelease = finalVerticalSpeed - (speedAfterRamp - initialVerticalSpeed);
                if (double.IsNaN(peakAcceleration) || speedBeforeRelease < speedAfterRamp)
                {
                    errors.Add(new SatGenScriptParsingError(ViewModelLocator.Localisation.GetString("Error_Exceeded_Maximum_Vertical_Acceleration_ReadableMessage_Format_String"), true));
                }

                // The vertical peak is checked against MaxLongAcc, the same limit that planar
                // speed changes use.
                if (Math.Abs(peakAcceleration) > model.MaxLongAcc)
                {
                    errors.Add(new SatGenScriptParsingError(string.Format(ViewModelLocator.Localisation.GetString("Error_Exceeded_Maximum_Long_Acceleration_ReadableMessage_Format_String"), model.MaxLongAcc.ToString("0.##")), true));
                }

                verticalAcceleration = 0.0;
                // Ramps the vertical acceleration up at MaxVertJerk, capped at the peak, emitting
                // one sample per period.
                while (verticalAcceleration < peakAcceleration)
                {
                    verticalAcceleration += model.MaxVertJerk * model.SamplePeriod;
                    if (verticalAcceleration > peakAcceleration)
                    {
                        verticalAcceleration = peakAcceleration;
                    }

                    currentVerticalSpeed += verticalAcceleration * model.SamplePeriod;
                    // Vz is written before StepPosition, so the new sample carries it and Z
                    // advances by it.
                    currentPositionVelocity.Vz = currentVerticalSpeed;
                    currentPositionVelocity = StepPosition(currentPositionVelocity, planarSpeed, model);
                    list.Add(currentPositionVelocity);
                }

                while (currentVerticalSpeed <= speedBeforeRelease)
                {
                    currentVerticalSpeed += verticalAcceleration * model.SamplePeriod;
                    currentPositionVelocity.Vz = currentVerticalSpeed;
                    currentPositionVelocity = StepPosition(currentPositionVelocity, planarSpeed, model);
                    list.Add(currentPositionVelocity);
                }

                while (verticalAcceleration > 0.0)
                {
                    verticalAcceleration -= model.MaxVertJerk * model.SamplePeriod;
                    if (verticalAcceleration < 0.0)
                    {
                        verticalAcceleration = 0.0;
                    }

                    currentVerticalSpeed += verticalAcceleration * model.SamplePeriod;
                    currentPositionVelocity.Vz = currentVerticalSpeed;
                    if (verticalAcceleration > 0.0)
                    {
                        currentPositionVelocity = StepPosition(currentPositionVelocity, planarSpeed, model);
                        list.Add(currentPositionVelocity);
                    }
                }

                // The final sample carries exactly the requested vertical speed.
                currentVerticalSpeed = targetVerticalSpeed;
                currentPositionVelocity.Vz = currentVerticalSpeed;
                currentPositionVelocity = StepPosition(currentPositionVelocity, planarSpeed, model);
                list.Add(currentPositionVelocity);
            }
            else
            {
                // Slowing the vertical speed: the negative-peak solution, mirroring the second
                // branch of ChangeSpeed.
                if (targetTime > 0.0)
                {
                    peakAcceleration = (0.0 - (targetTime * maxVertJerk - Math.Sqrt(maxVertJerk * (targetTime * targetTime * maxVertJerk - 4.0 * initialVerticalSpeed + 4.0 * finalVerticalSpeed)))) / 2.0;
                }

                if (targetDistance > 0.0)
                {
                    peakAcceleration = (maxVertJerk * targetDistance - Math.Sqrt(maxVertJerk * (maxVertJerk * targetDistance * targetDistance - (finalVerticalSpeed * finalVerticalSpeed - initialVerticalSpeed * initialVerticalSpeed) * (0.0 - initialVerticalSpeed - finalVerticalSpeed)))) / (0.0 - initialVerticalSpeed - finalVerticalSpeed);
                }

                speedAfterRamp = (-0.5 * peakAcceleration * peakAcceleration + maxVertJerk * initialVerticalSpeed) / maxVertJerk;
                speedBeforeRelease = (0.5 * peakAcceleration * peakAcceleration + maxVertJerk * finalVerticalSpeed) / maxVertJerk;
                if (double.IsNaN(peakAcceleration) || speedBeforeRelease > speedAfterRamp)
                {
                    errors.Add(new SatGenScriptParsingError(ViewModelLocator.Localisation.GetString("ErrorNotEnoughVerticalJerkReadableMessage_Format_String"), true));
                }

                // The margin is the vertical speed shed by one ramp, so the hold stops when that
                // much remains above the target.
                releaseMargin = currentVerticalSpeed - speedAfterRamp;
                if (Math.Abs(peakAcceleration) > model.MaxLongAcc)
                {
                    errors.Add(new SatGenScriptParsingError(string.Format(ViewModelLocator.Localisation.GetString("ErrorExceededMaximumLongDecelerationReadableMessage_Format_String"), model.MaxLongAcc.ToString("0.##")), true));
                }

                verticalAcceleration = 0.0;
                while (verticalAcceleration > peakAcceleration)
                {
                    verticalAcceleration -= model.MaxVertJerk * model.SamplePeriod;
                    if (verticalAcceleration < peakAcceleration)
                    {
                        verticalAcceleration = peakAcceleration;
                    }

                    currentVerticalSpeed += verticalAcceleration * model.SamplePeriod;
                    currentPositionVelocity.Vz = currentVerticalSpeed;
                    currentPositionVelocity = StepPosition(currentPositionVelocity, planarSpeed, model);
                    list.Add(currentPositionVelocity);
                }

                while (currentVerticalSpeed > targetVerticalSpeed + releaseMargin)
                {
                    currentVerticalSpeed += verticalAcceleration * model.SamplePeriod;
                    currentPositionVelocity.Vz = currentVerticalSpeed;
                    currentPositionVelocity = StepPosition(currentPositionVelocity, planarSpeed, model);
                    list.Add(currentPositionVelocity);
                }

                // Here the speed update and the sample both happen only while acceleration is
                // still negative, so the step on which it reaches zero adds nothing before the
                // final sample.
                while (verticalAcceleration < 0.0)
                {
                    verticalAcceleration += model.MaxVertJerk * model.SamplePeriod;
                    if (verticalAcceleration < 0.0)
                    {
                        currentVerticalSpeed += verticalAcceleration * model.SamplePeriod;
                        currentPositionVelocity.Vz = currentVerticalSpeed;
                        currentPositionVelocity = StepPosition(currentPositionVelocity, planarSpeed, model);
                        list.Add(currentPositionVelocity);
                    }
                }

                currentVerticalSpeed = targetVerticalSpeed;
                currentPositionVelocity.Vz = currentVerticalSpeed;
                currentPositionVelocity = StepPosition(currentPositionVelocity, planarSpeed, model);
                list.Add(currentPositionVelocity);
            }

            if (errors.Count > 0)
            {
                throw new SatGenScriptParsingErrorException(errors.ToArray());
            }

            return list;
        }

        /// <summary>
        /// Applies a constant acceleration for about accelerationChangeTime: a ramp at MaxJerk up
        /// to the value, a hold, then a ramp back to zero. The hold lasts the given time minus one
        /// ramp duration, so the ramps and hold together fill the period. With MaxJerk 2, a 0.1 s
        /// period, a value of 1 and a time of 5 s: 5 ramp-up samples, a hold until 4.5 s have
        /// elapsed (40 samples) and 5 ramp-down samples, 50 samples in all.
        /// </summary>
        private static List<SatGenScriptPosition> Accelerate(SatGenScriptPosition currentPositionVelocity, double targetAcceleration, double accelerationChangeTime, MotionModel model)
        {
            List<SatGenScriptPosition> list = new List<SatGenScriptPosition>();
            double currentAcceleration = 0.0;
            double currentTime = 0.0;
            double currentVelocity;
            double new2DSpeed = GetPlanarSpeed(currentPositionVelocity);
            double acceleration = targetAcceleration;
            List<SatGenScriptParsingError> errors = new List<SatGenScriptParsingError>();
            // A magnitude above MaxLongAcc is recorded, but the samples are still built; the error
            // is thrown after them.
            if (Math.Abs(acceleration) > model.MaxLongAcc)
            {
                errors.Add(new SatGenScriptParsingError(string.Format(ViewModelLocator.Localisation.GetString("ErrorExceededMaximumLongAccelerationReadableMessage_Format_String"), model.MaxLongAcc.ToString("0.##")), true));
            }

            double currentDistance;
            if (acceleration > 0.0)
            {
                currentVelocity = new2DSpeed;
                currentAcceleration = 0.0;
                currentDistance = 0.0;
                double elapsedTime = 0.0;
                while (currentAcceleration < acceleration)
                {
                    RampAccelerationUp(ref currentAcceleration, acceleration, ref currentDistance, ref currentVelocity, ref currentTime, model);
                    new2DSpeed = currentVelocity;
                    currentPositionVelocity = StepPosition(currentPositionVelocity, new2DSpeed, model);
                    list.Add(currentPositionVelocity);
                    elapsedTime += model.SamplePeriod;
                }

                double rampTime = elapsedTime;
                // The hold counts on from the elapsed ramp time and runs while the elapsed time is
                // below the target time minus one ramp.
                for (currentAcceleration = acceleration; elapsedTime < accelerationChangeTime - rampTime; elapsedTime += model.SamplePeriod)
                {
                    HoldAcceleration(currentAcceleration, ref currentDistance, ref currentVelocity, ref currentTime, model);
                    new2DSpeed = currentVelocity;
                    currentPositionVelocity = StepPosition(currentPositionVelocity, new2DSpeed, model);
                    list.Add(currentPositionVelocity);
                }

                while (currentAcceleration > 0.0)
                {
                    RampAccelerationDown(ref currentAcceleration, 0.0, ref currentDistance, ref currentVelocity, ref currentTime, model);
                    new2DSpeed = currentVelocity;
                    currentPositionVelocity = StepPosition(currentPositionVelocity, new2DSpeed, model);
                    list.Add(currentPositionVelocity);
                }
            }
            else
            {
                // Negative acceleration: the same three phases with the ramps mirrored, ending
                // with acceleration back at zero.
                currentVelocity = new2DSpeed;
                currentAcceleration = 0.0;
                currentDistance = 0.0;
                double elapsedTime = 0.0;
                while (currentAcceleration > acceleration)
                {
                    RampAccelerationDown(ref currentAcceleration, acceleration, ref currentDistance, ref currentVelocity, ref currentTime, model);
                    new2DSpeed = currentVelocity;
                    currentPositionVelocity = StepPosition(currentPositionVelocity, new2DSpeed, model);
                    list.Add(currentPositionVelocity);
                    elapsedTime += model.SamplePeriod;
                }

                double rampTime = elapsedTime;
                for (currentAcceleration = acceleration; elapsedTime < accelerationChangeTime - rampTime; elapsedTime += model.SamplePeriod)
                {
                    HoldAcceleration(currentAcceleration, ref currentDistance, ref currentVelocity, ref currentTime, model);
                    new2DSpeed = currentVelocity;
                    currentPositionVelocity = StepPosition(currentPositionVelocity, new2DSpeed, model);
                    list.Add(currentPositionVelocity);
                }

                while (currentAcceleration < 0.0)
                {
                    RampAccelerationUp(ref currentAcceleration, 0.0, ref currentDistance, ref currentVelocity, ref currentTime, model);
                    new2DSpeed = currentVelocity;
                    currentPositionVelocity = StepPosition(currentPositionVelocity, new2DSpeed, model);
                    list.Add(currentPositionVelocity);
                }
            }

            if (errors.Count > 0)
            {
                throw new SatGenScriptParsingErrorException(errors.ToArray());
            }

            return list;
        }

        /// <summary>
        /// Moves the altitude to targetAltitude over a time, or over a distance converted to time
        /// at the current planar speed. The value named verticalAcceleration is added to Z each
        /// period, so it works as a climb rate that ramps up at MaxVertJerk, holds and ramps down.
        /// The Vz of the samples is not changed.
        /// </summary>
        private static List<SatGenScriptPosition> ChangeHeight(SatGenScriptPosition currentPositionVelocity, double targetAltitude, double changeOverDistance, double changeOverTime, MotionModel model)
        {
            List<SatGenScriptPosition> list = new List<SatGenScriptPosition>();
            double planarSpeed = GetPlanarSpeed(currentPositionVelocity);
            double verticalAcceleration = 0.0;
            double maxVertJerk = model.MaxVertJerk;
            double startAltitude = currentPositionVelocity.Z;
            double endAltitude = targetAltitude;
            List<SatGenScriptParsingError> errors = new List<SatGenScriptParsingError>();
            // A distance of 300 at 10 m/s becomes 30 s. A planar speed of zero turns this time
            // into infinity.
            if (changeOverDistance > 0.0)
            {
                changeOverTime = changeOverDistance / planarSpeed;
            }

            // Same altitude: cruise for the time divided by the period. The infinity check stops a
            // stationary vehicle with a distance amount from entering this loop; that case goes on
            // to the branches below instead.
            if (targetAltitude == currentPositionVelocity.Z && !double.IsInfinity(changeOverTime))
            {
                for (int i = 0; i < changeOverTime / model.SamplePeriod; i++)
                {
                    currentPositionVelocity = StepPosition(currentPositionVelocity, planarSpeed, model);
                    list.Add(currentPositionVelocity);
                }

                return list;
            }

            if (targetAltitude > currentPositionVelocity.Z)
            {
                // Same solution as ChangeSpeed with altitudes in place of speeds, so the peak is a
                // climb rate: J 1, T 11 s and a climb of 10 give (11 - 9)/2 = 1, which means a 1 s
                // ramp, 9 s at 1 per second and a 1 s ramp.
                double peakAcceleration = (changeOverTime * maxVertJerk - Math.Sqrt(maxVertJerk * (changeOverTime * changeOverTime * maxVertJerk + 4.0 * startAltitude - 4.0 * endAltitude))) / 2.0;
                verticalAcceleration = 0.0;
                double rampTime = peakAcceleration / maxVertJerk;
                // Each ramp climbs J·t²/2, 0.5 in the example, so the hold ends 0.5 below the
                // target. If the two points cross, the ramps alone would overshoot, and that is
                // reported as an error.
                double heightAfterRamp = 0.5 * (maxVertJerk * rampTime * rampTime) + startAltitude;
                double heightBeforeRelease = endAltitude - (heightAfterRamp - startAltitude);
                if (double.IsNaN(peakAcceleration) || heightBeforeRelease < heightAfterRamp)
                {
                    errors.Add(new SatGenScriptParsingError(ViewModelLocator.Localisation.GetString("Error_Not_Enough_Vertical_Jerk_Added_For_Change_In_Vertical_Speed_ReadableMessage_Format_String"), true));
                }

                // Ramps the climb rate up at MaxVertJerk, capped at the peak, emitting one sample
                // per period.
                while (verticalAcceleration < peakAcceleration)
                {
                    verticalAcceleration += maxVertJerk * model.SamplePeriod;
                    if (verticalAcceleration > peakAcceleration)
                    {
                        verticalAcceleration = peakAcceleration;
                    }

                    // Z is raised before StepPosition, which then adds Vz times the period on top.
                    currentPositionVelocity.Z += verticalAcceleration * model.SamplePeriod;
                    currentPositionVelocity = StepPosition(currentPositionVelocity, planarSpeed, model);
                    list.Add(currentPositionVelocity);
                }

                while (currentPositionVelocity.Z <= heightBeforeRelease)
                {
                    currentPositionVelocity.Z += verticalAcceleration * model.SamplePeriod;
                    currentPositionVelocity = StepPosition(currentPositionVelocity, planarSpeed, model);
                    list.Add(currentPositionVelocity);
                }

                // During the release ramp, a sample is emitted only while the rate is still
                // positive.
                while (verticalAcceleration > 0.0)
                {
                    verticalAcceleration -= maxVertJerk * model.SamplePeriod;
                    if (verticalAcceleration < 0.0)
                    {
                        verticalAcceleration = 0.0;
                    }

                    currentPositionVelocity.Z += verticalAcceleration * model.SamplePeriod;
                    if (verticalAcceleration > 0.0)
                    {
                        currentPositionVelocity = StepPosition(currentPositionVelocity, planarSpeed, model);
                        list.Add(currentPositionVelocity);
                    }
                }
            }
            else
            {
                // Descending: the negative-rate root, so J 1, T 11 s and a drop of 10 give -1.
                verticalAcceleration = -(changeOverTime * maxVertJerk - Math.Sqrt(maxVertJerk * (changeOverTime * changeOverTime * maxVertJerk - 4.0 * startAltitude + 4.0 * endAltitude))) / 2.0;
                double heightAfterRamp = (-0.5 * verticalAcceleration * verticalAcceleration + maxVertJerk * startAltitude) / maxVertJerk;
                double heightBeforeRelease = (0.5 * verticalAcceleration * verticalAcceleration + maxVertJerk * endAltitude) / maxVertJerk;
                if (double.IsNaN(verticalAcceleration) || heightBeforeRelease > heightAfterRamp)
                {
                    errors.Add(new SatGenScriptParsingError(ViewModelLocator.Localisation.GetString("Error_Not_Enough_Vertical_Jerk_Removed_For_Change_In_Vertical_Speed_ReadableMessage_Format_String"), true));
                }

                // The descent rate is also checked against MaxLongAcc.
                double peakAcceleration = verticalAcceleration;
                if (Math.Abs(peakAcceleration) > model.MaxLongAcc)
                {
                    errors.Add(new SatGenScriptParsingError(string.Format(ViewModelLocator.Localisation.GetString("Error_Exceeded_Maximum_Long_Acceleration_ReadableMessage_Format_String"), model.MaxLongAcc.ToString("0.##")), true));
                }

                verticalAcceleration = 0.0;
                while (verticalAcceleration > peakAcceleration)
                {
                    verticalAcceleration -= maxVertJerk * model.SamplePeriod;
                    if (verticalAcceleration < peakAcceleration)
                    {
                        verticalAcceleration = peakAcceleration;
                    }

                    currentPositionVelocity.Z += verticalAcceleration * model.SamplePeriod;
                    currentPositionVelocity = StepPosition(currentPositionVelocity, planarSpeed, model);
                    list.Add(currentPositionVelocity);
                }

                // Holds the descent rate while Z is at or above the point where the release ramp
                // must begin.
                while (currentPositionVelocity.Z >= heightBeforeRelease)
                {
                    currentPositionVelocity.Z += verticalAcceleration * model.SamplePeriod;
                    currentPositionVelocity = StepPosition(currentPositionVelocity, planarSpeed, model);
                    list.Add(currentPositionVelocity);
                }

                while (verticalAcceleration < 0.0)
                {
                    verticalAcceleration += maxVertJerk * model.SamplePeriod;
                    if (verticalAcceleration > 0.0)
                    {
                        verticalAcceleration = 0.0;
                    }

                    currentPositionVelocity.Z += verticalAcceleration * model.SamplePeriod;
                    if (verticalAcceleration < 0.0)
                    {
                        currentPositionVelocity = StepPosition(currentPositionVelocity, planarSpeed, model);
                        list.Add(currentPositionVelocity);
                    }
                }
            }

            if (errors.Count > 0)
            {
                throw new SatGenScriptParsingErrorException(errors.ToArray());
            }

            return list;
        }

        /// <summary>
        /// Turns by headingChangeDegrees at constant planar speed along an arc of turnRadius,
        /// unless that arc needs more lateral acceleration than MaxLatAcc allows. The yaw rate
        /// ramps at a rate derived from MaxLatJerk, holds, then ramps down. model.Heading is
        /// advanced at every sample, so the next command continues on the new heading.
        /// </summary>
        private static List<SatGenScriptPosition> TurnByRadius(SatGenScriptPosition currentPositionVelocity, double headingChangeDegrees, double turnRadius, double turnTime, MotionModel model, int scriptLineIndex, ref List<SatGenScriptParsingError> parsingErrors)
        {
            List<SatGenScriptPosition> list = new List<SatGenScriptPosition>();
            double speedMetersPerSecond = GetPlanarSpeed(currentPositionVelocity);
            double headingChangeRadians = headingChangeDegrees * Math.PI / 180.0;
            double turnDirection = Math.Sign(headingChangeRadians);
            double absoluteHeadingChange = Math.Abs(headingChangeRadians);
            // Yaw rate on a circle is speed divided by radius: 20 m/s on a radius of 50 gives 0.4
            // rad/s.
            double requestedYawRate = speedMetersPerSecond / turnRadius;
            double yawRate;
            // Lateral acceleration is v²/R, 8 in that example. If MaxLatAcc is lower, say 4, the
            // yaw rate is capped at 4/20 = 0.2 rad/s, which doubles the radius, and a warning with
            // IsError false is added for this line.
            if (speedMetersPerSecond * speedMetersPerSecond / turnRadius > model.MaxLatAcc)
            {
                parsingErrors.Add(new SatGenScriptParsingError(ViewModelLocator.Localisation.GetString("Error_Turning_Adjusted_For_Maximum_Corner_Speed_ReadableMessage_Format_String"), scriptLineIndex, false));
                yawRate = model.MaxLatAcc / speedMetersPerSecond;
            }
            else
            {
                yawRate = requestedYawRate;
            }

            // A stationary vehicle gives a yaw rate of zero and therefore no samples.
            if (Math.Abs(yawRate) < 1E-05)
            {
                return list;
            }

            // Lateral jerk divided by speed gives the change in yaw rate per second that the ramps
            // may use.
            double yawJerk = model.MaxLatJerk / speedMetersPerSecond;
            double rampUpTime = yawRate / yawJerk;
            double rampDownTime = rampUpTime;
            // The up and down ramps each turn half of rate times ramp time, so together they turn
            // yawRate·rampUpTime.
            double rampHeadingChange = yawRate * rampUpTime;
            double peakYawRate;
            double holdTime;
            // If the ramps alone overshoot, the profile becomes a triangle with a peak of
            // √(Δψ·jerk), because two ramps to that peak turn peak²/jerk. Otherwise the remainder
            // is turned at full rate: with Δψ of π/2, a rate of 0.2 and a jerk of 0.1, the ramps
            // last 2 s and turn 0.4 rad, and the hold is about 5.85 s.
            if (rampHeadingChange > absoluteHeadingChange)
            {
                double reachedYawRate = Math.Sqrt(absoluteHeadingChange * yawJerk);
                rampUpTime = reachedYawRate / yawJerk;
                rampDownTime = rampUpTime;
                holdTime = 0.0;
                peakYawRate = reachedYawRate;
            }
            else
            {
                holdTime = (absoluteHeadingChange - rampHeadingChange) / yawRate;
                peakYawRate = yawRate;
            }

            double totalTime = rampUpTime + holdTime + rampDownTime;
            // Samples sit at whole periods from 0, including one at time 0. The heading loop below
            // starts at index 1, so it emits one fewer sample than this count.
            int sampleCount = (int)Math.Floor(totalTime / model.SamplePeriod) + 1;
            double[] times = new double[sampleCount];
            for (int i = 0; i < sampleCount; i++)
            {
                times[i] = i * model.SamplePeriod;
            }

            double[] yawRates = new double[sampleCount];
            double[] headings = new double[sampleCount];
            for (int j = 0; j < sampleCount; j++)
            {
                double time = times[j];
                // Yaw rate at each sample time: rising at the jerk, flat at the peak, then falling
                // back; any time past totalTime keeps 0.
                if (time <= rampUpTime)
                {
                    yawRates[j] = yawJerk * time;
                }
                else if (time > rampUpTime && time <= rampUpTime + holdTime)
                {
                    yawRates[j] = peakYawRate;
                }
                else if (time > rampUpTime + holdTime && time <= totalTime)
                {
                    double timeInRampDown = time - (rampUpTime + holdTime);
                    yawRates[j] = peakYawRate - yawJerk * timeInRampDown;
                }
            }

            for (int k = 0; k < sampleCount; k++)
            {
                // The sign of the requested change sets the turn direction; a positive change
                // increases the heading.
                yawRates[k] *= turnDirection;
            }

            double startHeading = model.Heading * Math.PI / 180.0;
            headings[0] = startHeading;
            for (int l = 1; l < sampleCount; l++)
            {
                // The heading is integrated forward using the rate at the new time, written back
                // to model.Heading in degrees, and used by StepPosition as the direction of the
                // velocity. It is not wrapped to any range.
                headings[l] = headings[l - 1] + yawRates[l] * model.SamplePeriod;
                model.Heading = headings[l] * 180.0 / Math.PI;
                currentPositionVelocity = StepPosition(currentPositionVelocity, speedMetersPerSecond, model);
                list.Add(currentPositionVelocity);
            }

            return list;
        }

        /// <summary>
        /// Turns by targetHeadingChangeInDegrees in exactly targetTimeInSeconds at constant planar
        /// speed. It solves for the ramp length so that the ramp-hold-ramp yaw profile fits that
        /// time, and throws when the time is shorter than the quickest jerk-limited turn.
        /// </summary>
        private static List<SatGenScriptPosition> TurnByTime(SatGenScriptPosition initialPositionVelocity, double targetHeadingChangeInDegrees, double targetRadiusInMeters, double targetTimeInSeconds, MotionModel scriptModel)
        {
            List<SatGenScriptPosition> list = new List<SatGenScriptPosition>();
            double speedMetersPerSecond = GetPlanarSpeed(initialPositionVelocity);
            double headingChangeRadians = targetHeadingChangeInDegrees * Math.PI / 180.0;
            double turnDirection = Math.Sign(headingChangeRadians);
            double absoluteHeadingChange = Math.Abs(headingChangeRadians);
            double yawJerk = scriptModel.MaxLatJerk / speedMetersPerSecond;
            // The quickest turn is a triangle of two ramps, each lasting √(Δψ/jerk): for 1 rad and
            // a jerk of 0.25 that is 2 s per ramp, 4 s in all.
            double minimumRampTime = ((absoluteHeadingChange > 0.0) ? Math.Sqrt(absoluteHeadingChange / yawJerk) : 0.0);
            List<SatGenScriptParsingError> errors = new List<SatGenScriptParsingError>();
            // A heading change of zero produces no samples.
            if (Math.Abs(minimumRampTime) < 1E-05 && Math.Abs(absoluteHeadingChange) < 1E-05)
            {
                return list;
            }

            double rampUpTime;
            double holdTime;
            double peakYawRate;
            // A time equal to that minimum uses the triangle with no hold.
            if (Math.Abs(2.0 * minimumRampTime - targetTimeInSeconds) < 1E-05)
            {
                rampUpTime = minimumRampTime;
                holdTime = 0.0;
                peakYawRate = yawJerk * rampUpTime;
            }
            else if (2.0 * minimumRampTime < targetTimeInSeconds)
            {
                // With a hold, the turn is peak·(T − t) where peak = jerk·t, which gives jerk·t² −
                // jerk·T·t + Δψ = 0. For 1 rad, a jerk of 0.25 and T of 5: t² − 5t + 4 = 0, with
                // roots 1 and 4.
                double quadraticA = yawJerk;
                double quadraticB = yawJerk * targetTimeInSeconds;
                double quadraticC = absoluteHeadingChange;
                double discriminant = quadraticB * quadraticB - 4.0 * quadraticA * quadraticC;
                if (discriminant < 0.0)
                {
                    rampUpTime = minimumRampTime;
                    holdTime = targetTimeInSeconds - 2.0 * rampUpTime;
                    peakYawRate = yawJerk * rampUpTime;
                }
                else
                {
                    double discriminantRoot = Math.Sqrt(discriminant);
                    double firstRoot = (yawJerk * targetTimeInSeconds + discriminantRoot) / (2.0 * yawJerk);
                    double secondRoot = (yawJerk * targetTimeInSeconds - discriminantRoot) / (2.0 * yawJerk);
                    double[] rootCandidates = new double[2] { firstRoot, secondRoot };
                    // A ramp must fit within half the time, so only roots between 0 and T/2 count.
                    // In the example t is 1, the hold is 3 s and the peak is 0.25 rad/s, which
                    // turns 0.25·4 = 1 rad.
                    List<double> validRoots = Enumerable.ToList(Enumerable.Where(rootCandidates, (double root) => root > 0.0 && root < targetTimeInSeconds / 2.0));
                    if (validRoots.Count == 0)
                    {
                        // Without a usable root, the minimum ramp time is kept and the rest of the
                        // time becomes a hold.
                        rampUpTime = minimumRampTime;
                        holdTime = targetTimeInSeconds - 2.0 * rampUpTime;
                        peakYawRate = yawJerk * rampUpTime;
                    }
                    else
                    {
                        rampUpTime = validRoots[0];
                        holdTime = targetTimeInSeconds - 2.0 * rampUpTime;
                        peakYawRate = yawJerk * rampUpTime;
                    }
                }
            }
            else
            {
                // The target time is shorter than the quickest turn that the jerk limit allows.
                errors.Add(new SatGenScriptParsingError(ViewModelLocator.Localisation.GetString("ErrorTargetTimeTooSmallMessageReadableMessage_Format_String"), true));

                throw new SatGenScriptParsingErrorException(errors.ToArray());
            }

            double rampDownTime = rampUpTime;
            double totalTime = rampUpTime + holdTime + rampDownTime;
            int sampleCount = (int)Math.Floor(totalTime / scriptModel.SamplePeriod) + 1;
            double[] times = new double[sampleCount];
            for (int k = 0; k < sampleCount; k++)
            {
                times[k] = k * scriptModel.SamplePeriod;
            }

            double[] yawRates = new double[sampleCount];
            double[] headings = new double[sampleCount];
            for (int l = 0; l < sampleCount; l++)
            {
                double time = times[l];
                if (time <= rampUpTime)
                {
                    yawRates[l] = yawJerk * time;
                }
                else if (time > rampUpTime && time <= rampUpTime + holdTime)
                {
                    yawRates[l] = peakYawRate;
                }
                else if (time > rampUpTime + holdTime && time <= totalTime)
                {
                    double timeInRampDown = time - (rampUpTime + holdTime);
                    yawRates[l] = peakYawRate - yawJerk * timeInRampDown;
                }
            }

            for (int m = 0; m < sampleCount; m++)
            {
                yawRates[m] *= turnDirection;
            }

            double startHeading = scriptModel.Heading * Math.PI / 180.0;
            headings[0] = startHeading;
            // Samples are generated as in TurnByRadius, each step chained from the previous one
            // and scriptModel.Heading updated along the way.
            SatGenScriptPosition item = initialPositionVelocity;
            for (int n = 1; n < sampleCount; n++)
            {
                headings[n] = headings[n - 1] + yawRates[n] * scriptModel.SamplePeriod;
                scriptModel.Heading = headings[n] * 180.0 / Math.PI;
                item = StepPosition(item, speedMetersPerSecond, scriptModel);
                list.Add(item);
            }

            if (errors.Count > 0)
            {
                throw new SatGenScriptParsingErrorException(errors.ToArray());
            }

            return list;
        }

        /// <summary>
        /// Holds the current planar speed, heading and vertical speed for a whole number of
        /// periods, the time divided by the period and truncated: 10 s at a 0.1 s period gives 100
        /// samples, and 0.05 s gives none.
        /// </summary>
        private static List<SatGenScriptPosition> Wait(SatGenScriptPosition initialPositionVelocity, double waitTimeInSeconds, MotionModel scriptModel)
        {
            double planarSpeed = GetPlanarSpeed(initialPositionVelocity);
            List<SatGenScriptPosition> list = new List<SatGenScriptPosition>();
            if (waitTimeInSeconds >= 0.0)
            {
                int sampleCount = (int)(waitTimeInSeconds / scriptModel.SamplePeriod);
                SatGenScriptPosition item = initialPositionVelocity;
                for (int i = 0; i < sampleCount; i++)
                {
                    item = StepPosition(item, planarSpeed, scriptModel);
                    list.Add(item);
                }
            }

            return list;
        }

        /// <summary>
        /// Parses with the invariant culture and NumberStyles.Number, which allow a sign, a decimal
        /// point and surrounding spaces but not an exponent such as 1e3.
        /// </summary>
        private static bool TryParseNumber(string s, out double result)
        {
            return double.TryParse(s, NumberStyles.Number, CultureInfo.InvariantCulture, out result);
        }
    }
}
