/*
 * Describes a broadcast request that wraps one CAN signal. It exposes the signal's scale and
 * offset rounded to 7 decimal places and keeps the signal's name in step with the request name.
 * Serialization writes a RequestName attribute and then hands off to the signal's own XML, and a
 * clone gets the name plus a cloned signal.
 */
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Melmevo.Core;
using Melmevo.DataSource;

namespace Melmevo.VBox.Setup
{
	public class BroadcastRequestDefinition : RequestDefinition, IXmlSerializable
	{
		private CanSignal canSignal;

		public BroadcastRequestDefinition()
		{
		}

		public CanSignal CanSignal
		{
			get
			{
				// The signal is created on first access, so the getter never returns null and the
				// Scale, Offset, Name and XML code can use it directly.
				if (canSignal == null)
				{
					canSignal = new CanSignal();
				}
				return canSignal;
			}
			set
			{
				canSignal = value;
				RaisePropertyChanged("CanSignal");
			}
		}

		public double Scale
		{
			get
			{
				return Maths.Round(CanSignal.Scale, 7);
			}
			set
			{
				CanSignal.Scale = Maths.Round(value, 7);
				RaisePropertyChanged("Scale");
			}
		}

		public double Offset
		{
			get
			{
				return Maths.Round(CanSignal.Offset, 7);
			}
			set
			{
				CanSignal.Offset = Maths.Round(value, 7);
				RaisePropertyChanged("Offset");
			}
		}

		public override string Name
		{
			get
			{
				return base.Name;
			}
			set
			{
				CanSignal.Name = value;
				base.Name = value;
			}
		}

		public override object Clone()
		{
			BroadcastRequestDefinition result = new BroadcastRequestDefinition();
			result.Name = Name;
			if (CanSignal != null)
			{
				result.CanSignal = (CanSignal)CanSignal.Clone();
			}
			return result;
		}

		public XmlSchema GetSchema()
		{
			return null;
		}

		public void ReadXml(XmlReader reader)
		{
			reader.MoveToContent();
			Name = (reader.GetAttribute("RequestName") ?? string.Empty);
			CanSignal.ReadXml(reader);
			// CanSignal.ReadXml may leave the name null, and in that case the request name read
			// above fills it.
			if (CanSignal.Name == null)
			{
				CanSignal.Name = Name;
			}
		}

		public void WriteXml(XmlWriter writer)
		{
			writer.WriteAttributeString("RequestName", Name);
			CanSignal.WriteXml(writer);
		}
	}
}
