using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;


namespace Melmevo.VBOXTestSuite.R117Test.Serialization
{
	using System;
	using System.Linq;
	using System.Xml.Schema;

	/// <summary>
	/// Serialize object and collection properties for use in the supplied rdl (report definition language files)
	/// </summary>
	public class ReportDataSerializer
	{
		#region Static Fields

		/// <summary>
		/// Serializer instance
		/// </summary>
		private static ReportDataSerializer instance;
		#endregion

		#region Fields
		/// <summary>
		/// stores the different object's serialized properties
		/// </summary>
		private readonly Dictionary<string, StringBuilder> serializedData = new Dictionary<string, StringBuilder>();

		/// <summary>
		/// name of default report folder container
		/// </summary>
		private const string DefaultReportFolderName = "TestSuiteReports";
		private string reportDestinationFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), DefaultReportFolderName);
		/// <summary>
		/// Indicates whether datasources xml section should be reset prior to writing the data stream.
		/// </summary>
		private bool resetDataSources;
		#endregion

		#region Constructors and Destructors
		/// <summary>Prevents a default instance of the <see cref="ReportDataSerializer" /> class from being created.</summary>
		private ReportDataSerializer()
		{
		}
		#endregion

		#region Public Properties

		/// <summary>
		/// Gets the instance for this <see cref="ReportDataSerializer" />
		/// </summary>
		public static ReportDataSerializer Instance
		{
			get
			{
				// Created on first access and kept for the process, so serialized buffers
				// accumulate across WriteToRdl calls under each type name.
				return instance ?? (instance = new ReportDataSerializer());
			}
		}

		/// <summary>
		/// Gets or sets the report destination folder.
		/// </summary>
		/// <value>The report destination folder.</value>
		public string ReportDestinationFolder
		{
			get
			{
				return this.reportDestinationFolder;
			}
			set
			{
				this.reportDestinationFolder = value;
			}
		}

		/// <summary>
		/// Sets a value indicating whether reset data sources.
		/// </summary>
		/// <value><c>true</c> to reset the data sources on the next write; otherwise <c>false</c>.</value>
		public bool ResetDataSources
		{
			set
			{
				this.resetDataSources = value;
			}
		}

		#endregion

		#region Public Methods and Operators


		/// <summary>
		/// Writes the object and its properties as xml. The stream can be added to a parent xml file as an embedded dataset node.
		/// </summary>
		/// <typeparam name="T">Object class</typeparam>
		/// <param name="collection">Enumerable collection to be serialised</param>
		/// <param name="reportFilename">Report filename.</param>
		public void WriteToRdl<T>(IEnumerable<T> collection, string reportFilename) where T : class
		{

			// Materialized once because it is read several times; an empty collection makes First
			// throw InvalidOperationException.
			var collectionList = collection as List<T> ?? collection.ToList();
			// Only the first item decides the path; plain objects are wrapped in adapters that
			// write their properties as attributes.
			if (!(collectionList.First() is IXmlSerializable))
			{
				Serialize(SerializationAdapter.Adapt(collectionList));
				// Datasources go first because they create the named DataSet that the field and
				// data writers look up. Every key serialized so far is passed.
				this.WriteDatasourcesToRdl(this.serializedData.Keys.ToArray(), reportFilename);
			}
			else
			{
				Serialize(collectionList.Cast<IXmlSerializable>());
				this.WriteDatasourcesToRdl(this.serializedData.Keys.ToArray(), reportFilename);
			}

			// Every buffered type gets its fields and data, as the data sets are made for all.
			foreach (var typeName in this.serializedData.Keys)
			{
				this.WriteFieldsToRdl(typeName, reportFilename);
				this.WriteDataToRdl(typeName, reportFilename);
			}
		}
		#endregion

		#region Methods

		/// <summary>
		/// One buffer per type name; clearing makes each serialization replace, not extend, the
		/// earlier output for that type.
		/// </summary>
		private XmlWriter GetXmlWriter(string typeName, bool clearContents = true)
		{
			// if the serialized data stream container is missing, add it first
			if (!this.serializedData.ContainsKey(typeName))
			{
				this.serializedData.Add(typeName, new StringBuilder());
			}

			// reset contents
			if (clearContents)
			{
				this.serializedData[typeName].Clear();
			}

			// Create a builder with the StringBuilder created above, or cleared if already existing serialized data stream container.
			return XmlWriter.Create(this.serializedData[typeName], new XmlWriterSettings { ConformanceLevel = ConformanceLevel.Auto, Indent = true, IndentChars = "\t", Encoding = Encoding.Default });
		}

		private const string QueryElementName = "Query", XmlDataElementName = "XmlData", ElementPathElementName = "ElementPath", DatasourceElementName = "DataSource",
			DatasourceNameElementName = "DataSourceName", DatasourcesElementName = "DataSources", DatasetElementName = "DataSet", DatasetsElementName = "DataSets", NameAttributeName = "Name",
			CommandTextElementName = "CommandText", FieldElementName = "Field", FieldsElementName = "Fields";


		/// <summary>
		/// For type Run this writes Query/XmlData/Runs/Run items, then ElementPath "Runs {}/Run"
		/// inside Query. An empty collection leaves the writer null, so no buffer is created.
		/// </summary>
		private void Serialize<T>(IEnumerable<T> collection) where T : class, IXmlSerializable
		{
			if (collection == null)
			{
				return;
			}

			Type type = null;

			XmlWriter xmlWriter = null;
			XmlSerializer serializer = null;

			SerializationAdapter adapter = null;
			// iterate through collection and serialize objects
			foreach (T obj in collection)
			{
				adapter = obj as SerializationAdapter;

				// serialize only once for collections
				if (type == null)
				{
					// Adapters report the wrapped type so element and dataset names match the real
					// class, while the serializer targets the adapter type.
					type = adapter == null ? obj.GetType() : adapter.AdaptedType;

					xmlWriter = this.GetXmlWriter(type.Name);
					serializer = new XmlSerializer(obj.GetType());

					// data types need to be Query/XmlData/[typename]s/[typename]
					if (xmlWriter != null)
					{
						xmlWriter.WriteStartElement(QueryElementName);
						xmlWriter.WriteStartElement(XmlDataElementName);
						xmlWriter.WriteStartElement(type.Name + "s");
					}
				}

				if (adapter != null)
				{
					TextWriter textWriter = new StringWriter();
					serializer?.Serialize(textWriter, adapter);
					// Written raw so the renamed fragment goes in unescaped; RenameElement has
					// already dropped its declaration line.
					string temp = adapter.RenameElement(textWriter.ToString()) + Environment.NewLine;
					xmlWriter?.WriteRaw(temp);
				}
				else
				{
					serializer?.Serialize(xmlWriter, obj);
				}
			}

			xmlWriter?.WriteEndElement();
			xmlWriter?.WriteEndElement();

			// Taken from the last adapter seen, so all items are expected to share one runtime
			// type.
			string typeName = adapter == null
				? type?.Name
				: adapter.AdaptedTypeName;

			xmlWriter?.WriteElementString(ElementPathElementName, typeName + "s {}/" + typeName);

			xmlWriter?.WriteEndElement();

			xmlWriter?.Close();
		}

		private const string DatafieldElementName = "DataField",
			TypenameElementName = "TypeName",
			DataProviderElementName = "DataProvider",
			ConnectStringElementName = "ConnectString", ConnectionPropertiesElementName = "ConnectionProperties",
			SecurityTypeElementName = "SecurityType", DatasourceIdElementName = "DataSourceID";

		private void WriteDataToRdl(string typeName, string reportFilename)
		{
			// A missing report file or no buffer for the type is a silent no-op.
			if (string.IsNullOrEmpty(reportFilename) || !File.Exists(reportFilename))
			{
				return;
			}

			if (!this.serializedData.ContainsKey(typeName))
			{
				// Nothing to write!
				return;
			}

			var doc = XDocument.Load(reportFilename);

			// The whole Query fragment becomes CommandText text, so it is stored escaped; First
			// throws if the DataSet, Query or CommandText is absent.
			doc.Elements().Elements().First(e => e.Name.LocalName == DatasetsElementName)
			   .Elements().First(e => e.Name.LocalName == DatasetElementName && e.Attribute(NameAttributeName)?.Value == typeName)
			   .Elements().First(e => e.Name.LocalName == QueryElementName)
			   .Elements().First(e => e.Name.LocalName == CommandTextElementName).Value = this.serializedData[typeName].ToString();

			doc.Save(reportFilename);
		}

		private void WriteFieldsToRdl(string typeName, string reportFilename)
		{
			if (string.IsNullOrEmpty(reportFilename) || !File.Exists(reportFilename))
			{
				return;
			}

			if (!this.serializedData.ContainsKey(typeName))
			{
				// Nothing to write!
				return;
			}

			// Takes the plural list element, then its first item when present; fields come from
			// that item's attributes only.
			var parent = XDocument.Parse(this.serializedData[typeName].ToString()).Elements().
				First(e => e.Name.LocalName == QueryElementName)
				.Elements().First(e => e.Name.LocalName == XmlDataElementName)
				.Elements().First();

			if (parent.HasElements)
			{
				parent = parent.Elements().First();
			}

			// An item with no attributes leaves the report fields unchanged.
			if (parent == null || !parent.HasAttributes)
			{
				return;
			}

			var doc = XDocument.Load(reportFilename);
			var reportDesignerNamespace = doc.Root?.GetNamespaceOfPrefix("rd");
			var defaultNamespace = doc.Root?.GetDefaultNamespace();

			var target = doc.Elements().Elements().First(e => e.Name.LocalName == DatasetsElementName).Elements()
				.First(e => e.Name.LocalName == DatasetElementName && e.Attribute(NameAttributeName)?.Value == typeName);

			if (target.HasElements)
			{
				var found = false;
				// Adds Fields when missing, then selects it on the next pass. Matching is by local
				// name, so a Fields element in either namespace is reused.
				while (!found)
				{
					if (target.Elements().Any(e => e.Name.LocalName == FieldsElementName))
					{
						target = target.Elements().First(e => e.Name.LocalName == FieldsElementName);
						found = true;
					}
					else
					{
						target.Add(new XElement(XName.Get($"{{{defaultNamespace}}}{FieldsElementName}")));
					}
				}
			}

			target.Nodes().Remove();
			foreach (var att in parent.Attributes())
			{
				// Every field is declared as System.String whatever the property type.
				var temp = new XElement(XName.Get($"{{{defaultNamespace}}}{FieldElementName}"), new XAttribute(NameAttributeName, att.Name.LocalName),
					new XElement(XName.Get($"{{{defaultNamespace}}}{DatafieldElementName}"), att.Name.LocalName),
					new XElement(XName.Get($"{{{reportDesignerNamespace}}}{TypenameElementName}"), (typeof(string)).ToString()));

				target.Add(temp);
			}

			// Extra field named after the item element itself, the type name.
			var temp1 = new XElement(XName.Get($"{{{defaultNamespace}}}{FieldElementName}"), new XAttribute(NameAttributeName, parent.Name.LocalName),
				new XElement(XName.Get($"{{{defaultNamespace}}}{DatafieldElementName}"), parent.Name.LocalName),
				new XElement(XName.Get($"{{{reportDesignerNamespace}}}{TypenameElementName}"), (typeof(string)).ToString()));

			target.Add(temp1);

			doc.Save(reportFilename);
		}

		private void WriteDatasourcesToRdl(string[] typeNames, string reportFilename)
		{
			var doc = XDocument.Load(reportFilename);
			var reportDesignerNamespace = doc.Root?.GetNamespaceOfPrefix("rd");
			var defaultNamespace = doc.Root?.GetDefaultNamespace();

			// Single throws unless the report holds exactly one DataSources and one DataSets
			// element.
			var targetDatasources = doc.Descendants().Single(e => e.Name.LocalName.Equals(DatasourcesElementName));
			var targetDatasets = doc.Descendants().Single(e => e.Name.LocalName.Equals(DatasetsElementName));

			// A reset empties both sections; datasets for every passed type are rebuilt, and
			// WriteToRdl then fills each from its buffer.
			if (this.resetDataSources)
			{
				targetDatasources.Nodes().Remove();
				targetDatasets.Nodes().Remove();
			}

			foreach (var type in typeNames)
			{
				var tempName = type + "_datasource";

				// Data sources are added on a reset or when none of that name exists, each with an
				// XML provider, empty connect string and a new lowercase GUID.
				if (this.resetDataSources || !targetDatasources.Elements().Any(e => e.Name.LocalName.Equals(DatasourceElementName) && e.Attribute(NameAttributeName)?.Value == tempName))
				{
					var dsource = new XElement(XName.Get($"{{{defaultNamespace}}}{DatasourceElementName}"),
								new XAttribute(NameAttributeName, tempName),
								new XElement(XName.Get($"{{{defaultNamespace}}}{ConnectionPropertiesElementName}"),
									new XElement(XName.Get($"{{{defaultNamespace}}}{DataProviderElementName}"), "XML"),
									new XElement(XName.Get($"{{{defaultNamespace}}}{ConnectStringElementName}"))),
								new XElement(XName.Get($"{{{reportDesignerNamespace}}}{SecurityTypeElementName}"), "None"), new XElement(XName.Get($"{{{reportDesignerNamespace}}}{DatasourceIdElementName}"), Guid.NewGuid().ToString().ToLowerInvariant()));
					targetDatasources.Add(dsource);
				}

				// Added once per name; the placeholder CommandText and Fields are overwritten
				// later by the data and field writers.
				if (!targetDatasets.Descendants().Any(e => e.Name.LocalName.Equals(DatasetElementName) && e.Attribute(NameAttributeName)?.Value == type))
				{
					var dset = new XElement(XName.Get($"{{{defaultNamespace}}}{DatasetElementName}"),
						new XAttribute(NameAttributeName, type ?? string.Empty),
						new XElement(XName.Get($"{{{defaultNamespace}}}{QueryElementName}"),
							new XElement(XName.Get($"{{{defaultNamespace}}}{DatasourceNameElementName}"), tempName),
							new XElement(XName.Get($"{{{defaultNamespace}}}{CommandTextElementName}"), "placeholder")),
						new XElement(XName.Get($"{{{defaultNamespace}}}{FieldsElementName}"), "placeholder"));

					targetDatasets.Add(dset);
				}
			}

			doc.Save(reportFilename);
			// A reset applies to a single write only.
			this.resetDataSources = false;
		}

		#endregion
	}
}
