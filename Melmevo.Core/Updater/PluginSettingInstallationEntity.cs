using System;

namespace Melmevo.Core.Updater
{
    /// <summary>
    /// A plug-in settings update found in the update catalogue: a settings file for the plug-in
    /// <see cref="ParentId"/>, downloaded from <see cref="DownloadUrl"/> to <see cref="LocalPath"/>.
    /// </summary>
    public class PluginSettingInstallationEntity
    {
        /// <summary>The settings' catalogue id.</summary>
        public string Id { get; set; }

        /// <summary>The product identifier of the plug-in the settings are for.</summary>
        public string ParentId { get; set; }

        /// <summary>The settings' name as the user sees it.</summary>
        public string Title { get; set; }

        public Version LatestVersion { get; set; }

        /// <summary>True when installed settings of this id are kept even when older.</summary>
        public bool DoNotOverwrite { get; set; }

        /// <summary>The settings' place in the plug-in's list.</summary>
        public int OrderBy { get; set; }

        public string DownloadUrl { get; set; }

        /// <summary>Where the settings file was downloaded to; empty until it is.</summary>
        public string LocalPath { get; set; }
    }
}
