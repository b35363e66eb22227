/*
 * Checks for updates to the application, its plugins and offline help, using a client catalogue
 * XML stored in the plugin folder. AppDataFolder, PluginFolder and ApplicationVersion must be set
 * before CheckForUpdates. That method creates the catalogue if needed, raises its stored version
 * to the running one, collects the installed plugins and starts an asynchronous check. The
 * callback then shows an updater dialog on the UI thread, or, when there are no main updates,
 * downloads offline help silently, one item at a time. After a confirmed install, plugin versions
 * are written back to the catalogue.
 */
using Melmevo.Core;
using Melmevo.Core.MindTouch;
using Melmevo.Core.Updater;
using Melmevo.Licensing;
using Melmevo.WPF.Controls;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms.Integration;
using System.Xml.Linq;

namespace Melmevo.VBox.Setup.Host
{
	public class Updater
	{
		/// <summary>
		/// The name of the file that tracks the currently installed versions of software and plugins
		/// </summary>
		private const string ClientCatalogueFileName = "VBoxSetupClientCatalogue.xml";

		/// <summary>
		/// A fallback override file. CheckForUpdates first looks for TexUrl.txt in the same folder.
		/// </summary>
		private const string CustomUpdaterUrlFileName = "CustomUpdateUrl.txt";

		/// <summary>
		/// Set only in CheckForUpdates, so the other catalogue methods depend on that method having
		/// run first.
		/// </summary>
		private string clientCataloguePath;

		/// <summary>
		/// Used only when neither override file exists in AppDataFolder.
		/// </summary>
		private const string CatalogueUrl = "https://updates.example/Updates/VBOXSetup/VBoxSetupCatalogue.xml";

		/// <summary>
		/// The full path to the main application data folder for the software
		/// </summary>
		internal string AppDataFolder { get; set; }

		public string PluginFolder { get; set; }

		public Version ApplicationVersion { get; set; }

		/// <summary>
		/// Set by UpdaterCallback. Each entry's CheckedForDownload flag decides which download the
		/// silent chain starts next.
		/// </summary>
		private List<OfflineHelpContentInstallationEntity> OfflineDocsToBeInstalledSilently; // list that holds the offline help (Wiki) updates that need installing silently

		/// <summary>
		/// Loads an XDocument from the specified URL. Has been put into a separate method to allow for Unit testing
		/// </summary>
		/// <param name="url"></param>
		/// <returns></returns>
		protected virtual XDocument GetXDocument(string url)
		{
			return XDocument.Load(url);
		}

		/// <summary>
		/// Saves an XDocument to the specified Url. Has been put into a separate method to allow for Unit testing
		/// </summary>
		/// <param name="doc"></param>
		/// <param name="url"></param>
		protected virtual void SaveXDocument(XDocument doc, string url)
		{
			// Creates PluginFolder, not the target file's own directory, so callers must pass
			// paths inside PluginFolder, as clientCataloguePath is.
			if (!Directory.Exists(PluginFolder))
			{
				Directory.CreateDirectory(PluginFolder);
			}
			doc.Save(url);
		}

		/// <summary>
		/// Checks to see if any application updates are available
		/// </summary>
		public void CheckForUpdates()
		{
			clientCataloguePath = Path.Combine(PluginFolder, ClientCatalogueFileName);
			// If neither file exists, customFilePath names a missing file, and the built-in
			// catalogue address is used instead. Otherwise the file's whole text becomes the
			// catalogue URL.
			var customFilePath = Path.Combine(AppDataFolder, "TexUrl.txt");
			if (!File.Exists(customFilePath))
			{
				customFilePath = Path.Combine(AppDataFolder, CustomUpdaterUrlFileName);
			}

			if (!File.Exists(clientCataloguePath))
			{
				CreateClientCatalogue();
			}
			XDocument xDoc = GetXDocument(clientCataloguePath);
			// Takes the first Software element. A catalogue that lacks the id, Title or Version
			// attribute makes the next statement throw.
			XElement baseElement = xDoc.Descendants("Software").FirstOrDefault();

			//First check the setupHost for any update, as it needs to be installed before the main application (this plugin) can run
			InstalledPlugin installedPlugin = new InstalledPlugin()
			{
				PluginID = baseElement.Attribute("id").Value,
				Title = baseElement.Attribute("Title").Value,
				Version = new Version(baseElement.Attribute("Version").Value)
			};

			// The stored version is only ever raised. For example, catalogue 1.2.0 with app 1.3.0
			// is rewritten as 1.3.0, while a stored 1.4.0 is kept and reported.
			if (installedPlugin.Version.CompareTo(ApplicationVersion) < 0)
			{
				installedPlugin.Version = ApplicationVersion;
				baseElement.SetAttributeValue("Version", ApplicationVersion.ToString());
				SaveXDocument(xDoc, clientCataloguePath);
			}

			// Every Plugin element below Software needs id and Version attributes, or this query
			// throws.
			List<IUpdaterCompatiblePlugin> localPlugins = (from x in baseElement.Descendants("Plugin")
														   select new InstalledPlugin()
														   {
															   PluginID = x.Attribute("id").Value,
															   Version = new Version(x.Attribute("Version").Value)
														   } as IUpdaterCompatiblePlugin).ToList();


			// These are static settings, so they must be set before the checker is built, and they
			// apply to every checker.
			SoftwareUpdateChecker.PluginFolder = PluginFolder;
			SoftwareUpdateChecker.UpdateCatalogueUrl = File.Exists(customFilePath) ? File.ReadAllText(customFilePath) : CatalogueUrl;
			SoftwareUpdateChecker updateChecker = new SoftwareUpdateChecker(installedPlugin.PluginID, installedPlugin.Version, installedPlugin.Title, localPlugins);
			updateChecker.CheckUpdatesAsync(UpdaterCallback, "");

		}

