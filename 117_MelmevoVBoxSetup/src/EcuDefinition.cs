/*
 * Holds one ECU's CAN settings: a name of at most 7 characters, transmit and receive IDs bounded
 * by 11-bit or 29-bit addressing, and three OBD requests for starting, keeping alive and closing a
 * session. Reading XML only records the request names. SetObdRequest attaches the request objects
 * later from a list, either by name or, on an unconfigured call, by the Initial* indices. Writing
 * XML stores the attached requests' names, so a read followed by SetObdRequest restores the links.
 */
using System;
using System.Collections.ObjectModel;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Melmevo.Core;
using Melmevo.Utilities;

namespace Melmevo.VBox.Setup
{
	public class EcuDefinition : BasePropertyChanged, ICloneable, IXmlSerializable
	{
		private string name;

		private uint txId;

		private uint rxId;

		private bool is29Bit = true;

		private ObdRequestDefinition obdWakeupRequest;

		private ObdRequestDefinition obdCloseSessionRequest;

		private ObdRequestDefinition obdKeepAliveRequest;

		/// <summary>
		/// -1 marks an index as not supplied, and SetObdRequest only uses values from 0 up to the
		/// list count minus 2.
		/// </summary>
		private short initialObdWakeupRequest = -1;

		private short initialObdCloseSessionRequest = -1;

		private short initialObdKeepAliveRequest = -1;

		/// <summary>
		/// These hold the request names read from XML until SetObdRequest can match them to request
		/// objects.
		/// </summary>
		private string _obdWakeupRequest;

		private string _obdCloseSessionRequest;

		private string _obdKeepAliveRequest;

		public string Name
		{
			get
			{
				return name;
			}
			set
			{
				name = MelmevoModule.CheckLengthOfString(value, 7);
				RaisePropertyChanged("Name");
			}
		}

		public uint TxId
		{
			get
			{
				return txId;
			}
			set
			{
				value = (uint)MelmevoModule.CheckValueInRange(0.0, _maximumId, value);
				txId = value;
				RaisePropertyChanged("TxId");
			}
		}

		public uint RxId
		{
			get
			{
				return rxId;
			}
			set
			{
				value = (uint)MelmevoModule.CheckValueInRange(0.0, _maximumId, value);
				rxId = value;
				RaisePropertyChanged("RxId");
			}
		}

		public bool Is29Bit
		{
			get
			{
				return is29Bit;
			}
			set
			{
				is29Bit = value;
				RaisePropertyChanged("Is29Bit");
				// Changing the addressing mode re-checks both IDs against the new maximum; for
				// example, switching to 11-bit with TxId 4000 passes 4000 through
				// CheckValueInRange with 2047.
				TxId = (uint)MelmevoModule.CheckValueInRange(0.0, _maximumId, TxId);
				RxId = (uint)MelmevoModule.CheckValueInRange(0.0, _maximumId, RxId);
			}
		}

		/// <summary>
		/// The maximum is 2^29-1 for extended IDs and 2^11-1 for standard IDs.
		/// </summary>
		private uint _maximumId => Is29Bit ? 536870911u : 2047u;

		private bool IsConfigured
		{
			get;
			set;
		}

		public ObdRequestDefinition ObdWakeupRequest
		{
			get
			{
				return obdWakeupRequest;
			}
			set
			{
				obdWakeupRequest = value;
				RaisePropertyChanged("ObdWakeupRequest");
			}
		}

		public ObdRequestDefinition ObdCloseSessionRequest
		{
			get
			{
				return obdCloseSessionRequest;
			}
			set
			{
				obdCloseSessionRequest = value;
				RaisePropertyChanged("ObdCloseSessionRequest");
			}
		}

		public ObdRequestDefinition ObdKeepAliveRequest
		{
			get
			{
				return obdKeepAliveRequest;
			}
			set
			{
				obdKeepAliveRequest = value;
				RaisePropertyChanged("ObdKeepAliveRequest");
			}
		}

		public short InitialObdWakeupRequest
		{
			private get
			{
				return initialObdWakeupRequest;
			}
			set
			{
				// ANDing with -32769 clears bit 15, so the stored short is never negative: 5 stays
				// 5, while -1 becomes 32767.
				initialObdWakeupRequest = (short)(value & -32769);
			}
		}

		public short InitialObdKeepAliveRequest
		{
			private get
			{
				return initialObdKeepAliveRequest;
			}
			set
			{
				initialObdKeepAliveRequest = (short)(value & -32769);
			}
		}

		public short InitialObdCloseSessionRequest
		{
			private get
			{
				return initialObdCloseSessionRequest;
			}
			set
			{
				initialObdCloseSessionRequest = (short)(value & -32769);
			}
		}

		internal EcuDefinition()
		{
			IsConfigured = false;
		}

