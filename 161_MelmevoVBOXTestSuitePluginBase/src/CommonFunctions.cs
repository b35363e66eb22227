/*
 * Shared helpers that plugins reach through one lazily created instance. It writes and reads
 * vehicle outline points as XML, merges and intersects channel lists drawn from several sessions,
 * maps unit data types to unit kinds, and copies or saves images through the clipboard or a save
 * dialog. It also converts, rounds and formats values between base units and the units the user
 * chose. The conversion overloads chain from ChannelInfo to MelmevoChannel to ParameterUnitType,
 * and the last step reads UnitsCache and FormatOptions. Writing and reading the vehicle XML share
 * the same name constants. The reader falls back to a flat VehiclePoint layout when no
 * VehicleDimension element exists.
 */
using Melmevo.Core;
using Melmevo.SessionManager;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Xml;
using System.IO;
using System.Runtime.Serialization;
using Melmevo.FileRoutines;
using Melmevo.DataSource;
using Melmevo.WPF.Controls;
using Melmevo.Core.Win;
using Microsoft.Win32;
using Melmevo.WPF.Utilities;
using DataSource = Melmevo.DataSource;
using static System.Convert;
using System.Linq.Expressions;
using System.Windows.Controls;
using static Melmevo.Core.Win.Helper;

namespace Melmevo.VBOXTestSuite.PluginBase
{
    /// <summary>
    /// This class contains functions that are common to more than one
    /// plugin. It is a singleton class.
    /// </summary>
    public partial class CommonFunctions
    {
        #region "Constructor"

        /// <summary>
        /// Backing field for Instance. It stays null until the property is first read.
        /// </summary>
        private static CommonFunctions instance = null;
        /// <summary>
        /// Decimal count that the ConvertToUserUnit overloads pass to Math.Round when noRound is
        /// set. Fifteen is the largest digit count Math.Round(double, int) accepts, so values keep
        /// nearly all of their precision.
        /// </summary>
        private const int DefaultRoundingDecimalPlacefForNoRoundingRequired = 15;
        /// <summary>
        /// Element and attribute names shared by WriteVehiclePointsToXML, GetVehiclePointsFromXML
        /// and GetVehiclePointsFromXMLOldWay. Changing one changes both what is written and what
        /// can be read back.
        /// </summary>
        private const string VehicleDimensionsNodeName = "VehicleDimensions";
        private const string VehicleDimensionNodeName = "VehicleDimension";
        private const string VehiclePointNodeName = "VehiclePoint";
        private const string VehiclePointXAttributeName = "X";
        private const string VehiclePointYAttributeName = "Y";
        private const string VehicleTypeAttributeName = "VehicleType";
        private const string VehicleColorAttributeName = "VehicleColor";
        private const string TraceStyleAttributeName = "TraceStyle";
        private const string TraceThicknessAttributeName = "TraceThickness";
        private const string VehiclePointROTAttributeName = "ROT";
        private const string MainVehicleType = "main";


        /// <summary>
        /// Private constructor to ensure that it is not possible to create and instance of the class
        /// except using the Instance property of the class
        /// </summary>
        private CommonFunctions()
        { }

        /// <summary>
        /// Gets the instance of the class.If the instance is null, this method creates and returns a new
        /// instance of the class.
        /// </summary>
        /// <returns>Instance of the Common Functions</returns>
        public static CommonFunctions Instance
        {
            get
            {
                // The instance is created on first access. Every later call returns that same
                // object.
                if (instance == null)
                {
                    instance = new CommonFunctions();
                }
                return instance;
            }
        }

        #endregion "Constructor"

        /// <summary>
        /// Makes a deep copy by writing obj to memory with a DataContractSerializer and reading it
        /// back. Only members the data contract serializes are carried over, so other fields come
        /// back at their deserialized defaults. T must be serializable by that serializer.
        /// </summary>
        public T CloneByDataMember<T>(T obj) where T : class
        {
            // The serializer is built for the static type T, not for obj's runtime type.
            DataContractSerializer dcs = new DataContractSerializer(typeof(T));
            using (MemoryStream stream = new MemoryStream())
            {
                dcs.WriteObject(stream, obj);
                // The stream must be rewound after writing. Otherwise ReadObject would start at
                // the end and find no data.
                stream.Position = 0;
                return (T)dcs.ReadObject(stream);
            }
        }

