using Melmevo.VBOXTestSuite.PluginBase;
using System.Windows.Controls;

namespace Melmevo.VBOXTestSuite.Workspace
{
    /// <summary>
    /// The Workspace plug-in's view, paired with <see cref="WorkspaceViewModel"/> by its product identifier.
    /// </summary>
    [PluginView(ProductIdentifier = "BAA")]
    public partial class WorkspaceView : UserControl
    {
        public WorkspaceView()
        {
            InitializeComponent();
        }
    }
}