		/// <summary>
		/// The OBD requests are shared by reference, not cloned. The Initial* indices, pending
		/// names and IsConfigured are not copied. Is29Bit is set after the IDs, so the IDs are
		/// re-checked against the copied mode.
		/// </summary>
		public object Clone()
		{
			EcuDefinition result = new EcuDefinition();
			result.Name = Name;
			result.TxId = TxId;
			result.RxId = RxId;
			result.Is29Bit = Is29Bit;
			result.ObdWakeupRequest = obdWakeupRequest;
			result.ObdKeepAliveRequest = obdKeepAliveRequest;
			result.ObdCloseSessionRequest = obdCloseSessionRequest;
			return result;
		}

		public XmlSchema GetSchema()
		{
			return null;
		}

		public void ReadXml(XmlReader reader)
		{
			ReadXml(reader, new Version(1, 0, 1));
		}

		public void ReadXml(XmlReader reader, Version version)
		{
			reader.MoveToContent();
			Name = (reader.GetAttribute("Name") ?? string.Empty);
			// uint.Parse and bool.Parse throw when an attribute is missing or malformed. The IDs
			// are set before Is29Bit, so they are first checked against the default 29-bit range
			// and then again when Is29Bit is assigned.
			TxId = uint.Parse(reader.GetAttribute("TxId"));
			RxId = uint.Parse(reader.GetAttribute("RxId"));
			Is29Bit = bool.Parse(reader.GetAttribute("IsExtended"));
			string attribute = reader.GetAttribute("ObdStartSessionRequest");
			_obdWakeupRequest = (string.IsNullOrEmpty(attribute) ? string.Empty : attribute);
			attribute = reader.GetAttribute("ObdKeepAliveRequest");
			_obdKeepAliveRequest = (string.IsNullOrEmpty(attribute) ? string.Empty : attribute);
			attribute = reader.GetAttribute("ObdCloseSessionRequest");
			_obdCloseSessionRequest = (string.IsNullOrEmpty(attribute) ? string.Empty : attribute);
			bool isEmptyElement = reader.IsEmptyElement;
			reader.ReadStartElement();
			if (!isEmptyElement)
			{
				// Files older than 1.2, including the 1.0.1 default used by the one-argument
				// overload, carry two child elements that are read and discarded to reach the end
				// tag.
				if (version.CompareTo(new Version(1, 2)) == -1)
				{
					reader.ReadElementString();
					reader.ReadElementString();
				}
				reader.ReadEndElement();
			}
		}

		public void WriteXml(XmlWriter writer)
		{
			writer.WriteAttributeString("Name", Name);
			writer.WriteAttributeString("TxId", TxId.ToString());
			writer.WriteAttributeString("RxId", RxId.ToString());
			writer.WriteAttributeString("IsExtended", Is29Bit.ToString());
			writer.WriteAttributeString("ObdStartSessionRequest", (obdWakeupRequest != null && !string.IsNullOrEmpty(ObdWakeupRequest.Name)) ? obdWakeupRequest.Name : string.Empty);
			writer.WriteAttributeString("ObdKeepAliveRequest", (ObdKeepAliveRequest != null && !string.IsNullOrEmpty(ObdKeepAliveRequest.Name)) ? ObdKeepAliveRequest.Name : string.Empty);
			writer.WriteAttributeString("ObdCloseSessionRequest", (ObdCloseSessionRequest != null && !string.IsNullOrEmpty(ObdCloseSessionRequest.Name)) ? ObdCloseSessionRequest.Name : string.Empty);
		}

		internal void SetObdRequest(ObservableCollection<ObdRequestDefinition> obdRequestList, bool setIsConfigured = false)
		{
			// In name matching, each stored name is compared with every request, so a later
			// request with the same name replaces an earlier match, and a name with no match
			// leaves that request unchanged.
			if (IsConfigured || setIsConfigured)
			{
				IsConfigured = true;
				foreach (ObdRequestDefinition obdRequest in obdRequestList)
				{
					if (string.Equals(obdRequest.Name, _obdWakeupRequest))
					{
						ObdWakeupRequest = obdRequest;
					}
					if (string.Equals(obdRequest.Name, _obdKeepAliveRequest))
					{
						ObdKeepAliveRequest = obdRequest;
					}
					if (string.Equals(obdRequest.Name, _obdCloseSessionRequest))
					{
						ObdCloseSessionRequest = obdRequest;
					}
				}
				return;
			}
			// This index path is taken only when IsConfigured and setIsConfigured are both false,
			// and afterwards IsConfigured stays true. Index i selects list[i + 1]; for example,
			// with 5 requests index 3 picks list[4] while index 4 is skipped. The names read from
			// XML are not used here.
			IsConfigured = true;
			if (InitialObdWakeupRequest >= 0 && InitialObdWakeupRequest < obdRequestList.Count - 1)
			{
				ObdWakeupRequest = obdRequestList[InitialObdWakeupRequest + 1];
			}
			if (InitialObdKeepAliveRequest >= 0 && InitialObdKeepAliveRequest < obdRequestList.Count - 1)
			{
				ObdKeepAliveRequest = obdRequestList[InitialObdKeepAliveRequest + 1];
			}
			if (InitialObdCloseSessionRequest >= 0 && InitialObdCloseSessionRequest < obdRequestList.Count - 1)
			{
				ObdCloseSessionRequest = obdRequestList[InitialObdCloseSessionRequest + 1];
			}
		}
	}
}
