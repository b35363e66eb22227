/*
 * Main shell window bound to the ShellViewModel from ViewModelLocator. On first load it rescales
 * its size limits and position to the monitor's DPI and docks its tool windows. On closing it
 * records maximised and queue-docked state in Settings and passes the event to the view model.
 * Focus requests from the queue view model are handled from construction until close.
 */
namespace Melmevo.SatGen
{
    using System;
    using System.ComponentModel;
    using System.IO;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Threading;
    using Melmevo.SatGen.Core;
    using Properties;
    using QuaneniaSoftware.Windows.DocumentManagement;

    /// <summary>
    /// Interaction logic for MainWindowView.xaml
    /// </summary>
    public partial class MainWindowView : Window
    {
        /// <summary>
        /// Last DPI scale the size properties were adjusted for, first read from ResourceArrays;
        /// OnLoaded compares it with the device scale and overwrites it.
        /// </summary>
        private double _widthDpiScale = ResourceArrays.GetDouble(4);
        private double _heightDpiScale = ResourceArrays.GetDouble(4);

        public MainWindowView(StartupEventArgs e)
        {
            this.InitializeComponent();
            var viewModel = ViewModelLocator.Get<ShellViewModel>();
            this.DataContext = viewModel;
            viewModel.QueueViewModel.FocusQueueWindowRequested += this.OnFocusQueueWindowRequested;
            this.Loaded += this.OnLoaded;
            this.Closing += this.OnClosing;
            this.Closed += this.OnClosed;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Detached at once so the DPI rescaling runs only on the first load.
            this.Loaded -= this.OnLoaded;
            var m = PresentationSource.FromVisual(this).CompositionTarget.TransformToDevice;
            var dpiScaleX = m.M11;
            var dpiScaleY = m.M22;

            // apply the DPI scaling factor to the Window size properties
            if (dpiScaleX != this._widthDpiScale)
            {
                // Ratio of stored to device scale: for example, a stored 1 and a device 1.25 give
                // 0.8, shrinking every width limit to 80%.
                double ratioX = this._widthDpiScale / dpiScaleX;
                // MinWidth, Width and MaxWidth are scaled in an order that keeps MinWidth at or
                // below MaxWidth at every step: the lower bound goes first when shrinking and the
                // upper bound goes first when growing.
                if (dpiScaleX > this._widthDpiScale)
                {
                    this.MinWidth *= ratioX;
                    this.Width *= ratioX;
                    this.MaxWidth *= ratioX;
                }
                else
                {
                    this.MaxWidth *= ratioX;
                    this.Width *= ratioX;
                    this.MinWidth *= ratioX;
                }

                // Left is multiplied by the device scale itself, not by the ratio, and is then
                // clamped so it is never negative.
                this.Left *= dpiScaleX;
                if (this.Left < 0)
                {
                    this.Left = 0;
                }

                this._widthDpiScale = dpiScaleX;
            }

            if (dpiScaleY != this._heightDpiScale)
            {
                double ratioY = (this._heightDpiScale / dpiScaleY);
                if (dpiScaleY > this._heightDpiScale)
                {
                    this.MinHeight *= ratioY;
                    this.Height *= ratioY;
                    this.MaxHeight *= ratioY;
                }
                else
                {
                    this.MaxHeight *= ratioY;
                    this.Height *= ratioY;
                    this.MinHeight *= ratioY;
                }

                this.Top *= dpiScaleY;
                if (this.Top < 0)
                {
                    this.Top = 0;
                }

                this._heightDpiScale = dpiScaleY;
            }

            // Setting Topmost and clearing it again at ApplicationIdle brings the window to the
            // front at startup without leaving it above other windows.
            this.Topmost = true;
            this.Dispatcher.BeginInvoke(new Func<bool>(() => { bool topMost = false; Topmost = topMost; return topMost; }), DispatcherPriority.ApplicationIdle);

            // Queue docking follows the flag saved by OnClosing; the graphs window is docked
            // unconditionally.
            if (Properties.Settings.Default.IsQueueDocked)
            {
                this.QueueToolWindow.Dock();
            }

            this.GraphsToolWindow.Dock();
        }

        private void OpenScenarioCommand_OnExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Ignores the command unless its parameter is a DocumentReference whose local file
            // still exists, then hands it to the ribbon view model's command.
            if (e.Parameter is not DocumentReference recentFile || !File.Exists(recentFile.Location.LocalPath))
            {
                return;
            }

            if (this.DataContext is ShellViewModel mainWindowViewModel)
            {
                mainWindowViewModel.RibbonViewModel.OpenScenarioCommand.Execute(recentFile);
            }
        }

        private void OnFocusQueueWindowRequested(object sender, EventArgs e)
        {
            if (this.QueueToolWindow != null)
            {
                this.QueueToolWindow.Activate(true);
            }
        }

        private void OnClosing(object sender, CancelEventArgs e)
        {
            // Save the state to the settings
            Melmevo.SatGen.Properties.Settings.Default.Maximised = this.WindowState == WindowState.Maximized;
            // Read back in OnLoaded to decide whether the queue window is docked on the next
            // start.
            Melmevo.SatGen.Properties.Settings.Default.IsQueueDocked = this.QueueToolWindow.State == QuaneniaSoftware.Windows.Controls.Docking.DockingWindowState.Docked;

            if (this.DataContext is ShellViewModel mainWindowViewModel)
            {
                // Receives the same CancelEventArgs, so any Cancel it sets stops the window from
                // closing.
                mainWindowViewModel.OnWindowClosing(e);
            }
        }

        private void OnClosed(object sender, EventArgs e)
        {
            Closed -= OnClosed;
            if (this.DataContext is ShellViewModel mainWindowViewModel)
            {
                // Undoes the constructor's subscription so the view model no longer holds a
                // reference to this window.
                mainWindowViewModel.QueueViewModel.FocusQueueWindowRequested -= OnFocusQueueWindowRequested;
            }
        }
    }
}
