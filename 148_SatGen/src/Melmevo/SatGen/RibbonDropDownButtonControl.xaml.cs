using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Timers;
using Melmevo.WPF.Utilities;

namespace Melmevo.SatGen
{
    /// <summary>
    /// Interaction logic for RibbonDropDownButtonControl.xaml
    /// </summary>
    public partial class RibbonDropDownButtonControl : UserControl
    {
        private readonly Timer timer;
        /// <summary>
        /// True from the moment the drop-down closes until the timer elapses. While it is set,
        /// checking the toggle does not open the popup.
        /// </summary>
        private bool hasClosedRecently;
        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register("Command", typeof(ICommand), typeof(RibbonDropDownButtonControl), new PropertyMetadata(null));
        public static readonly DependencyProperty CommandParameterProperty = DependencyProperty.Register("CommandParameter", typeof(Object), typeof(RibbonDropDownButtonControl), new PropertyMetadata(null));
        public static readonly DependencyProperty ButtonContentProperty = DependencyProperty.Register("ButtonContent", typeof(FrameworkElement), typeof(RibbonDropDownButtonControl), new PropertyMetadata(null));
        public static readonly DependencyProperty DropDownContentProperty = DependencyProperty.Register("DropDownContent", typeof(FrameworkElement), typeof(RibbonDropDownButtonControl), new PropertyMetadata(null));
        public static readonly DependencyProperty IsDropDownButtonVisibleProperty = DependencyProperty.Register("IsDropDownButtonVisible", typeof(bool), typeof(RibbonDropDownButtonControl), new PropertyMetadata(true));
        public static readonly DependencyProperty ShowDropDownOnHoverProperty = DependencyProperty.Register("ShowDropDownOnHover", typeof(bool), typeof(RibbonDropDownButtonControl), new PropertyMetadata(false));
        private readonly ICommand closeDropDownCommand;

        /// <summary>
        /// Creates a new RibbonDropDownButtonControl
        /// </summary>
        public RibbonDropDownButtonControl()
        {
            // One-shot 100 ms window. With StaysOpen false, a click on the toggle while the popup
            // is open closes the popup and also checks the toggle again. This window keeps that
            // same click from reopening it.
            timer = new Timer(100)
            {
                AutoReset = false
            };

            InitializeComponent();

            // Lets drop-down content close the menu. Unchecking the toggle closes the popup
            // through DropDownToggleButton_Unchecked.
            closeDropDownCommand = new RelayCommand(CloseDropDown);

            timer.Elapsed += Timer_Elapsed;
            MouseEnter += RibbonDropDownButtonControl_MouseEnter;
            DropDownToggleButton.Checked += DropDownToggleButton_Checked;
            DropDownToggleButton.Unchecked += DropDownToggleButton_Unchecked;
            PopupControl.Closed += PopupControl_Closed;
            Unloaded += RibbonDropDownButtonControl_Unloaded;
            Loaded += RibbonDropDownButtonControl_Loaded;
        }

        /// <summary>
        /// Event handler to register the popups and events again when the control is loaded
        /// </summary>
        private void RibbonDropDownButtonControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Removing first keeps each handler attached once, including on the first load.
            timer.Elapsed -= Timer_Elapsed;
            timer.Elapsed += Timer_Elapsed;
            MouseEnter -= RibbonDropDownButtonControl_MouseEnter;
            MouseEnter += RibbonDropDownButtonControl_MouseEnter;
            DropDownToggleButton.Checked -= DropDownToggleButton_Checked;
            DropDownToggleButton.Checked += DropDownToggleButton_Checked;
            DropDownToggleButton.Unchecked -= DropDownToggleButton_Unchecked;
            DropDownToggleButton.Unchecked += DropDownToggleButton_Unchecked;
            PopupControl.Closed -= PopupControl_Closed;
            PopupControl.Closed += PopupControl_Closed;
            Unloaded -= RibbonDropDownButtonControl_Unloaded;
            Unloaded += RibbonDropDownButtonControl_Unloaded;
        }

        /// <summary>
        /// Command to execute when the button is clicked
        /// </summary>
        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        /// <summary>
        /// Parameter to pass the command when the button is clicked
        /// </summary>
        public object CommandParameter
        {
            get => GetValue(CommandParameterProperty);
            set => SetValue(CommandParameterProperty, value);
        }

