/*
 * Holds three 32-bit values for address, net mask and gateway, and raises a change notification on
 * each set. Clone copies the values, and the XML methods store them as decimal attributes on the
 * caller's current element.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using Melmevo.Utilities;

namespace Melmevo.VBox.Setup
{
    public class ManualInternetSettings : BasePropertyChanged, ICloneable, IXmlSerializable
    {
        private uint gateway;
        private uint ipAddress;
        private uint netMask;

        public uint Gateway
        {
            get
            {
                return gateway;
            }
            set
            {
                gateway = value;
                RaisePropertyChanged("Gateway");
            }
        }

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

        public uint NetMask
        {
            get
            {
                return netMask;
            }
            set
            {
                netMask = value;
                RaisePropertyChanged("NetMask");
            }
        }

        /// <summary>
        /// The copy goes through the public setters, so it is a separate instance.
        /// </summary>
        public object Clone()
        {
            ManualInternetSettings temp = new ManualInternetSettings();
            temp.IpAddress = IpAddress;
            temp.NetMask = NetMask;
            temp.Gateway = Gateway;
            return temp;
        }

        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// If an attribute is absent, GetAttribute returns null and uint.Parse throws, but any
        /// values already set before it keep their new values.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            reader.MoveToContent();
            IpAddress = uint.Parse(reader.GetAttribute("IpAddress"));
            NetMask = uint.Parse(reader.GetAttribute("NetMask"));
            Gateway = uint.Parse(reader.GetAttribute("Gateway"));
        }

        /// <summary>
        /// Only attributes are written, so the caller must already have opened the element.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            writer.WriteAttributeString("IpAddress", IpAddress.ToString());
            writer.WriteAttributeString("NetMask", NetMask.ToString());
            writer.WriteAttributeString("Gateway", Gateway.ToString());
        }
    }
}
