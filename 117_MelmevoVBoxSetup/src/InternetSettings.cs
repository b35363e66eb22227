/*
 * Holds a device's Wi-Fi and network settings and lays them out in the EEPROM byte image. The SSID
 * and phrase start at offset 68, followed by the IP address and port; the replacement character
 * sits at 280, the DHCP flag at 275, and optional manual IP, gateway and netmask start at 452. The
 * constructor loads everything from an EepromDefinition and creates manual settings only when the
 * EEPROM signature reaches a fixed threshold. Before the SSID and phrase are written, spaces are
 * swapped for a character absent from both, and that character is recorded in WifiOptChar. XML
 * carries the IP address, port, DHCP flag and manual settings but not the SSID or phrase.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Xml;
using GalaSoft.MvvmLight.Messaging;
using Melmevo.Comms.Serial;
using Melmevo.Core;
using Melmevo.Utilities;
using static Melmevo.VBox.Setup.Model;
using Melmevo.VBox.Setup.Properties;
using Melmevo.WPF.Utilities;

namespace Melmevo.VBox.Setup
{
	public class InternetSettings : GalviVan
	{
		private uint _ipAddress;

		private string _phrase;

		private uint _port;

		private string _ssid;

		private DhcpMode dhcpMode;

		private uint ipAddress;

		private string phrase;

		private uint port;

		private string ssid;

		private ManualInternetSettings manualSettings = null;

		private bool? wifiStatus = null;

		private string wifiVersion = string.Empty;

		public override int AddressLocation => 68;

		private ComPort ComPort
		{
			get;
			set;
		}

		public int DhcpAddressLocation => 275;

		public uint IpAddress
		{
			get
			{
				return ipAddress;
			}
			set
			{
				ipAddress = value;
				RaisePropertyChanged("IpAddress");
			}
		}

		public bool IsUsingDhcp
		{
			get
			{
				// Without manual settings the device is reported as using DHCP and the setter is
				// ignored, so ManualSettings must exist before IsUsingDhcp is assigned.
				return ManualSettings == null || dhcpMode == DhcpMode.On;
			}
			set
			{
				if (ManualSettings != null)
				{
					dhcpMode = (value ? DhcpMode.On : DhcpMode.Off);
					RaisePropertyChanged("IsUsingDhcp");
				}
			}
		}

		public ManualInternetSettings ManualSettings
		{
			get
			{
				return manualSettings;
			}
			private set
			{
				manualSettings = value;
				RaisePropertyChanged("ManualSettings");
			}
		}

		public int ManualSettingsAddressLocation => 452;

		public override int NumberLocation => 0;

		public string Phrase
		{
			get
			{
				return phrase;
			}
			set
			{
				phrase = MelmevoModule.CheckLengthOfString(value, 64);
				RaisePropertyChanged("Phrase");
			}
		}

		public uint Port
		{
			get
			{
				return port;
			}
			set
			{
				port = value;
				RaisePropertyChanged("Port");
			}
		}

		public string Ssid
		{
			get
			{
				return ssid;
			}
			set
			{
				ssid = MelmevoModule.CheckLengthOfString(value, 32);
				RaisePropertyChanged("Ssid");
			}
		}

		public override ushort StructureId => 0;

		public override int StructureIdLocation => 0;

		public ICommand UpgradeWifi
		{
			get;
			private set;
		}

		internal byte WifiOptChar
		{
			get;
			private set;
		}

		public int WifiOptCharLocation => 280;

		internal bool? WifiStatus
		{
			get
			{
				return wifiStatus;
			}
			set
			{
				wifiStatus = value;
				CommandHelper.RefreshCommands();
			}
		}

		public string WifiVersion
		{
			get
			{
				return wifiVersion;
			}
			private set
			{
				wifiVersion = value;
				RaisePropertyChangedOnUI("WifiVersion");
			}
		}

		internal InternetSettings(EepromDefinition eeprom, ComPort port)
		{
			ComPort = port;
			Ssid = eeprom.Ssid.Data;
			Phrase = eeprom.Phrase.Data;
			IpAddress = eeprom.Ip;
			Port = eeprom.Port;
			WifiOptChar = eeprom.WifiOptChar;
			uint signature = 0u;
			// Bytes are combined with the first byte most significant, so {1, 2} gives 0x0102, and
			// with more than four bytes the earliest ones shift out.
			for (int i = 0; i < eeprom.Signature.Length; i++)
			{
				signature <<= 8;
				signature |= eeprom.Signature[i];
			}
			if (signature >= 16777472)
			{
				ManualSettings = new ManualInternetSettings
				{
					IpAddress = eeprom.ManualIp,
					NetMask = eeprom.ManualNetMask,
					Gateway = eeprom.ManualGateway
				};
				IsUsingDhcp = (eeprom.DhcpMode == 1);
			}
			UpgradeWifi = new Melmevo.Core.Win.MelmevoCommand(ExecuteUpgradeWifi, CanUpgradeWifi);
		}

		private bool CanUpgradeWifi(object param)
		{
			return true;
		}

		private void CheckPhraseSsidForSpaces(List<byte> data, out List<byte> temp)
		{
			// This tracks whether any byte differs from '*' (42). If every byte is '*', spaces are
			// left alone and WifiOptChar keeps its value.
			bool hasNonAsteriskByte = false;
			byte[] ssidBytes = StructureFunctions.StringToByteArray(Ssid, 32u, false);
			byte[] phraseBytes = StructureFunctions.StringToByteArray(Phrase, 64u, false);
			temp = new List<byte>(ssidBytes.Length + phraseBytes.Length);
			foreach (byte ssidByte in ssidBytes)
			{
				temp.Add(ssidByte);
				if (ssidByte != 42)
				{
					hasNonAsteriskByte = true;
				}
			}
			foreach (byte phraseByte in phraseBytes)
			{
				temp.Add(phraseByte);
				if (phraseByte != 42)
				{
					hasNonAsteriskByte = true;
				}
			}
			if (!hasNonAsteriskByte)
			{
				return;
			}
			// The search starts at 'A' (65) and takes the first byte value that appears in neither
			// string; for example, if 'A' and 'B' are used, 'C' (67) is chosen. The search stops
			// past '~' (126).
			byte replacementChar = 65;
			while (temp.Contains(replacementChar))
			{
				replacementChar++;
				if (replacementChar > 126)
				{
					break;
				}
			}
			// Spaces (32) are replaced only when a character below 126 was found. Otherwise a
			// warning is sent on the Question token and the spaces stay in temp.
			if (replacementChar < 126)
			{
				if (temp.Contains(32))
				{
					for (int j = 0; j < temp.Count; j++)
					{
						if (temp[j] == 32)
						{
							temp[j] = replacementChar;
						}
					}
				}
				WifiOptChar = replacementChar;
				return;
			}
			MessageBoxMessage message = new MessageBoxMessage(delegate
			{
			})
			{
				Title = GalviVan_JapanResources.Warning,
				Text = GalviVan_JapanResources.SpaceReplaceCharacterError + Environment.NewLine + GalviVan_JapanResources.SpaceReplaceCharacterInformation,
				Buttons = MessageBoxButton.OKCancel
			};
			Messenger.Default.Send(message, "Question");
		}

		public override List<byte> AddAddressNumberAndIdData(List<byte> data, int index, ushort count)
		{
			return data;
		}

		public override List<byte> AddData(List<byte> data, ref int index)
		{
			int address = AddressLocation;
			// The SSID and phrase bytes are written from AddressLocation onward, followed by the
			// IP address and port. Each of those is four bytes, least significant first, so port
			// 80 becomes 80, 0, 0, 0.
			CheckPhraseSsidForSpaces(data, out List<byte> temp);
			foreach (byte item in temp)
			{
				data[address++] = item;
			}
			for (int i = 0; i <= 3; i++)
			{
				data[address++] = (byte)(IpAddress >> 8 * i);
			}
			for (int j = 0; j <= 3; j++)
			{
				data[address++] = (byte)(Port >> 8 * j);
			}
			data[WifiOptCharLocation] = WifiOptChar;
			// The DHCP flag goes to its fixed offset whether or not manual settings exist; without
			// them IsUsingDhcp is true, so 1 is written.
			data[DhcpAddressLocation] = (IsUsingDhcp ? ((byte)1) : ((byte)0));
			address = ManualSettingsAddressLocation;
			if (ManualSettings != null)
			{
				for (int k = 0; k <= 3; k++)
				{
					data[address++] = (byte)(ManualSettings.IpAddress >> 8 * k);
				}
				for (int l = 0; l <= 3; l++)
				{
					data[address++] = (byte)(ManualSettings.Gateway >> 8 * l);
				}
				for (int m = 0; m <= 3; m++)
				{
					data[address++] = (byte)(ManualSettings.NetMask >> 8 * m);
				}
			}
			else
			{
				// Without manual settings, the 12 bytes for IP, gateway and netmask are zeroed.
				for (int n = 0; n < 12; n++)
				{
					data[address++] = 0;
				}
			}
			return data;
		}

		public override void BeginEdit()
		{
			// Only the SSID, phrase, IP address and port are snapshotted, so CancelEdit does not
			// restore the DHCP mode or manual settings.
			if (!_IsEditing)
			{
				_IsEditing = true;
				_ssid = Ssid;
				_phrase = Phrase;
				_ipAddress = IpAddress;
				_port = Port;
			}
		}

		public override void CancelEdit()
		{
			if (_IsEditing)
			{
				Ssid = _ssid;
				Phrase = _phrase;
				IpAddress = _ipAddress;
				Port = _port;
				_IsEditing = false;
			}
		}

		public void CreateManualSettings(bool isUsingDhcp)
		{
			if (manualSettings == null)
			{
				// This sets the field directly, so no ManualSettings change notification is
				// raised; because the object now exists, the IsUsingDhcp assignment takes effect.
				manualSettings = new ManualInternetSettings();
				IsUsingDhcp = isUsingDhcp;
			}
		}

		public override void EndEdit()
		{
			if (_IsEditing)
			{
				_IsEditing = false;
			}
		}

		public List<byte> GetData()
		{
			List<byte> list = new List<byte>();
			// The list passed in is replaced by the SSID and phrase bytes, and the IP address and
			// port are then appended in the same order AddData writes them.
			CheckPhraseSsidForSpaces(list, out list);
			for (int i = 0; i <= 3; i++)
			{
				list.Add((byte)(IpAddress >> 8 * i));
			}
			for (int j = 0; j <= 3; j++)
			{
				list.Add((byte)(Port >> 8 * j));
			}
			return list;
		}

		public override int GetDataSize()
		{
			return 0;
		}

		public List<byte> GetDhcpMode()
		{
			return new List<byte>
			{
				IsUsingDhcp ? ((byte)1) : ((byte)0)
			};
		}

		public List<byte> GetManualData()
		{
			List<byte> list = new List<byte>();
			if (ManualSettings != null)
			{
				for (int i = 0; i <= 3; i++)
				{
					list.Add((byte)(ManualSettings.IpAddress >> 8 * i));
				}
				for (int j = 0; j <= 3; j++)
				{
					list.Add((byte)(ManualSettings.Gateway >> 8 * j));
				}
				for (int k = 0; k <= 3; k++)
				{
					list.Add((byte)(ManualSettings.NetMask >> 8 * k));
				}
			}
			return list;
		}

		public override void ReadXml(XmlReader reader)
		{
			reader.MoveToContent();
			IpAddress = uint.Parse(reader.GetAttribute("IpAddress"));
			Port = uint.Parse(reader.GetAttribute("Port"));
			// A missing or unparsable Dhcp attribute leaves the current mode, and a parsed value
			// is also ignored when no manual settings exist.
			string attribute = reader.GetAttribute("Dhcp");
			if (!string.IsNullOrEmpty(attribute))
			{
				bool result = default(bool);
				if (bool.TryParse(attribute, out result))
				{
					IsUsingDhcp = result;
				}
			}
			bool isEmptyElement = reader.IsEmptyElement;
			reader.ReadStartElement();
			if (!isEmptyElement)
			{
				do
				{
					// The loop scans forward until the closing InternetSettings tag. When this
					// object has no manual settings, a ManualSettings element is read into a new,
					// discarded instance so the reader still moves past it.
					if (reader.NodeType == XmlNodeType.Element && reader.LocalName == "ManualSettings")
					{
						if (ManualSettings != null)
						{
							ManualSettings.ReadXml(reader);
						}
						else
						{
							new ManualInternetSettings().ReadXml(reader);
						}
					}
					if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "InternetSettings")
					{
						break;
					}
				}
				while (reader.Read());
				reader.ReadEndElement();
			}
		}

		public override int RequiredStructureSize()
		{
			return 0;
		}

		public override void WriteXml(XmlWriter writer)
		{
			writer.WriteStartElement("InternetSettings");
			writer.WriteAttributeString("IpAddress", IpAddress.ToString());
			writer.WriteAttributeString("Port", Port.ToString());
			writer.WriteAttributeString("Dhcp", IsUsingDhcp.ToString());
			if (ManualSettings != null)
			{
				writer.WriteStartElement("ManualSettings");
				ManualSettings.WriteXml(writer);
				writer.WriteEndElement();
			}
			writer.WriteEndElement();
		}

		internal void GetWifiVersion()
		{
			string value;
			value = (ComPort.WiFiVersion_StandardProtocol(GalviVan_JapanResources.RequestingWiFiVersion, out string version) ? version : GalviVan_JapanResources.UnableToReadWiFiVersion);
			WifiVersion = value;
		}

		internal void UpdateWiFi()
		{
			if (ComPort.WiFiUpgrade_StandardProtocol(GalviVan_JapanResources.UpdatingWiFi))
			{
				// On success a WifiVersionRequest change is raised on the UI thread and a sliding
				// success message is sent; on failure only the failure message is sent.
				RaisePropertyChangedOnUI("WifiVersionRequest");
				Messenger.Default.Send(new InformationMessage(GalviVan_JapanResources.WiFiUpdateOk, GalviVan_JapanResources.Information), "SlidingInformationMessage");
			}
			else
			{
				Messenger.Default.Send(new InformationMessage(GalviVan_JapanResources.WiFiUpdateFail, GalviVan_JapanResources.Information), "SlidingInformationMessage");
			}
		}

		private void ExecuteUpgradeWifi(object param)
		{
			// Executing the command only raises WifiUpdateRequest on the UI thread and does not
			// call UpdateWiFi itself.
			RaisePropertyChangedOnUI("WifiUpdateRequest");
		}
	}
}
