namespace Melmevo.WPF.Controls
{
    using System;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Input;
    using Melmevo.WPF.Utilities;
    using Melmevo.Core.Win;

    /// <summary>
    /// Logic for the Channel Selector control.
    /// 
    /// To use in a view:
    /// 1. Add XMLNS:
    ///	xmlns:channelSelection="clr-namespace:Melmevo.WPF.Controls;assembly=Melmevo.WPF.Controls" 
    /// 
    /// On the Additional Channels that we are not already bound to, we must subscribe to the PropertyChanged event and SelectedChannel.
    /// Then on the property changed event, we pick up the changes and if required store back to the final collection.
    /// If we are bound to the final collection then we do not need to process the SelectedChannel_OnPropertyChanged. If we did it would duplicate the values.
    /// </summary>
    public partial class SingleChannelSelector : System.Windows.Controls.UserControl
    {
        #region Private Fields
        
        /// <summary>
        /// The additional channels already existing
        /// </summary>
        public static readonly DependencyProperty AdditionalChannelsAlreadyExistsProperty = DependencyProperty.Register(nameof(AdditionalChannelsAlreadyExists), typeof(ObservableCollection<ChannelSelection>), typeof(SingleChannelSelector), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, (o, e) => AdditionalChannelsAlreadyExistsChanged(o, e)));
        
