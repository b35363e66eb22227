/*
 * Hosts the ADAS overview. The constructor builds a live data control bound to the given
 * ModuleSetup, subscribes to string and AdasVisualiserTabItem messages on the default messenger,
 * and applies the stored main column width. The "AdasWrittenToUnit" string and tab messages decide
 * which tab the visualiser shows. Dispose, which the finalizer also calls, unsubscribes both
 * handlers and disposes the live data control and the visualiser once.
 */
using GalaSoft.MvvmLight.Messaging;
using Microsoft.Extensions.DependencyInjection;
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.Maths;
using Melmevo.VBox.Setup;
using Melmevo.WPF.Controls;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Windows.Threading;
using Process = System.Diagnostics.Process;

namespace Melmevo.SetupUI.VBOX4
{
    /// <summary>
    /// Interaction logic for OverviewControl.xaml
    /// </summary>
    public partial class OverviewControl : UserControl, INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Static, so a width recorded by one instance in TargetSettings mode is applied by the
        /// next OverviewControl constructed; it starts at 1.5 star.
        /// </summary>
        private static GridLength MainColumnWidth = new GridLength(1.5, GridUnitType.Star);

        public UserControl LiveDataControl { get; private set; }

        ~OverviewControl()
        {
            Dispose();
        }

        protected internal bool disposed { get; private set; } = false;

        public OverviewControl(ModuleSetup vBox)
        {
            InitializeComponent();

            LiveDataControl = new AdasLiveDataControl
            {
                DataContext = vBox
            };

            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(LiveDataControl)));

            // Both registrations are keyed to this instance and are removed again in
            // DisposeOfThis.
            Messenger.Default.Register<string>(this, OnNewMessage);
            Messenger.Default.Register<AdasVisualiserTabItem>(this, OnAdasVisualiserTabChanged);
            mainColumn.Width = MainColumnWidth;
        }

        public void SetMapOrientationAngleForNewObjects(double angle)
        {
            visualiser.OrientationAngleForNewObjects = angle;
        }

        public double MapRotationAngle => visualiser.MapRotationAngle;

        private void OnAdasVisualiserTabChanged(AdasVisualiserTabItem selectedTab)
        {
            // Skips the call when the visualiser already shows the requested tab.
            if (visualiser.SelectedTab != selectedTab)
            {
                visualiser.SetSelectedTabItem(selectedTab);
            }
        }

        private void OnNewMessage(string value)
        {
            // Needs an exact ordinal match; any other string is ignored.
            if (string.Equals(value, "AdasWrittenToUnit"))
            {
                // Has already requested file, only switch tabs if currently old way
                if (visualiser.SelectedTab == AdasVisualiserTabItem.PlotAdas)
                {
                    // Change tab after data received.
                    visualiser.SetSelectedTabItem(AdasVisualiserTabItem.AdasViewer);
                }
                else
                {
                    // Send is okay as callback to this receiver may not be registered yet.
                    Messenger.Default.Send(AdasVisualiserTabItem.AdasViewer);
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Starts a process for the link's absolute URI, then marks the event handled so it
            // does not route further.
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
        }

        public void Dispose()
        {
            // Take yourself off the Finalization queue to prevent finalization code for this object from executing a second time.
            DisposeOfThis();
            GC.SuppressFinalize(this);
        }

        protected virtual void DisposeOfThis()
        {
            // The disposed flag makes any repeated Dispose calls no-ops.
            if (!disposed)
            {
                Messenger.Default.Unregister<string>(this, OnNewMessage);
                Messenger.Default.Unregister<AdasVisualiserTabItem>(this, OnAdasVisualiserTabChanged);

                if (LiveDataControl is IDisposable disposableControl)
                {
                    disposableControl.Dispose();
                }

                visualiser?.Dispose();
                disposed = true;
            }
        }

        private void ScrollViewer_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (sender is ScrollViewer sv)
            {
                // Records the width only when the module supports IAdasV2 and is in TargetSettings
                // mode, and leaves the stored width unchanged otherwise. For example, a
                // 600-pixel-wide scroll viewer in that mode stores a fixed 600-pixel width.
                if (LiveDataControl.DataContext is ModuleSetup setup
                    && setup.Module is IAdasV2 adas
                    && adas.Adas.CurrentAdasModeNewFormat == AdasMode.TargetSettings)
                    MainColumnWidth = new GridLength(sv.ActualWidth);
            }
        }
    }
}
