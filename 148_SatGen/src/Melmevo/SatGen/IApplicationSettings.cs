/*
 * Declares the settings contract for this application, extending the core settings interface. It
 * adds an output folder for each export format, an almanac folder for each constellation,
 * attenuation link flags for each constellation, and defaults for scenarios and maps. It also
 * holds the route definition choice and unit flags for orbital trajectory input.
 */
using System;

using Melmevo.Geodetics;
using Melmevo.MapsLibrary.Model;
using Melmevo.SatGen.Core;

namespace Melmevo.SatGen;

public partial interface IApplicationSettings : Core.IApplicationSettings
{
    /// <summary>
    /// Each export format has its own output folder setting.
    /// </summary>
    string OutputFileFolderLS1 { get; set; }
    string OutputFileFolderLS2 { get; set; }
    string OutputFileFolderLS3 { get; set; }
    string OutputFileFolderLS4 { get; set; }
    string OutputFileFolderLS3W { get; set; }
    string OutputFileFolderNMEA { get; set; }
    string OutputFileFolderKML { get; set; }
    string OutputFileFolderCSV { get; set; }
    string OutputFileFolderTunnelSat { get; set; }
    /// <summary>
    /// Almanac folders follow the same pattern, with one setting for each constellation.
    /// </summary>
    string GpsAlmanacFolder { get; set; }
    string GlonassAlmanacFolder { get; set; }
    string GalileoAlmanacFolder { get; set; }
    string BeiDouAlmanacFolder { get; set; }
    string NavicAlmanacFolder { get; set; }
    string SbasAlmanacFolder { get; set; }
    /// <summary>
    /// Each constellation keeps its own attenuation link flag.
    /// </summary>
    bool GpsAttenuationsLinked { get; set; }
    bool GalileoAttenuationsLinked { get; set; }
    bool GlonassAttenuationsLinked { get; set; }
    bool BeiDouAttenuationsLinked { get; set; }
    bool NavicAttenuationsLinked { get; set; }
    bool SbasAttenuationsLinked { get; set; }
    double DefaultTargetSpeed { get; set; }
    double DefaultApexDistanceLimit { get; set; }
    DateTime DefaultScenarioSimulationTime { get; set; }
    TimeSpan DefaultScenarioSimulationLength { get; set; }
    Geodetic DefaultMapPosition { get; set; }
    int DefaultMapZoom { get; set; }
    MapProvider DefaultMapProvider { get; set; }
    /// <summary>
    /// Takes one of the RouteDefinition values: Auto, Performance or Accurate.
    /// </summary>
    RouteDefinition RouteDefinitionMode { get; set; }
    int RouteDefinitionPerformanceLimit { get; set; }
    Geodetic ScriptStartPosition { get; set; }
    bool OrbitalTrajectoryAdvancedMode { get; set; }
    /// <summary>
    /// Each of these flags records whether the matching orbital element is entered in degrees.
    /// </summary>
    bool OrbitalTrajectoryInclinationIsDegrees { get; set; }
    bool OrbitalTrajectoryLongitudeOfAscendingNodeIsDegrees { get; set; }
    bool OrbitalTrajectoryArgumentOfPerigeeIsDegrees { get; set; }
    bool OrbitalTrajectoryMeanAnomalyIsDegrees { get; set; }
}
