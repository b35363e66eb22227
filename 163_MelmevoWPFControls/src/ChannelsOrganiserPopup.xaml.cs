/*
 * Hosts an organiser control in a WPF popup and closes the popup when the user acts outside it.
 * When the popup is loaded it finds its window and subscribes to that window's mouse,
 * deactivation, size and location events, and it removes those handlers again when unloaded.
 * ParentButton and ExtendedToggleControl are dependency properties whose change callbacks move a
 * left-button-down handler from the old element to the new one, and both handlers flip
 * ParentButton.IsChecked. Left clicks elsewhere in the window, right clicks outside the organiser,
 * and any window move, resize or deactivation set IsOpen to false. While the popup is open, mouse
 * wheel input in the window is passed to the organiser.
 */
using Melmevo.Core;
using Melmevo.Utilities;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace Melmevo.WPF.Controls
{
    /// <summary>
    /// Provides an alternative implementation of a Popup optimised for use with the <see cref="ChannelsOrganiser">ChannelsOrganiser</see> control.
    /// <para />
    /// Implementation requires the use of the ChannelItems and ParentButton properties.
    /// <para />
    /// Optionally supports the display of a Refresh button.
    /// <para />
    /// Optionally supports specification of a secondary control which behaves like a ToggleButton in receiving mouse events.
    /// </summary>
    public partial class ChannelsOrganiserPopup : Popup, INotifyPropertyChanged
    {
        public static readonly DependencyProperty ChannelItemsProperty = DependencyProperty.Register(nameof(ChannelItems), typeof(ObservableCollection<IChannelOrganiserItem>), typeof(ChannelsOrganiserPopup), new PropertyMetadata(null));
        /// <summary>
        /// The change callback keeps the button's left-click handler attached only to the current
        /// ParentButton, so assigning a new button also stops the old one from toggling.
        /// </summary>
        public static readonly DependencyProperty ParentButtonProperty = DependencyProperty.Register(nameof(ParentButton), typeof(ToggleButton), typeof(ChannelsOrganiserPopup), new PropertyMetadata(new PropertyChangedCallback(ParentButtonChanged)));
        /// <summary>
        /// Works like ParentButtonProperty: the callback moves the click handler from the previous
        /// control to the new one.
        /// </summary>
        public static readonly DependencyProperty ExtendedToggleControlProperty = DependencyProperty.Register(nameof(ExtendedToggleControl), typeof(UIElement), typeof(ChannelsOrganiserPopup), new PropertyMetadata(new PropertyChangedCallback(ExtendedToggleControlChanged)));
        public static readonly DependencyProperty WidthToContentProperty = DependencyProperty.Register(nameof(WidthToContent), typeof(bool), typeof(ChannelsOrganiserPopup), new FrameworkPropertyMetadata(default(bool)));
        public static readonly DependencyProperty ShowRefreshOptionProperty = DependencyProperty.Register(nameof(ShowRefreshOption), typeof(bool), typeof(ChannelsOrganiserPopup), new FrameworkPropertyMetadata(default(bool)));
        public static readonly DependencyProperty RefreshCommandProperty = DependencyProperty.Register(nameof(RefreshCommand), typeof(MelmevoCommand), typeof(ChannelsOrganiserPopup), new FrameworkPropertyMetadata(default(MelmevoCommand)));

        /// <summary>
        /// Set on Loaded and cleared on Unloaded. It stays null when the popup has no window, and
        /// then no window handlers are attached.
        /// </summary>
        private Window parentWindow;

        private DataTemplate channelItemTemplate;
        public DataTemplate ChannelItemTemplate
        {
            get => channelItemTemplate;

            set
            {
                // Assigning the same template again raises no PropertyChanged.
                if (this.channelItemTemplate != value)
                {
                    this.channelItemTemplate = value;
                    this.PropertyChanged.Raise(this, nameof(ChannelItemTemplate), false);
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Construct
        /// </summary>
        public ChannelsOrganiserPopup()
        {
            this.InitializeComponent();

            // Window lookup and subscription wait until Loaded, because the popup has no parent
            // window while the constructor runs.
            this.Loaded += this.ChannelsOrganiserPopup_Loaded;
            this.Unloaded += this.ChannelsOrganiserPopup_Unloaded;
        }

        private void ChannelsOrganiserPopup_Unloaded(object sender, RoutedEventArgs e)
        {
            // Detaches from the window stored on Loaded, so a popup that is later loaded into
            // another window does not keep reacting to the first window's events.
            if (this.parentWindow != null)
            {
                this.parentWindow.PreviewMouseLeftButtonDown -= this.ParentWindow_PreviewMouseLeftButtonDown;
                this.parentWindow.PreviewMouseRightButtonDown -= this.ParentWindow_PreviewMouseRightButtonDown;
                this.parentWindow.PreviewMouseWheel -= this.ParentWindow_PreviewMouseWheel;
                this.parentWindow.Deactivated -= this.ParentWindow_Deactivated;
                this.parentWindow.SizeChanged -= this.ParentWindow_SizeChanged;
                this.parentWindow.LocationChanged -= this.ParentWindow_LocationChanged;
            }

            this.parentWindow = null;
        }

        private void ChannelsOrganiserPopup_Loaded(object sender, RoutedEventArgs e)
        {
            this.parentWindow = Window.GetWindow(this);
            if (this.parentWindow != null)
            {
                this.parentWindow.PreviewMouseLeftButtonDown += this.ParentWindow_PreviewMouseLeftButtonDown;
                this.parentWindow.PreviewMouseRightButtonDown += this.ParentWindow_PreviewMouseRightButtonDown;
                this.parentWindow.PreviewMouseWheel += this.ParentWindow_PreviewMouseWheel;
                this.parentWindow.Deactivated += this.ParentWindow_Deactivated;
                this.parentWindow.SizeChanged += this.ParentWindow_SizeChanged;
                this.parentWindow.LocationChanged += this.ParentWindow_LocationChanged;
            }
        }

        /// <summary>
        /// Moving the window closes the popup. The SizeChanged and Deactivated handlers close it in
        /// the same way.
        /// </summary>
        private void ParentWindow_LocationChanged(object sender, EventArgs e)
        {
            this.IsOpen = false;
        }

        private void ParentWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.IsOpen = false;
        }

        private static void ParentButtonChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ChannelsOrganiserPopup cop = (ChannelsOrganiserPopup)d;
            // Only ToggleButton values are hooked or unhooked. A null old or new value just skips
            // that step.
            if (e.OldValue is ToggleButton oldValue)
            {
                oldValue.PreviewMouseLeftButtonDown -= cop.ParentButton_PreviewMouseLeftButtonDown;
            }

            if (e.NewValue is ToggleButton newValue)
            {
                newValue.PreviewMouseLeftButtonDown += cop.ParentButton_PreviewMouseLeftButtonDown;
            }
        }

        /// <summary>
        /// Flips the check state by hand and marks the event handled, so the button's own click
        /// handling does not toggle it a second time. IsChecked is a nullable bool: true becomes
        /// false and false becomes true, but null stays null because negating null gives null.
        /// </summary>
        private void ParentButton_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ToggleButton tb = (ToggleButton)sender;
            tb.IsChecked = !tb.IsChecked;
            e.Handled = true;
        }

        public ObservableCollection<IChannelOrganiserItem> ChannelItems
        {
            get { return (ObservableCollection<IChannelOrganiserItem>)GetValue(ChannelItemsProperty); }
            set { SetValue(ChannelItemsProperty, value); }
        }

        public bool WidthToContent
        {
            get { return (bool)GetValue(WidthToContentProperty); }
            set { SetValue(WidthToContentProperty, value); }
        }

        public bool ShowRefreshOption
        {
            get { return (bool)GetValue(ShowRefreshOptionProperty); }
            set { SetValue(ShowRefreshOptionProperty, value); }
        }

        public MelmevoCommand RefreshCommand
        {
            get { return (MelmevoCommand)GetValue(RefreshCommandProperty); }
            set { SetValue(RefreshCommandProperty, value); }
        }

        /// <summary>
        /// Defines a ToggleButton which is to be associated with this Popup.  This implies the Popup as a whole is 'Open' when
        /// this button is checked.
        /// </summary>
        public ToggleButton ParentButton
        {
            get { return (ToggleButton)GetValue(ParentButtonProperty); }
            set { SetValue(ParentButtonProperty, value); }
        }


        /// <summary>
        /// Defines any Control which has a HitTest.  This implies the Popup as a whole is 'Open' when
        /// this control is clicked upon.
        /// </summary>
        public UIElement ExtendedToggleControl
        {
            get { return (UIElement)GetValue(ExtendedToggleControlProperty); }
            set { SetValue(ExtendedToggleControlProperty, value); }
        }

        private void ParentWindow_Deactivated(object sender, EventArgs e)
        {
            this.IsOpen = false;
        }

        /// <summary>
        /// Only while open: the wheel event goes to the organiser and is marked handled, so the
        /// window content underneath does not scroll as well.
        /// </summary>
        private void ParentWindow_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (this.IsOpen)
            {
                this.channelsOrgctl.MouseWheelUsed(e);
                e.Handled = true;
            }
        }

        private void ParentWindow_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A null hit test means the click point, taken relative to the organiser, is not over
            // it. Unlike left clicks, right clicks on ParentButton or ExtendedToggleControl still
            // close the popup.
            if (VisualTreeHelper.HitTest(this.channelsOrgctl, e.GetPosition(this.channelsOrgctl)) is null)
            {
                this.IsOpen = false;
            }
        }

        /// <summary>
        /// A left click leaves the popup open if it lands on the organiser, ParentButton or
        /// ExtendedToggleControl. Clicks on the last two are left to their own handlers, which flip
        /// ParentButton. When either property is null, that test counts as a miss; for example,
        /// with both null, any click outside the organiser closes the popup.
        /// </summary>
        private void ParentWindow_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (VisualTreeHelper.HitTest(this.channelsOrgctl, e.GetPosition(this.channelsOrgctl)) is null &&
                (this.ParentButton is null || VisualTreeHelper.HitTest(this.ParentButton, e.GetPosition(this.ParentButton)) is null) &&
                (this.ExtendedToggleControl is null || VisualTreeHelper.HitTest(this.ExtendedToggleControl, e.GetPosition(this.ExtendedToggleControl)) is null))
            {
                this.IsOpen = false;
            }
        }

        private static void ExtendedToggleControlChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ChannelsOrganiserPopup cop = (ChannelsOrganiserPopup)d;
            // Accepts any UIElement, not only buttons; unhooking the old value comes first so one
            // control never holds two handlers from this popup.
            if (e.OldValue is UIElement oldValue)
            {
                oldValue.PreviewMouseLeftButtonDown -= cop.ExtendedToggleControl_PreviewMouseLeftButtonDown;
            }

            if (e.NewValue is UIElement newValue)
            {
                newValue.PreviewMouseLeftButtonDown += cop.ExtendedToggleControl_PreviewMouseLeftButtonDown;
            }
        }

        /// <summary>
        /// Does not change IsOpen itself; it only flips ParentButton. With no ParentButton set, the
        /// click is still marked handled and so has no visible effect.
        /// </summary>
        private void ExtendedToggleControl_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (this.ParentButton is object)
            {
                this.ParentButton.IsChecked = !this.ParentButton.IsChecked;
            }

            e.Handled = true;
        }
    }
}
