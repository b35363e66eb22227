using Melmevo.Utilities;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// Base of the ADAS surveys (lines, static targets, sign posts, vehicle points).
    /// </summary>
    public abstract class SurveyBase : BasePropertyChanged
    {
    }
}
