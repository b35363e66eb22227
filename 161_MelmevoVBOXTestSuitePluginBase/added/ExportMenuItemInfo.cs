using System;

namespace Melmevo.VBOXTestSuite.PluginBase
{
    /// <summary>
    /// An extra entry that a plug-in adds to the Export menu (PluginViewModelBase's
    /// AdditionalExportMenuItems): the key passed to its AdditionalExportCommand and where its
    /// caption is found, a key of a resource table (its .resx name, in the assembly of the
    /// resource type), so that it follows the UI language.
    /// </summary>
    public class ExportMenuItemInfo
    {
        public ExportMenuItemInfo(string key, Type resourceType, string resxName, string resourceKey)
        {
            Key = key;
            ResourceType = resourceType;
            ResxName = resxName;
            ResourceKey = resourceKey;
        }

        public string Key { get; }

        public Type ResourceType { get; }

        public string ResxName { get; }

        public string ResourceKey { get; }
    }
}
