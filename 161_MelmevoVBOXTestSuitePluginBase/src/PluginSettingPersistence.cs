/*
 * Defines a serializable record for one plugin setting and a serializable list of such records.
 * The list adds no members beyond List<T>.
 */
using System;
using System.Collections.Generic;

namespace Melmevo.VBOXTestSuite.PluginBase
{
    [Serializable]
    public class PluginSettingPersistence
    {
        public string Id { get; set; }
        public string SettingVersion { get; set; }
        public bool IsSystem { get; set; }
        public bool IsArchived { get; set; }
        public string Name { get; set; }
        public string PluginContents { get; set; }
        public string PluginType { get; set; }
        /// <summary>
        /// Nothing in these types sorts by this value, so the collection keeps the order in which
        /// items are added.
        /// </summary>
        public int OrderBy { get; set; }
    }
    

    [Serializable]
    public class PluginSettingPersistenceCollection : List<PluginSettingPersistence>
    {
    }
}
