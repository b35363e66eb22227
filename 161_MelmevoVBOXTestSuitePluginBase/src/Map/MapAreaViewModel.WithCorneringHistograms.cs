/*
 * Builds and prunes what the map draws for each session: the main trace with heat values and
 * linked cornering-histogram sub-lines, region overlays, outline markers and shapes, and
 * start/finish gate lines. OnMapChanged removes cached polylines whose session changed or whose
 * reference geodetic is gone or different, then either zooms to default or refreshes. The Create
 * methods add to the shared collections mapPolyLines, mapPolyLineRegions, mapPoints and
 * markerLines. CreateSessionMapDrawingBoardPolyline skips any session that already has a polyline,
 * so a stale line stays until OnMapChanged removes it. CreateRegions attaches each region to its
 * session's main polyline by name.
 */
using System.Collections.Generic;
using Melmevo.FileRoutines;
using Melmevo.WPF.Controls;
using System.Linq;
using System.Windows.Media;
using System.Windows;
using Melmevo.VBOXTestSuite.PluginBase.Settings;
using Melmevo.Geodetics;
using Melmevo.Core;
using System;
using System.ComponentModel;
using Melmevo.Utilities;
using Melmevo.Core.Win;
using Melmevo.MathsChannel;
using Melmevo.DataSource.HeatMap;
using Melmevo.WPF.Controls.Extensions;
using Melmevo.DataSource;
using Melmevo.Utilities.Win;
using System.Windows.Controls;

namespace Melmevo.VBOXTestSuite.PluginBase.Map
{
    /// <summary>
    /// ViewModel responsible for managing the map display, plot markers, map overlays, interacting with map interactions.
    /// </summary>
    public partial class MapAreaViewModel : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// RecreatePolyLines does not rebuild anything here; it only chooses between resetting the
        /// zoom and a plain refresh.
        /// </summary>
        private void OnMapChanged(bool RecreatePolyLines)
        {
            if (sessions != null)
            {
                foreach (var sessionName in sessions.Keys)
                {
                    //Check whether to recreate poly lines when the session colour is modified.
                    if (mapPolyLines.Any(c => c.Description == sessionName))
                    {
                        // A session's line is dropped when the session is modified or its brush
                        // colour differs from the session colour. For example, a line built with
                        // Brushes.Transparent under ShowOnlyTestRunsInMap differs from any opaque
                        // session colour, so it is removed on every call.
                        if (sessions[sessionName].Session.IsModified || 
                            (mapPolyLines.First(c => c.Description == sessionName).Colour as SolidColorBrush).Color != sessions[sessionName].Colour)
                        {
                            var deleteLines = mapPolyLines.First(c => c.Description == sessionName);
                            mapPolyLines.Remove(deleteLines);
                        }
                    }

                }
            }


            // The loop runs backwards so that RemoveAt does not shift entries not yet visited. A
            // line whose Description is not a key in referenceGeodetics, such as a histogram
            // sub-line "S-A-0", is still kept while another line listed there names it in
            // LinkedWithPolyLines, such as main line "S".
            for (var cnt = mapPolyLines.Count - 1; cnt >= 0; cnt--)
            {
                //Remove any main polyline that no longer can be shown on the map.
                if ((mapPolyLines[cnt].InComplete || !referenceGeodetics.ContainsKey(mapPolyLines[cnt].Description) ||
                     !mapPolyLines[cnt].Reference.Equals(referenceGeodetics[mapPolyLines[cnt].Description])) && !mapPolyLines.Any(c =>
                         c.LinkedWithPolyLines != null && c.LinkedWithPolyLines.Contains(mapPolyLines[cnt].Description) && referenceGeodetics.ContainsKey(c.Description)))
                {
                    mapPolyLines.RemoveAt(cnt);
                }
            }


            // The single & evaluates both operands, but the result is the same as &&. The zoom
            // resets only when recreation was requested and the map is not centred on the vehicle.
            if (MapZoomDefaultCommand != null & RecreatePolyLines && !CentreOnVehicle)
            {
                MapZoomDefaultCommand.Execute(null);
            }
            else
            {
                if (RefreshMapCommand != null)
                {
                    RefreshMapCommand.Execute(null);
                }
            }
        }

