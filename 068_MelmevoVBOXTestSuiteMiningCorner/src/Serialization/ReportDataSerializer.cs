/*
 * Turns collections of objects into XML data embedded in RDL report files. WriteToRdl serializes
 * the collection, directly when items implement IXmlSerializable and otherwise through
 * SerializationAdapter wrappers, into an XML fragment cached per type name. It then makes sure the
 * report declares a DataSource and DataSet for every cached type, and rewrites each DataSet's
 * field list and query text from the cached fragment. The cache and the reset flag live on one
 * lazily created instance, so fragments from earlier calls stay and are also written to later
 * reports. Each of the three write steps loads and saves the report file separately.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml.Serialization;
using System.Xml.Linq;
using System.Xml;
using System.Linq;
using System;

namespace Melmevo.VBOXTestSuite.MiningCornerAnalysis.Serialization
{
    /// <summary>
    /// Serializes objects for insertion into a report file.
    /// </summary>
	public class ReportDataSerializer
	{
        /// <summary>
        /// Default Report Folder
        /// </summary>
        private const string DefaultReportFolderName = "TestSuiteReports";

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the ReportDataSerializer class.
        /// </summary>
        private ReportDataSerializer()
        {
        }
        #endregion

        #region Elements And Attributes
        /// <summary>
        /// Lookups compare only LocalName, so the report's namespace does not matter when finding
        /// these elements, while new elements are created in the document's default or rd
        /// namespace.
        /// </summary>
        private const string QueryElementName = "Query";
        private const string XmlDataElementName = "XmlData";
        private const string ElementPathElementName = "ElementPath";
        private const string DatasourceElementName = "DataSource";
        private const string DatasourceNameElementName = "DataSourceName";
        private const string DatasourcesElementName = "DataSources";
        private const string DatasetElementName = "DataSet";
        private const string DatasetsElementName = "DataSets";
        private const string NameAttributeName = "Name";
        private const string CommandTextElementName = "CommandText";
        private const string FieldElementName = "Field";
        private const string FieldsElementName = "Fields";
        private const string DatafieldElementName = "DataField";
        private const string TypenameElementName = "TypeName";
        private const string DataProviderElementName = "DataProvider";
        private const string ConnectStringElementName = "ConnectString";
        private const string ConnectionPropertiesElementName = "ConnectionProperties";
        private const string SecurityTypeElementName = "SecurityType";
        private const string DataSourceIdElementName = "DataSourceID";
        #endregion

        #region Locals
        /// <summary>
        /// Set through ResetDataSources and cleared at the end of WriteDatasourcesToRdl, so a reset
        /// applies to one write only.
        /// </summary>
        private bool resetDataSources;
        #endregion

        #region Properties
        /// <summary>
        /// Gets the ReportDataSerializer instance.
        /// </summary>
        public static ReportDataSerializer Instance { get { return _instance ?? (_instance = new ReportDataSerializer()); } }
        #endregion

        #region Locals
        private static ReportDataSerializer _instance;

        /// <summary>
        /// Maps a type name to a fragment of the form
        /// &lt;Query&gt;&lt;XmlData&gt;&lt;Laps&gt;items&lt;/Laps&gt;&lt;/XmlData&gt;&lt;ElementPath&gt;…&lt;/ElementPath&gt;&lt;/Query&gt;.
        /// Entries are never removed; an entry is only cleared when the same type is serialized
        /// again.
        /// </summary>
        private Dictionary<string, StringBuilder> serializedData = new Dictionary<string, StringBuilder>();

        /// <summary>
        /// Defaults to a TestSuiteReports folder under the local application data folder.
        /// </summary>
        private string reportDestinationFolder =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                DefaultReportFolderName);
        #endregion

        #region Public Properties
        /// <summary>
        /// Gets or sets the report destination folder.
        /// </summary>
        /// <value>The report destination folder.</value>
        public string ReportDestinationFolder { get { return reportDestinationFolder; } set { reportDestinationFolder = value; } }

        /// <summary>
        /// Sets a value indicating whether all datasources should be reset.
        /// </summary>
        /// <value><c>true</c> if all existing datasets should be removed and replaced; otherwise, <c>false</c>.</value>
        public bool ResetDataSources { set { resetDataSources = value; } }
        #endregion

        #region ToRdl Methods
        /// <summary>
        /// Gets a writer for writing Xml data to the specified type.
        /// </summary>
        /// <param name="typeName">The name of the type.</param>
        /// <param name="clearContents">if set to <c>true</c> clear the contents first.</param>
        /// <returns>An XmlWriter.</returns>
        private XmlWriter GetXmlWriter(string typeName, bool clearContents = true)
        {
            // Creates the buffer on first use. By default an existing buffer is emptied, so a new
            // serialization replaces the old fragment instead of appending to it.
            if (!this.serializedData.ContainsKey(typeName))
            {
                this.serializedData.Add(typeName, new StringBuilder());
            }

            if (clearContents)
            {
                this.serializedData[typeName].Clear();
            }

            // ConformanceLevel.Auto lets the writer produce a fragment; the writer must be closed
            // to flush everything into the StringBuilder.
            return XmlWriter.Create(this.serializedData[typeName],
                new XmlWriterSettings
                {
                    ConformanceLevel = ConformanceLevel.Auto,
                    Indent = true,
                    IndentChars = "\t",
                    Encoding = Encoding.Default,
                });
        }

        /// <summary>
        /// Serializes the specified collection.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="collection">The collection.</param>
        private void Serialize<T>(
            IEnumerable<T> collection) where T : class, IXmlSerializable
        {
            // A null collection writes nothing. An empty one also leaves the cache untouched,
            // because the writer is only created for the first item, which is why the calls after
            // the loop are null-conditional.
            if (collection == null) return;

            Type type = null;
            XmlWriter writer = null;
            XmlSerializer serializer = null;
            SerializationAdapter item = null;
            foreach (var t in collection)
            {
                item = t as SerializationAdapter;
                if (type == null)
                {
                    // The first item fixes the type name, the writer and the serializer for the
                    // whole collection, so all items must share its runtime type. Items of a type
                    // named Lap give the root element "Laps".
                    type = item == null ? t.GetType() : item.AdaptedType;
                    writer = this.GetXmlWriter(type.Name);
                    serializer = new XmlSerializer(t.GetType());
                    writer.WriteStartElement(QueryElementName);
                    writer.WriteStartElement(XmlDataElementName);

                    // Root element   
                    writer.WriteStartElement(type.Name + "s");

                }

                // Adapter items are serialized to a separate string so RenameElement can rewrite
                // the text before it is copied in raw; plain items go straight into the writer.
                if (item != null)
                {
                    TextWriter tw = new StringWriter();
                    serializer.Serialize(tw, item);
                    var content = item.RenameElement(tw.ToString()) + Environment.NewLine;
                    writer.WriteRaw(content);
                }
                else
                {
                    serializer.Serialize(writer, t);
                }
            }

            // End Root Element   
            writer?.WriteEndElement();
            // End XmlData   
            writer?.WriteEndElement();

            // Write ElementPath    
            var adaptedTypeName = item == null ? type?.Name : item.AdaptedTypeName;
            // For a type named Lap this writes "Laps {}/Lap"; with adapters the name comes from
            // the last item's AdaptedTypeName.
            writer?.WriteElementString(ElementPathElementName, adaptedTypeName + "s {}/" + adaptedTypeName);
            // End Query    
            writer?.WriteEndElement();

            // Closing flushes the writer into the StringBuilder held in serializedData.
            writer?.Close();
        }

        /// <summary>
        /// Writes the data to RDL.
        /// </summary>
        /// <param name="typeName">Name of the report.</param>
        /// <param name="reportFilename">The report filename.</param>
        private void WriteDataToRdl(string typeName, string reportFilename)
        {
            // Does nothing when there is no filename, no existing file or no cached data for the
            // type.
            if (string.IsNullOrEmpty(reportFilename) ||
                !System.IO.File.Exists(reportFilename) ||
                !this.serializedData.ContainsKey(typeName))
            {
                return;
            }

            var doc = XDocument.Load(reportFilename);
            // Walks root, DataSets, the DataSet whose Name equals typeName, Query and CommandText.
            // First throws InvalidOperationException if any step is missing, so
            // WriteDatasourcesToRdl must run first. The whole fragment is stored as the element's
            // text, escaped by XElement.
            doc.Elements().Elements()
                .First(e => e.Name.LocalName == DatasetsElementName).Elements()
                .First(e => e.Name.LocalName == DatasetElementName && e.Attribute(NameAttributeName)?.Value == typeName)
                .Elements()
                .First(e => e.Name.LocalName == QueryElementName).Elements()
                .First(e => e.Name.LocalName == CommandTextElementName).Value =
                this.serializedData[typeName].ToString();
            doc.Save(reportFilename);
        }
        /// <summary>
        /// Writes the fields to RDL.
        /// </summary>
        /// <param name="typeName">Name of the report.</param>
        /// <param name="reportFilename">The report filename.</param>
        private void WriteFieldsToRdl(string typeName, string reportFilename)
        {
            if (string.IsNullOrEmpty(reportFilename) ||
                !System.IO.File.Exists(reportFilename) ||
                !this.serializedData.ContainsKey(typeName))
            {
                return;
            }

            var sb = new StringBuilder();
            sb.Append(this.serializedData[typeName]);


            // Takes the first element inside XmlData, the plural root such as "Laps", and then its
            // first child, the first serialized item, whose attributes define the field list. An
            // item without attributes leaves the report unchanged.
            var root = XDocument.Parse(sb.ToString()).Elements()
                .First(e => e.Name.LocalName == QueryElementName)
                .Elements().First(e => e.Name.LocalName == XmlDataElementName)
                .Elements().First();

            if (root.HasElements)
            {
                root = root.Elements().First();
            }

            if (root == null || !root.HasAttributes)
            {
                return;
            }

            var doc = XDocument.Load(reportFilename);
            var reportDesignerNamespace = doc.Root?.GetNamespaceOfPrefix("rd");
            var defaultNamespace = doc.Root?.GetDefaultNamespace();

            var elem = doc.Elements().Elements().First(e => e.Name.LocalName == DatasetsElementName)
                .Elements().First(e => e.Name.LocalName == DatasetElementName && e.Attribute(NameAttributeName)?.Value ==
                    typeName);
            // The loop runs at most twice: when the DataSet has no Fields element, one is added
            // and the next pass selects it.
            if (elem.HasElements)
            {
                bool foundElement = false;
                while (!foundElement)
                {
                    if (elem.Elements().Any(e => e.Name.LocalName == FieldsElementName))
                    {
                        elem = elem.Elements().First(e => e.Name.LocalName == FieldsElementName);
                        foundElement = true;
                    }
                    else
                    {
                        elem.Add(new XElement(XName.Get($"{{{defaultNamespace}}}{FieldsElementName}")));
                    }
                }
            }

            // Clears the Fields element, including the "placeholder" text written with a new
            // DataSet.
            elem.Nodes().Remove();

            XElement newRow = null;
            // One Field per attribute, then one named after the item element itself; for <Lap
            // Number="1" Time="75.3"> this gives Number, Time and Lap.
            foreach (var attribute in root.Attributes())
            {
                newRow = CreateNewReportRow(attribute.Name.LocalName);
                elem.Add(newRow);
            }
            newRow = CreateNewReportRow(root.Name.LocalName);
            elem.Add(newRow);
            doc.Save(reportFilename);

            // Each Field gets a Name attribute, a DataField with the same name and an rd:TypeName
            // of System.String, whatever the attribute's value is.
            XElement CreateNewReportRow(string name)
            {
                return new XElement(XName.Get($"{{{defaultNamespace}}}{FieldElementName}"),
                    new XAttribute(NameAttributeName, name),
                    new XElement(XName.Get($"{{{defaultNamespace}}}{DatafieldElementName}"), name),
                    new XElement(XName.Get($"{{{reportDesignerNamespace}}}{TypenameElementName}"),
                        typeof(string).ToString()));
            }
        }

        /// <summary>
        /// Writes the datasource(s) to RDL.
        /// </summary>
        /// <param name="typeNames">The datasources.</param>
        /// <param name="reportFilename">The report filename.</param>
        private void WriteDatasourcesToRdl(string[] typeNames, string reportFilename)
        {
            var doc = XDocument.Load(reportFilename);
            var reportDesignerNamespace = doc.Root?.GetNamespaceOfPrefix("rd");
            var defaultNamespace = doc.Root?.GetDefaultNamespace();

            // Single throws unless the report holds exactly one DataSources and one DataSets
            // element.
            var datasources = doc.Descendants().Single(e => string.Equals(e.Name.LocalName, DatasourcesElementName));
            var datasets = doc.Descendants().Single(e => string.Equals(e.Name.LocalName, DatasetsElementName));

            // A reset removes every existing DataSource and DataSet, not only those for the given
            // types.
            if (resetDataSources)
            {
                datasources.Nodes().Remove();
                datasets.Nodes().Remove();
            }

            foreach (var typeName in typeNames)
            {
                var datasourceName = typeName + "_datasource";

                // A DataSource is created on reset, or when none of that name exists yet, each
                // with a fresh DataSourceID.
                if (resetDataSources || !datasources.Elements().Any(e =>
                    string.Equals(e.Name.LocalName, DatasourceElementName) &&
                    e.Attribute(NameAttributeName)?.Value == datasourceName))
                {
                    var ds = new XElement(XName.Get($"{{{defaultNamespace}}}{DatasourceElementName}"), new object[]
                    {
                        new XAttribute(NameAttributeName, datasourceName),
                        new XElement(XName.Get($"{{{defaultNamespace}}}{ConnectionPropertiesElementName}"), 
                            new XElement(XName.Get($"{{{defaultNamespace}}}{DataProviderElementName}"), "XML")
                        , new XElement(XName.Get($"{{{defaultNamespace}}}{ConnectStringElementName}"))),
                        new XElement(XName.Get($"{{{reportDesignerNamespace}}}{SecurityTypeElementName}"), "None"),
                        new XElement(XName.Get($"{{{reportDesignerNamespace}}}{DataSourceIdElementName}"),
                        System.Guid.NewGuid().ToString().ToLowerInvariant())
                    });

                    datasources.Add(ds);
                }

                // A missing DataSet is created with "placeholder" query text and fields, which
                // WriteDataToRdl and WriteFieldsToRdl later replace; an existing DataSet is kept
                // as it is.
                if (!datasets.Descendants().Any(e =>
                    string.Equals(e.Name.LocalName, DatasetElementName) &&
                    e.Attribute(NameAttributeName)?.Value == typeName))
                {
                    var ds = new XElement(XName.Get($"{{{defaultNamespace}}}{DatasetElementName}"), new object[]
                    {
                        new XAttribute(NameAttributeName, typeName?? string.Empty),
                        new XElement(XName.Get($"{{{defaultNamespace}}}{QueryElementName}"),
                            new XElement(XName.Get($"{{{defaultNamespace}}}{DatasourceNameElementName}"), datasourceName),
                            new XElement(XName.Get($"{{{defaultNamespace}}}{CommandTextElementName}"), "placeholder")
                        ),
                        new XElement(XName.Get($"{{{defaultNamespace}}}{FieldsElementName}"), "placeholder")
                    });

                    datasets.Add(ds);
                }
            }

            doc.Save(reportFilename);
            resetDataSources = false;
        }
        #endregion

        /// <summary>
        /// Writes the specified collection.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="collection">The collection.</param>
        /// <param name="reportFilename">Name of the report filename. Supported extensions: .rdl</param>
        public void WriteToRdl<T>(IEnumerable<T> collection, string reportFilename) where T : class
        {
            // First throws on an empty collection; the first item decides which of the two paths
            // the whole collection takes.
            var firstItem = collection.First();
            if (firstItem is IXmlSerializable)
            {
                var xmlSerializableCollection = collection.Cast<IXmlSerializable>();
                Serialize(xmlSerializableCollection);
                // Datasources and datasets are written before fields and data, because those two
                // steps look up the DataSet with First. Every cached type name is written,
                // including names cached by earlier calls.
                WriteDatasourcesToRdl(serializedData.Keys.ToArray(), reportFilename);
                foreach (var typeName in serializedData.Keys)
                {
                    WriteFieldsToRdl(typeName, reportFilename);
                    WriteDataToRdl(typeName, reportFilename);
                }
            }
            else
            {
                // Items that do not implement IXmlSerializable are wrapped by
                // SerializationAdapter.Adapt and then go through the same steps.
                var adaptions = SerializationAdapter.Adapt(collection);
                Serialize(adaptions);
                WriteDatasourcesToRdl(serializedData.Keys.ToArray(), reportFilename);
                foreach (var typeName in serializedData.Keys)
                {
                    WriteFieldsToRdl(typeName, reportFilename);
                    WriteDataToRdl(typeName, reportFilename);
                }
            }
        }
    }
}
