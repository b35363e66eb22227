#region Usings

using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Melmevo.Core;
using Melmevo.Utilities;

#endregion

namespace Melmevo.WPF.Controls
{
    /// <summary>
    /// Interaction logic for ChannelsOrganiserDropDown.xaml
    /// </summary>
    public partial class ChannelsOrganiserDropDown
    #region INotifyPropertyChanged Members    

        : INotifyPropertyChanged

        #endregion
    {
        #region "Dependency Properties"

        /// <summary>
        /// This is the channel ToolTip List that will be shown in the Channles DropDown
        /// </summary>
        public static readonly DependencyProperty AvailableChannelsProperty =
            DependencyProperty.Register(
                "AvailableChannels",
                typeof(List<IChannelDropDownItem>),
                typeof(ChannelsOrganiserDropDown),
                new FrameworkPropertyMetadata(null, AvailableChannelsChanged));

        /// <summary>
        /// This is the Selected item in the Drop Down
        /// </summary>
        public static readonly DependencyProperty SelectedItemProperty =
            DependencyProperty.Register(
                "SelectedItem",
                typeof(IChannelDropDownItem),
                typeof(ChannelsOrganiserDropDown),
                new FrameworkPropertyMetadata(null));

        /// <summary>
        /// This property will decide whether to show the refresh option in the channel drop down or not
        /// </summary>
        public static readonly DependencyProperty ShowRefreshOptionProperty =
            DependencyProperty.Register(
                "ShowRefreshOption",
                typeof(bool),
                typeof(ChannelsOrganiserDropDown),
                new FrameworkPropertyMetadata(false));

        /// <summary>
        /// This property is the refresh command executed when clicked on Refresh Option
        /// </summary>
        public static readonly DependencyProperty RefreshCommandProperty =
            DependencyProperty.Register(
                "RefreshCommand",
                typeof(MelmevoCommand),
                typeof(ChannelsOrganiserDropDown),
                new FrameworkPropertyMetadata(null));

        /// <summary>
        /// This is the Allow Empty Item Property
        /// </summary>
        public static readonly DependencyProperty AllowEmptyItemProperty =
            DependencyProperty.Register(
                "AllowEmptyItem",
                typeof(bool),
                typeof(ChannelsOrganiserDropDown),
                new FrameworkPropertyMetadata(false));

        /// <summary>
        /// This is the WaterMark dependency property
        /// </summary>
        public static readonly DependencyProperty WaterMarkProperty =
            DependencyProperty.Register(
                "WaterMark",
                typeof(string),
                typeof(ChannelsOrganiserDropDown),
                new FrameworkPropertyMetadata(null));

        #endregion"Dependency Properties"

        #region "Constructor"
        
        public ChannelsOrganiserDropDown() 
        {
            InitializeComponent();
            // These defaults are set after InitializeComponent, so they replace any border values
            // the markup set on the root. Values set by a consumer on the instance are applied
            // later and still take effect.
            BorderBrush = Brushes.Silver;
            BorderThickness = new Thickness(1);
        }
        
        #endregion "Constructor"

        #region "Properties"
        
        /// <summary>
        /// To Update the ItemSource for the drop down when AvailableChannels is changed
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        private static void AvailableChannelsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The callback is registered on this control's own property, so d is always a
            // ChannelsOrganiserDropDown here and the cast cannot fail.
            ChannelsOrganiserDropDown dropDown = (ChannelsOrganiserDropDown)d;
            // Bindings on ChannelItemsForChannelsOrganiser are only refreshed by this
            // notification, because that property has no backing dependency property. Replacing
            // AvailableChannels with a new list raises it, but changing the contents of the same
            // list instance does not.
            dropDown.PropertyChanged.Raise(dropDown, "ChannelItemsForChannelsOrganiser");
        }

        /// <summary>
        /// This is the Channel Tooltip list
        /// </summary>
        public List<IChannelDropDownItem> AvailableChannels
        {
            get { return (List<IChannelDropDownItem>)GetValue(AvailableChannelsProperty); }
            set { SetValue(AvailableChannelsProperty, value); }
        }

        #region "INotifyPropertyChanged Members"

        /// <summary>
        /// To Notify the user interface when a property value is changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion"INotifyPropertyChanged Members"

        /// <summary>
        /// This is the Selected Item of the drop down
        /// </summary>
        public IChannelDropDownItem SelectedItem
        {
            get { return (IChannelDropDownItem)GetValue(SelectedItemProperty); }
            set
            {
				// The setter only writes the dependency property; bindings that write
				// SelectedItemProperty directly skip this accessor, so it must not gain any extra
				// logic.
				SetValue(SelectedItemProperty, value);
            }
        }

