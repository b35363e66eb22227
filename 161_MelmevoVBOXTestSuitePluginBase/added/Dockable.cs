using System;
using System.Runtime.Serialization;
using System.Windows.Controls;

namespace Melmevo.VBOXTestSuite.PluginBase
{
    /// <summary>
    /// A pane that the host window docks: a plug-in (its view type and view model) or a page
    /// of the host's own, with its caption.
    /// </summary>
    [DataContract]
    public partial class Dockable
    {
        public Dockable(Type viewType, PluginViewModelBase viewModel)
        {
            ViewType = viewType;
            ViewModel = viewModel;
            Caption = viewModel?.Title;
        }

        public Dockable(UserControl content, string caption, bool closable)
        {
            Content = content;
            Caption = caption;
            Closable = closable;
        }

        public Type ViewType { get; }

        [DataMember]
        public PluginViewModelBase ViewModel { get; set; }

        public UserControl Content { get; }

        [DataMember]
        public string Caption { get; set; }

        public bool Closable { get; } = true;
    }
}
