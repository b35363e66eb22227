using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Melmevo.VBOXTestSuite.R117Test.Serialization
{
	/// <summary>Allows the serialization pipeline to transform abstract types into non-abstract</summary>
	public class SerializationAdapter : IXmlSerializable
	{
		/// <summary>The object to be serialized</summary>
		/// <remarks>Variable name is '_adaptee' due to the pattern used</remarks>
		private readonly object _adaptee;

		/// <summary>Initializes a new instance of the <see cref="SerializationAdapter" /> class.</summary>
		public SerializationAdapter()
		{
		}

		/// <summary>Initializes a new instance of the <see cref="SerializationAdapter" /> class.</summary>
		/// <param name="adaptee">The object to be serialized.</param>
		private SerializationAdapter(object adaptee) => _adaptee = adaptee;

		#region IXmlSerializable Implementation

		/// <summary>
		///   Gets the actual runtime type of the serialized object.
		/// </summary>
		/// <returns>The actual <see cref="System.Type" /> of the serialized object.</returns>
		public Type AdaptedType => _adaptee.GetType();

		public string AdaptedTypeName => _adaptee.GetType().Name;

		/// <summary>
		/// Replaces every occurrence of the adapter's class name, values included, with the wrapped
		/// type name and drops the first line, the XML declaration. Example:
		/// "&lt;SerializationAdapter Speed="50" /&gt;" becomes "&lt;Run Speed="50" /&gt;".
		/// </summary>
		public string RenameElement(string input)
		{
			return string.Join(Environment.NewLine, input.Replace(GetType().Name, AdaptedTypeName).Split(new[] { Environment.NewLine },
					StringSplitOptions.None)
				.Skip(1).Select(
					x => x));
		}
		/// <summary>Factory method to transform a list of real types to a list of adapted types</summary>
		/// <typeparam name="T">the type of object being adapted</typeparam>
		/// <param name="collection">the list of objects being adapted</param>
		/// <returns>An adapted list</returns>
		public static IEnumerable<SerializationAdapter> Adapt<T>(IEnumerable<T> collection) => collection.Select(x => new SerializationAdapter(x));

		/// <summary>
		///   Not supported since this isn't the intended use. Methods present to satisfy the IXmlSerializable interface
		/// </summary>
		/// <returns>Returns null</returns>
		public XmlSchema GetSchema() => null;

		/// <summary>
		/// Reading is not supported; the adapter exists only for writing.
		/// </summary>
		public void ReadXml(XmlReader reader)
		{
		}

		/// <summary>
		///   Converts the adapted object into its Xml representation.
		/// </summary>
		/// <param name="writer">The writer the properties are written to as attributes.</param>
		/// <remarks>
		///   This is a little bit hacked, but is a simple way to serialise arbitrary objects as a set of attributes.
		///   this.RenameElement then looks after local naming.
		/// </remarks>
		public void WriteXml(XmlWriter writer)
		{
			var attributeNames = new List<string>();

			// Sorted by name so attribute order is stable; a repeated name is skipped because an
			// element cannot hold the same attribute twice.
			foreach (var propertyInfo in _adaptee.GetType().GetProperties().OrderBy(x => x.Name).ToList())
			{
				if (propertyInfo.GetIndexParameters().Length > 0 || attributeNames.Contains(propertyInfo.Name))
				{
					continue;
				}

				attributeNames.Add(propertyInfo.Name);

				// Null values become empty strings; others use ToString, which follows the current
				// culture.
				writer.WriteAttributeString(propertyInfo.Name,
					(propertyInfo.GetValue(_adaptee, null)?.ToString() ??
					 string.Empty));
			}
		}

		#endregion
	}
}