        /// <summary>
        /// The Additional Channels.
        /// This can exist in a .xaml file as e.g. 
        /// <c>
        /// <custom:ChannelSelection 
        ///    AdditionalChannels="{Binding AdditionalChannels, Mode=TwoWay}" />
        /// </c>
        /// Ensure that the 'AdditionalChannels' path in the binding expression is 'public' AND that the type is an <see cref="ObservableCollection<ChannelSelections>"/>!
        /// </summary>
        public static readonly DependencyProperty AdditionalChannelsProperty = DependencyProperty.Register(nameof(AdditionalChannels), typeof(ObservableCollection<ChannelSelection>), typeof(SingleChannelSelector), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, (o, e) => AdditionalChannelsChanged(o, e)));

        /// <summary>
        /// The new property than indicates new channels can be added.
        /// This can exist in a .xaml file as e.g. 
        /// <c>
        /// <custom:ChannelSelection 
        ///    CanAcceptNewChannels="True" />
        /// </c>
        /// Ensure that the 'CanAcceptNewChannels' path in the binding expression is 'public' AND that the type is a <see cref="bool" />!
        /// </summary>
        public static readonly DependencyProperty CanAcceptNewChannelsProperty = DependencyProperty.Register(nameof(CanAcceptNewChannels), typeof(bool), typeof(SingleChannelSelector), new PropertyMetadata(false));

        /// <summary>
        /// The new channel property
        /// This can exist in a .xaml file as e.g. 
        /// <c>
        /// <custom:ChannelSelection 
        ///    IsNewChannel="{Binding SelectedChannel.IsNewChannel, Mode=TwoWay}" />
        /// </c>
        /// Ensure that the 'IsNewChannel' path in the binding expression is 'public' AND that the type is a <see cref="bool" />!
        /// </summary>
        public static readonly DependencyProperty IsNewChannelProperty = DependencyProperty.Register(nameof(IsNewChannel), typeof(bool), typeof(SingleChannelSelector), new PropertyMetadata(false, (dependencyObject, args) => IsNewChannelChanged(dependencyObject, args)));

        /// <summary>
        /// The new channel already exists property
        /// </summary>
        public static readonly DependencyProperty NewChannelAlreadyExistsProperty = DependencyProperty.Register(nameof(NewChannelAlreadyExists), typeof(bool), typeof(SingleChannelSelector), new PropertyMetadata(false));

        /// <summary>
        /// The new channel name property
        /// This can exist in a .xaml file as e.g. 
        /// <c>
        /// <custom:ChannelSelection 
        ///    NewChannelName="{Binding SelectedChannel.Name, Mode=TwoWay}" />
        /// </c>
        /// Ensure that the 'NewChannelName' path in the binding expression is 'public' AND that the type is a <see cref="string" />!
        /// </summary>
        public static readonly DependencyProperty NewChannelNameProperty = DependencyProperty.Register(nameof(NewChannelName), typeof(string), typeof(SingleChannelSelector), new PropertyMetadata(null, (dependencyObject, args) => NewChannelNameChanged(dependencyObject, args)));

        /// <summary>
        /// The selected channel property.
        /// This can exist in a .xaml file as e.g. 
        /// <c>
        /// <custom:ChannelSelection 
        ///    SelectedChannel="{Binding SelectedChannel, Mode=TwoWay}" />
        /// </c>
        /// Ensure that the 'SelectedChannel' path in the binding expression is 'public' AND that the type is a <see cref="ChannelSelection" />!
        /// </summary>
        public static readonly DependencyProperty SelectedChannelProperty = DependencyProperty.Register(nameof(SelectedChannel), typeof(ChannelSelection), typeof(SingleChannelSelector), new FrameworkPropertyMetadata(ChannelSelection.None, FrameworkPropertyMetadataOptions.None, (dependencyObject, args) => SelectedChannelChanged(dependencyObject, args)));
        
        /// <summary>
        /// The Standard Channels.
        /// This can exist in a .xaml file as e.g. 
        /// <c>
        /// <custom:ChannelSelection 
        ///    StandardChannels="{Binding Channels, Mode=OneWay}" />
        /// </c>
        /// Ensure that the 'Channels' path in the binding expression is 'public' AND that the type is a <see cref="ChannelSelections" />!
        /// </summary>
        public static readonly DependencyProperty StandardChannelsProperty = DependencyProperty.Register(nameof(StandardChannels), typeof(ChannelSelections), typeof(SingleChannelSelector), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, (o, e) => StandardChannelsChanged(o, e)));

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="SingleChannelSelector"/> class.
        /// </summary>
        public SingleChannelSelector()
        {
            // The view is loaded from its packed XAML resource here, so the named parts such as
            // dropdownGrid, the list boxes and the borders only exist after this call; every
            // property callback that touches them depends on it having run.
            ResourceLoaderExtensions.LoadViewFromUri(this, "Melmevo.WPF.Controls;component/singlechannelselector/singlechannelselector.xaml");
        }

        #region Dependency Properties

        /// <summary>
        /// Gets or sets the Additional Channels selections. 
        /// This can exist in a .xaml file as e.g. 
        /// <c>
        /// <custom:ChannelSelection 
        ///    AdditionalChannels="{Binding AdditionalChannels, Mode=TwoWay}" />
        /// </c>
        /// Ensure that the 'AdditionalChannels' path in the binding expression is 'public' AND that the type is an <see cref="ObservableCollection<ChannelSelections>"/>!
        /// </summary>
        [System.ComponentModel.Category("Common")]
        [System.ComponentModel.Description("Additional Channels")]
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.DesignerSerializationVisibility(
            System.ComponentModel.DesignerSerializationVisibility.Visible)]
        public ObservableCollection<ChannelSelection> AdditionalChannels
        {
            get { return (ObservableCollection<ChannelSelection>)GetValue(AdditionalChannelsProperty); }
            set { SetValue(AdditionalChannelsProperty, value); }
        }

        /// <summary>
        /// Gets or sets the additional channels that already exist.
        /// </summary>
        /// <value>
        /// The additional channels already exists.
        /// </value>
        [System.ComponentModel.Category("Common")]
        [System.ComponentModel.Description("Additional Channels Already Exists")]
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.DesignerSerializationVisibility(
            System.ComponentModel.DesignerSerializationVisibility.Visible)]
        public ObservableCollection<ChannelSelection> AdditionalChannelsAlreadyExists
        {
            get { return (ObservableCollection<ChannelSelection>)GetValue(AdditionalChannelsAlreadyExistsProperty); }
            set { SetValue(AdditionalChannelsAlreadyExistsProperty, value); }
        }

        /// <summary>
        /// Gets or sets the can accept new channels.
        /// This can exist in a .xaml file as e.g. 
        /// <c>
        /// <custom:ChannelSelection 
        ///    CanAcceptNewChannels="True" />
        /// </c>
        /// Ensure that the 'CanAcceptNewChannels' path in the binding expression is 'public' AND that the type is a <see cref="bool" />!
        /// </summary>
        public bool CanAcceptNewChannels
        {
            get => (bool)GetValue(CanAcceptNewChannelsProperty);
            set => SetValue(CanAcceptNewChannelsProperty, value);
        }

        /// <summary>
        /// Gets or sets the new channel.
        /// This can exist in a .xaml file as e.g. 
        /// <c>
        /// <custom:ChannelSelection 
        ///    IsNewChannel="{Binding SelectedChannel.IsNewChannel, Mode=TwoWay}" />
        /// </c>
        /// Ensure that the 'IsNewChannel' path in the binding expression is 'public' AND that the type is a <see cref="bool" />!
        /// </summary>
        public bool IsNewChannel
        {
            get => (bool)GetValue(IsNewChannelProperty);
            set => SetValue(IsNewChannelProperty, value);
        }

        /// <summary>
        /// Gets or sets the new channel already exists.
        /// </summary>
        /// <value>
        /// The new channel already exists.
        /// </value>
        public bool NewChannelAlreadyExists
        {
            get => (bool)GetValue(NewChannelAlreadyExistsProperty);
            set => SetValue(NewChannelAlreadyExistsProperty, value);
        }

        /// <summary>
        /// Gets or sets the new channel name.
        /// This can exist in a .xaml file as e.g. 
        /// <c>
        /// <custom:ChannelSelection 
        ///    NewChannelName="{Binding SelectedChannel.Name, Mode=TwoWay}" />
        /// </c>
        /// Ensure that the 'NewChannelName' path in the binding expression is 'public' AND that the type is a <see cref="string" />!
        /// </summary>
        public string NewChannelName
        {
            get => (string)GetValue(NewChannelNameProperty);
            set => SetValue(NewChannelNameProperty, value);
        }

        /// <summary>
        /// Gets or sets the selected channel.
        /// This can exist in a .xaml file as e.g. 
        /// <c>
        /// <custom:ChannelSelection 
        ///    SelectedChannel="{Binding SelectedChannel, Mode=TwoWay}" />
        /// </c>
        /// Ensure that the 'SelectedChannel' path in the binding expression is 'public' AND that the type is a <see cref="ChannelSelection" />!
        /// </summary>
        [System.ComponentModel.Category("Common")]
        [System.ComponentModel.Description("SelectedChannel")]
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.DesignerSerializationVisibility(
            System.ComponentModel.DesignerSerializationVisibility.Visible)]
        public ChannelSelection SelectedChannel
        {
            get { return (ChannelSelection)GetValue(SelectedChannelProperty); }
            set { SetValue(SelectedChannelProperty, value); }
        }

        /// <summary>
        /// Gets or sets the Channels.
        /// This can exist in a .xaml file as e.g. 
        /// <c>
        /// <custom:ChannelSelection 
        ///    StandardChannels="{Binding Channels, Mode=OneWay}" />
        /// </c>
        /// Ensure that the 'Channels' path in the binding expression is 'public' AND that the type is a <see cref="ChannelSelections" />!
        /// </summary>
        [System.ComponentModel.Category("Common")]
        [System.ComponentModel.Description("StandardChannels")]
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.DesignerSerializationVisibility(
            System.ComponentModel.DesignerSerializationVisibility.Visible)]
        public ChannelSelections StandardChannels
        {
            get => GetValue(StandardChannelsProperty) as ChannelSelections;
            set => SetValue(StandardChannelsProperty, value);
        }

        /// <summary>
        /// Re-checks whether the new channel name duplicates an existing channel.
        /// </summary>
        /// <param name="d">The DependancyProperty - the Channel selector to be changed.</param>
        /// <param name="e">The Event.</param>
        private static void AdditionalChannelsAlreadyExistsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is SingleChannelSelector mainControl)
            {
                // The duplicate check prefers this collection over AdditionalChannels, so
                // replacing it must re-run the check even when the name has not changed.
                mainControl.CheckDuplicateNewChannel();
            }
        }

        /// <summary>
        /// Used to populate the Additional ChannelList component from a Collection. Ensures the SelectedChannel is updated.
        /// </summary>
        /// <param name="o">The DependancyProperty - the Channel selector to be changed.</param>
        /// <param name="e">The Event.</param>
        private static void AdditionalChannelsChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            if (o is SingleChannelSelector mainControl)
            {
                // The list box is pointed at the new collection first so that the persistence
                // check, the visibility settings and the duplicate check below all see the same
                // collection the user sees.
                mainControl.lstAdditionalChannelDropdown.ItemsSource = mainControl.AdditionalChannels;
                // This runs again whenever either list is replaced, so a saved selection keeps its
                // IsComingFromPersistence flag only while neither list contains its name.
                mainControl.CheckIsComingFromPersistence();
                mainControl.SetChannelAvailabilityBasedSettings();
                mainControl.CheckDuplicateNewChannel();
            }
        }

        /// <summary>
        /// Handles the IsNewChannelChanged event of the control.
        /// </summary>
        /// <param name="dependencyObject">The dependency object.</param>
        /// <param name="dependencyPropertyChangedEventArgs">The <see cref="DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private static void IsNewChannelChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            var mainControl = (SingleChannelSelector)dependencyObject;
            // Switching into new-channel mode starts from a blank new channel, and leaving it
            // resets to None; either way any earlier choice is dropped.
            if (mainControl.IsNewChannel)
            {
                // Setting SelectedChannel raises SelectedChannelChanged, which copies this empty
                // name back into NewChannelName.
                mainControl.SelectedChannel = new ChannelSelection(string.Empty, string.Empty, true);
            }
            else
            {
                mainControl.SelectedChannel = ChannelSelection.None;
            }

            // This runs after SelectedChannel is set so the check and the source update both see
            // the replacement channel.
            mainControl.CheckDuplicateNewChannel();
        }

        /// <summary>
        /// Handles the NewChannelNameChanged event of the control.
        /// </summary>
        /// <param name="dependencyObject">The dependency object.</param>
        /// <param name="dependencyPropertyChangedEventArgs">The <see cref="DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private static void NewChannelNameChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            var mainControl = (SingleChannelSelector)dependencyObject;
            // Name edits only count while in new-channel mode; otherwise the text is ignored and
            // the current selection is kept.
            if (mainControl.IsNewChannel)
            {
                var newName = mainControl.NewChannelName;
                // A fresh ChannelSelection is created for every change of the name, so a binding
                // on SelectedChannel gets a new object for each keystroke rather than one object
                // that was edited in place.
                mainControl.SelectedChannel = new ChannelSelection(newName, string.Empty, true);
                mainControl.CheckDuplicateNewChannel();
            }
        }

        /// <summary>
        /// Handles the SelectedChannelChanged event of the control.
        /// </summary>
        /// <param name="dependencyObject">The dependency object.</param>
        /// <param name="dependencyPropertyChangedEventArgs">The <see cref="DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private static void SelectedChannelChanged(DependencyObject dependencyObject,
            DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            var mainControl = (SingleChannelSelector)dependencyObject;
            // Only a real new channel carries its name into NewChannelName; None, null or an
            // existing channel clear the name, so picking from a list empties the text.
            if (mainControl.SelectedChannel != null && !mainControl.SelectedChannel.IsNone && mainControl.SelectedChannel.IsNewChannel)
            {
                // NewChannelNameChanged sets SelectedChannel again only when IsNewChannel is true;
                // the name is unchanged then, so the update stops here and does not loop.
                mainControl.NewChannelName = mainControl.SelectedChannel.Name;
            }
            else
            {
                mainControl.NewChannelName = string.Empty;
            }
        }

        /// <summary>
        /// Used to populate the Standard ChannelList component from a Collection. Ensures the SelectedChannel is updated
        /// </summary>
        /// <param name="o">The DependancyProperty - the Channel selector to be changed.</param>
        /// <param name="e">The Event.</param>
        private static void StandardChannelsChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            if (o is SingleChannelSelector mainControl)
            {
                // The standard list does not trigger the duplicate check, because new names are
                // only compared against the additional channels.
                mainControl.lstStandardChannelDropdown.ItemsSource = mainControl.StandardChannels;
                mainControl.CheckIsComingFromPersistence();
                mainControl.SetChannelAvailabilityBasedSettings();
            }
        }
        #endregion

        /// <summary>
        /// Checks if new channel and channel entered by user already exists.
        /// </summary>
        private void CheckDuplicateNewChannel()
        {
            if (IsNewChannel)
            {
                if (!string.IsNullOrEmpty(NewChannelName))
                {
                    // The already-exists collection wins when it is set; AdditionalChannels is
                    // used only when it is null, and if both are null the name is never counted as
                    // a duplicate.
                    var channels = AdditionalChannelsAlreadyExists ?? AdditionalChannels;

                    // Names are compared case-insensitively under the invariant culture, so "Temp"
                    // and "TEMP" count as the same. A channel whose Name is null throws here.
                    NewChannelAlreadyExists = channels != null && channels.Any(c => c.Name.ToUpper(System.Globalization.CultureInfo.InvariantCulture) == NewChannelName.ToUpper(System.Globalization.CultureInfo.InvariantCulture));
                }
                else
                {
                    // An empty or null name is never flagged, so a new channel that has no name
                    // yet shows no duplicate warning.
                    NewChannelAlreadyExists = false;
                }
            }
            else
            {
                NewChannelAlreadyExists = false;
            }

            var selectedBindingExpression = GetBindingExpression(SelectedChannelProperty);
            if (selectedBindingExpression != null)
            {
                // Earlier validation errors are cleared before pushing the value, so any
                // validation attached to the binding judges the current value alone.
                Validation.ClearInvalid(selectedBindingExpression);
                // This pushes SelectedChannel to the source even when the property value has not
                // changed, so the source re-reads state that was changed in place.
                selectedBindingExpression.UpdateSource();
            }
        }

        /// <summary>
        /// Logic to decide if use is just opening an saved channels selection config.
        /// </summary>
        private void CheckIsComingFromPersistence()
        {
            // A real selection whose name is in neither list is taken to come from a saved
            // configuration; a null list counts as not containing it.
            if ((SelectedChannel != null) && (SelectedChannel.DisplayName != ChannelSelection.None.DisplayName)
                && ((StandardChannels == null) || !StandardChannels.Where(c => c.Name == SelectedChannel.Name).Any())
                && ((AdditionalChannels == null) || !AdditionalChannels.Where(c => c.Name == SelectedChannel.Name).Any()))
            {
                // The flag is set on the shared channel object itself, so every holder of that
                // instance sees the change.
                SelectedChannel.IsComingFromPersistence = true;    
            }
            else if (SelectedChannel != null)
            {
                SelectedChannel.IsComingFromPersistence = false;
            }

            // The flag changed inside the object, so the property was never reassigned; the source
            // update is forced here so the bound value picks it up.
            BindingOperations.GetBindingExpression(this, SelectedChannelProperty)?.UpdateSource();
        }

        /// <summary>
        /// Focus on the Channel, as we want keyboard navigation to continue from the selected Channel
        /// </summary>
        /// <param name="elemenet">The element we are focusing on</param>
        /// <param name="listbox">The container</param>
        private void FocusItem(ChannelSelection elemenet, ListBox listbox)
        {
            if (elemenet != null)
            {
                // ContainerFromItem returns null for items that have no container yet, for example
                // items that are virtualized out of view, and then no focus is moved.
                ListBoxItem item = listbox.ItemContainerGenerator.ContainerFromItem(elemenet) as ListBoxItem;
                if (item != null)
                {
                    item.Focus();
                }
            }
        }
        #region Events
        /// <summary>
        /// Handles the OnLoaded event of the AdditionalChannelDropdown control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
        private void LstAdditionalChannelDropdown_OnLoaded(object sender, RoutedEventArgs e)
        {
            // The additional list takes the first item only when the standard list is null or
            // empty, so the standard list's own default is never overridden.
            if (this.StandardChannels == null || this.StandardChannels.Count == 0)
            {
                if (this.AdditionalChannels != null && this.AdditionalChannels.Count != 0)
                {
                    this.lstAdditionalChannelDropdown.SelectedIndex = 0;
                }
            }
        }

        /// <summary>
        /// Handles the OnLoaded event of the StandardChannelDropdown control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
        private void LstStandardChannelDropdown_OnLoaded(object sender, RoutedEventArgs e)
        {
            if (this.StandardChannels != null && this.StandardChannels.Count != 0)
            {
                this.lstStandardChannelDropdown.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// On pressing Enter - Triggers the listbox OnChannel mouse down event to select the 
        /// currently selected item 
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The instance containing the event data.</param>
        private void OnChannelListKeyDown(object sender, KeyEventArgs e)
        {
            // Every key is marked handled, so no KeyDown from the list reaches the dropdown or any
            // parent control.
            e.Handled = true;
            
            if (e.Key == Key.Return)
            {
                // A null event argument stands for a keyboard pick; the mouse handler checks for
                // it before marking the event as handled.
                this.OnChannelListMouseDown(sender, null);
            }
        }

        /// <summary>
        /// Select the Channel and close the ChannelSelector Dropdown
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The instance containing the event data.</param>
        private void OnChannelListMouseDown(object sender, MouseButtonEventArgs e)
        {
            // This runs on preview mouse down, before the click changes the selection, so it takes
            // the item that was selected before the click.
            ChannelSelection channel = ((ListBox)sender).SelectedItem as ChannelSelection;
            if (channel != null)
            {
                this.SelectedChannel = channel;
                // The dropdown closes only when something was selected; a click on an empty list
                // leaves it open.
                this.dropdownButton.IsOpen = false;

                if (e != null)
                {
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Implementation of up and down arrow key functionality on the Channels
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The instance containing the event data.</param>
        private void OnChannelListPreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            ListBox lb = sender as ListBox;
            // The selection stops at the last and the first items; a press there is left
            // unhandled, so the list's own keyboard handling still gets it.
            if (e.Key == System.Windows.Input.Key.Down && lb.Items.Count - 1 > lb.SelectedIndex)
            {
                lb.SelectedIndex = lb.SelectedIndex + 1;
                e.Handled = true;
                return;
            }

            if (e.Key == System.Windows.Input.Key.Up && lb.SelectedIndex > 0)
            {
                lb.SelectedIndex = lb.SelectedIndex - 1;
                e.Handled = true;
                return;
            }

            // Left and Right move the selection and focus to the first item of the other channel list box.
            if (e.Key == System.Windows.Input.Key.Right || e.Key == System.Windows.Input.Key.Left)
            {
                // This relies on the XAML layout: each list box sits in a Border inside one shared
                // Grid, and the other list box is the sibling found there. Left and Right both
                // just switch lists.
                var unselectedListBox = lb.FindVisualParent<System.Windows.Controls.Border>().FindVisualParent<System.Windows.Controls.Grid>().FindVisualChildren<ListBox>().Where(c => c != lb).FirstOrDefault();
                if (unselectedListBox != null)
                {
                    // Index 0 on an empty list selects nothing, but focus still moves to that
                    // list.
                    unselectedListBox.SelectedIndex = 0;
                    unselectedListBox.Focus();
                }
            }
        }

        /// <summary>
        /// Event - Channel List box Selection changed.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The instance containing the event data.</param>
        private void OnChannelListSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var currentListBox = sender as ListBox;
            if (currentListBox != null && currentListBox.SelectedIndex != -1)
            {                
                // Clearing the other list keeps only one item selected across both lists. Setting
                // its index to -1 raises this handler again for that list, and the check for -1
                // above stops it there.
                var selectedListBox = currentListBox.FindVisualParent<System.Windows.Controls.Border>()
                    .FindVisualParent<System.Windows.Controls.Grid>()
                    .FindVisualChildren<ListBox>().Where(c => c != currentListBox).FirstOrDefault();

                if (selectedListBox != null)
                {
                    selectedListBox.SelectedIndex = -1;
                }
            }

            if (currentListBox != null && currentListBox.SelectedItem != null)
            {
                this.FocusItem(currentListBox.SelectedItem as ChannelSelection, currentListBox);
            }
        }

        /// <summary>
        /// Resize Channel Selector Control
        /// </summary>
        private void SetChannelAvailabilityBasedSettings()
        {
            if (StandardChannels != null && StandardChannels.Count != 0)
            {
                standardChannelsBorder.Visibility = Visibility.Visible;
            }
            else
            {
                standardChannelsBorder.Visibility = Visibility.Collapsed;
            }

            if ((AdditionalChannels != null) && (AdditionalChannels.Count != 0))
            {
                additionalChannelsBorder.Visibility = Visibility.Visible;
            }
            else
            {
                additionalChannelsBorder.Visibility = Visibility.Collapsed;
            }

            if ((StandardChannels == null || StandardChannels.Count == 0) 
                && (AdditionalChannels == null || AdditionalChannels.Count == 0))
            {
                
                noChannelMessage.Visibility = Visibility.Visible;
            }
            else
            {
                noChannelMessage.Visibility = Visibility.Collapsed;
            }
            
            // A list that is shown alone gets the full grid MinWidth so the dropdown keeps its
            // width; if both lists or neither are shown, both minimums drop to zero.
            if ((StandardChannels == null || StandardChannels.Count == 0) && (AdditionalChannels != null) && (AdditionalChannels.Count != 0))
            {
                firstColumn.MinWidth = 0;
                secondColumn.MinWidth = dropdownGrid.MinWidth;
            }
            else if ((AdditionalChannels == null || AdditionalChannels.Count == 0) && (StandardChannels != null) && (StandardChannels.Count != 0))
            {
                secondColumn.MinWidth = 0;
                firstColumn.MinWidth = dropdownGrid.MinWidth;
            }
            else
            {
                firstColumn.MinWidth = 0;
                secondColumn.MinWidth = 0;
            }
        }

        /// <summary>
        /// Called when [loaded].
        /// Fix for Support Request 25532 - SingleChannelSelector reduces in length when selecting a channel
        /// This is unable to set through styles as it resizes the outer lining of the control when styling 
        /// the dropdownGrid with a 'TargetType' of 'Grid'
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void SingleChannelSelector_OnLoaded(object sender, RoutedEventArgs e)
        {
            // Dropping 5 from the width stops the opened dropdown from being wider than the
            // button; widths of 5 or less keep the previous minimum. For example, an ActualWidth
            // of 200 gives a MinWidth of 195.
            if (this.ActualWidth > 5)
            {
                this.dropdownGrid.MinWidth = this.ActualWidth - 5;
            }

            // This runs again on Loaded because dropdownGrid.MinWidth has only just been set, and
            // the column minimums copy it.
            SetChannelAvailabilityBasedSettings();
        }
        #endregion
    }
}