        /// <summary>
        /// Main button content
        /// </summary>
        public FrameworkElement ButtonContent
        {
            get => (FrameworkElement)GetValue(ButtonContentProperty);
            set => SetValue(ButtonContentProperty, value);
        }

        /// <summary>
        /// Drop down content
        /// </summary>
        public FrameworkElement DropDownContent
        {
            get => (FrameworkElement)GetValue(DropDownContentProperty);
            set => SetValue(DropDownContentProperty, value);
        }

        /// <summary>
        /// Determines the visibility of the dropdown part of the button
        /// </summary>
        public bool IsDropDownButtonVisible
        {
            get => (bool)GetValue(IsDropDownButtonVisibleProperty);
            set => SetValue(IsDropDownButtonVisibleProperty, value);
        }

        /// <summary>
        /// Determines whether to show the menu when hovering over the button
        /// </summary>
        public bool ShowDropDownOnHover
        {
            get => (bool)GetValue(ShowDropDownOnHoverProperty);
            set => SetValue(ShowDropDownOnHoverProperty, value);
        }

        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // System.Timers.Timer raises Elapsed on a thread-pool thread, so the toggle has to be
            // changed on the UI thread.
            Dispatcher.Invoke(() =>
            {
                // Undoes any check made during the window so the toggle matches the closed popup
                // again. The flag is cleared afterwards so the next check opens it.
                DropDownToggleButton.IsChecked = false;
                hasClosedRecently = false;
            });
        }

        /// <summary>
        /// When hovering over the control, if <see cref="ShowDropDownOnHover"/> is true, shows the menu
        /// </summary>
        private void RibbonDropDownButtonControl_MouseEnter(object sender, MouseEventArgs e)
        {
            if (!ShowDropDownOnHover)
            {
                return;
            }
            if (!IsDropDownButtonVisible)
            {
                return;
            }
            // A null (indeterminate) state counts as unchecked.
            if (!DropDownToggleButton.IsChecked.GetValueOrDefault(false))
            {
                DropDownToggleButton.IsChecked = true;
            }
        }

        /// <summary>
        /// Makes sure the state of the dropdown toggle button (whether it's checked or not) is the same as the dropdown popup state (whether it's open or not)
        /// </summary>
        private void DropDownToggleButton_Checked(object sender, RoutedEventArgs e)
        {
            // Skipped during the window after a close. The toggle stays checked until the timer
            // unchecks it.
            if (!hasClosedRecently)
            {
                PopupControl.IsOpen = true;
            }
        }

        /// <summary>
        /// Makes sure the state of the dropdown toggle button (whether it's checked or not) is the same as the dropdown popup state (whether it's open or not)
        /// </summary>
        private void DropDownToggleButton_Unchecked(object sender, RoutedEventArgs e)
        {
            // Closing an open popup raises Closed, which starts the timer that clears this flag.
            hasClosedRecently = true;
            PopupControl.IsOpen = false;
        }

        /// <summary>
        /// Uncheck the dropdown toggle button when the popup control closes
        /// </summary>
        private void PopupControl_Closed(object sender, EventArgs e)
        {
            // The flag goes up before the toggle is unchecked, and the timer starts last, so the
            // 100 ms window counts from the close.
            hasClosedRecently = true;
            DropDownToggleButton.IsChecked = false;
            timer.Start();
        }
        
        /// <summary>
        /// Used to close the drop down menu of the button
        /// </summary>
        public ICommand CloseDropDownCommand => closeDropDownCommand;

        /// <summary>
        /// The argument is ignored.
        /// </summary>
        private void CloseDropDown(object arg)
        {
            DropDownToggleButton.IsChecked = false;
        }

        /// <summary>
        /// Event handler to deregister the popups and events
        /// </summary>
        private void RibbonDropDownButtonControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Handlers are attached in the constructor and again on each load, so an instance
            // that is loaded again opens on hover and keeps the toggle and popup in step.
            Unloaded -= RibbonDropDownButtonControl_Unloaded;
            PopupControl.Closed -= PopupControl_Closed;
            DropDownToggleButton.Checked -= DropDownToggleButton_Checked;
            DropDownToggleButton.Unchecked -= DropDownToggleButton_Unchecked;
            MouseEnter -= RibbonDropDownButtonControl_MouseEnter;
            timer.Elapsed -= Timer_Elapsed;
        }
    }
}
