using System.Windows;
using System.Windows.Controls;
using Melmevo.TestConditions.Columns;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;

namespace Melmevo.VBOXTestSuite.R79Test.LaneKeep
{
    /// <summary>
    /// Represents the session data page of the lane keep test.
    /// </summary>
    public partial class SessionData : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SessionData"/> class.
        /// </summary>
        public SessionData()
        {
            // Loads the XAML-defined layout; bindings inside it are resolved only after this call.
            this.InitializeComponent();
        }
    }
}
