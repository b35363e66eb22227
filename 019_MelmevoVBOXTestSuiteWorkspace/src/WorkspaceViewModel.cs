using System.Runtime.Serialization;
using Melmevo.VBOXTestSuite.PluginBase;
using System.Collections.Generic;
using System.Windows;
using Melmevo.DataSource;
using Melmevo.VBOXTestSuite.PluginBase.DashBoard;
using Melmevo.WPF.Controls;

namespace Melmevo.VBOXTestSuite.Workspace
{
    /// <summary>
    /// Represents the ViewModel of the Workspace Plugin.
    /// </summary>
    [DataContract]
    [PluginViewModel(ProductIdentifier = "BAA")]
    public class WorkspaceViewModel : PluginViewModelBase
    {
        /// <summary>
        /// Indicates whether the plugin support generating generic time based events.
        /// </summary>
        public override bool SupportsGenericTimeEvents => true;

        /// <summary>
        /// Gets the order value to display the plugins inside workspace.
        /// </summary>
        public override int? PluginOrder => 0;

        /// <summary>
        /// Returns the plugin title.
        /// </summary>
        public override string Title => Melmevo.VBOXTestSuite.Workspace.Properties.Resources.Title;

        /// <summary>
        /// Represents whether multiple plugins of same type can be added to workspace
        /// </summary>
        public override bool AllowsMultipleGraphs => true;

        /// <summary>
        /// Returns the Descriptionn of the plugin.
        /// </summary>
        public override string Description => Melmevo.VBOXTestSuite.Workspace.Properties.Resources.Description;

        /// <summary>
        /// Specifies the category to which the plugin belongs to for targeted icon support.
        /// </summary>
        public override Category PluginCategory => Category.General;

        /// <summary>
        /// With no settings, the plugin does not expose WorkspaceSettings to the user.
        /// </summary>
        public override bool HasSettings => false;

        /// <summary>
        /// Property to identify if the plugin is shipping plugin.
        /// For these plugins installation will not provide the option of plugin installation in workspace.
        /// </summary>
        protected override bool IsDefaultPlugin => true;

        /// <summary>
        /// Indicates the plugin requires registration of main software DLL to work.
        /// </summary>
        protected override bool PluginRequiresMainSoftwareRegistration => false;

        /// <summary>
        /// Gets the default gauge center points.
        /// </summary>
        public override IEnumerable<DefaultGaugeLayout> DefaultGaugeLayouts
        {
            // Being an iterator, this getter builds new channel and layout objects on every
            // enumeration. Callers that need the same instances each time must cache the result.
            get
            {
                // Each gauge is anchored by a point with both coordinates between 0 and 1, so
                // positions scale with the dashboard rather than sitting at fixed pixels. For
                // example, (0.35, 0.3) sits 35% across and 30% down.
                yield return new DefaultGaugeLayout(new MelmevoChannel(string.Empty, 0d, VBoxChannel.Speed), new Point(0.05, 0.1), DashboardDataMode.Text);
                // The satellites gauge shares the 0.3 vertical offset with the time gauge, which
                // puts the two on one row below the speed gauge at 0.1.
                yield return new DefaultGaugeLayout(new MelmevoChannel(string.Empty, 0d, VBoxChannel.Satellites), new Point(0.35, 0.3), DashboardDataMode.DialStateLed);
                yield return new DefaultGaugeLayout(new MelmevoChannel(string.Empty, 0d, VBoxChannel.Time), new Point(0.7, 0.3), DashboardDataMode.Digital);
            }
        }
    }
}
