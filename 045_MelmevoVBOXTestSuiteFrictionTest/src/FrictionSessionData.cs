/*
 * Holds the tyre and session descriptors captured for a friction session: tyre size, pattern name,
 * rim size, inflated pressure, purpose and comments. Every property is a plain string backed by a
 * private field. Its setter raises a change notification only when the new value differs, so
 * assigning the same text again is silent. Each property is tagged to stay out of the session data
 * pickers.
 */
using Melmevo.VBOXTestSuite.PluginBase;

namespace Melmevo.VBOXTestSuite.FrictionTest
{
    public class FrictionSessionData : SessionDataBase
    {
        /// <summary>
        /// Strings compare by value, so null and empty count as different values and switching
        /// between them notifies.
        /// </summary>
        [SessionData(includeInSessionDataPickers: false)]
        public string TyreSize { get => tyreSize; set { if (tyreSize != value) { tyreSize = value; OnPropertyChanged(nameof(TyreSize)); } } }
        [SessionData(includeInSessionDataPickers: false)]
        public string PatternName { get => patternName; set { if (patternName != value) { patternName = value; OnPropertyChanged(nameof(PatternName)); } } }
        [SessionData(includeInSessionDataPickers: false)]
        public string RimSize { get => rimSize; set { if (rimSize != value) { rimSize = value; OnPropertyChanged(nameof(RimSize)); } } }
        [SessionData(includeInSessionDataPickers: false)]
        public string InflatedPressure { get => inflatedPressure; set { if (inflatedPressure != value) { inflatedPressure = value; OnPropertyChanged(nameof(InflatedPressure)); } } }
        [SessionData(includeInSessionDataPickers: false)]
        public string Purpose { get => purpose; set { if (purpose != value) { purpose = value; OnPropertyChanged(nameof(Purpose)); } } }
        [SessionData(includeInSessionDataPickers: false)]
        public string SessionComments { get => sessionComments; set { if (sessionComments != value) { sessionComments = value; OnPropertyChanged(nameof(SessionComments)); } } }

        #region FieldsNotToBeEdited
        private string tyreSize;
        private string patternName;
        private string rimSize;
        private string inflatedPressure;
        private string purpose;
        private string sessionComments;
        #endregion
    }
}
