/*
 * Holds a list of serialized plugin strings for persistence. Once a data-contract deserializer has
 * filled the list, it strips assemblyPath elements, in raw or entity-encoded form, from each entry
 * so stored absolute paths are dropped on load.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace VBOXTestSuite.Persistence
{
    [Serializable]
    [DataContract]
    public class PersistenceObject
    {
        #region Constructor

        public PersistenceObject()
        {
            pluginsInformation = new List<string>();
        }

        #endregion

        #region Properties

        [DataMember]
        private List<string> pluginsInformation;

        public List<string> PluginsInformation
        {
            get { return pluginsInformation; }
            set { this.pluginsInformation = value; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Returns the input with assemblyPath elements cut out. For example, with
        /// "&lt;p&gt;&lt;a:assemblyPath&gt;C:\x.dll&lt;/a:assemblyPath&gt;&lt;/p&gt;" it finds the
        /// colon at 5, the "&lt;" at 3 and the closing colon at 30, cuts 41 characters and returns
        /// "&lt;p&gt;&lt;/p&gt;".
        /// </summary>
        internal static string RemoveHardCodedPath(string pluginSerilisationString)
        {
            int iStart = 0;
            int iFirstIndex = pluginSerilisationString.IndexOf(":assemblyPath>", iStart);
            int iFirstEncodedIndex = pluginSerilisationString.IndexOf(":assemblyPath&gt;", iStart);
            // Picks whichever form, raw or encoded, occurs first; the other form is dealt with on
            // a later pass of the loop.
            bool bUseEncodedIndex = (iFirstEncodedIndex != -1 && iFirstIndex == -1) || (iFirstEncodedIndex != -1 && iFirstEncodedIndex < iFirstIndex);
            int iIndex = bUseEncodedIndex ? iFirstEncodedIndex : iFirstIndex;
            string sEndTag = iIndex != -1 ? (bUseEncodedIndex ? ":assemblyPath&gt;" : ":assemblyPath>") : string.Empty;

            while (iIndex != -1)
            {
                // The opening "<" is the nearest one before the colon, in raw form or as "&lt;".
                int iStartOpenTag = pluginSerilisationString.LastIndexOf(bUseEncodedIndex ? "&lt;" : "<", iIndex);

                if (iStartOpenTag <= 0)
                {
                    break;
                }

                // Searching past the opening tag's length skips the tag's own match, so this finds
                // the colon of the closing tag.
                int iEnd = pluginSerilisationString.IndexOf(sEndTag, iStartOpenTag + sEndTag.Length);

                // Stops if no closing tag follows, or if the closing match sits within the last
                // tag length of the string.
                if ((iEnd == -1) || (iEnd >= (pluginSerilisationString.Length - sEndTag.Length)))
                {
                    break;
                }

                string sFind = pluginSerilisationString.Substring(iStartOpenTag, iEnd - iStartOpenTag + sEndTag.Length);
                // Replace removes every identical copy of the element, not just this one.
                pluginSerilisationString = pluginSerilisationString.Replace(sFind, string.Empty);

                // The next search resumes at the cut point, since the text before it was already
                // scanned.
                iStart = iStartOpenTag;
                iFirstIndex = pluginSerilisationString.IndexOf(":assemblyPath>", iStart);
                iFirstEncodedIndex = pluginSerilisationString.IndexOf(":assemblyPath&gt;", iStart);
                bUseEncodedIndex = (iFirstEncodedIndex != -1 && iFirstIndex == -1) || (iFirstEncodedIndex != -1 && iFirstEncodedIndex < iFirstIndex);
                iIndex = bUseEncodedIndex ? iFirstEncodedIndex : iFirstIndex;
                sEndTag = iIndex != -1 ? (bUseEncodedIndex ? ":assemblyPath&gt;" : ":assemblyPath>") : string.Empty;
            }
            return pluginSerilisationString;
        }

        internal void RemoveHardCodedPathFromPluginsInformation()
        {
            if (pluginsInformation != null)
            {
                for (int iPluginIndex = 0; iPluginIndex < pluginsInformation.Count; iPluginIndex++)
                {
                    string sElement = RemoveHardCodedPath(pluginsInformation[iPluginIndex]);
                    if (sElement != pluginsInformation[iPluginIndex])
                    {
                        pluginsInformation[iPluginIndex] = sElement;
                    }
                }
            }
        }

        /// <summary>
        /// Runs after data-contract deserialization, so a loaded list comes back with the paths
        /// already removed.
        /// </summary>
        [OnDeserialized]
        void OnDataContractDeserialized(StreamingContext context)
        {
            RemoveHardCodedPathFromPluginsInformation();
        }
        #endregion
    }
}
