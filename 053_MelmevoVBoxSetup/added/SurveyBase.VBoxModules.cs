using System;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// What the VBOX 3i v3 module's surveys (050: local datum, local coordinates) take from their
    /// base: the OK button's text as their fifth argument, and the heading from the datum toward the
    /// reference heading point (as the module's local coordinate settings work it out).
    /// </summary>
    public abstract partial class SurveyBase
    {
        protected SurveyBase(string title, Action cancelSurveyMode, ComPort port, IVBoxApi api, string okText)
            : this(title, cancelSurveyMode, port, api, false, okText)
        {
        }

        /// <summary>Null until both the datum and the reference heading point are set.</summary>
        public virtual float? Heading => Datum.HasValue && ReferenceHeading.HasValue
            ? Convert.ToSingle(StaticTargetSurvey.GetReferenceHeading(Datum.Value, ReferenceHeading.Value, 180d))
            : (float?)null;
    }
}