        /// <summary>
        /// Boolean value that decides the Visiblity of the Refresh Option
        /// </summary>
        public bool ShowRefreshOption
        {
            get { return (bool)GetValue(ShowRefreshOptionProperty); }
            set { SetValue(ShowRefreshOptionProperty, value); }
        }

        /// <summary>
        /// This is the RefreshCommand which will execute on clicking the Refresh Option
        /// </summary>
        public MelmevoCommand RefreshCommand
        {
            get { return (MelmevoCommand)GetValue(RefreshCommandProperty); }
            set { SetValue(RefreshCommandProperty, value); }
        }

        /// <summary>
        /// Boolean value that decides whether to Allow empty item in the drop down
        /// </summary>
        public bool AllowEmptyItem
        {
            get { return (bool)GetValue(AllowEmptyItemProperty); }
            set { SetValue(AllowEmptyItemProperty, value); }
        }

        /// <summary>
        /// This is the watermark that will be displayed in the channel drop down
        /// </summary>
        public string WaterMark
        {
            get { return (string)GetValue(WaterMarkProperty); }
            set { SetValue(WaterMarkProperty, value); }
        }

        /// <summary>
        /// To facilitate Binding since we cant have a Generic declaration in Dependency Property
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<IChannelOrganiserItem> ChannelItemsForChannelsOrganiser
        {
            get
            {
                if (AvailableChannels != null)
                {
                    // Each read builds a new collection from the current AvailableChannels, so
                    // bindings get a fresh copy rather than the stored list. Adding to or removing
                    // from the returned collection never changes AvailableChannels.
                    return new System.Collections.ObjectModel.ObservableCollection<IChannelOrganiserItem>(AvailableChannels);
                }
                // With no list supplied, bindings receive null rather than an empty collection.
                return null;
            }
        }

        #endregion"Properties"

        #region "Commands"

        private MelmevoCommand itemSelectedCommand;
        /// <summary>
        /// Item Selected Command that will set the Selected Item property in the Owner Combo
        /// </summary>
        public MelmevoCommand ItemSelectedCommand
        {
            get
            {
                if (itemSelectedCommand == null)
                {
                    // The command is created on the first read and then reused, so every binding
                    // shares one instance.
                    itemSelectedCommand = new Melmevo.Core.Win.MelmevoCommand(OnItemSelected, CanItemSelected);
                }
                return itemSelectedCommand;
            }
        }

        /// <summary>
        /// Whether the Item Selected Command can Execute
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns></returns>
        private bool CanItemSelected(object parameter)
        {
            // Selection is always allowed, whatever the parameter is, including null.
            return true;
        }

        /// <summary>
        /// To be executed when an Item is Selected and update the Selected Item in the Drop Down
        /// </summary>
        /// <param name="parameter"></param>
        private void OnItemSelected(object parameter)
        {
            // The parameter must be an IChannelDropDownItem or null; any other type throws
            // InvalidCastException before the list is closed.
            SelectedItem = (IChannelDropDownItem)parameter;
			// The list is closed only after the selection has been stored, so a failed cast leaves
			// the drop-down open.
			toggle.IsChecked = false;
        }

        private MelmevoCommand itemDeleteCommand;
        /// <summary>
        /// Item Delete Command that will clear the Selected Item property in the Owner Combo
        /// </summary>
        public MelmevoCommand ItemDeleteCommand
        {
            get
            {
                if (itemDeleteCommand == null)
                {
                    // The command is created on the first read and then reused, so every binding
                    // shares one instance.
                    itemDeleteCommand = new Melmevo.Core.Win.MelmevoCommand(OnItemDelete, CanItemDelete);
                }
                return itemDeleteCommand;
            }
        }

        /// <summary>
        /// Whether the Item Delete Command can Execute
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns></returns>
        private bool CanItemDelete(object parameter)
        {
            // Clearing is always allowed, even when nothing is selected.
            return true;
        }

        /// <summary>
        /// To be executed when the Delete Command is Executed and update the Selected Item in the Drop Down
        /// </summary>
        /// <param name="parameter"></param>
        private void OnItemDelete(object parameter)
        {
            // Only the selection is cleared; the list stays open or closed as it was, and
            // AvailableChannels is not changed.
            SelectedItem = null;
        }

        #endregion "Commands"
    }
}