        /// <summary>
        /// Format polylines for drawing with caption, selection, colour, drawing style, linked points etc.
        /// </summary>
        private void CreateSessionMapDrawingBoardPolyline()
        {
            foreach (var sessionName in sessions.Keys)
            {
                //This is for Main vehicle trace.
                Melmevo.WPF.Controls.DrawingBoardPolyline polyline;
                // An existing line for this session is kept as it is, so its colour, style and
                // heat values are not recomputed.
                if (mapPolyLines.Any(c => c.Description == sessionName))
                    continue;

                Dictionary<string,List<DrawingBoardPolylinePoint>> otherdptsList = new Dictionary<string, List<DrawingBoardPolylinePoint>>();
                var dpts = new List<DrawingBoardPolylinePoint>();
                // The main trace's heat values use the map colour bands. The out flag reports
                // points that fall outside the current view.
                var heatedPoints = sessions[sessionName].DrawingPoints.ToHeatMapDataDictionary(sessions[sessionName].Session.LogRate,parent.MapPlotType,HeatMapHelper.MapColourBandstoUse, out bool hasAnyHeatedPointsOutOfView);

                // The warning is raised for each session rebuilt with out-of-view points, so
                // several sessions can show it several times.
                if (hasAnyHeatedPointsOutOfView)
                {
                    PluginManager.MessageDisplayBoxService.Show(PluginBase.Resource.MapAreaViewModelResources.Text_SearchCentreMap_OutOfView, PluginBase.Resource.MapAreaViewModelResources.Text_MapHeatmapTitle, Melmevo.WPF.Controls.MessageBoxButton.OK,
                        Melmevo.WPF.Controls.MessageBoxImage.Warning, Melmevo.WPF.Controls.MessageBoxResult.OK);
                }
                // Cornering histograms are built only when both the heatmap and PR calculations
                // are on. Otherwise otherdptsList stays empty and no linked sub-lines are created.
                if (parent.ShowHeatmap && parent.MapViewModel.EnablePRCalculations)
                {
                    var colourBandsHistogram = sessions[sessionName].DrawingPoints.ToHistogramDataListCornering(sessions[sessionName].Session.LogRate, parent.MapPlotType, HeatMapHelper.CornerColourBandstoUse);
                    int counter = 0;
                    foreach(var histo in colourBandsHistogram)
                    {
                        var frequencies = histo.ConvertFrequencyToPercentage(HeatMapHelper.CornerColourBandstoUse);
                        // The counter suffix keeps keys unique even when histogram names repeat.
                        // Two histograms named "A" become "A-0" and "A-1", and Dictionary.Add
                        // would throw without the suffix. The out-of-view flag for each histogram
                        // is ignored.
                        otherdptsList.Add(histo.HistogramName+"-"+ counter, frequencies.ToHeatMapDataDictionary(sessions[sessionName].Session.LogRate, parent.MapPlotType, HeatMapHelper.CornerColourBandstoUse,out bool outOfView));
                        counter++;
                    }
                }


                // The main polyline gets an empty point list and carries heatedPoints as
                // HeatValues. Thickness falls back to 1 when the session or its thickness is null.
                // LinkedWithPolyLines uses the same "session-key" names that the sub-lines receive
                // below, and OnMapChanged relies on that match to keep the sub-lines.
                polyline = new DrawingBoardPolyline(sessionName, parent.ShowOnlyTestRunsInMap ? Brushes.Transparent : new SolidColorBrush(sessions[sessionName].Colour),
                               sessions[sessionName]?.Session?.TraceThickness ?? 1, sessions[sessionName].MainVehicleTraceStyle.ToPolylineDrawingStyle(),
                    dpts, referenceGeodetics[sessionName], false, !sessions[sessionName].Session.IsLoaded,false, sessions[sessionName].Session.LogRate)
                {
                    HeatValues= heatedPoints,
                    LinkedWithPolyLines = otherdptsList.Select(c => sessionName + "-" + c.Key).ToList(),
                };
                mapPolyLines.Add(polyline);
                foreach (var vehicle in otherdptsList.Keys)
                {
                    SolidColorBrush overridableBrush = null;
                    // Each histogram key is looked up in OtherVehiclePoints. On a match, that
                    // entry supplies the override colour (if set), the thickness (Item4) and the
                    // style (Item3); otherwise the session's colour, thickness and main trace
                    // style are used.
                    bool hasVehicle = sessions[sessionName].SessionData?.OtherVehiclePoints?.ContainsKey(vehicle) == true;
                    if (hasVehicle)
                    {
                        var item = sessions[sessionName].SessionData.OtherVehiclePoints[vehicle];
                        if(item.OverrideColour.HasValue)
                        {
                            item = sessions[sessionName].SessionData.OtherVehiclePoints[vehicle];
                            overridableBrush = new SolidColorBrush(item.OverrideColour.Value.ToMediaColour());
                        }
                    }    
                    if(overridableBrush==null)
                    {
                        overridableBrush=new SolidColorBrush(sessions[sessionName].Colour);
                    }    
                    // Sub-lines are passed true where the main line passes false, and they start
                    // hidden whenever targets are not visible.
                    mapPolyLines.Add(new DrawingBoardPolyline(sessionName+"-"+vehicle,  
                        parent.ShowOnlyTestRunsInMap ? Brushes.Transparent:
                        overridableBrush,
                        hasVehicle ? sessions[sessionName].SessionData.OtherVehiclePoints[vehicle].Item4 : (sessions[sessionName]?.Session?.TraceThickness ?? 1),
                        hasVehicle ? sessions[sessionName].SessionData.OtherVehiclePoints[vehicle].Item3.ToPolylineDrawingStyle() : sessions[sessionName].MainVehicleTraceStyle.ToPolylineDrawingStyle(),
                                          otherdptsList[vehicle], referenceGeodetics[sessionName], false, !sessions[sessionName].Session.IsLoaded,true, sessions[sessionName].Session.LogRate)
                    { 
                        Hidden = !TargetsVisible,
                    }); 
                }
            }
        }

