/*
 * Wraps any object so that XmlSerializer writes it as one element whose attributes are the
 * object's public property values turned into strings. ReportDataSerializer creates these wrappers
 * through Adapt, serializes each one to text, and calls RenameElement to replace the wrapper's
 * name with the wrapped type's name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Melmevo.VBOXTestSuite.EpaPbnTest.Serialization
{
    public class SerializationAdapter : IXmlSerializable
    {
        private readonly object _adaptee;

        /// <summary>
        /// A public parameterless constructor is needed for XmlSerializer to build a serializer for
        /// this type.
        /// </summary>
        public SerializationAdapter()
        {
        }

        private SerializationAdapter(object adaptee)
        {
            _adaptee = adaptee;
        }

        public Type AdaptedType => _adaptee.GetType();

        public string AdaptedTypeName => _adaptee.GetType().Name;

        /// <summary>
        /// Replaces every occurrence of "SerializationAdapter" in the text, not only element names.
        /// It then drops the first line, the XML declaration that XmlSerializer writes, and rejoins
        /// the remaining lines.
        /// </summary>
        public string RenameElement(string input)
        {
            return string.Join(Environment.NewLine,
                input.Replace(GetType().Name, AdaptedTypeName).Split(new[] { Environment.NewLine }, StringSplitOptions.None).Skip(1)
                    .Select(x => x));
        }

        public static IEnumerable<SerializationAdapter> Adapt<T>(IEnumerable<T> collection)
        {
            return collection.Select(x => new SerializationAdapter(x));
        }

        #region Implementation of IXmlSerializable

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
        }

        public void WriteXml(XmlWriter writer)
        {
            // Fields are written alphabetically
            var writtenNames = new List<string>();

            // Sorting by name fixes the attribute order. writtenNames skips a name already
            // written, so no attribute is written twice, and null values become empty strings.
            foreach (PropertyInfo property in _adaptee.GetType().GetProperties().OrderBy(x => x.Name).ToList())
            {
                if (!writtenNames.Contains(property.Name))
                {
                    writtenNames.Add(property.Name);
                    writer.WriteAttributeString(property.Name,
                        (property.GetValue(_adaptee, null) ?? string.Empty).ToString());
                }
            }
        }
        #endregion
    }
}
