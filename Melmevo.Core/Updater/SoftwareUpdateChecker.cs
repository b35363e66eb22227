using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Xml;
using System.Xml.Linq;

namespace Melmevo.Core.Updater
{
    /// <summary>
    /// Looks in the update catalogue (an XML document at <see cref="UpdateCatalogueUrl"/>) for a
    /// &lt;Software id="..." Version="..." Title="..." DownloadUrl="..." Size="..." SHA256="..."/&gt; entry of
    /// this program newer than the running version. DownloadUrl is the address of the update's file;
    /// Size (bytes) and SHA256 (hex), when given, are what the downloaded file is checked against.
    /// </summary>
    public partial class SoftwareUpdateChecker
    {
        /// <summary>The catalogue id of the vehicle ECU database; its Version is "catalogue version.file version".</summary>
        public const string VehicleEcuDatabaseId = "VehicleEcuDatabase";

        private readonly string softwareId;
        private readonly Version currentVersion;
        private readonly string title;
        private readonly List<IUpdaterCompatiblePlugin> localPlugins = new List<IUpdaterCompatiblePlugin>();

        public SoftwareUpdateChecker(string softwareId, Version currentVersion, string title)
        {
            this.softwareId = softwareId;
            this.currentVersion = currentVersion;
            this.title = title;
        }

        /// <summary>
        /// A checker that also reports catalogue entries of the installed plug-ins newer than their
        /// installed versions.
        /// </summary>
        public SoftwareUpdateChecker(string softwareId, Version currentVersion, string title, List<IUpdaterCompatiblePlugin> localPlugins)
            : this(softwareId, currentVersion, title)
        {
            this.localPlugins = localPlugins ?? this.localPlugins;
        }

        public static string UpdateCatalogueUrl { get; set; }

        /// <summary>The folder the program's plug-ins are installed in.</summary>
        public static string PluginFolder { get; set; }

        /// <summary>
        /// Checks on a worker thread and then calls back there with the updates found; a catalogue
        /// that can't be read gives empty lists. Callers pass "" as the second argument.
        /// </summary>
        public void CheckUpdatesAsync(Action<List<SoftwareAndPluginInstallationEntity>, List<PluginSettingInstallationEntity>, List<OfflineHelpContentInstallationEntity>> callback, string reserved)
        {
            ThreadPool.QueueUserWorkItem(_ =>
            {
                var updates = new List<SoftwareAndPluginInstallationEntity>();
                var entries = ReadCatalogue();
                if (entries != null)
                {
                    updates.AddRange(from entry in entries
                                     where string.Equals((string)entry.Attribute("id"), softwareId, StringComparison.OrdinalIgnoreCase)
                                     let version = new Version((string)entry.Attribute("Version"))
                                     where version > currentVersion
                                     select WithDownload(new SoftwareAndPluginInstallationEntity { Id = softwareId, Title = (string)entry.Attribute("Title") ?? title, LatestVersion = version }, entry, Path.GetTempPath()));
                    updates.AddRange(from plugin in localPlugins
                                     from entry in entries
                                     where string.Equals((string)entry.Attribute("id"), plugin.PluginID, StringComparison.OrdinalIgnoreCase)
                                     let version = new Version((string)entry.Attribute("Version"))
                                     where version > plugin.Version
                                     select WithDownload(new SoftwareAndPluginInstallationEntity { Id = plugin.PluginID, Title = (string)entry.Attribute("Title") ?? plugin.PluginID, LatestVersion = version, IsPlugin = true }, entry, PluginFolder ?? Path.GetTempPath()));
                }

                callback(updates, new List<PluginSettingInstallationEntity>(), new List<OfflineHelpContentInstallationEntity>());
            });
        }

        /// <summary>
        /// Looks for vehicle ECU database entries of the given catalogue version newer than the
        /// file version of the package in <paramref name="databaseFolder"/>; null when the
        /// catalogue can't be read.
        /// </summary>
        public static List<SoftwareAndPluginInstallationEntity> CheckVehicleEcuDatabase(ushort fileVersion, string databaseFolder, int catalogueVersion)
        {
            var entries = ReadCatalogue();
            return entries == null ? null
                : (from entry in entries
                   where string.Equals((string)entry.Attribute("id"), VehicleEcuDatabaseId, StringComparison.OrdinalIgnoreCase)
                   let version = new Version((string)entry.Attribute("Version"))
                   where version.Major == catalogueVersion && version.Minor > fileVersion
                   select WithDownload(new SoftwareAndPluginInstallationEntity { Id = VehicleEcuDatabaseId, Title = (string)entry.Attribute("Title"), LatestVersion = version }, entry, databaseFolder)).ToList();
        }

        /// <summary>
        /// Gives the update the download address, length and hash of its catalogue entry and the folder
        /// its file goes to: the temporary folder for the program's installer, the plug-in folder for a
        /// plug-in, the package's own folder for the vehicle ECU database.
        /// </summary>
        private static SoftwareAndPluginInstallationEntity WithDownload(SoftwareAndPluginInstallationEntity update, XElement entry, string downloadFolder)
        {
            update.DownloadUrl = (string)entry.Attribute("DownloadUrl");
            update.Size = (long?)entry.Attribute("Size");
            update.Sha256 = (string)entry.Attribute("SHA256");
            update.DownloadFolder = downloadFolder;
            return update;
        }

        /// <summary>The catalogue's Software entries; null when there is no catalogue or it can't be read.</summary>
        private static List<XElement> ReadCatalogue()
        {
            if (string.IsNullOrWhiteSpace(UpdateCatalogueUrl))
            {
                return null;
            }

            try
            {
                string catalogue;
                using (var client = new WebClient())
                    catalogue = client.DownloadString(UpdateCatalogueUrl.Trim());
                return XDocument.Parse(catalogue).Descendants("Software").ToList();
            }
            catch (WebException)
            {
            }
            catch (XmlException)
            {
            }

            return null;
        }
    }
}
