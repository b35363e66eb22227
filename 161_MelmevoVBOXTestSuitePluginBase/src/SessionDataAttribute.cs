using System;

namespace Melmevo.VBOXTestSuite.PluginBase
{
    /// <summary>
    /// Annotates a property as being session data.  Can be set on base class or any legacy plugin, thus requiring the whole plugin to be reloaded.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class SessionDataAttribute : Attribute
    {
        private bool requiresPluginReload;
        private bool dontExportOrImport;

        public SessionDataAttribute(bool RequiresPluginReloadOnChange, bool DontExportOrImport)
        {
            // Both flags are fixed at construction and cannot be changed afterwards.
            requiresPluginReload = RequiresPluginReloadOnChange;
            dontExportOrImport = DontExportOrImport;
        }

        /// <summary>
        /// With no arguments, the property needs no plug-in reload and is included in export and
        /// import.
        /// </summary>
        public SessionDataAttribute(bool RequiresPluginReloadOnChange) : this(RequiresPluginReloadOnChange, false)
        {
            
        }

        /// <summary>
        /// exportOrImportOnly marks a value that is carried by the session file's export and
        /// import only (e.g. the test date). The newer plug-ins name the other flags: a value that is
        /// not serialised is one that is not exported or imported; isDataStoredInTestData (a value kept with each
        /// test's data) and includeInSessionDataPickers (offered by the session data pickers) have no use in this base.
        /// </summary>
        public SessionDataAttribute(bool RequiresPluginReloadOnChange = false, bool DontExportOrImport = false, bool exportOrImportOnly = false, bool serialise = true, bool isDataStoredInTestData = false, bool includeInSessionDataPickers = true) : this(RequiresPluginReloadOnChange, DontExportOrImport || !serialise)
        {
            ExportOrImportOnly = exportOrImportOnly;
        }

        public bool ExportOrImportOnly { get; }

        public bool RequiresPluginReload
        {
            get { return requiresPluginReload; }
        }

        public bool DontExportOrImport
        {
            get { return dontExportOrImport; }
        }
    }
}