        /// <summary>
        /// This Method write VehiclePoints to XML in following format:
        /// <VehicleDimensions>
        ///    <VehicleDimension VehicleType="main">
        ///        <VehiclePoint X="0.000" Y="2.5" />
        ///        <VehiclePoint X="0.000" Y="-2.5" />
        ///        <VehiclePoint X="1.6" Y="-2.5" />
        ///        <VehiclePoint X="1.6" Y="2.5" />
        ///    </VehicleDimension>
        ///    <VehicleDimension VehicleType="main">
        ///        <VehiclePoint X="0.000" Y="2.5" />
        ///        <VehiclePoint X="0.000" Y="-2.5" />
        ///        <VehiclePoint X="1.6" Y="-2.5" />
        ///        <VehiclePoint X="1.6" Y="2.5" />
        ///    </VehicleDimension>
        ///</ VehicleDimensions >
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="mainVehiclePoints"></param>
        /// <param name="otherVehicles"></param>
        public void WriteVehiclePointsToXML(XmlWriter writer,
            List<VehiclePoint> mainVehiclePoints, Dictionary<string, (List<VehiclePoint> points,
            System.Windows.Media.Color? color, PositionTraceStyle? style, int thickness)> otherVehicles)
        {
            // The writer must be at a point where an element may start. This method closes only
            // the elements it opens, and the caller owns the writer.
            writer.WriteStartElement(VehicleDimensionsNodeName);
            // The main vehicle is written first, with VehicleType "main". It is skipped when its
            // list is null or empty, so the output then holds only other vehicles, or an empty
            // VehicleDimensions element.
            if (mainVehiclePoints?.Count > 0)
            {
                writer.WriteStartElement(VehicleDimensionNodeName);
                writer.WriteAttributeString(VehicleTypeAttributeName, MainVehicleType);
                foreach (var item in mainVehiclePoints)
                {
                    writer.WriteStartElement(VehiclePointNodeName);
                    // Coordinates are written with three decimals, so 1.6 becomes "1.600" and 2.5
                    // becomes "2.500".
                    writer.WriteAttributeString(VehiclePointXAttributeName, item.X.ToString("0.000"));
                    writer.WriteAttributeString(VehiclePointYAttributeName, item.Y.ToString("0.000"));
                    // ROT is written only when true. Readers treat a missing ROT as false.
                    if (item.RadiusOfTurn)
                    {
                        writer.WriteAttributeString(VehiclePointROTAttributeName, "true");
                    }
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }
            // Each dictionary key becomes the VehicleType attribute of its own VehicleDimension
            // element. That is how GetVehiclePointsFromXML tells other vehicles apart from the
            // main one.
            if (otherVehicles?.Count > 0)
            {
                foreach (var vehicle in otherVehicles.Keys)
                {
                    var value = otherVehicles[vehicle];
                    writer.WriteStartElement(VehicleDimensionNodeName);
                    writer.WriteAttributeString(VehicleTypeAttributeName, vehicle);

                    // Color and trace style are optional attributes, written only when set. The
                    // reader leaves color null when it is absent and stores
                    // PositionTraceStyle.None for a missing style.
                    if (value.color != null)
                    {
                        writer.WriteAttributeString(VehicleColorAttributeName, value.color.Value.ToHex());
                    }
                    if (value.style != null)
                    {
                        writer.WriteAttributeString(TraceStyleAttributeName, value.style.Value.ToString());
                    }
                    // Thickness is written only above 1 because the reader defaults a missing
                    // thickness to 1. A thickness of 1 or less therefore reads back as 1.
                    if (value.thickness > 1)
                    {
                        writer.WriteAttributeString(TraceThicknessAttributeName, value.thickness.ToString());
                    }
                    // A vehicle with no points still gets its VehicleDimension element, so its
                    // colour, style and thickness survive a round trip.
                    if (value.points?.Count > 0)
                    {
                        foreach (var point in value.points)
                        {
                            writer.WriteStartElement(VehiclePointNodeName);
                            writer.WriteAttributeString(VehiclePointXAttributeName, point.X.ToString("0.000"));
                            writer.WriteAttributeString(VehiclePointYAttributeName, point.Y.ToString("0.000"));
                            if (point.RadiusOfTurn)
                            {
                                writer.WriteAttributeString(VehiclePointROTAttributeName, "true");
                            }
                            writer.WriteEndElement();
                        }
                    }
                    writer.WriteEndElement();
                }
            }
            // Closes VehicleDimensions, which the first statement of this method opened.
            writer.WriteEndElement();
        }

        /// <summary>
        /// This Function reads the Xml in given format:
        ///<VehicleDimensions>
        ///    <VehicleDimension VehicleType="main">
        ///        <VehiclePoint X="0.000" Y="2.5" />
        ///        <VehiclePoint X="0.000" Y="-2.5" />
        ///        <VehiclePoint X="1.6" Y="-2.5" />
        ///        <VehiclePoint X="1.6" Y="2.5" />
        ///    </VehicleDimension>
        ///    <VehicleDimension VehicleType="main">
        ///        <VehiclePoint X="0.000" Y="2.5" />
        ///        <VehiclePoint X="0.000" Y="-2.5" />
        ///        <VehiclePoint X="1.6" Y="-2.5" />
        ///        <VehiclePoint X="1.6" Y="2.5" />
        ///    </VehicleDimension>
        ///</ VehicleDimensions >
        ///the method will return only main vehicle points and fill out value for other vehicle
        ///in otehrVehicles Dictionary with Vehicle's points and name of the vehicle
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="otherVehicles"></param>
        /// <returns>VehiclePoint of the main vehicle</returns>
        public List<VehiclePoint> GetVehiclePointsFromXML(XmlDocument doc,
            out Dictionary<string, (List<VehiclePoint> points, global::System.Drawing.Color? color, PositionTraceStyle? style, int thickness)> otherVehicles)
        {
            // Stays null unless a main VehicleDimension element is found. A document holding only
            // other vehicles returns null rather than an empty list.
            List<VehiclePoint> vehiclePoints = null;
            otherVehicles = new Dictionary<string, (List<VehiclePoint> points, System.Drawing.Color? color, PositionTraceStyle? style, int thickness)>();
            // GetElementsByTagName searches the whole document, so VehicleDimension elements are
            // found at any depth.
            var nodes = doc.GetElementsByTagName(VehicleDimensionNodeName);
            // Documents without any VehicleDimension element are read in the older flat layout. In
            // that case otherVehicles stays empty.
            if (nodes == null || nodes.Count == 0)
            {
                return GetVehiclePointsFromXMLOldWay(doc);
            }
            for (int i = 0; i < nodes.Count; i++)
            {
                var node = nodes[i];
                // Attributes are matched by exact name. A VehicleDimension without VehicleType is
                // treated as the main vehicle.
                string vehicleType = node.Attributes.Cast<XmlAttribute>().FirstOrDefault(c => c.Name == VehicleTypeAttributeName)?.Value ?? MainVehicleType;
                var vehicleColor = node.Attributes.Cast<XmlAttribute>().FirstOrDefault(c => c.Name == VehicleColorAttributeName)?.Value;
                var traceStyleString = node.Attributes.Cast<XmlAttribute>().FirstOrDefault(c => c.Name == TraceStyleAttributeName)?.Value;
                var traceThicknessString = node.Attributes.Cast<XmlAttribute>().FirstOrDefault(c => c.Name == TraceThicknessAttributeName)?.Value;
                // The child VehiclePoint elements are turned into points by VehiclePoint's own
                // parser. The per-point attributes are not read here.
                var points = VehiclePoint.ParseFromXmlChildNodes(node.ChildNodes);
                PositionTraceStyle? traceStyle = null;
                // An unknown or missing trace style leaves traceStyle null. It becomes
                // PositionTraceStyle.None when the entry is stored.
                if (!string.IsNullOrEmpty(traceStyleString) && Enum.TryParse(traceStyleString, out PositionTraceStyle _trace))
                {
                    traceStyle = _trace;
                }
                int traceThickness = 1;
                // Missing or non-integer thickness text keeps the default of 1. This mirrors the
                // writer, which omits thickness 1.
                if (!string.IsNullOrEmpty(traceThicknessString) && int.TryParse(traceThicknessString, out var _thickness))
                {
                    traceThickness = _thickness;
                }
                // The colour string goes through GetColourFromHex. Text the converter cannot parse
                // makes it throw, and that aborts the whole read.
                System.Drawing.Color? color = string.IsNullOrEmpty(vehicleColor) ? (System.Drawing.Color?)null : Instance.GetColourFromHex(vehicleColor);
                if (vehicleType == MainVehicleType)
                {
                    // If several main elements exist, each one overwrites the last, so the final
                    // main element in document order wins.
                    vehiclePoints = points;
                }
                else
                {
                    // Dictionary.Add throws on a repeated VehicleType, so two non-main elements
                    // with the same name make the read fail.
                    otherVehicles.Add(vehicleType, (points, color, traceStyle ?? PositionTraceStyle.None, traceThickness));
                }
            }
            return vehiclePoints;
        }


        /// <summary>
        /// Reads the flat layout, where VehiclePoint elements carry their own attributes and are
        /// not grouped under VehicleDimension. Only main-vehicle points are returned.
        /// </summary>
        public List<VehiclePoint> GetVehiclePointsFromXMLOldWay(XmlDocument doc)
        {
            List<VehiclePoint> vehiclePoints = new List<VehiclePoint>();
            // Every VehiclePoint in the document is visited, whatever its parent element.
            XmlNodeList nodes = doc.GetElementsByTagName(VehiclePointNodeName);
            for (int i = 0; i < nodes.Count; i++)
            {
                var attributes = nodes[i].Attributes;

                // A point with no X or Y attribute keeps 0 for that coordinate. A point with no
                // VehicleType counts as main.
                double x = 0;
                double y = 0;
                bool radiusOfTurn = false;
                string vehicleType = MainVehicleType;
                // Attributes are scanned by exact name, and any attribute not listed below is
                // ignored.
                foreach (XmlAttribute att in attributes)
                {
                    if (att.Name == VehicleTypeAttributeName)
                    {
                        vehicleType = att.Value;
                    }
                    if (att.Name == VehiclePointXAttributeName)
                    {
                        // Parsed with the invariant culture, so "1.6" means one point six whatever
                        // the machine's locale. Text that is not a number throws FormatException.
                        x = Convert.ToDouble(att.Value, System.Globalization.CultureInfo.InvariantCulture);
                    }
                    if (att.Name == VehiclePointYAttributeName)
                    {
                        y = Convert.ToDouble(att.Value, System.Globalization.CultureInfo.InvariantCulture);
                    }
                    if (att.Name == VehiclePointROTAttributeName)
                    {
                        // TryParse leaves radiusOfTurn false when the text is not "true" or
                        // "false" in any letter case.
                        bool.TryParse(att.Value, out radiusOfTurn);
                    }
                }
                if (vehicleType == MainVehicleType)
                {
                    // The first constructor argument counts up 1, 2, 3 in the order the main
                    // points are kept. Skipped non-main points do not use up a number.
                    vehiclePoints.Add(new VehiclePoint(vehiclePoints.Count + 1, x, y) { RadiusOfTurn = radiusOfTurn });
                }
            }
            return vehiclePoints;
        }

        #region IEnumerable<VBOXChannel> b

        /// <summary>
        /// Compares the two channels for similarity, channels are considered to be equal in two specific cases.
        /// 1. If both the channels are KF Status channels.
        /// 2. Channels which have the same standard channel and name, returns true if name is equal, false if not.
        /// Internally uses string.Compare() to compare the 2 strings.
        /// </summary>
        /// <param name="channel1">Channel to be compared</param>
        /// <param name="channel2">Channel to be compared</param>
        /// <param name="schnl1">Session Info to be compared</param>
        /// <param name="schnl2">Session Info to be compared</param>
        /// <param name="session1"></param>
        /// <param name="session2"></param>
        /// <returns></returns>
        private bool CompareChannels(SessionBase session1, SessionChannelInfo schnl1, MelmevoChannel channel1,
            SessionBase session2, SessionChannelInfo schnl2, MelmevoChannel channel2)
        {
            // Two VbbSession items are compared only by the channels' own Equals. The Kalman
            // filter and standard-channel rules below are not used for that pair.
            if (session1 is VbbSession && session2 is VbbSession)
            {
                return channel1.Equals(channel2);
            }
            else if (schnl1.IsKalmanFilterStatusChannel && schnl2.IsKalmanFilterStatusChannel)
            {
                // Any two Kalman filter status channels count as the same channel, whatever their
                // names or standard channels.
                return true;
            }
            else if (channel1.StandardChannel == channel2.StandardChannel)
            {
                // Both standard channel values must match before names are compared. A match on
                // StandardChannel alone returns false.
                if (channel1.StandardChannel2 == channel2.StandardChannel2)
                {
                    // The comparison ignores case and treats a null name as empty. "Speed" and
                    // "SPEED" match, and two null names match too.
                    return (string.Compare(channel1.Name ?? "", channel2.Name ?? "", true) == 0);
                }
            }
            return false;
        }

        /// <summary>
        /// Unions the two IEremerable MelmevoChannels.
        /// </summary>
        /// <param name="collectionA">Source list1</param>
        /// <param name="collectionB">Source list2</param>
        /// <returns>Union of the list</returns>
        public IEnumerable<(SessionBase session, SessionChannelInfo info, MelmevoChannel channel)> Union(IEnumerable<(SessionBase session, SessionChannelInfo info, MelmevoChannel channel)> collectionA,
            IEnumerable<(SessionBase session, SessionChannelInfo info, MelmevoChannel channel)> collectionB)
        {
            // Collects every item already yielded from the first loop. The second loop uses this
            // list to drop collection A items that CompareChannels finds equal to one of them, so
            // no channel comes out twice.
            List<(SessionBase session, SessionChannelInfo info, MelmevoChannel channel)> itemsToIgnoreInCollA =
                new List<(SessionBase session, SessionChannelInfo info, MelmevoChannel channel)>();

            // The result is produced lazily. Nothing runs until the caller enumerates it, and
            // collectionA is enumerated again for each item of collectionB and once more at the
            // end.
            foreach (var itemB in collectionB)
            {
                // FirstOrDefault on a value tuple returns a default tuple when nothing matches, so
                // a missing match shows up as a null channel, not a null item.
                var itemA = collectionA.FirstOrDefault(c => CompareChannels(c.session, c.info, c.channel,
                    itemB.session, itemB.info, itemB.channel));

                // When a match exists, the branches below choose which copy to yield. A non-KF
                // match that does not meet the VBB condition yields nothing here, so collection
                // A's copy comes out in the final loop.
                if (itemA.channel != null)
                {
                    // Add the VBB channel when Standard CHannel and standard channel 2 are same
                    // KF Status channels should be added only in the following condition. 
                    if (itemA.info.IsKalmanFilterStatusChannel)
                    {
                        // With A's status channel from a non-VBB session and B's from a
                        // VbbSession, A's item is yielded and B's is dropped. Every other KF
                        // pairing yields B's item.
                        if (!(itemA.session is VbbSession) && itemB.session is VbbSession)
                        {
                            itemsToIgnoreInCollA.Add(itemA);
                            yield return itemA;
                        }
                        else
                        {
                            itemsToIgnoreInCollA.Add(itemB);
                            yield return itemB;
                        }
                    }
                    else
                    {
                        // A VbbSession item from B replaces a matching item from a non-VBB session
                        // in A. For example, a PC speed channel in A and a VBB speed channel in B
                        // yield only the VBB one.
                        if (!(itemA.session is VbbSession) && itemB.session is VbbSession)
                        {
                            itemsToIgnoreInCollA.Add(itemB);
                            yield return itemB;
                        }
                    }
                }
                // Return the channels from CollB which are not in CollA.
                else
                {
                    // Recorded so that any A item CompareChannels finds equal to it is filtered
                    // out later.
                    itemsToIgnoreInCollA.Add(itemB);
                    yield return itemB;
                }
            }

            //Return all the channels from CollA, delete the ones which are added using CollB
            foreach (var item in collectionA.Where(c => !(itemsToIgnoreInCollA.Any(d => CompareChannels(d.session, d.info, d.channel,
                c.session, c.info, c.channel)))))
            {
                // These are A items that no yielded item matched, including A's copy where a match
                // yielded nothing in the first loop.
                yield return item;
            }
        }

        /// <summary>
        /// Performs set intersection in CollectionA and CollectionB. CollA channels are prioritised in case of channels with same
        /// standard channel and standard channel 2.
        /// </summary>
        /// <param name="collectionA">Source list1</param>
        /// <param name="collectionB">Source list2</param>
        /// <returns>Intersection of the two collections</returns>
        public IEnumerable<(SessionBase session, SessionChannelInfo info, MelmevoChannel channel)> Intersect(IEnumerable<(SessionBase session, SessionChannelInfo info, MelmevoChannel channel)> collectionA,
            IEnumerable<(SessionBase session, SessionChannelInfo info, MelmevoChannel channel)> collectionB)
        {
            // Only items of collectionB with a counterpart in collectionA produce output. If
            // several B items match the same A item, that A item can be yielded more than once.
            foreach (var itemB in collectionB)
            {
                // Kalman filter special channels: Kalman Filter Status channels
                // are considered to be equal if both are KF status channels. 

                if (itemB.info.IsKalmanFilterStatusChannel)
                {
                    // The first status channel in A is used for every status channel in B,
                    // whatever the sessions or names.
                    var itemA = collectionA.FirstOrDefault(c => c.info.IsKalmanFilterStatusChannel);
                    if (itemA.channel != null)
                    {
                        // For status channels the choice depends on the session type. Below, for
                        // other channels, it depends on whether the channel is a
                        // VbbMelmevoChannel.
                        if (!(itemA.session is VbbSession))
                        {
                            yield return itemA;
                        }
                        else
                        {
                            yield return itemB;
                        }
                    }
                }
                // Regular comparison logic
                else
                {
                    // Regular channels match only by the channels' Equals. The name and
                    // standard-channel rules of CompareChannels do not apply here.
                    var itemA = collectionA.FirstOrDefault(c => c.channel.Equals(itemB.channel));
                    if (itemA.channel != null)
                    {
                        // If A is a PC channel, B is VBB channel then enumerate VBB channel
                        if (!(itemA.channel is VbbMelmevoChannel) &&
                            itemB.channel is VbbMelmevoChannel)
                        {
                            // With A's channel not a VbbMelmevoChannel and B's channel one, B's
                            // item is yielded.
                            yield return itemB;
                        }

                        // If A is a VBB channel, B is PC channel then enumerate VBB Channel
                        else if (!(itemB.channel is VbbMelmevoChannel) &&
                                 itemA.channel is VbbMelmevoChannel)
                        {
                            yield return itemA;
                        }

                        // If both A and B are VBB channels
                        else if (itemB.channel is VbbMelmevoChannel VBBChannelB &&
                            itemA.channel is VbbMelmevoChannel VBBChannelA)
                        {
                            // if groupids are different, enumerate both
                            if (VBBChannelB.GroupId != VBBChannelA.GroupId)
                            {
                                // Two VBB channels that are equal but carry different GroupId
                                // values both come out, A's first.
                                yield return itemA;
                                yield return itemB;
                            }

                            // if groupids are same, enumerate collA item                            
                            else
                            {
                                // Same group: A's item is yielded and B's is dropped.
                                yield return itemA;
                            }
                        }
                        // both A and B are PC channels enumerate collA item
                        else
                        {
                            // Neither channel is a VbbMelmevoChannel, so A's item is yielded.
                            yield return itemA;
                        }
                    }
                }
            }
        }
        #endregion

        #region Standard Channel

        #region UnitType
        /// <summary>
        /// Maps a unit value type, or its nullable form, to its ParameterUnitType. For example,
        /// typeof(AccelerationG?) gives Acceleration.
        /// </summary>
        public ParameterUnitType GetUnitTypeByDataType(Type dataType)
        {
            // Any type not listed below, including plain double, leaves the result at None.
            ParameterUnitType unitType = ParameterUnitType.None;
            if ((dataType == typeof(SpeedKilometresPerHour)) ||
                (dataType == typeof(SpeedKilometresPerHour?)))
            {
                unitType = ParameterUnitType.Speed;
            }
            else if ((dataType == typeof(AccelerationG)) ||
                (dataType == typeof(AccelerationG?)))
            {
                unitType = ParameterUnitType.Acceleration;
            }
            else if ((dataType == typeof(DistanceMetres)) ||
                (dataType == typeof(DistanceMetres?)))
            {
                unitType = ParameterUnitType.Distance;
            }
            else if ((dataType == typeof(TimeSeconds)) ||
                (dataType == typeof(TimeSeconds?)))
            {
                unitType = ParameterUnitType.Time;
            }
            else if ((dataType == typeof(TimeAlwaysInSeconds)) ||
                (dataType == typeof(TimeAlwaysInSeconds?)))
            {
                unitType = ParameterUnitType.TimeAlwaysInSeconds;
            }
            else if ((dataType == typeof(TimeAlwaysInMinutes)) ||
                (dataType == typeof(TimeAlwaysInMinutes?)))
            {
                unitType = ParameterUnitType.TimeAlwaysInMinutes;
            }
            else if ((dataType == typeof(IntegerDataWithoutUnit)) ||
                (dataType == typeof(IntegerDataWithoutUnit?)))
            {
                unitType = ParameterUnitType.IntegerDataWithoutUnit;
            }
            else if ((dataType == typeof(LatitudeMinutes)) ||
                (dataType == typeof(LatitudeMinutes?)))
            {
                unitType = ParameterUnitType.Latitude;
            }
            else if ((dataType == typeof(LongitudeMinutes)) ||
                (dataType == typeof(LongitudeMinutes?)))
            {
                unitType = ParameterUnitType.Longitude;
            }
            else if ((dataType == typeof(AngleDegrees)) ||
                (dataType == typeof(AngleDegrees?)))
            {
                unitType = ParameterUnitType.Angle;
            }
            else if ((dataType == typeof(PressurePsi)) ||
                (dataType == typeof(PressurePsi?)))
            {
                unitType = ParameterUnitType.Pressure;
            }
            else if ((dataType == typeof(TemperatureDegreeC)) ||
                (dataType == typeof(TemperatureDegreeC?)))
            {
                unitType = ParameterUnitType.Temperature;
            }
            else if ((dataType == typeof(MassKilogram)) ||
                (dataType == typeof(MassKilogram?)))
            {
                unitType = ParameterUnitType.Mass;
            }
            else if ((dataType == typeof(SoundDb)) ||
                (dataType == typeof(SoundDb?)))
            {
                unitType = ParameterUnitType.Sound;
            }

            return unitType;
        }

        #endregion

        /// <summary>
        /// Produces display text without a unit label. A null channel, or one without Channel,
        /// falls back to the raw double's ToString.
        /// </summary>
        public string GetFormattedValue(double value, ChannelInfo channel)
        {
            if (channel != null && channel.Channel != null)
            {
                // Integer channels are rounded to whole numbers with Math.Round's default to-even
                // rule, so 2.5 shows as "2" and 3.5 as "4".
                if (channel.Channel.IsIntegerChannel())
                {
                    return Math.Round(value).ToString();
                }
                var unitType = channel.Channel.GetUnitTypeForChannel();
                // The value is wrapped in the unit type for the channel's unit kind, and that
                // type's ToString produces the text.
                return GetValueInDefaultUnit(value, unitType).ToString();
            }
            else
            {
                return value.ToString();
            }
        }

        #region Copy/Save to File
        /// <summary>
        /// Puts a GDI+ bitmap on the clipboard through the Windows Forms clipboard API.
        /// </summary>
        public void CopyImage(System.Drawing.Bitmap bitmap)
        {
            global::System.Windows.Forms.Clipboard.SetImage(bitmap);
        }

        /// <summary>
        /// Renders the WPF element to a bitmap source with ExportToBitmapSource and puts that on
        /// the WPF clipboard.
        /// </summary>
        public void CopyImage(System.Windows.UIElement element)
        {
            System.Windows.Clipboard.SetImage(element.ExportToBitmapSource());
        }

        /// <summary>
        /// Parses a colour string with System.Drawing.ColorConverter, which accepts "#RRGGBB"-style
        /// hex and known colour names. Text it cannot parse makes it throw. GetVehiclePointsFromXML
        /// uses this for the VehicleColor attribute.
        /// </summary>
        public System.Drawing.Color GetColourFromHex(string hexColor)
        {
            System.Drawing.ColorConverter converter = new System.Drawing.ColorConverter();
            return (System.Drawing.Color)converter.ConvertFromString(hexColor);
        }

        /// <summary>
        /// Saves a GDI+ bitmap to a path the user picks. Nothing is written if the dialog is
        /// cancelled.
        /// </summary>
        public void SaveImageFile(System.Drawing.Bitmap bitmap, string ImagePrefix)
        {
            string fileName = string.Empty;
            GraphicsFileFormat format;
            // GetImageFile shows the save dialog. It returns an empty name on cancel, and
            // otherwise a format derived from the chosen extension.
            GetImageFile(ImagePrefix, out fileName, out format);
            if (!string.IsNullOrEmpty(fileName))
            {
                ImageFormat formatOfImage;
                // Maps the chosen format to a GDI+ ImageFormat. PNG, and any value not listed,
                // saves as PNG.
                switch (format)
                {
                    case GraphicsFileFormat.BMP:
                        formatOfImage = ImageFormat.Bmp;
                        break;
                    case GraphicsFileFormat.GIF:
                        formatOfImage = ImageFormat.Gif;
                        break;
                    case GraphicsFileFormat.JPG:
                        formatOfImage = ImageFormat.Jpeg;
                        break;
                    case GraphicsFileFormat.TIF:
                        formatOfImage = ImageFormat.Tiff;
                        break;
                    default:
                        formatOfImage = ImageFormat.Png;
                        break;
                }
                // FileMode.Create replaces the contents of an existing file of the same name.
                FileStream fileStream = File.Open(fileName, FileMode.Create);
                bitmap.Save(fileStream, formatOfImage);
                fileStream.Close();
            }
        }

        /// <summary>
        /// WPF counterpart of the bitmap overload. The element is exported straight to the chosen
        /// file in the chosen format.
        /// </summary>
        public void SaveImageFile(System.Windows.UIElement element, string ImagePrefix)
        {
            string fileName = string.Empty;
            GraphicsFileFormat format;
            GetImageFile(ImagePrefix, out fileName, out format);
            if (!string.IsNullOrEmpty(fileName))
            {
                element.ExportToImage(fileName, format);
            }
        }

        /// <summary>
        /// Shows the save dialog and reports the chosen path and format through the out parameters.
        /// Both callers treat an empty fileName as a cancel.
        /// </summary>
        private void GetImageFile(string ImagePrefix, out string fileName, out GraphicsFileFormat format)
        {
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            // The filter order is PNG, BMP, GIF, JPG, TIF, so PNG is the first choice shown.
            saveFileDialog.Filter = "(*.png)|*.png|(*.bmp)|*.bmp|(*.gif)|*.gif|(*.jpg)|*.jpg|(*.tif)|*.tif";
            saveFileDialog.FileName = ImagePrefix + "Image";
            // ShowDialog returns a nullable bool, and a null result is treated the same as a
            // cancel.
            if (saveFileDialog.ShowDialog() ?? false)
            {
                string extension = Path.GetExtension(saveFileDialog.FileName);
                // Extensions are matched exactly. ".jpeg", ".png" and any case variant such as
                // ".JPG" all fall to the PNG default.
                switch (extension)
                {
                    case ".bmp":
                        format = GraphicsFileFormat.BMP;
                        break;
                    case ".gif":
                        format = GraphicsFileFormat.GIF;
                        break;
                    case ".jpg":
                        format = GraphicsFileFormat.JPG;
                        break;
                    case ".tif":
                        format = GraphicsFileFormat.TIF;
                        break;
                    default:
                        format = GraphicsFileFormat.PNG;
                        break;
                }
                fileName = saveFileDialog.FileName;
            }
            else
            {
                // The out parameters must be assigned on every path. BMP is only a placeholder
                // because callers ignore the format when fileName is empty.
                fileName = string.Empty;
                format = GraphicsFileFormat.BMP;
            }
        }

        #endregion

        #region Units
        /// <summary>
        /// Get the Short Unit name to be appended with the value for display
        /// </summary>
        /// <param name="unitType">Unit Type</param>
        /// <returns></returns>
        public string GetUnitStringForUnitType(ParameterUnitType unitType)
        {
            // Stays null unless the dispatcher delegate below runs and sets it.
            string unt = null;

            // The UnitText is built inside the delegate, so it is created on the dispatcher's
            // thread. Invoke returns only after the delegate finishes, so unt is set before it is
            // returned.
            ApplicationCurrentDispatcher.Invoke(() =>
                {
                    UnitText tmpUnit = new UnitText { UnitOption = unitType, Caption = string.Empty };
                    // The unit text comes from UnitText's Html with round brackets stripped, so an
                    // Html value of "(x)" yields "x".
                    unt = tmpUnit.Html.Replace("(", string.Empty).Replace(")", string.Empty);
                });
            return unt;
        }

        /// <summary>
        /// Get the Short Unit name to be appended with the value for display
        /// </summary>
        /// <param name="unitType">Unit Type</param>
        /// <returns></returns>
        public string GetBaseUnitStringForUnitType(ParameterUnitType unitType)
        {
            // Returns fixed labels for the base units, regardless of which units the user chose.
            // Contrast GetUnitStringForUnitType, which goes through UnitText.
            switch (unitType)
            {
                case ParameterUnitType.Acceleration:
                    return "g";
                case ParameterUnitType.Angle:
                    return "degree";
                case ParameterUnitType.Distance:
                    return "m";
                // Kinds with no unit label give an empty string.
                case ParameterUnitType.None:
                case ParameterUnitType.Latitude:
                case ParameterUnitType.Longitude:
                    return string.Empty;
                case ParameterUnitType.Mass:
                    return "kg";
                case ParameterUnitType.Pressure:
                    return "psi";
                case ParameterUnitType.Sound:
                    return "db";
                case ParameterUnitType.Speed:
                    return "kmh";
                case ParameterUnitType.Temperature:
                    return "°c";
                case ParameterUnitType.Time:
                case ParameterUnitType.TimeAlwaysInSeconds:
                    return "s";
                // Reached for kinds not listed, such as TimeAlwaysInMinutes and
                // IntegerDataWithoutUnit, which also give an empty string.
                default:
                    return string.Empty;
            }
        }
        #endregion

        #endregion
        #region Time manipulation
        /// <summary>
        /// Adds whole days, at 86400 seconds per day, to a time of day in seconds. Day 2 at 3600 s
        /// gives 3600 + 172800 = 176400.
        /// </summary>
        public double GetTimeIncludingDay(int day, double utcTimeWithoutDay)
        {
            return utcTimeWithoutDay + (day * 86400.0);
        }
        #endregion

        #region Units related functions

        /// <summary>
        /// Same as GetFormattedValue but appends a space and the unit text. Integer channels and
        /// missing channels get no unit.
        /// </summary>
        public string GetFormattedValueWithUnits(double value, ChannelInfo channel)
        {
            if (channel != null && channel.Channel != null)
            {
                if (channel.Channel.IsIntegerChannel())
                {
                    return Math.Round(value).ToString();
                }
                else
                {
                    var unitType = channel.Channel.GetUnitTypeForChannel();
                    // For example, a value whose unit text is "x" comes out as its formatted
                    // number, then a space, then "x".
                    return GetValueInDefaultUnit(value, unitType).ToString() + " " + GetUnitStringForUnitType(unitType);
                }
            }
            else
            {
                return value.ToString();
            }
        }

        /// <summary>
        /// Formats with a known unit kind and no channel. The result always has a unit part, which
        /// may be empty text.
        /// </summary>
        public string GetFormattedValueWithUnits(double value, ParameterUnitType unitType)
        {
            return GetValueInDefaultUnit(value, unitType).ToString() + " " + GetUnitStringForUnitType(unitType);
        }

        /// <summary>
        /// Returns the value boxed either as a unit type or as a rounded double. A null channel, or
        /// one without Channel, returns the double itself boxed.
        /// </summary>
        public object GetValueInDefaultUnit(double value, ChannelInfo channel, bool floatValueForIntegerChannel = false)
        {
            if ((channel != null) && (channel.Channel != null))
            {
                if (channel.Channel.IsIntegerChannel())
                {
                    // Integer channels are rounded to whole numbers, or to two decimals when
                    // floatValueForIntegerChannel is set. 3.456 gives 3, or 3.46 with the flag.
                    if (!floatValueForIntegerChannel)
                        return Math.Round(value);
                    else
                        return Math.Round(value, 2);

                }
                else
                {
                    var unitType = channel.Channel.GetUnitTypeForChannel();
                    return GetValueInDefaultUnit(value, unitType, floatValueForIntegerChannel);
                }
            }
            else
            {
                return value;
            }
        }

        /// <summary>
        /// Casts the value explicitly to the unit type for the kind, then boxes it as object. A
        /// null kind, or a kind not listed, falls through to DataWithoutUnit.
        /// </summary>
        public object GetValueInDefaultUnit(double value, ParameterUnitType? unitType, bool floatValueForIntegerChannel = false)
        {
            if (unitType.HasValue)
            {
                switch (unitType.Value)
                {
                    case ParameterUnitType.Acceleration:
                        return (AccelerationG)value;
                    case ParameterUnitType.Speed:
                        return (SpeedKilometresPerHour)value;
                    case ParameterUnitType.Distance:
                        return (DistanceMetres)value;
                    case ParameterUnitType.Angle:
                        return (AngleDegrees)value;
                    case ParameterUnitType.Time:
                        return (TimeSeconds)value;
                    case ParameterUnitType.TimeAlwaysInSeconds:
                        return (TimeAlwaysInSeconds)value;
                    case ParameterUnitType.TimeAlwaysInMinutes:
                        return (TimeAlwaysInMinutes)value;
                    case ParameterUnitType.IntegerDataWithoutUnit:
                        // With the flag set, integer data comes back as a double rounded to two
                        // decimals instead of IntegerDataWithoutUnit.
                        if (!floatValueForIntegerChannel)
                            return (IntegerDataWithoutUnit)value;
                        else
                            return Math.Round(value, 2);
                    case ParameterUnitType.Latitude:
                        return (LatitudeMinutes)value;
                    case ParameterUnitType.Longitude:
                        return (LongitudeMinutes)value;
                    case ParameterUnitType.Pressure:
                        return (PressurePsi)value;
                    case ParameterUnitType.Temperature:
                        return (TemperatureDegreeC)value;
                    case ParameterUnitType.Mass:
                        return (MassKilogram)value;
                    case ParameterUnitType.Sound:
                        return (SoundDb)value;
                }
            }
            // Reached for a null unitType and for kinds not listed, such as None.
            return (DataWithoutUnit)value;
        }

        /// <summary>
        /// Converts a value typed in the user's units back to the base unit. A channel's own
        /// Channel takes priority over its UnitType, and with neither the value is returned
        /// unchanged.
        /// </summary>
        public double ConvertToBaseUnit(double valueInUserUnit, ChannelInfo channel)
        {
            if (channel != null && (channel.Channel != null))
            {
                // The channel decides the unit kind. The user's current unit choice comes from
                // UnitsCache inside the unit-type overload.
                var unitType = channel.Channel.GetUnitTypeForChannel();
                return ConvertToBaseUnit(valueInUserUnit, unitType);
            }
            // No channel is passed but user has passed the units
            else if (channel != null && channel.UnitType != ParameterUnitType.None)
            {
                return ConvertToBaseUnit(valueInUserUnit, channel.UnitType);
            }
            else
            {
                return valueInUserUnit;
            }
        }

        /// <summary>
        /// Same as the ChannelInfo overload, but takes the channel directly. A null channel returns
        /// the value unchanged.
        /// </summary>
        public double ConvertToBaseUnit(double valueInUserUnit, MelmevoChannel channel)
        {
            if (channel != null)
            {
                var unitType = channel.GetUnitTypeForChannel();
                return ConvertToBaseUnit(valueInUserUnit, unitType);
            }
            else
            {
                return valueInUserUnit;
            }
        }

        /// <summary>
        /// Converts from the user's current unit, read from UnitsCache, to the default unit for the
        /// kind. No rounding is applied.
        /// </summary>
        public double ConvertToBaseUnit(double valueInUserUnit, ParameterUnitType unitType)
        {
            switch (unitType)
            {
                case ParameterUnitType.Speed:
                    return SpeedConstants.ConvertToDefaultSpeedUnit(valueInUserUnit, UnitsCache.SpeedUnits);
                case ParameterUnitType.Distance:
                    return DistanceConstants.ConvertToDefaultDistanceUnit(valueInUserUnit, UnitsCache.DistanceUnits);
                case ParameterUnitType.Angle:
                    return AngleConstants.ConvertToDefaultAngleUnit(valueInUserUnit, UnitsCache.AngleUnits);
                case ParameterUnitType.Acceleration:
                    return AccelerationConstants.ConvertToDefaultAccelerationUnit(valueInUserUnit, UnitsCache.AccelUnits);
                case ParameterUnitType.Pressure:
                    return PressureConstants.ConvertToDefaultPressureUnit(valueInUserUnit, UnitsCache.PressureUnits);
                case ParameterUnitType.Temperature:
                    return TemperatureConstants.ConvertToDefaultTemperatureUnit(valueInUserUnit, UnitsCache.TempUnits);
                case ParameterUnitType.Mass:
                    return MassConstants.ConvertToDefaultMassUnit(valueInUserUnit, UnitsCache.MassUnits);
                case ParameterUnitType.Sound:
                    return SoundConstants.ConvertToDefaultSoundUnit(valueInUserUnit, UnitsCache.SoundUnits);
                // Time, latitude, longitude, integer and unitless kinds pass through unchanged.
                default: //Dealing with NO_UNIT here
                    return valueInUserUnit;
            }
        }

        /// <summary>
        /// Converts a base-unit value to the user's unit and rounds it. The unit kind is taken from
        /// Channel first and from UnitType second.
        /// </summary>
        public double ConvertToUserUnit(double valueInBaseUnit, ChannelInfo channel, bool noRound = false)
        {
            if (channel != null && (channel.Channel != null))
            {
                var unitType = channel.Channel.GetUnitTypeForChannel();
                var val = ConvertToUserUnit(valueInBaseUnit, unitType, noRound);
                // Integer channels are rounded to whole numbers even when noRound is set. The
                // UnitType-only path below skips this step.
                if (channel.Channel.IsIntegerChannel())
                {
                    val = Math.Round(val, 0);
                }
                return val;
            }
            // Channel is not passed, But the user has passed the units.
            else if (channel != null && channel.UnitType != ParameterUnitType.None)
            {
                // No Channel is available here, so no integer rounding is applied.
                return ConvertToUserUnit(valueInBaseUnit, channel.UnitType, noRound);
            }
            //Channel, Units are not passed.But value has been passed
            else
            {
                return valueInBaseUnit;
            }
        }

        /// <summary>
        /// Like the ChannelInfo overload. noRoundForIntegerChannels keeps the fractional part for
        /// integer channels, so 2.7 stays 2.7 instead of becoming 3.
        /// </summary>
        public double ConvertToUserUnit(double valueInBaseUnit, MelmevoChannel channel, bool noRound = false, bool noRoundForIntegerChannels = false)
        {
            if (channel != null)
            {
                var unitType = channel.GetUnitTypeForChannel();
                var val = ConvertToUserUnit(valueInBaseUnit, unitType, noRound);
                if (channel.IsIntegerChannel() && !noRoundForIntegerChannels)
                {
                    val = Math.Round(val, 0);
                }
                return val;
            }
            else
            {
                return valueInBaseUnit;
            }
        }

        /// <summary>
        /// Converts from the default unit to the unit cached for the kind, then rounds to that
        /// kind's FormatOptions decimal places, or to 15 places when noRound is set.
        /// </summary>
        public double ConvertToUserUnit(double valueInBaseUnit, ParameterUnitType unitType, bool noRound = false)
        {
            switch (unitType)
            {
                case ParameterUnitType.Speed:
                    double temp1 = SpeedConstants.ConvertFromDefaultSpeedUnit(valueInBaseUnit, UnitsCache.SpeedUnits);
                    // For example, with two speed decimal places, a converted 12.3456 comes back
                    // as 12.35, and with noRound it stays 12.3456.
                    return Math.Round(temp1, noRound ? DefaultRoundingDecimalPlacefForNoRoundingRequired : FormatOptions.Instance.Speed.DecimalPlaces);
                case ParameterUnitType.Distance:
                    double temp2 = DistanceConstants.ConvertFromDefaultDistanceUnit(valueInBaseUnit, UnitsCache.DistanceUnits);
                    return Math.Round(temp2, noRound ? DefaultRoundingDecimalPlacefForNoRoundingRequired : FormatOptions.Instance.Distance.DecimalPlaces);
                case ParameterUnitType.Angle:
                    double temp3 = AngleConstants.ConvertFromDefaultAngleUnit(valueInBaseUnit, UnitsCache.AngleUnits);
                    return Math.Round(temp3, noRound ? DefaultRoundingDecimalPlacefForNoRoundingRequired : FormatOptions.Instance.Angle.DecimalPlaces);
                case ParameterUnitType.Acceleration:
                    double temp4 = AccelerationConstants.ConvertFromDefaultAccelerationUnit(valueInBaseUnit, UnitsCache.AccelUnits);
                    return Math.Round(temp4, noRound ? DefaultRoundingDecimalPlacefForNoRoundingRequired : FormatOptions.Instance.Acceleration.DecimalPlaces);
                case ParameterUnitType.Pressure:
                    double temp5 = PressureConstants.ConvertFromDefaultPressureUnit(valueInBaseUnit, UnitsCache.PressureUnits);
                    return Math.Round(temp5, noRound ? DefaultRoundingDecimalPlacefForNoRoundingRequired : FormatOptions.Instance.Pressure.DecimalPlaces);
                case ParameterUnitType.Temperature:
                    double temp6 = TemperatureConstants.ConvertFromDefaultTemperatureUnit(valueInBaseUnit, UnitsCache.TempUnits);
                    return Math.Round(temp6, noRound ? DefaultRoundingDecimalPlacefForNoRoundingRequired : FormatOptions.Instance.Temperature.DecimalPlaces);
                case ParameterUnitType.Mass:
                    double temp7 = MassConstants.ConvertFromDefaultMassUnit(valueInBaseUnit, UnitsCache.MassUnits);
                    return Math.Round(temp7, noRound ? DefaultRoundingDecimalPlacefForNoRoundingRequired : FormatOptions.Instance.Mass.DecimalPlaces);
                case ParameterUnitType.Sound:
                    double temp8 = SoundConstants.ConvertFromDefaultSoundUnit(valueInBaseUnit, UnitsCache.SoundUnits);
                    return Math.Round(temp8, noRound ? DefaultRoundingDecimalPlacefForNoRoundingRequired : FormatOptions.Instance.Sound.DecimalPlaces);
                // Kinds with no conversion keep the value as is and round it with the CAN decimal
                // places from FormatOptions.
                default:
                    var value = valueInBaseUnit;
                    int defaultDecimalPlace = noRound ? DefaultRoundingDecimalPlacefForNoRoundingRequired : FormatOptions.Instance.Can.DecimalPlaces;
                    return Math.Round(value, defaultDecimalPlace);
            }
        }

        /// <summary>
        /// Rounds a value that is already in user units and does no conversion. Only Channel
        /// decides the kind, and a missing Channel returns the value unrounded.
        /// </summary>
        public double RoundValueBasedOnUserUnitSettings(double valueInUserUnit, ChannelInfo channel)
        {
            if (channel != null && (channel.Channel != null))
            {
                var unitType = channel.Channel.GetUnitTypeForChannel();
                return RoundValueBasedOnUserUnitSettings(valueInUserUnit, unitType);
            }
            else
            {
                return valueInUserUnit;
            }
        }

        /// <summary>
        /// Uses the same per-kind decimal places as ConvertToUserUnit, so values typed by the user
        /// round the same way as converted ones.
        /// </summary>
        public double RoundValueBasedOnUserUnitSettings(double valueInUserUnit, ParameterUnitType unitType)
        {
            switch (unitType)
            {
                case ParameterUnitType.Speed:
                    return Math.Round(valueInUserUnit, (int)FormatOptions.Instance.Speed.DecimalPlaces);
                case ParameterUnitType.Distance:
                    return Math.Round(valueInUserUnit, (int)FormatOptions.Instance.Distance.DecimalPlaces);
                case ParameterUnitType.Angle:
                    return Math.Round(valueInUserUnit, (int)FormatOptions.Instance.Angle.DecimalPlaces);
                case ParameterUnitType.Acceleration:
                    return Math.Round(valueInUserUnit, (int)FormatOptions.Instance.Acceleration.DecimalPlaces);
                case ParameterUnitType.Pressure:
                    return Math.Round(valueInUserUnit, (int)FormatOptions.Instance.Pressure.DecimalPlaces);
                case ParameterUnitType.Temperature:
                    return Math.Round(valueInUserUnit, (int)FormatOptions.Instance.Temperature.DecimalPlaces);
                case ParameterUnitType.Mass:
                    return Math.Round(valueInUserUnit, (int)FormatOptions.Instance.Mass.DecimalPlaces);
                case ParameterUnitType.Sound:
                    return Math.Round(valueInUserUnit, (int)FormatOptions.Instance.Sound.DecimalPlaces);
                // Kinds not listed, including None and the time kinds, use the CAN decimal places.
                default:
                    return Math.Round(valueInUserUnit, (int)FormatOptions.Instance.Can.DecimalPlaces);
            }
        }
        #endregion



        /// <summary>
        /// Keeps only ASCII digits, ASCII letters, '.' and '_'. "Speed (km/h)_1" becomes
        /// "Speedkmh_1". str must not be null, since it is enumerated directly.
        /// </summary>
        internal string RemoveSpecialCharacters(string str)
        {
            var builder = new System.Text.StringBuilder();
            foreach (char c in str)
            {
                // Spaces, accented letters and any other character outside these ranges are
                // dropped, not replaced.
                if ((c >= '0' && c <= '9') || (c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z') || c == '.' || c == '_')
                {
                    builder.Append(c);
                }
            }
            return builder.ToString();
        }
    }
}
