/*
 * Sizes and places the settings window on the monitor that holds it once its content has rendered,
 * and scrolls its content on the mouse wheel. Screen values are divided by the window's DPI scale
 * to get WPF units.
 */
using Melmevo.DataSource;
using Melmevo.WPF.Utilities;

using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace Melmevo.VBOXTestSuite.PluginBase.Settings
{
	/// <summary>
	/// Interaction logic for SettingsDialog.xaml
	/// </summary>
	public partial class SettingsDialog : Window
	{
		#region Attributes

		/// <summary>
		/// The window keeps a 5% gap at the top, and a 5% height margin at top and bottom.
		/// </summary>
		private const double verticalScalingFactor = 0.05;
		
		#endregion Attributes

		#region Constructors

		public SettingsDialog()
		{
			InitializeComponent();
			// Placement waits for ContentRendered, when the window has a handle for finding its
			// screen and a DPI to read.
			ContentRendered += SettingsDialog_ContentRendered;
		}
		#endregion Constructors

		#region Methods
		
		void SettingsDialog_ContentRendered(object sender, EventArgs e)
		{
			SetWindowBoundsAndLocation();
		}

		private void SetWindowBoundsAndLocation()
		{
			var screen = GetScreen();
			var monitorHeight = screen.WorkingArea.Height;
			var scaling = VisualTreeHelper.GetDpi(this);
			// Example: working height 1080 and DpiScaleY 1.25 give (1080 - 2 * 1080 * 0.05) / 1.25
			// = 777.6.
			MaxHeight = (monitorHeight - 2 * monitorHeight * verticalScalingFactor)/scaling.DpiScaleY;
			SetVerticalPosition(screen, scaling);
			CenterHorizontalPosition(screen, scaling);
		}
		
		private System.Windows.Forms.Screen GetScreen()
		{
			return System.Windows.Forms.Screen.FromHandle(new System.Windows.Interop.WindowInteropHelper(this).Handle);
		}

		private void CenterHorizontalPosition(System.Windows.Forms.Screen screen, DpiScale scaling)
		{
			Left = (screen.Bounds.Left + (screen.WorkingArea.Width - Width)/2)/ scaling.DpiScaleX;
		}

		private void SetVerticalPosition(System.Windows.Forms.Screen screen, DpiScale scaling)
		{
			// With the same numbers and Bounds.Top 0, the window's top is (0 + 54) / 1.25 = 43.2.
			Top = (screen.Bounds.Top + screen.WorkingArea.Height * verticalScalingFactor)/scaling.DpiScaleY;
		}

		private void Window_MouseWheel(object sender, MouseWheelEventArgs e)
		{
			// Scrolls only when the event starts on an element inside this dialog; the offset
			// moves opposite to Delta.
			if (e.OriginalSource is FrameworkElement element && Melmevo.WPF.Utilities.Extensions.FindVisualParent<SettingsDialog>(element, int.MaxValue) != null)
				vScroll.ScrollToVerticalOffset(vScroll.VerticalOffset - e.Delta);
		}

		#endregion Methods
	}
}
