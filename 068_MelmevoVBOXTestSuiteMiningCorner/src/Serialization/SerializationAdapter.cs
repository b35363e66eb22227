/*
 * Wraps objects so XmlSerializer writes each one as an element whose attributes are its public
 * properties; reading does nothing. Adapt builds the wrappers, while the parameterless constructor
 * leaves _adaptee null, so AdaptedType and WriteXml need an Adapt instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Melmevo.VBOXTestSuite.MiningCornerAnalysis.Serialization
{
	public class SerializationAdapter : IXmlSerializable
	{
		private readonly object _adaptee;

		public SerializationAdapter()
		{
		}

		private SerializationAdapter(object adaptee)
		{
			_adaptee = adaptee;
		}

		public Type AdaptedType
		{
			get
			{
				return _adaptee.GetType();
			}
		}

		public string AdaptedTypeName
		{
			get
			{
				return _adaptee.GetType().Name;
			}
		}

		public string RenameElement(string input)
		{
			// Replaces the adapter's class name with the adapted type's name, drops the first line
			// and rejoins the rest; text with no newline returns an empty string.
			return string.Join(Environment.NewLine, input.Replace(GetType().Name, AdaptedTypeName).Split(new[] { Environment.NewLine }, StringSplitOptions.None).Skip(1).Select(x => x));
		}

		public static IEnumerable<SerializationAdapter> Adapt<T>(IEnumerable<T> collection)
		{
			return collection.Select(x => new SerializationAdapter(x));
		}

		#region IXmlSerializable

		public XmlSchema GetSchema()
		{
			return null;
		}

		public void ReadXml(XmlReader reader)
		{
		}

		public void WriteXml(XmlWriter writer)
		{
			var additionalProperties = new List<string>();
			foreach (var propertyInfo in _adaptee.GetType().GetProperties().OrderBy(x => x.Name).ToList())
			{
				// Writes each property name only once, even if reflection returns it twice.
				if (!additionalProperties.Contains(propertyInfo.Name))
				{
					additionalProperties.Add(propertyInfo.Name);
					// A null value is written as an empty attribute.
					writer.WriteAttributeString(propertyInfo.Name, (propertyInfo.GetValue(_adaptee, null) ?? string.Empty).ToString());
				}
			}
		}

		#endregion
	}
}
