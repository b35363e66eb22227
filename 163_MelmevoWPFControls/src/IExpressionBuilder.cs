using System.Windows;
using System.Windows.Input;

namespace Melmevo.WPF.Controls
{
    /// <summary>
    /// Interface definition for an ExpressionBuilder.
    /// </summary>
    public interface IExpressionBuilder
    {
        /// <summary>
        /// List of Elements contained as OperatorNode, MetricNode and Unknowns
        /// that can be evaluated as an expression.
        /// </summary>
        System.Collections.Generic.List<ExpressionElement> Elements { get; set; }

        /// <summary>
        /// List of elements used in the expression.
        /// </summary>
        System.Collections.ObjectModel.ReadOnlyCollection<ExpressionElement> ElementsUsed { get; set; }

        /// <summary>
        /// List of Expression Builder Elements from Unfiltered list.
        /// </summary>
        System.Collections.Generic.List<ExpressionElement> UnfilteredElements { get; }

        /// <summary>
        /// List of Standard Channel Elements.
        /// </summary>
        System.Collections.Generic.List<ExpressionElement> StandardChannelElements { get; }

        /// <summary>
        /// List of Additional Channel Elements (from a RLL file).
        /// </summary>
        System.Collections.Generic.List<ExpressionElement> AdditionalChannelElements { get; }

        /// <summary>
        /// List of Column Elements (from a 3d File Object).
        /// </summary>
        System.Collections.Generic.List<ExpressionElement> ColumnElements { get; }

        /// <summary>
        /// List of Method Elements.
        /// </summary>
        System.Collections.Generic.List<ExpressionElement> MethodElements { get; }

        /// <summary>
        /// List of Parameter Elements.
        /// </summary>
        System.Collections.Generic.List<ExpressionElement> ParameterElements { get; }

        /// <summary>
        /// Element modes which affect the way a particular element is evaluated.
        /// </summary>
        System.Collections.Generic.Dictionary<ElementMode, string> ElementModes { get; }

        /// <summary>
        /// Boolean should be set to reflect whether the controls in the ExpressionBuilder display Units with the measurement where appropriate.
        /// </summary>
        bool DisplayChannelsWithUserUnit { get; set; }

        /// <summary>
        /// Boolean should be set to reflect whether the checkbox for the display of degrees rather than radians
        /// should be shown on the ExpressionBuilder.
        /// </summary>
        bool IsInDegrees { get; set; }

        /// <summary>
        /// Boolean to indicate whether it is allowed to multiply between x-axis expression and Y-axis.
        /// </summary>
        bool AllowLogX_Y { get; set; }

        /// <summary>
        /// String error describing why the current expression is invalid.
        /// </summary>
        string Error { get; set; }

        /// <summary>
        /// String of the text to be evaluated entered by the user.
        /// </summary>
        string Text { get; set; }

        /// <summary>
        /// Boolean option whether to allow extra selection.
        /// </summary>
        bool AllowExtraSelection { get; set; }

        /// <summary>
        /// Gets or sets the refresh command.
        /// </summary>
        ICommand RefreshCommand { get; set; }

        /// <summary>
        /// Boolean for Lock ToolBarTray.
        /// </summary>
        bool LockToolBarTray { get; set; }

        /// <summary>
        /// Boolean to force checking for errors.
        /// </summary>
        bool ForceCheckForErrors { get; set; }

        /// <summary>
        /// Boolean to Integrate
        /// </summary>
        bool Integrate { get; set; }

        /// <summary>
        /// Boolean to Accumulate
        /// </summary>
        bool Accumulate { get; set; }

        /// <summary>
        /// Boolean to Integrate visible
        /// </summary>
        bool IntegrateVisible { get; set; }

        /// <summary>
        /// Boolean to Accumulate visible
        /// </summary>
        bool AccumulateVisible { get; set; }
    }
}