		/// <summary>
		/// Creates the client catalogue file that tracks the currently installed versions of software and plugins
		/// </summary>
		private void CreateClientCatalogue()
		{
			XDocument xDoc = new XDocument(new XElement("Software", new XAttribute("id", "VBoxSetup"), new XAttribute("Title", "VBox Setup"), new XAttribute("Version", ApplicationVersion.ToString())));

			SaveXDocument(xDoc, clientCataloguePath);
		}

		/// <summary>
		/// On completion of the software update check this method is called with the lists of available updates.
		/// </summary>
		/// <param name="mainUpdateResult">The software and plugin updates returned from the Update process.</param>
		/// <param name="settingsUpdateResult">The plugin setting updates returned from the Update process.</param>
		/// <param name="documentUpdates">The offline help content updates returned from the Update process.</param>
		private void UpdaterCallback(List<SoftwareAndPluginInstallationEntity> mainUpdateResult, List<PluginSettingInstallationEntity> settingsUpdateResult, List<OfflineHelpContentInstallationEntity> documentUpdates)
		{
			// Runs before the Application check, so it happens even when no application is running
			// anymore.
			SoftwareUsageLogger.Instance.Push(null, null);
			if (Application.Current == null)
			{
				return;
			}

			// When there are main updates, the offline help updates go only to the dialog, and the
			// silent path is skipped.
			if (mainUpdateResult.Count > 0)
			{

				Application.Current.Dispatcher.Invoke(new Action(delegate
				{
					// Any entry that is not a plugin means the application itself changes, so the
					// dialog keeps the app open after install only when every entry is a plugin.
					bool restartRequired = mainUpdateResult.Any(ur => ur.IsPlugin == false);

					try
					{
						UpdaterWindow updaterWindow = new UpdaterWindow(mainUpdateResult, settingsUpdateResult, documentUpdates)
						{
							UpdatesPreChecked = false,
							DontShutDownAfterInstall = !restartRequired,
							AutomaticShutDown = false
						};
						updaterWindow.Owner = Application.Current.MainWindow;
						bool? effect = updaterWindow.ShowDialog();


						// The catalogue is updated only when the dialog returns true and reports
						// UpToDate. A restart then shuts the application down.
						if (effect == true && updaterWindow.UpToDate)
						{
							UpdateClientCatalogue(mainUpdateResult);
							if (restartRequired)
							{
								Application.Current.Shutdown();
							}


						}
					}
					catch (Exception updaterEx)
					{
						StringBuilder exceptionText = new StringBuilder();
						exceptionText.AppendLine(updaterEx.Message);

						// Gathers the message of every inner exception in order, one per line, so
						// the box shows the whole chain.
						while (updaterEx.InnerException != null)
						{
							updaterEx = updaterEx.InnerException;
							exceptionText.AppendLine(updaterEx.Message);

						}
						System.Windows.MessageBox.Show(exceptionText.ToString());
					}
				}));
				return;
			}

			if (documentUpdates != null)
			{
				OfflineDocsToBeInstalledSilently = documentUpdates;
				DownloadAndInstallOfflineDocsSilently();
			}
		}

		private void DownloadAndInstallOfflineDocsSilently()
		{
			// Each completed download calls back into this method and starts the next unchecked
			// entry. The chain stops only when every entry has CheckedForDownload true.
			OfflineHelpContentInstallationEntity os = OfflineDocsToBeInstalledSilently.FirstOrDefault(c => c.CheckedForDownload == false);
			if (os != null)
			{
				os.DownloadFileAsynch(DownloadedDoc);
				return;
			}
		}

		private void DownloadedDoc()
		{
			DownloadAndInstallOfflineDocsSilently();
		}

		/// <summary>
		/// Updates the client catalogue with the newer versions of the installed plugins.
		/// </summary>
		/// <param name="mainUpdateResult">The update check results - potentially contains a mixture of plugins and updates.</param>
		private void UpdateClientCatalogue(List<SoftwareAndPluginInstallationEntity> mainUpdateResult)
		{
			// The file is read again, so any change made since CheckForUpdates is kept. Only
			// plugin entries are written here. The application's own version is raised by
			// CheckForUpdates on the next start.
			XDocument xDoc = GetXDocument(clientCataloguePath);

			IEnumerable<XElement> installedPlugins = from p in xDoc.Root.Descendants("Plugin")
													 select p;
			XElement rootElement = xDoc.Root;

			foreach (SoftwareAndPluginInstallationEntity update in mainUpdateResult)
			{

				if (update.IsPlugin == true)
				{
					// The id match ignores case, so an update for "abc" updates a stored "ABC". An
					// unknown id is appended under the root as a new Plugin element.
					XElement element = installedPlugins.FirstOrDefault(p => p.Attribute("id").Value.Equals(update.Id, StringComparison.InvariantCultureIgnoreCase));
					if (element != null)
					{
						element.Attribute("Version").Value = update.LatestVersion.ToString();
					}
					else
					{
						element = new XElement("Plugin");
						element.SetAttributeValue("id", update.Id);
						element.SetAttributeValue("Version", update.LatestVersion.ToString());
						rootElement.Add(element);
					}
				}
			}

			SaveXDocument(xDoc, clientCataloguePath);
		}

	}
}
