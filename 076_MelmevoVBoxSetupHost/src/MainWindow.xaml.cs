/*
 * Hosts a finder add-in, which is found through the System.AddIn pipeline store, and shows its
 * view inside the window's Container. Through the nested AutomationHost, that add-in can load a
 * per-unit module add-in into its own AppDomain, which replaces the view and resizes the window.
 * The constructor works out the static folders before InitializeComponent, because initialization
 * raises OnInitialized and so loads the finder. The first layout pass starts the update check.
 * Closing shuts down the finder, and application exit unloads the module. The static paths and
 * FinderAddIn are shared with AutomationHost.
 */
using Melmevo.Core;
using Melmevo.Licensing;
using Melmevo.Utilities;
using Melmevo.VBox.Setup.AddIn.HostView;
using System;
using System.AddIn.Hosting;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Remoting;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using static System.Windows.Application;
using WinFormsScreen = System.Windows.Forms.Screen;

namespace Melmevo.VBox.Setup.Host
{
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow : Window
	{
        private const int GWL_STYLE = -16;

        private const int WS_SYSMENU = 0x80000;

        private const uint MF_BYCOMMAND = 0x00000000;

        private const uint MF_GRAYED = 0x00000001;

        private const uint SC_CLOSE = 0xF060;

        #region Fields
		/// <summary>
		/// Read once from the executing assembly's file. It is used for the window title, the
		/// Updater's current version and the usage log.
		/// </summary>
		private static FileVersionInfo applicationVersion = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);

        /// <summary>
        /// Short code for the software code to show in LiveSupport request
        /// </summary>
        private const string SoftwareCode = "VBOX Setup";

        /// <summary>
        /// The main folder for the plugins.
        /// </summary>
        private static string PluginFolder;

        /// <summary>
        /// The main application data folder for the plugins.
        /// </summary>
        private static string AppDataFolder;

        /// <summary>
        /// The module definitions XML file name and path.
        /// </summary>
        private static string ModuleDefinitionXmlFile;
	
        /// <summary>
        /// Static, so AutomationHost.UnloadModule can put this add-in's view back. It is null until
        /// a finder is activated and again after UnloadFinderAddIn.
        /// </summary>
        private static MelmevoModuleFinderHostView FinderAddIn;

        private const int DefaultWidth = 800;

        private const int DefaultHeight = 552;

        /// <summary>
        /// The AutomationHost instance used to allow a command line invocation to load a system.
        /// </summary>
        private AutomationHost automationHost;
		/// <summary>
		/// Backing field for AddInDirectory. The getter replaces it with the default folder
		/// whenever it is null or names a folder that does not exist.
		/// </summary>
		private string addInDirectory;
		#endregion

