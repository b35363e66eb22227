/*
 * Serializes a collection of objects into XML text held in memory per type name. It then writes
 * that text into an existing RDL report file as an XML data source, a data set, a field list and
 * query text. WriteToRdl is the public entry point; objects not implementing IXmlSerializable are
 * first wrapped in SerializationAdapter. Serialize fills the per-type buffer,
 * WriteDatasourcesToRdl makes sure a DataSource and a DataSet exist for each buffered type, and
 * then, for each type, WriteFieldsToRdl and WriteDataToRdl fill in its Fields and CommandText. The
 * buffers live in one shared instance and persist between calls, so each later call rewrites the
 * report with every type serialized so far.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using Melmevo.DataSource;

namespace Melmevo.VBOXTestSuite.EpaPbnTest.Serialization
{
    /// <summary>
    /// Reached only through Instance; the private constructor keeps other code from creating a
    /// second set of buffers.
    /// </summary>
    public class ReportDataSerializer
    {
        /// <summary>
        /// Created on first access of Instance and kept for the lifetime of the process.
        /// </summary>
        private static ReportDataSerializer _instance;

        private const string DefaultReportFolderName = "TestSuiteReports";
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

        /// <summary>
        /// Maps a type name (the wrapped type's name for adapted objects) to the XML text last
        /// serialized for it. Entries are never removed, so WriteToRdl also processes types
        /// buffered by earlier calls.
        /// </summary>
        private Dictionary<string, StringBuilder> serializedData = new Dictionary<string, StringBuilder>();
        /// <summary>
        /// Defaults to a TestSuiteReports folder under the user's local application data directory.
        /// </summary>
        private string reportDestinationFolder =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                DefaultReportFolderName);

        /// <summary>
        /// When set, the next WriteDatasourcesToRdl empties DataSources and DataSets before adding
        /// entries. That method clears the flag after saving, so the setting applies to one write.
        /// </summary>
        private bool resetDataSources;

        private ReportDataSerializer()
        {
        }

        public string ReportDestinationFolder
        {
            get { return reportDestinationFolder; }
            set { reportDestinationFolder = value; }
        }

        public bool ResetDataSources
        {
            set { resetDataSources = value; }
        }

        public static ReportDataSerializer Instance
        {
            get { return _instance ?? (_instance = new ReportDataSerializer()); }
        }

        /// <summary>
        /// Returns a writer that writes into the StringBuilder kept for typeName and creates that
        /// builder on first use. With clearContents true, which is the default and how Serialize
        /// calls it, earlier text for that type is discarded first.
        /// </summary>
        private XmlWriter GetXmlWriter(string typeName, bool clearContents = true)
        {
            if (!serializedData.ContainsKey(typeName))
            {
                serializedData.Add(typeName, new StringBuilder());
            }

            if (clearContents)
            {
                serializedData[typeName].Clear();
            }

            return XmlWriter.Create(serializedData[typeName],
                new XmlWriterSettings
                {
                    ConformanceLevel = ConformanceLevel.Auto,
                    Indent = true,
                    IndentChars = "\t",
                    Encoding = Encoding.Default
                });
        }

        /// <summary>
        /// Writes the collection into one buffer as Query/XmlData/&lt;Type&gt;s, followed by an
        /// ElementPath element inside Query. For example, adapted items of type Lap give
        /// &lt;Query&gt;&lt;XmlData&gt;&lt;Laps&gt;…&lt;/Laps&gt;&lt;/XmlData&gt;&lt;ElementPath&gt;Laps
        /// {}/Lap&lt;/ElementPath&gt;&lt;/Query&gt;. The buffer name, serializer and wrapper
        /// elements come from the first item only. A null or empty collection writes nothing and
        /// leaves any earlier buffer untouched.
        /// </summary>
        private void Serialize<T>(IEnumerable<T> collection) where T : class, IXmlSerializable
        {
            if (collection == null)
            {
                return;
            }

            Type unadaptedType = null;
            XmlWriter xmlWriter = null;
            XmlSerializer xmlSerializer = null;
            SerializationAdapter serializationAdapter = null;
            foreach (T item in collection)
            {
                // Null for items that implement IXmlSerializable themselves; those go straight
                // into xmlWriter, while adapters take the text route below.
                serializationAdapter = item as SerializationAdapter;
                if (unadaptedType == null)
                {
                    // have to instrospect to see which type found on the first loop iteration
                    // and set up xml writer
                    unadaptedType = serializationAdapter == null ? item.GetType() : serializationAdapter.AdaptedType;
                    xmlWriter = GetXmlWriter(unadaptedType.Name);
                    // Built from the item's runtime type, which for wrapped items is
                    // SerializationAdapter, so the root element carries the adapter class name
                    // until RenameElement replaces it.
                    xmlSerializer = new XmlSerializer(item.GetType());
                    xmlWriter.WriteStartElement(QueryElementName);
                    xmlWriter.WriteStartElement(XmlDataElementName);
                    xmlWriter.WriteStartElement(unadaptedType.Name + "s");
                }

                if (serializationAdapter != null)
                {
                    // Each adapter is serialized to its own string rather than into xmlWriter, so
                    // the leading XML declaration line can be dropped and the element renamed
                    // before the text is inserted raw.
                    TextWriter textWriter = new StringWriter();
                    xmlSerializer.Serialize(textWriter, serializationAdapter);
                    string renamedElement = serializationAdapter.RenameElement(textWriter.ToString()) +
                                            Environment.NewLine; // with breaks
                    xmlWriter.WriteRaw(renamedElement);
                }
                else
                {
                    xmlSerializer.Serialize(xmlWriter, item);
                }
            }

            // These two end-element calls close the <Type>s collection element and then XmlData,
            // so ElementPath lands directly inside Query.
            if (xmlWriter != null)
            {
                xmlWriter.WriteEndElement();
            }

            if (xmlWriter != null)
            {
                xmlWriter.WriteEndElement();
            }

            // serializationAdapter still holds the last item's adapter at this point; for adapted
            // items AdaptedTypeName equals unadaptedType.Name when every item has the same type.
            var typeName = serializationAdapter == null ? unadaptedType?.Name : serializationAdapter.AdaptedTypeName;
            // For type Lap this writes "Laps {}/Lap", naming the collection element and then the
            // per-item element whose attributes become the row fields.
            xmlWriter?.WriteElementString(ElementPathElementName, typeName + "s {}/" + typeName);

            if (xmlWriter != null)
            {
                xmlWriter.WriteEndElement();
            }

            if (xmlWriter != null)
            {
                // Closing flushes any pending output into the StringBuilder, so the buffer holds
                // the complete text only after this call.
                xmlWriter.Close();
            }
        }

        /// <summary>
        /// Sets the text of Datasets/DataSet[Name=typeName]/Query/CommandText to the buffered XML,
        /// so the data is stored inside the report file itself. It returns silently when the file
        /// or the buffer is missing. If the DataSet, its Query or its CommandText is absent, First
        /// throws InvalidOperationException.
        /// </summary>
        private void WriteDataToRdl(string typeName, string reportFilename)
        {
            if (string.IsNullOrEmpty(reportFilename) || !File.Exists(reportFilename) ||
                !serializedData.ContainsKey(typeName))
            {
                return;
            }

            XDocument doc = XDocument.Load(reportFilename);

            // The correct CommandText element in the correct Query within the correct Dataset within the correct Datasets to be found and updated
            doc.Elements().Elements().Where(e => e.Name.LocalName == DatasetsElementName).First().Elements()
                .Where(e => e.Name.LocalName == DatasetElementName && e.Attribute(NameAttributeName)?.Value == typeName)
                .First().Elements().Where(e => e.Name.LocalName == QueryElementName)
                .First()
                .Elements().Where(e => e.Name.LocalName == CommandTextElementName).First().Value =
                serializedData[typeName].ToString();

            doc.Save(reportFilename);
        }

        /// <summary>
        /// Rebuilds the Field list of the type's DataSet from the buffered XML. Each attribute of
        /// the first item element becomes a string field, plus one field named after the item
        /// element itself. WriteDatasourcesToRdl must have created the DataSet first, otherwise
        /// First throws.
        /// </summary>
        private void WriteFieldsToRdl(string typeName, string reportFilename)
        {
            if (string.IsNullOrEmpty(reportFilename) || !File.Exists(reportFilename) ||
                !serializedData.ContainsKey(typeName))
            {
                return;
            }

            // first extract layout of fields from Data
            XElement fieldsData = XDocument
                .Parse(serializedData[typeName].ToString()).Elements()
                .Where(e => e.Name.LocalName == QueryElementName).First().Elements()
                .Where(e => e.Name.LocalName == XmlDataElementName).First().Elements()
                .First();
            // At this point fieldsData is the <Type>s collection element. When it has items, the
            // first item replaces it, and that item's attributes (one per property, from
            // SerializationAdapter.WriteXml) supply the field names.
            if (fieldsData.HasElements)
            {
                fieldsData = fieldsData.Elements().First();
            }

            // Returns without touching the report when no field names are available, for example
            // for an empty collection element or an item with no public properties.
            if (fieldsData == null || !fieldsData.HasAttributes)
            {
                return;
            }

            // made it this far, so now enumerate and write the fields

            XDocument doc = XDocument.Load(reportFilename);
            // The namespace bound to the "rd" prefix on the report root qualifies TypeName; the
            // default namespace qualifies Field and DataField, so new elements match the report's
            // own.
            XNamespace reportDesignerNamespace = doc.Root?.GetNamespaceOfPrefix("rd");
            XNamespace defaultNamespace = doc.Root?.GetDefaultNamespace();

            // The correct Dataset within Datasets
            XElement fieldsReport = doc.Elements().Elements().Where(e => e.Name.LocalName == DatasetsElementName).First().Elements()
                .Where(e => e.Name.LocalName == DatasetElementName && e.Attribute(NameAttributeName)?.Value == typeName)
                .First();

            // A Fields element is matched by local name, so it can be the Fields placeholder
            // added by WriteDatasourcesToRdl. The new Field elements then go into that element.
            if (fieldsReport.HasElements)
            {
                // Find or create the Fields element within the Dataset
                bool foundFieldsElement = false;
                // Runs at most twice: when there is no Fields child, one is added and the next
                // pass selects it. A DataSet with no child elements skips this block and receives
                // the Field elements directly.
                while (!foundFieldsElement)
                {
                    if (fieldsReport.Elements().Any(e => e.Name.LocalName == FieldsElementName))
                    {
                        fieldsReport = fieldsReport.Elements().First(e => e.Name.LocalName == FieldsElementName);
                        foundFieldsElement = true;
                    }
                    else
                    {
                        fieldsReport.Add(new XElement(
                            XName.Get($"{{{defaultNamespace}}}{FieldsElementName}")));
                    }
                }
            }

            // Removes the "placeholder" text and any earlier Field elements, so repeated writes do
            // not duplicate fields.
            fieldsReport.Nodes().Remove(); // discard reused elements

            // collect field names from attributes
            foreach (XAttribute attribute in fieldsData.Attributes())
            {
                XElement field = CreateFieldElement(attribute.Name.LocalName);
                fieldsReport.Add(field);
            }

            // The item element's own name is added as a final field after the attribute fields.
            XElement elementField = CreateFieldElement(fieldsData.Name.LocalName);
            fieldsReport.Add(elementField);

            // Builds <Field
            // Name=name><DataField>name</DataField><rd:TypeName>System.String</rd:TypeName></Field>.
            // Every field is typed as string, matching WriteXml, which writes each value through
            // ToString.
            XElement CreateFieldElement(string name)
            {
                return new XElement(XName.Get($"{{{defaultNamespace}}}{FieldElementName}"),
                    new XAttribute(NameAttributeName, name),
                    new XElement(XName.Get($"{{{defaultNamespace}}}{DatafieldElementName}"), name),
                    new XElement(XName.Get($"{{{reportDesignerNamespace}}}{TypenameElementName}"),
                        typeof(string).ToString()));
            }

            doc.Save(reportFilename);
        }

        /// <summary>
        /// Writes a data source and a data set for each given type name into a given Rdl report
        /// </summary>
        /// <param name="typeNames">Names of the serialized types</param>
        /// <param name="reportFilename">The .rdl report xml file</param>
        private void WriteDatasourcesToRdl(string[] typeNames, string reportFilename)
        {
            // populate Datasources with connectionstring referring to xml file output and Datasets with connection properties
            // or reset them

            XDocument doc = XDocument.Load(reportFilename);
            XNamespace reportDesignerNamespace = doc.Root?.GetNamespaceOfPrefix("rd");
            XNamespace defaultNamespace = doc.Root?.GetDefaultNamespace();

            // clean up connection strings and datasets
            XElement datasources = doc.Descendants().Single(e => string.Equals(e.Name.LocalName, DatasourcesElementName));
            // Both lookups use Single, so the report must contain exactly one DataSources element
            // and one DataSets element; otherwise an exception is thrown before anything is
            // changed.
            XElement datasets = doc.Descendants().Single(e => string.Equals(e.Name.LocalName, DatasetsElementName));
            if (resetDataSources)
            {
                datasources.Nodes().Remove(); // discard reused elements
                datasets.Nodes().Remove();
            }

            foreach (string typeName in typeNames)
            {
                // For example, type Lap gets Lap_datasource. A DataSource is added when resetting
                // or when none with that name exists yet, so repeated calls do not duplicate it.
                string dataSourceName = $"{typeName}_datasource";
                // The new source uses the XML provider with an empty ConnectString, no security,
                // and a fresh lower-case GUID as its rd:DataSourceID.
                if (resetDataSources || !datasources.Elements()
                    .Any(e => string.Equals(e.Name.LocalName, DatasourceElementName) &&
                              e.Attribute(NameAttributeName)?.Value == dataSourceName))
                {
                    // add connection strings
                    XElement datasource = new XElement(XName.Get($"{{{defaultNamespace}}}{DatasourceElementName}"),
                    new XAttribute(NameAttributeName, dataSourceName),
                    new XElement(XName.Get($"{{{defaultNamespace}}}{ConnectionPropertiesElementName}"),
                        new XElement(XName.Get($"{{{defaultNamespace}}}{DataProviderElementName}"), "XML"),
                        new XElement(XName.Get($"{{{defaultNamespace}}}{ConnectStringElementName}"))),
                    new XElement(XName.Get($"{{{reportDesignerNamespace}}}{SecurityTypeElementName}"), "None"),
                    new XElement(XName.Get($"{{{reportDesignerNamespace}}}{DataSourceIdElementName}"),
                        Guid.NewGuid().ToString().ToLowerInvariant()));

                    datasources.Add(datasource);
                }

                // add dataset link
                if (!datasets.Descendants()
                    .Any(e => string.Equals(e.Name.LocalName, DatasetElementName) &&
                              e.Attribute(NameAttributeName)?.Value == typeName))
                {
                    // An existing DataSet with this name is left as it is. A new one gets a Query
                    // bound to the data source, plus "placeholder" CommandText and Fields text
                    // that WriteDataToRdl and WriteFieldsToRdl later replace.
                    XElement dataset = new XElement(XName.Get($"{{{defaultNamespace}}}{DatasetElementName}"),
                    new XAttribute(NameAttributeName, String.Empty + typeName),
                    new XElement(XName.Get($"{{{defaultNamespace}}}{QueryElementName}"),
                        new XElement(XName.Get($"{{{defaultNamespace}}}{DatasourceNameElementName}"), dataSourceName),
                        new XElement(XName.Get($"{{{defaultNamespace}}}{CommandTextElementName}"), "placeholder")
                    ),
                    new XElement(XName.Get($"{{{defaultNamespace}}}{FieldsElementName}"), "placeholder")
                );
                    datasets.Add(dataset);
                }
            }

            doc.Save(reportFilename);
            // Cleared only after the save succeeds, so a failed write keeps the reset pending.
            resetDataSources = false;
        }

        /// <summary>
        /// Copy a given collection of generic type entries into a given Rdl report
        /// </summary>
        /// <typeparam name="T">May be collection of session objects or anything else, providing some form of XML-serialiazable collection is available</typeparam>
        /// <param name="collection">Collection of entries of type T</param>
        /// <param name="reportFilename"></param>
        public void WriteToRdl<T>(IEnumerable<T> collection, string reportFilename) where T : class
        {
            // if it is not directly serializable, i.e. does not derive from IXmlSerializable, then force using the adapter
            if (!(collection.First() is IXmlSerializable))
            {
                // The check above is decided by the first item, and First throws on an empty
                // collection. Items without IXmlSerializable are wrapped so that their public
                // properties become attributes.
                var adaptedCollection = SerializationAdapter.Adapt(collection);
                Serialize(adaptedCollection);
                // Data sources and data sets are written for all buffered types, including those
                // from earlier calls, before fields and data, because the other two methods expect
                // the DataSet to exist.
                WriteDatasourcesToRdl(serializedData.Keys.ToArray(), reportFilename);
                foreach (string typeName in serializedData.Keys)
                {
                    // Fields are written before data; each of the two methods loads and saves the
                    // file on its own.
                    WriteFieldsToRdl(typeName, reportFilename);
                    WriteDataToRdl(typeName, reportFilename);
                }
            }
            else
            {
                // Items that implement IXmlSerializable write themselves; the attributes on their
                // first element, if any, become the report fields.
                Serialize(collection.Cast<IXmlSerializable>());
                WriteDatasourcesToRdl(serializedData.Keys.ToArray(), reportFilename);
                foreach (string typeName in serializedData.Keys)
                {
                    WriteFieldsToRdl(typeName, reportFilename);
                    WriteDataToRdl(typeName, reportFilename);
                }
            }
        }
    }
}
