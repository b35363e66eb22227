using System;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// What the VBOX 3i v3 module's surveys (050: local datum, local coordinates) take from their
    /// base: the OK button's text as their fifth argument. (Their heading is the one the VBOX 4
    /// module's branch gives the base, SurveyBase.VBox4.cs.)
    /// </summary>
    public abstract partial class SurveyBase
    {
        protected SurveyBase(string title, Action cancelSurveyMode, ComPort port, IVBoxApi api, string okText)
            : this(title, cancelSurveyMode, port, api, false, okText)
        {
        }
    }
}