        /// <summary>
        /// A region whose test run has no main polyline yet is skipped. StartUtcTime and EndUtcTime
        /// must both have values, because .Value and the cast throw on null. Region bands are drawn
        /// with thickness 4.
        /// </summary>
        private void CreateRegions()
        {
            foreach (var region in regions)
            {
                var mainLine = mapPolyLines.FirstOrDefault(c => c.Description == region.TestRunId);
                if (mainLine == null)
                {
                    continue;
                }

                var mapRegion = new DrawingBoardPolylineRegion(mainLine.Id, sessions[region.TestRunId].SessionTitle, region.Id,
                                                               region.StartUtcTime.Value, (TimeSpan)region.EndUtcTime, region.CaptionMapper, region.Brush,
                                                               4, false, region.ChangeColourCommand, new Melmevo.Core.Win.MelmevoCommand(RegionSelectedOrUnselected, CanRegionSelectedOrUnselected));
                mapPolyLineRegions.Add(mapRegion);
            }
        }

        private void CreateOutlines()
        {
            // The first pass places one marker point per outline at its first location. That
            // location's XYPoint must have a value. The caption offset (10,10) is given only when
            // the caption should show on the map.
            foreach (var outline in outlines.AsNullSafeCollection())
            {
                // Removing by ExternalTextId before adding means that repeated calls replace the
                // outline's marker instead of duplicating it.
                mapPoints.RemoveAll(c => c.ExternalTextId == outline.Id);
                mapPoints.Add(new DrawingBoardPoint(outline.Caption, outline.Locations[0].XYPoint.Value, outline.Reference,
                    outline.Background, 1, false, outline.Reference, outline.ShowCaptionOnMap ? new System.Windows.Point(10, 10) : null, null, null, false, false, outline.PointHeading)
                {
                    Tag = PointFileMarker,
                    ExternalTextId = outline.Id,
                    IsWGS84Location=outline.IsWGS84Points
                });
            }

            foreach (var outline in outlines.AsNullSafeCollection())
            {
                mapPolyLines.RemoveAll(c => c.ExternalTextId == outline.Id);
                var dpts = new List<DrawingBoardPolylinePoint>();
                // Locations without XY are skipped, but each remaining point keeps its position in
                // the full list. If the middle one of three lacks XY, the indices are 0 and 2.
                dpts.AddRange(outline.Locations
                                     .Where(a => a.XYPoint.HasValue)
                                     .Select(a => new DrawingBoardPolylinePoint(outline.Reference, a.XYPoint.Value, 0, outline.Locations.IndexOf(a))));

                // referenceGeodetics must hold an entry keyed by the outline Id, or the lookup
                // throws.
                mapPolyLines.Add(new DrawingBoardPolyline(outline.Id,
                                                          outline.Background, 1, default(PolylineDrawingStyle), dpts,
                                                          referenceGeodetics[outline.Id],
                                                          false, false, true, null, !outline.ShowCaptionOnMap ? null : outline.Caption, false,null,null,outline.IsWGS84Points)
                {
                    ExternalTextId = outline.Id
                });

                
            }
        }

        /// <summary>
        /// Each gate becomes a two-point line from StartPoint to EndPoint with no lat/long
        /// reference point. Its Tag holds the gate key for later matching.
        /// </summary>
        private void CreateSessionStartFinishLines()
        {
            foreach (var gate in gates.AsNullSafeCollection())
            {
                var startFinishLine = new DrawingBoardPolyline(gate.Caption,
                    gate.GateBrush, 4, PolylineDrawingStyle.LineAndPointsStyle,
                    new DrawingBoardPolylinePoint(new LatLongAndXY(ReferencePoint: null, XYPoint: gate.StartPoint)), new DrawingBoardPolylinePoint(new LatLongAndXY(ReferencePoint: null, XYPoint: gate.EndPoint)), gate.Reference.Value)
                {
                    Tag = gate.Key
                };

                //Currently Selecting or Selected?
                if (this.parent.CurrentlySelectedGate != null && this.parent.CurrentlySelectedGate.Key == gate.Key)
                {
                    // The line is marked selected when its key matches the parent's current gate.
                    // If no gate matches, SelectedGate is not changed here.
                    SelectedGate = startFinishLine;
                }

                // Gate lines are appended to markerLines, which this method does not clear first.
                markerLines.Add(startFinishLine);
            }
        }
    }
}
