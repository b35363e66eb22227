using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Xml;
using System.Xml.Linq;

namespace Melmevo.Core.Updater
{
    /// <summary>
    /// Looks in the update catalogue (an XML document at <see cref="UpdateCatalogueUrl"/>) for a
    /// &lt;Software id="..." Version="..." Title="..."/&gt; entry of this program newer than the
    /// running version.
    /// </summary>
    public class SoftwareUpdateChecker
    {
        private readonly string softwareId;
        private readonly Version currentVersion;
        private readonly string title;

        public SoftwareUpdateChecker(string softwareId, Version currentVersion, string title)
        {
            this.softwareId = softwareId;
            this.currentVersion = currentVersion;
            this.title = title;
        }

        public static string UpdateCatalogueUrl { get; set; }

        /// <summary>
        /// Checks on a worker thread and then calls back there with the updates found; a catalogue
        /// that can't be read gives empty lists. Callers pass "" as the second argument.
        /// </summary>
        public void CheckUpdatesAsync(Action<List<SoftwareAndPluginInstallationEntity>, List<PluginSettingInstallationEntity>, List<OfflineHelpContentInstallationEntity>> callback, string reserved)
        {
            ThreadPool.QueueUserWorkItem(_ =>
            {
                var updates = new List<SoftwareAndPluginInstallationEntity>();
                try
                {
                    string catalogue;
                    using (var client = new WebClient())
                        catalogue = client.DownloadString(UpdateCatalogueUrl.Trim());
                    updates.AddRange(from entry in XDocument.Parse(catalogue).Descendants("Software")
                                     where string.Equals((string)entry.Attribute("id"), softwareId, StringComparison.OrdinalIgnoreCase)
                                     let version = new Version((string)entry.Attribute("Version"))
                                     where version > currentVersion
                                     select new SoftwareAndPluginInstallationEntity { Id = softwareId, Title = (string)entry.Attribute("Title") ?? title, LatestVersion = version });
                }
                catch (WebException)
                {
                }
                catch (XmlException)
                {
                }

                callback(updates, new List<PluginSettingInstallationEntity>(), new List<OfflineHelpContentInstallationEntity>());
            });
        }
    }
}
