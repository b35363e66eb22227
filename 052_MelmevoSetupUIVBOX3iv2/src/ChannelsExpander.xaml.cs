/*
 * An expander for one VBOX module's channel section that acts as an accordion on three pages:
 * Channels, log summary and gyro calibration. IsLogSummary (false for Channels, true for log
 * summary) or IsImu (gyro) picks the page it serves. Expanding it stores the module's (VbbId,
 * SerialNumber) pair in that page's static SelectedExpander, sets the preview module for Channels
 * and gyro, and sends a Messenger message that collapses other expanders. Page changes,
 * DataContext changes and flag changes reopen the expander whose module matches the stored pair,
 * and Dispose removes the constructor's subscriptions.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using QuaneniaSoftware.Windows.Controls;
using GalaSoft.MvvmLight.Messaging;
using Melmevo.FileRoutines.MelmevoDataFile;
using Melmevo.VBox.Setup;

namespace Melmevo.SetupUI.VBOX3iv2
{
    public class ChannelsExpander : AnimatedExpander, INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Two Messenger messages are subscribed: the (expander, isExpanded) tuple links instances
        /// into an accordion, and the (ecuId, serial) tuple lets other code ask one module's
        /// expander to open or close.
        /// </summary>
        public ChannelsExpander()
        {
            Messenger.Default.Register<(ChannelsExpander expander, bool isExpanded)>(this, OnExpandedChanged);
            Messenger.Default.Register<(VbbFile.RecordId ecuId, int moduleSerialNumber)>(this, OnCheckForExpandRequired);
     
            this.DataContextChanged += ChannelsExpander_DataContextChanged;
            this.Expanded += ChannelsExpander_ExpandCollapse;
            this.Collapsed += ChannelsExpander_ExpandCollapse;

            View.CurrentPageChanged += View_CurrentPageChanged;
        }

        /// <summary>
        /// Rebinding to another module may make this the selected one, so the selection is checked
        /// again.
        /// </summary>
        private void ChannelsExpander_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            CheckIfNeedToExpand();
        }


        private void View_CurrentPageChanged(object sender, EventArgs e)
        {
            CheckIfNeedToExpand();
        }
        /// <summary>
        /// Only ever expands, never collapses: it opens when the current page matches this
        /// expander's kind and that page's SelectedExpander equals this module's pair. For example,
        /// on the Channels page with ChannelsControl.SelectedExpander at (5, 1234), only the
        /// Channels-kind expander bound to VbbId 5, serial 1234 opens. With neither flag set, or a
        /// DataContext that is not an IVBoxApiModule, nothing happens.
        /// </summary>
        private void CheckIfNeedToExpand()
        {
     
            if (DataContext is IVBoxApiModule module)
            {
                if (IsLogSummary.HasValue)
                {

                    if (View.CurrentPage == PageId.Channels && module.VbbId == ChannelsControl.SelectedExpander.ecuId && module.SerialNumber == ChannelsControl.SelectedExpander.moduleSerialNumber && !IsLogSummary.Value)
                    {
                        IsExpanded = true;
                        // Command CanExecute states are re-evaluated after the state change.
                        CommandManager.InvalidateRequerySuggested();
                    }
                    else if (View.CurrentPage == PageId.LogSummary && module.VbbId == LoggedChannelsSummaryControl.SelectedExpander.ecuId && module.SerialNumber == LoggedChannelsSummaryControl.SelectedExpander.moduleSerialNumber && IsLogSummary.Value)
                    {
                        IsExpanded = true;
                        CommandManager.InvalidateRequerySuggested();
                    }
                }
                else if (IsImu.HasValue)
                {
                    if (View.CurrentPage == PageId.Gyro && module.VbbId == GyroCalibrationSettings.SelectedExpander.ecuId && module.SerialNumber == GyroCalibrationSettings.SelectedExpander.moduleSerialNumber)
                    {
                        IsExpanded = true;
                        CommandManager.InvalidateRequerySuggested();
                    }
                }

            }

        }

        /// <summary>
        /// Same page-and-selection test as CheckIfNeedToExpand, run once the control has a real
        /// size; its log-summary branch requests no command re-query.
        /// </summary>
        private void ExpandAsRequired()
        {
        
            if (DataContext is IVBoxApiModule module)
            {
                if (IsLogSummary.HasValue)
                {

                    if (View.CurrentPage == PageId.Channels && module.VbbId == ChannelsControl.SelectedExpander.ecuId && module.SerialNumber == ChannelsControl.SelectedExpander.moduleSerialNumber && !IsLogSummary.Value)
                    {
                        IsExpanded = true;
                        CommandManager.InvalidateRequerySuggested();
                    }
                    else if (View.CurrentPage == PageId.LogSummary && module.VbbId == LoggedChannelsSummaryControl.SelectedExpander.ecuId && module.SerialNumber == LoggedChannelsSummaryControl.SelectedExpander.moduleSerialNumber && IsLogSummary.Value)
                    {
                        IsExpanded = true;
                    }
                }
                else if (IsImu.HasValue)
                {
                    if (View.CurrentPage == PageId.Gyro && module.VbbId == GyroCalibrationSettings.SelectedExpander.ecuId && module.SerialNumber == GyroCalibrationSettings.SelectedExpander.moduleSerialNumber)
                    {
                        IsExpanded = true;
                        CommandManager.InvalidateRequerySuggested();
                    }
                }

            }
        }

        /// <summary>
        /// The handler removes itself on the first size change where width and height are both
        /// non-zero, so ExpandAsRequired runs once and zero-size layout passes are ignored.
        /// </summary>
        void ChannelsExpander_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (this.ActualWidth != 0 && this.ActualHeight != 0)
            {
                SizeChanged -= ChannelsExpander_SizeChanged;
                ExpandAsRequired();
            }
        }

        ~ChannelsExpander()
        {
            Dispose();
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public static readonly DependencyProperty HeaderFontWeightProperty =
            DependencyProperty.Register("HeaderFontWeight", typeof(FontWeight), typeof(ChannelsExpander),
                new PropertyMetadata(FontWeights.Normal));

        public static readonly DependencyProperty IsLogSummaryProperty = DependencyProperty.Register(
            "IsLogSummary", typeof(bool?), typeof(ChannelsExpander), new PropertyMetadata(default(bool?), OnIsLogSummaryChanged));

        /// <summary>
        /// Setting one kind flag clears the other so the expander serves a single page, then the
        /// selection check runs for the new kind.
        /// </summary>
        private static void OnIsLogSummaryChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is ChannelsExpander channelsExpander)
            {
                channelsExpander.IsImu = null;
                channelsExpander.CheckIfNeedToExpand();
            }
        }

        public static readonly DependencyProperty IsImuProperty = DependencyProperty.Register(
            "IsImu", typeof(bool?), typeof(ChannelsExpander), new PropertyMetadata(default(bool?), OnIsImuChanged));
       
        private static void OnIsImuChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is ChannelsExpander channelsExpander)
            {
                channelsExpander.IsLogSummary = null;
                channelsExpander.CheckIfNeedToExpand();
            }
        }
      
        public FontWeight HeaderFontWeight
        {
            get { return (FontWeight) GetValue(HeaderFontWeightProperty); }
            set { SetValue(HeaderFontWeightProperty, value); }
        }

        public bool? IsImu
        {
            get { return (bool?)GetValue(IsImuProperty); }
            set { SetValue(IsImuProperty, value); }
        }

        public bool? IsLogSummary
        {
            get { return (bool?) GetValue(IsLogSummaryProperty); }
            set { SetValue(IsLogSummaryProperty, value); }
        }

        public static readonly DependencyProperty ToggleButtonBackgroundProperty = DependencyProperty.Register(
            "MyProperty", typeof(SolidColorBrush), typeof(ChannelsExpander), new PropertyMetadata(Brushes.Orange, OnToggleButtonBackgroundChanged));

        /// <summary>
        /// Changes to this dependency property are also reported through PropertyChanged.
        /// </summary>
        private static void OnToggleButtonBackgroundChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is ChannelsExpander c) c.RaisePropertyChanged(nameof(ToggleButtonBackground));
        }

        public SolidColorBrush ToggleButtonBackground
        {
            get { return (SolidColorBrush) GetValue(ToggleButtonBackgroundProperty); }
            set { SetValue(ToggleButtonBackgroundProperty, value); }
        }


        /// <summary>
        /// Handles both Expanded and Collapsed, reading IsExpanded to tell which happened.
        /// Expanders without an IVBoxApiModule DataContext only take part in the accordion.
        /// </summary>
        private void ChannelsExpander_ExpandCollapse(object sender, RoutedEventArgs e)
        {
            var module = DataContext as IVBoxApiModule;
            if (module != null)
            {
                if (IsExpanded)
                {
                    // Broadcast first so other module expanders collapse and clear their own
                    // selection and preview before this one records itself, leaving selection and
                    // preview on this module.
                    Messenger.Default.Send((this, true));
                    if (IsLogSummary.HasValue)
                    {
                        // Log summary records the selection only; it sets no preview module.
                        if (IsLogSummary.Value)
                            LoggedChannelsSummaryControl.SelectedExpander = (module.VbbId, module.SerialNumber);
                        else
                        {
                            View.SetPreviewModule(module.VbbId, ApiPreviewMode.VBOXII);
                            ChannelsControl.SelectedExpander = (module.VbbId, module.SerialNumber);
                        }
                    }
                    else if (IsImu.HasValue)
                    {
                        View.SetPreviewModule(module.VbbId, ApiPreviewMode.VBOXII);
                        GyroCalibrationSettings.SelectedExpander = (module.VbbId, module.SerialNumber);
                    }

            
                }
                else
                {
                    // Collapsing clears a selection only when it still names this module. Example:
                    // with selection (5, 1234), collapsing module (5, 1234) resets it to (0, 0),
                    // the empty value, while collapsing module (7, 99) leaves (5, 1234), so an
                    // accordion collapse keeps a newer selection.
                    if (IsLogSummary.HasValue)
                    {
                        if (IsLogSummary.Value)
                            LoggedChannelsSummaryControl.SelectedExpander =
                                LoggedChannelsSummaryControl.SelectedExpander.Equals((module.VbbId, module.SerialNumber))
                                    ? (0, 0)
                                    : LoggedChannelsSummaryControl.SelectedExpander;
                        else
                        {
                            // The preview is turned off only when this module was the selected
                            // one, matching the reset below.
                            if (ChannelsControl.SelectedExpander.ecuId == module.VbbId && ChannelsControl.SelectedExpander.moduleSerialNumber == module.SerialNumber)
                            {
                                View.SetPreviewModule(0, ApiPreviewMode.None);
                            }
                            ChannelsControl.SelectedExpander =
                                ChannelsControl.SelectedExpander.Equals((module.VbbId, module.SerialNumber))
                                    ? (0, 0)
                                    : ChannelsControl.SelectedExpander;
                        }

                    }
                    else if (IsImu.HasValue)
                    {
                        if (GyroCalibrationSettings.SelectedExpander.ecuId == module.VbbId && GyroCalibrationSettings.SelectedExpander.moduleSerialNumber == module.SerialNumber)
                        {
                            View.SetPreviewModule(0, ApiPreviewMode.None);
                        }
                        GyroCalibrationSettings.SelectedExpander = GyroCalibrationSettings.SelectedExpander.Equals((module.VbbId, module.SerialNumber))
                                ? (0, 0)
                                : GyroCalibrationSettings.SelectedExpander;
                    }



                
                }
            }
            else
            {
                // Module-less expanders send false, so OnExpandedChanged collapses only other
                // module-less expanders.
                if (IsExpanded)
                {
                    Messenger.Default.Send((this, false));
                }
            }
        }

        /// <summary>
        /// Applies when the pair matches this module, or when this is a gyro expander (IsImu true)
        /// and the request is (0, 0). Any non-zero ecuId opens and zero closes, so (0, 0) closes
        /// every gyro expander bound to a module.
        /// </summary>
        private void OnCheckForExpandRequired((VbbFile.RecordId ecuId, int moduleSerialNumber) obj)
        {
            var module = DataContext as IVBoxApiModule;
            if (module != null)
            {
                if ((module.VbbId == obj.ecuId && module.SerialNumber == obj.moduleSerialNumber) || (IsImu.GetValueOrDefault() && obj.ecuId == 0 && obj.moduleSerialNumber == 0))
                {
                    // The task marshals back to the UI thread with Dispatcher.Invoke, so the state
                    // changes after the current handler returns rather than inside it.
                    System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        // Delay so any previously expanded items can collapse first.
                        System.Windows.Application.Current.Dispatcher.Invoke(() =>
                        {
                            IsExpanded = ((uint)obj.ecuId > 0);
                        });
                    });
                }
            }
        }

        /// <summary>
        /// Broadcasts arrive from every expander, this one included. Module expanders close when
        /// another module expander opens (true); module-less ones close when another module-less
        /// one opens (false), giving two separate accordions.
        /// </summary>
        private void OnExpandedChanged((ChannelsExpander expander, bool isExpanded) obj)
        {
            // Get message from other expanders
            if (obj.expander != this)
            {
                var module = DataContext as IVBoxApiModule;
                if (module != null)
                {
                    if (obj.isExpanded)
                        IsExpanded = false;
                }
                else
                {
                    if (!obj.isExpanded)
                        IsExpanded = false;
                }
            }
        }
        /// <summary>
        /// Guards DisposeOfThis so a second call does nothing.
        /// </summary>
        protected internal bool disposed { get; private set; } = false;
        public void Dispose()
        {
            DisposeOfThis();
            // After an explicit Dispose the finalizer does not run.
            GC.SuppressFinalize(this);
        }
        protected virtual void DisposeOfThis()
        {
            if (!disposed)
            {
                View.CurrentPageChanged -= View_CurrentPageChanged;
                this.DataContextChanged -= ChannelsExpander_DataContextChanged;
                this.Expanded -= ChannelsExpander_ExpandCollapse;
                this.Collapsed -= ChannelsExpander_ExpandCollapse;

                // Tuple element names are not part of the runtime type, so this matches the type
                // registered in the constructor despite the different name.
                Messenger.Default.Unregister<(ChannelsExpander expander, bool IsExpanded)>(this, OnExpandedChanged);
                Messenger.Default.Unregister<(VbbFile.RecordId ecuId, int moduleSerialNumber)>(this, OnCheckForExpandRequired);
                      

                disposed = true;
            }
        }
    }
}
