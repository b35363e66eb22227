/*
 * Supplies two group names, AheadBehind and LeftRight, for the controls inside the slip offset
 * control. Each name is built from GroupIdentifier, or from a GUID made per instance when the
 * identifier is empty. Because of the GUID, separate instances get separate groups unless they are
 * given the same identifier. Changing GroupIdentifier raises PropertyChanged for both derived
 * names so bindings pick them up.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace Melmevo.SetupUI.VBOX3iv2
{
    /// <summary>
    /// Interaction logic for SlipOffsetControl.xaml
    /// </summary>
    public partial class SlipOffsetControl : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Fixed for the instance's lifetime, so the fallback names stay the same between reads.
        /// </summary>
        private readonly Guid GuidId = Guid.NewGuid();

        public SlipOffsetControl()
        {
            this.InitializeComponent();
        }

        #region Dependency Properties

        /// <summary>
        /// The empty default means the GUID-based names are used until an identifier is set.
        /// </summary>
        public static readonly DependencyProperty GroupIdentifierProperty =
            DependencyProperty.Register("GroupIdentifier", typeof(string), typeof(SlipOffsetControl),
            new PropertyMetadata("", new PropertyChangedCallback(GroupIdentifierPropertyChangedCallback)));

        #endregion

        #region Dependency Property Callbacks

        private static void GroupIdentifierPropertyChangedCallback(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender is SlipOffsetControl ctl)
            {
                // Both names depend on GroupIdentifier and are not dependency properties, so each
                // must be announced by hand.
                ctl.OnNotify("AheadBehindGroupName");
                ctl.OnNotify("LeftRightGroupName");
            }
        }

        #endregion

        #region Public Properties

        public string GroupIdentifier
        {
            get { return (string)GetValue(GroupIdentifierProperty); }
            set { SetValue(GroupIdentifierProperty, value); }
        }

        /// <summary>
        /// Example: GroupIdentifier "Front" gives "Front_AheadBehind". An empty or null identifier
        /// gives "&lt;instance guid&gt;_AheadBehind".
        /// </summary>
        public string AheadBehindGroupName { get { return (string.IsNullOrEmpty(GroupIdentifier) ? GuidId.ToString() : GroupIdentifier) + "_AheadBehind"; } }
        public string LeftRightGroupName { get { return (string.IsNullOrEmpty(GroupIdentifier) ? GuidId.ToString() : GroupIdentifier) + "_LeftRight"; } }

        #endregion

        #region INotifyPropertyChanged Members

        private void OnNotify(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion
    }
}
