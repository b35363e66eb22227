/*
 * Fills in missing altitudes for gate endpoints from recorded track data. Each pair of consecutive
 * records forms a horizontal segment in a local north-east-down frame centred on the first record.
 * Each gate point lacking height is compared against that segment, and for each gate key the code
 * keeps the closest squared distance and the altitude interpolated along the segment. Heights are
 * written only when every gate in the results has a nonzero altitude and both of its points lie
 * within 60 m. Those heights go to gates reached through ChannelOrGate properties and to the Gates
 * collection, and the out flag reports whether the settings should be saved again.
 * GateDataNeedFixing is the precheck for whether any gate lacks height.
 */
using Melmevo.Geodetics;
using Melmevo.Libraries.Adas;
using Melmevo.SessionManager;
using Melmevo.VBOXTestSuite.PluginBase.Settings;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Melmevo.VBOXTestSuite.PluginBase
{
    public class OldGatesSettingsHeightHelper
    {
        private const double GateSampleDistanceToleranceInMetre = 60.0d;

        private static OldGatesSettingsHeightHelper instance;

        private OldGatesSettingsHeightHelper()
        {
        }

        public static OldGatesSettingsHeightHelper Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new OldGatesSettingsHeightHelper();
                }

                return instance;
            }
        }

        public bool GateDataNeedFixing(SettingsBase setting)
        {
            // Returns false for a null setting, null gates or an empty gate list. Otherwise it is
            // true when at least one gate lacks height.
            return setting != null && setting.Gates != null && setting.Gates.Count > 0 && setting.Gates.Any(c => !c.HasHeight);
        }

        public bool FixGateData(IEnumerable<ChannelsRecord> records, SettingsBase setting, out bool needtosavesettingsagain)
        {
            // Values per gate key are: Item1 is the first point's altitude, Item2 its best squared
            // distance, Item3 the second point's altitude, and Item4 its best squared distance.
            var heightResults = new Dictionary<string, (double, double, double, double)>();
            ChannelsRecord previousrecord = null;
            foreach (var record in records)
            {
                if (previousrecord != null)
                {
                    // Positions without height are used for the geometry, so the segment length is
                    // horizontal only.
                    var point1 = previousrecord.GetGeodeticWithoutHeight(setting.Parent);
                    var point2 = record.GetGeodeticWithoutHeight(setting.Parent);

                    var point1ecef = point1.ToEcefEGM96();
                    var point2ecef = point2.ToEcefEGM96();

                    // The second record is placed in a frame with the first record at the origin.
                    // The segment therefore runs from (0,0) to (East, North).
                    var point2relative = point2ecef.ToNed(ref point1, ref point1ecef);
                    var origin = new LocalTangentPlane(0, 0, 0);
                    var length = point2relative.Distance2DFrom(ref origin);

                    // Pairs at the same horizontal position are skipped, since length divides the
                    // interpolation ratios below.
                    if (length != 0)
                    {
                        var point1withheight = previousrecord.GetGeodetic(setting.Parent);
                        var point2withheight = record.GetGeodetic(setting.Parent);
                        foreach (var gate in setting.Gates)
                        {
                            if (!gate.HasHeight)
                            {
                                (double, double, double, double) thisheight;
                                // On first sight, a gate is seeded with altitude 0 and distance
                                // MaxValue, so its first segment always wins.
                                if (heightResults.ContainsKey(gate.Key))
                                {
                                    thisheight = heightResults[gate.Key];
                                }
                                else
                                {
                                    thisheight.Item1 = 0;
                                    thisheight.Item2 = double.MaxValue;
                                    thisheight.Item3 = 0;
                                    thisheight.Item4 = double.MaxValue;

                                    heightResults.Add(gate.Key, thisheight);
                                }

                                var gatepoint1relative = gate.FirstPoint.ToEcefEGM96().ToNed(ref point1, ref point1ecef);
                                Maths.Point distanceandratio;
                                var point1squaredistance = Maths.Geometry.GetDistanceSquareBetweenPointAndLineSegment(new Maths.Point(gatepoint1relative.East, gatepoint1relative.North), new Maths.Point(0, 0), new Maths.Point(point2relative.East, point2relative.North), false, out distanceandratio);

                                var gatepoint2relative = gate.SecondPoint.ToEcefEGM96().ToNed(ref point1, ref point1ecef);
                                Maths.Point distanceandratio1;
                                var point2squaredistance = Maths.Geometry.GetDistanceSquareBetweenPointAndLineSegment(new Maths.Point(gatepoint2relative.East, gatepoint2relative.North), new Maths.Point(0, 0), new Maths.Point(point2relative.East, point2relative.North), false, out distanceandratio1);

                                // A strict less-than keeps the earlier segment when two distances
                                // tie.
                                if (point1squaredistance < thisheight.Item2)
                                {
                                    thisheight.Item2 = point1squaredistance;
                                    // The ratio is the length of the returned point divided by the
                                    // segment length. For example, length 10 and point (3,4) give
                                    // ratio 0.5, so altitudes of 100 and 110 give 105.
                                    var ratio1 = (double)Math.Sqrt((distanceandratio.X) * distanceandratio.X + (distanceandratio.Y) * distanceandratio.Y) / length;
                                    thisheight.Item1 = point1withheight.Altitude + ratio1 * (point2withheight.Altitude - point1withheight.Altitude);
                                }

                                if (point2squaredistance < thisheight.Item4)
                                {
                                    thisheight.Item4 = point2squaredistance;
                                    var ratio2 = (double)Math.Sqrt((distanceandratio1.X) * distanceandratio1.X + (distanceandratio1.Y) * distanceandratio1.Y) / length;
                                    thisheight.Item3 = point1withheight.Altitude + ratio2 * (point2withheight.Altitude - point1withheight.Altitude);
                                }

                                // The tuple is a value copy, so the updated values must be stored
                                // back into the dictionary.
                                heightResults[gate.Key] = thisheight;
                            }
                        }
                    }
                }

                previousrecord = record;
            }

            // Each limit is 3600 square metres (60²). With fewer than two records, or only
            // zero-length pairs, the dictionary is empty and nothing is fixed.
            var needfix = heightResults.Count > 0 && heightResults.Values.All(c => (c.Item1 != 0 || c.Item3 != 0) && c.Item2 <= GateSampleDistanceToleranceInMetre * GateSampleDistanceToleranceInMetre && c.Item4 <= GateSampleDistanceToleranceInMetre * GateSampleDistanceToleranceInMetre);

            needtosavesettingsagain = false;
            if (needfix)
            {
                // Reflection finds public instance properties whose declared type is exactly
                // ChannelOrGate.
                foreach (var prop in setting.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.PropertyType == typeof(ChannelOrGate)))
                {
                    var channelorgate = prop.GetValue(setting) as ChannelOrGate;
                    if (channelorgate != null && channelorgate.Gate != null && !channelorgate.Gate.HasHeight)
                    {
                        // A save is asked for when a gate that was not already dirty gets new
                        // heights.
                        if (!channelorgate.Gate.IsDirty)
                        {
                            needtosavesettingsagain = true;
                        }

                        var result = heightResults[channelorgate.Gate.Key];
                        channelorgate.Gate.SetGatePointsHeight(result.Item1, result.Item3);
                    }
                }

                // HasHeight is checked again here, so only gates still lacking height are updated.
                foreach (var gate in setting.Gates.Where(c => !c.HasHeight))
                {
                    if (!gate.IsDirty)
                    {
                        needtosavesettingsagain = true;
                    }

                    var result = heightResults[gate.Key];
                    gate.SetGatePointsHeight(result.Item1, result.Item3);
                }
            }

            // When nothing is fixed, the out flag stays false.
            return needfix;
        }
    }
}