		#region Constructors
		public MainWindow()
		{
            // With the default PluginFolder setting "VBOX Setup", the module definitions file
            // resolves to ...\VBOX Setup\Plugins\ModuleDefinitions.xml under the common
            // application data folder. The add-in store root from AddInDirectory is then that same
            // VBOX Setup folder.
            AppDataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Melmevo", Properties.Settings.Default.PluginFolder);
            PluginFolder = Path.Combine(AppDataFolder, "Plugins");
            ModuleDefinitionXmlFile = Path.Combine(PluginFolder, Properties.Settings.Default.ModuleDefinitionsXMLFile);
            // With no running Application, only the paths are set: logging, event hooks and
            // InitializeComponent are all skipped.
            if (Current != null)
			{
                RLLogger.GetLogger().AddProvider(new ExceptionSerialization());
                RLLogger.GetLogger().Initialize("VBOXSetupHost.log", true, 100);
                RLLogger.GetLogger().LogUnhandledExceptions();
				//Handle closing of the Updater before the code can try and access its COM port etc.
				Current.Exit += Application_Exit;
				
                //Use the Layout Updated event to forceibly set the Updater on itself.				
				LayoutUpdated += MainWindow_LayoutUpdated;
				// WPF makes the first window created on the application thread the MainWindow, so
				// Current.MainWindow is already this window, even though App assigns MainWindow
				// only after this constructor returns.
				Current.MainWindow.Closing += MainWindow_Closing;
				// Must come after the paths are set, because ending initialization raises
				// OnInitialized, and that calls LoadFinderAddIn, which uses PluginFolder and
				// ModuleDefinitionXmlFile.
				InitializeComponent();
				Title = String.Format("{0} {1}.{2}.{3}", applicationVersion.ProductName, applicationVersion.ProductMajorPart, applicationVersion.ProductMinorPart, applicationVersion.ProductBuildPart);
			}
        }

        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // The window handle exists by the time Loaded fires. Graying SC_CLOSE disables the
            // Close item in the system menu. MF_BYCOMMAND is zero, so passing MF_GRAYED alone
            // still selects the item by command ID.
            IntPtr hwnd = new WindowInteropHelper(this).Handle;
            IntPtr sysMenu = GetSystemMenu(hwnd, false);
            if (sysMenu != IntPtr.Zero)
            {
                EnableMenuItem(sysMenu, SC_CLOSE, MF_GRAYED);
            }

        }

        private void MainWindow_LayoutUpdated(object sender, EventArgs e)
		{
			// Unsubscribing first makes the update check run only once, on the first layout pass,
			// when the window that owns the updater dialog is already shown.
			LayoutUpdated -= MainWindow_LayoutUpdated;
			Updater updater = new Updater
			{
				AppDataFolder = AppDataFolder,
				PluginFolder = PluginFolder,
				ApplicationVersion = new Version(String.Format("{0}.{1}.{2}", applicationVersion.ProductMajorPart, applicationVersion.ProductMinorPart, applicationVersion.ProductBuildPart))
			};

			updater.CheckForUpdates();
		}

		public HostObject GetHostObject()
		{
			// Returns null until LoadFinderAddIn has activated a finder.
			return automationHost;
		}

		public string AddInDirectory
        {
            get
            {
				// Directory.Exists returns false for null, so an unset value also falls back to
				// the default folder, which is created if it is missing.
				if (!Directory.Exists(addInDirectory))
				{

					addInDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Melmevo", SoftwareCode);
					if (!Directory.Exists(addInDirectory))
					{
						Directory.CreateDirectory(addInDirectory);
					}
				}
				return addInDirectory;
            }
            set
            {
                addInDirectory = value;
            }
        }

        public void LoadFinderAddIn()
        {
            String addInRoot = AddInDirectory;

            try
            {
                // Update refreshes the pipeline and add-in cache under the root. A missing
                // pipeline segment directory makes it throw, and the store is then rebuilt from
                // scratch.
                AddInStore.Update(addInRoot);
            }
            catch (AddInSegmentDirectoryNotFoundException)
            {
                AddInStore.Rebuild(addInRoot);
            }

            IList<AddInToken> tokens = AddInStore.FindAddIns(typeof(MelmevoModuleFinderHostView), addInRoot);
            // If nothing is found, the method returns early and FinderAddIn and automationHost
            // stay null, so OnInitialized leaves Container empty.
            if (tokens.Count == 0)
            {
                //No AddIn found
                RLLogger.GetLogger().LogMessage("Unable to find Module Finder Add In at " + addInRoot);
				return;
            }

            // Activate the first AddIn in the pipeline.
            AddInToken token = tokens[0];
            // Activating at Host security level creates a new AppDomain with the host's trust, so
            // this add-in does not run in the window's domain.
            FinderAddIn = token.Activate<MelmevoModuleFinderHostView>(AddInSecurityLevel.Host);

            //Initialise the plugin
            automationHost = new AutomationHost(this);
            // The finder receives the AutomationHost, so it can later call LoadModule and
            // UnloadModule through it.
            FinderAddIn.Initialise(automationHost, PluginFolder, ModuleDefinitionXmlFile);
		
        }

        /// <summary>
        /// Loads the module finder add-in and shows its view.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            // A missing finder is not an error here: the window simply opens with no content.
            LoadFinderAddIn();
            if (FinderAddIn != null)
                Container.Content = FinderAddIn.ConnectView;
            base.OnInitialized(e);
        }

		private void Application_Exit(object sender, ExitEventArgs e)
		{
			// Runs after the window has closed, so the module add-in is unloaded here. Closing has
			// already set FinderAddIn to null, so the finder part does nothing at this point.
			UnloadFinderAddIn(true);
		}

		/// <summary>
		/// Called when the window is closing - we need to tidy up the automation system and its AppDomain.
		/// </summary>
		private void MainWindow_Closing(object sender, CancelEventArgs e)
		{
			Container.Visibility = Visibility.Hidden;
			// Passes false, so only the finder is shut down and the module stays loaded until
			// Application_Exit. Because FinderAddIn becomes null, the later UnloadModule skips
			// restoring the window's size and content.
			UnloadFinderAddIn(false);
		}

        public void UnloadFinderAddIn(bool unloadModule = true)
        {
			// When both are unloaded, the module goes first, then the finder.
			if(unloadModule)
				automationHost.UnloadModule();
			if (FinderAddIn != null)
            {
                FinderAddIn.Shutdown();
                // The controller's Shutdown closes the add-in and unloads the AppDomain that
                // activation created for it.
                AddInController controller = AddInController.GetAddInController(FinderAddIn);
                controller.Shutdown();
                FinderAddIn = null;
            }
        }
        #endregion

        /// <summary>
        /// Import the GetWindowLong win32 API function
        /// </summary>
        /// <param name="hWnd"></param>
        /// <param name="nIndex"></param>
        /// <returns></returns>
        [DllImport("user32.dll", SetLastError = true)]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        [DllImport("user32.dll")]
        private static extern IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);

        [DllImport("user32.dll")]
        private static extern bool EnableMenuItem(IntPtr hMenu, uint uIDEnableItem, uint uEnable);

        #region Automation Host
        /// <summary>
        /// The class that deals with loading a module or equivalent AddIn to the host.
        /// </summary>
        private class AutomationHost : HostObject
		{
			/// <summary>
			/// The module currently shown in the window. It is null before the first load and after
			/// UnloadModule.
			/// </summary>
			private MelmevoModuleHostView moduleAddIn; 
			/// <summary>
			/// Copied from the module add-in after LoadPlugin. Early false returns leave the value
			/// from the previous attempt in place.
			/// </summary>
			private string errorMessage;

            private MainWindow window;

            /// <summary>
            /// Initializes a new instance of the <see cref="MainWindow.AutomationHost" /> class.
            /// </summary>
            /// <param name="mainWindow">The main window.</param>
            public AutomationHost(MainWindow mainWindow)
            {
                // Kept only to read AddInDirectory, so modules are searched in the same store root
                // as the finder.
                window = mainWindow;
            }
			public override string ErrorMessage
			{
				get { return errorMessage; }
			}

			/// <summary>
			/// Loads the module.
			/// </summary>
			/// <param name="comPort">The com port.</param>
			/// <param name="unitDescription">The unit description.</param>
			/// <param name="unitInformation">The unit information.</param>
			/// <param name="protocolType">Type of the protocol.</param>
			/// <param name="baudRate">The baud rate.</param>
			/// <returns></returns>
			public override bool LoadModule(string comPort, string unitDescription, ObjectHandle unitInformation, string protocolType, int baudRate = 115200)
			{
				// Each of these checks returns false before anything is activated or changed. For
				// example, unitDescription "X" needs a folder PluginFolder\X that contains at
				// least one file.
				if (string.IsNullOrEmpty(unitDescription))
				{
					return false;
				}

				var unitPluginFolder = Path.Combine(PluginFolder, unitDescription);
				if (!Directory.Exists(unitPluginFolder))
				{
					return false;
				}
				if (!Directory.EnumerateFiles(unitPluginFolder).Any())
				{
					return false;
				}
                String unitPluginsAddInRoot = window.AddInDirectory;                

                // The store is not refreshed here, so this relies on the Update or Rebuild done in
                // LoadFinderAddIn.
                IList<AddInToken> tokens = AddInStore.FindAddIns(typeof(MelmevoModuleHostView), unitPluginsAddInRoot);
                if (tokens.Count == 0)
                {
                    //No AddIn found
                    return false;
                }

                // Activate the first AddIn in the pipeline.
                AddInToken token = tokens[0];

				// The new domain's base directory and private search path are both the unit
				// folder, so the module's assemblies resolve from there. Shadow copying is off.
				AppDomain domain = AppDomain.CreateDomain("ModuleAppDomain", null, unitPluginFolder, unitPluginFolder, false);

				// Initialise(this) hands the module the same host object, so it can report back
				// and trigger UnloadModule.
				moduleAddIn = token.Activate<MelmevoModuleHostView>(domain);
				moduleAddIn.Initialise(this);
				moduleAddIn.LoadPlugin(comPort, unitPluginFolder, ModuleDefinitionXmlFile, unitInformation, protocolType, baudRate);

				// On error the module stays activated and assigned, so a later UnloadModule still
				// shuts it down.
				errorMessage = moduleAddIn.ErrorMessage;
				if (!string.IsNullOrEmpty(errorMessage))
				{
                    RLLogger.GetLogger().LogMessage(errorMessage);
					return false;
				}

				Boolean canResizeWindow= false;

				var maxWindowSize = new Size(800, 552);
				var minWindowSize = new Size(800, 552);

				//Check for the CanResizeHostApplication attribute which will set this up
				foreach (string seg in Directory.GetFiles(unitPluginFolder).Where(f => f.Contains("Melmevo.SetupUI")))
				{
					foreach (Type type in Assembly.LoadFrom(seg).GetTypes())
					{
						foreach (var attribute in type.GetCustomAttributes(true).Where(a => a.ToString().Contains("CanResizeHostApplication")))
						{
							// Once a true CanResize is found the flag stays true, and each later
							// matching attribute overwrites the sizes. The minimum is clamped to
							// the work area. For example, MinimumWidth 1600 on a 1366-wide work
							// area gives MinWidth 1366.
							if (((Core.CanResizeHostApplication)attribute).CanResize)
							{
								canResizeWindow = ((Core.CanResizeHostApplication)attribute).CanResize;
								if(canResizeWindow)
								{
                                    maxWindowSize = new Size(((Core.CanResizeHostApplication)attribute).MaximumWidth,((Core.CanResizeHostApplication)attribute).MaximumHeight);
                                    (int workAreaWidth, int workAreaHeight) = GetWorkArea();
                                    minWindowSize = new Size (Math.Min(workAreaWidth, ((Core.CanResizeHostApplication)attribute).MinimumWidth), Math.Min(workAreaHeight, ((Core.CanResizeHostApplication)attribute).MinimumHeight));
                                }
							}
						}
					}
				}

				if (Current!=null) 
				{
					// Shadows the window field, and equals it only when the host window is the
					// application's main window.
					var window = (MainWindow)Current.MainWindow;
					window.ResizeMode = canResizeWindow ? ResizeMode.CanResize : ResizeMode.NoResize;
					window.Container.Content = moduleAddIn.ModuleView;
					window.MaxWidth =  canResizeWindow ? maxWindowSize.Width : 800;
					window.MaxHeight = canResizeWindow ? maxWindowSize.Height : 552;;
					window.MinWidth = canResizeWindow ? minWindowSize.Width : 800;
					window.MinHeight = canResizeWindow ? minWindowSize.Height : 552;

					// The window opens at its minimum size and is then centred.
					window.Height = window.MinHeight;
					window.Width = window.MinWidth;
					CentreWindow(window);
				}
				//Log usage
				try
				{
					// A logging failure is only written to the log and does not stop the load from
					// succeeding.
					SoftwareUsageLogger.Instance.Log(SoftwareCode, unitDescription, applicationVersion.FileVersion);
				}
				catch (Exception lex)
				{
                    RLLogger.GetLogger().LogMessage(lex.Message);
				}
				return true;
			}

            private (int, int) GetWorkArea()
            {
                // Screen.WorkingArea is in device pixels. M11 of TransformFromDevice converts it
                // to WPF units. At 150% scaling, M11 is 1/1.5, so a 1920-pixel width becomes 1280.
                // The X factor is also used for the height.
                var screen = WinFormsScreen.FromHandle(new WindowInteropHelper(System.Windows.Application.Current.MainWindow).Handle);
                PresentationSource source = PresentationSource.FromVisual(Application.Current.MainWindow);

                double dpiX = source != null && source.CompositionTarget != null ? source.CompositionTarget.TransformFromDevice.M11 : 1.0;
                var workingArea = screen.WorkingArea;
                var width = Math.Floor(workingArea.Width * dpiX);
                var height = Math.Floor(workingArea.Height * dpiX);

                return (width: (int)width, height: (int)height);
            }

			private void CentreWindow(Window windowToMove)
			{
				(int width, int height) = GetWorkArea();
				// The offsets are measured from 0,0 over the work-area size. For example, a
				// 1280×720 work area and an 800×552 window give Left 240 and Top 84.
				windowToMove.Left = ((double)width - windowToMove.Width) / 2.0;
				windowToMove.Top = ((double)height - windowToMove.Height) / 2.0;
			}

			


			/// <summary>
			/// Shutting down through the controller unloads the module's AppDomain, and GC.Collect
			/// then gathers what it left behind. The window is only reset to the fixed 800×552
			/// finder layout while a finder is still loaded.
			/// </summary>
			public override void UnloadModule()
			{
				if (moduleAddIn != null)
				{
					moduleAddIn.Shutdown();
					AddInController controller = AddInController.GetAddInController(moduleAddIn);
					controller.Shutdown();
					controller = null;
					moduleAddIn = null;
					GC.Collect();
				}

				if (Current!=null && Current.MainWindow != null && FinderAddIn != null)
				{
					((MainWindow)Current.MainWindow).Container.Content = null;

					Current.MainWindow.MaxHeight = 552;
					Current.MainWindow.MaxWidth = 800;
					Current.MainWindow.MinHeight = 552;
					Current.MainWindow.MinWidth = 800;

					Current.MainWindow.Height = 552;
					Current.MainWindow.Width = 800;
					((MainWindow)Current.MainWindow).Container.Content = FinderAddIn.ConnectView;
					Current.MainWindow.WindowState = WindowState.Normal;
					Current.MainWindow.ResizeMode = ResizeMode.CanMinimize;
					CentreWindow(Current.MainWindow);
					Current.MainWindow.InvalidateVisual();
				}
			}
		}
		#endregion
	}
}
