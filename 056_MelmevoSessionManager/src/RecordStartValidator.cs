/*
 * Decides whether an incoming record may be accepted into a session, using the record's UTC time,
 * how long the session has run, a per-device hide-out period and whether the record carries a
 * position. The factory picks a validator by unit type first, then by session type. Each validator
 * instance keeps the first UTC time it sees once the session has run past 60 seconds, so one
 * instance serves one session's records in arrival order.
 */
using Melmevo.DataSource;
using Melmevo.SessionManager.Database;

namespace Melmevo.SessionManager {
    using Melmevo.Core;
    
    internal abstract class DefaultRecordStartValidator : ISessionStartValidator {
        private double? firstUtcTime = null;

        /// <summary>
        /// fitfordashboard stays false only when the record has no UTC time, and every timed record
        /// is fit for the dashboard even when it is not yet valid to start. While the session's
        /// elapsed time is 60 seconds or less, every timed record is valid.
        /// </summary>
        public bool IsValidToStart(SessionBase sesion, GNSSGroupChannelsRecord record, out bool fitfordashboard) {
            fitfordashboard = false;
            //Strip invalid records based on an invalid Utc Time. 
            double? utcTime = record.GetChannelValue(VBoxChannel.Time);
            if (!utcTime.HasValue) return false;
            bool isValid = false;
            fitfordashboard = true;
            if (sesion.TotalElapsedTimeInSeconds > 60) {
                // Get the first utc time if it does not exist
                if (firstUtcTime == null && utcTime != null) {
                    firstUtcTime = utcTime.Value;
                }

                double elapsedTime;
                // Take into account the 24hr clock
                if (utcTime.Value < firstUtcTime.Value) {
                    // A time below the first one means the clock passed midnight: a first time of
                    // 86390 and a current time of 15 give 86400 - 86390 + 15 = 25 seconds.
                    elapsedTime = 86400 - firstUtcTime.Value + utcTime.Value;
                }
                else {
                    elapsedTime = utcTime.Value - firstUtcTime.Value;
                }

                // Once the hide out period has elapsed the record is accepted
                if (HideOutTimeInSeconds.HasValue && elapsedTime > HideOutTimeInSeconds.Value) {
                    isValid = true;
                }
                if (!isValid) {
                    // Otherwise accept any record with a non-zero position or a positive height
                    double? lat = record.GetChannelValueFromAnyGroup(sesion.LatitudeChannel);
                    double? lon = record.GetChannelValueFromAnyGroup(sesion.LongitudeChannel);
                    double? alt = record.GetChannelValue(VBoxChannel.Height);
                    if ((lat.HasValue && lat.Value != 0) || (lon.HasValue && lon.Value != 0) || (alt.HasValue && alt.Value > 0)) {
                        isValid = true;
                    }
                }
            }
            else {
                isValid = true;
            }
            return isValid;
        }

        /// <summary>
        /// Null by default, so the default and VBB validators accept a record after the first 60
        /// seconds only through the position check.
        /// </summary>
        protected virtual double? HideOutTimeInSeconds => null;
    }

    internal class VboxTouchRecordStartValidator : DefaultRecordStartValidator {
        protected override double? HideOutTimeInSeconds => 20;
    }
    
    internal class VboxSigmaRecordStartValidator : VboxTouchRecordStartValidator {}

    internal class VbbRecordStartValidator : DefaultRecordStartValidator { }
    
    internal static class SessionStartValidatorFactory {
        /// <summary>
        /// Unit type 103 or 108 wins over the session type. Any other unit type with a session that
        /// is not a VbbSession returns null, so callers must handle having no validator.
        /// </summary>
        internal static ISessionStartValidator GetRecordStartValidator(SessionBase session, byte? unitType) {
            if (unitType == 103) {
                return new VboxTouchRecordStartValidator();
            }
            if (unitType == 108) {
                return new VboxSigmaRecordStartValidator();
            }
            if (session is VbbSession) return new VbbRecordStartValidator();
            return null;
        }
    }
}
