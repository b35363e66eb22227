namespace Melmevo.WPF.Controls
{
    using System.Windows.Controls;

    /// <summary>
    /// A status lamp the setup pages place beside a gate's load button. The pages set nothing on it
    /// from code or bindings, so it is a plain control that takes its look from its style.
    /// </summary>
    public class LedGauge : Control
    {
    }
}
