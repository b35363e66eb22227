/*
 * Starts the WPF application and, unless any command-line argument begins with "COM", shows a
 * splash image from a background task while the main window is built. The splash task blocks on an
 * auto-reset event. OnStartup signals that event only after the main window has been shown and
 * activated, which closes the splash at once. The task then disposes the event and clears both
 * shared fields.
 */
using System;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace Melmevo.VBox.Setup.Host
{
	/// <summary>
	/// Interaction logic for App.xaml
	/// </summary>
	public partial class App : System.Windows.Application
	{
		/// <summary>
		/// Created, shown and closed entirely inside the splash task, and set back to null there
		/// once the splash closes.
		/// </summary>
		private System.Windows.SplashScreen splashScreen;

		/// <summary>
		/// Signalled once by OnStartup after the main window is visible. The splash task waits on
		/// it, then disposes it and sets it to null.
		/// </summary>
		private AutoResetEvent splashCloseEvent = new AutoResetEvent(false);


		/// <summary>
		/// Main entry point for the application. 
		/// </summary>
		[STAThread]
		// The multi domain host option gives the best performance for sharing assemblies with multiple application domains.
		[System.LoaderOptimization(System.LoaderOptimization.MultiDomainHost)]
		private static void Main()
		{
            var app = new Melmevo.VBox.Setup.Host.App();
            app.InitializeComponent();
            app.Run();
		}

		protected override void OnStartup(StartupEventArgs e)
		{
			bool showSplash = true;

            // Any argument starting with COM in any letter case, for example "com3", turns the
            // splash off. The loop only tests whether at least one such argument exists.
            foreach (string com in Environment.GetCommandLineArgs().Where(a => a.StartsWith("COM", StringComparison.OrdinalIgnoreCase)))
            {
                showSplash = false;
                break;
            }

			if (showSplash)
			{
				ShowSplashScreen();
			}

			base.OnStartup(e);

			// Makes WPF formatting and language-dependent rendering follow the current culture
			// instead of the default en-US. Overriding this metadata a second time for the same
			// type throws, so it must run only once per process.
			FrameworkElement.LanguageProperty.OverrideMetadata(typeof(FrameworkElement), new FrameworkPropertyMetadata(System.Windows.Markup.XmlLanguage.GetLanguage(System.Globalization.CultureInfo.CurrentCulture.IetfLanguageTag)));

			MainWindow = new MainWindow();

			MainWindow.Show();
			MainWindow.Activate();
			

			if (showSplash)
			{
				// Only set when a splash task was started, because that task is the only code
				// waiting on the event.
				splashCloseEvent.Set();
			}
		}

		private void ShowSplashScreen()
		{

			// Specify string constructor for SplashScreen class.
			Task splashScreenTask = new Task((s) =>
			{
				// Show(false) turns off auto-close, so the splash stays up until the event is
				// signalled.
				splashScreen = new SplashScreen("Images\\SplashScreen.png");
				splashScreen.Show(false);
				splashCloseEvent.WaitOne();
				splashCloseEvent.Dispose();
				splashCloseEvent = null;
				splashScreen.Close(TimeSpan.FromSeconds(0.0));
				splashScreen = null;
			}, "SplashScreen Task");
			splashScreenTask.Start();
		}
	}

}
