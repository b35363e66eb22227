using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

namespace Melmevo.SessionManager
{
    public partial class VehiclePoint
    {
        /// <summary>
        /// The points of one vehicle outline element: each VehiclePoint child with its X, Y and
        /// (when "true") radius-of-turn flag, numbered from 1 in document order.
        /// </summary>
        public static List<VehiclePoint> ParseFromXmlChildNodes(XmlNodeList nodes)
        {
            var points = new List<VehiclePoint>();
            if (nodes == null)
            {
                return points;
            }
            foreach (XmlNode node in nodes)
            {
                if (node.NodeType != XmlNodeType.Element || node.Name != "VehiclePoint")
                {
                    continue;
                }
                double x = 0, y = 0;
                bool radiusOfTurn = false;
                foreach (XmlAttribute att in node.Attributes)
                {
                    if (att.Name == "X")
                    {
                        x = Convert.ToDouble(att.Value, CultureInfo.InvariantCulture);
                    }
                    else if (att.Name == "Y")
                    {
                        y = Convert.ToDouble(att.Value, CultureInfo.InvariantCulture);
                    }
                    else if (att.Name == "ROT")
                    {
                        bool.TryParse(att.Value, out radiusOfTurn);
                    }
                }
                points.Add(new VehiclePoint(points.Count + 1, x, y) { RadiusOfTurn = radiusOfTurn });
            }
            return points;
        }
    }
}
