/*
 * Adds survey handling to the test service for plugins whose settings are a SurveySettingsBase.
 * Each received record goes through the base preprocessing and then through ProcessSurveying. In
 * online mode with a GNSS record, ProcessSurveying updates the RTK status shown in the settings
 * and appends samples to the plugin's AcquiredSamples list. Other helpers copy the plugin's survey
 * commands into the settings, redraw lane outlines on the map, and rebuild lane departure lists.
 * The helpers stop early when the settings are of another type, though RefreshLaneDepartures
 * clears its lists first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Resources;
using System.Windows;
using System.Windows.Media;

using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using Melmevo.Geodetics;
using Melmevo.Geodetics.WGS84;
using Melmevo.Libraries.Adas;
using Melmevo.Libraries.Adas.Extensions;
using Melmevo.SessionManager;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
using Melmevo.VBOXTestSuite.PluginBase.Properties;
using Melmevo.VBOXTestSuite.PluginBase.Settings;
using Melmevo.WPF.Controls;
using Resources = Melmevo.VBOXTestSuite.PluginBase.Properties.Resources;

namespace Melmevo.VBOXTestSuite.PluginBase
{
    public abstract class SurveyTestServiceBase<PluginType, TestResultType, LineResultType> : TestServiceBase<PluginType, TestResultType, LineResultType>
                                                    where PluginType : SurveyViewModelBase<TestResultType, LineResultType>
                                                    where TestResultType : TestRunResultBase
                                                    where LineResultType : TestRunLineResultBase
    {
        /// <summary>
        /// The base preprocessing runs first, so surveying handles the record only after the base
        /// class has dealt with it.
        /// </summary>
        protected override void OnRecordReceivedPreProcess( PluginType plugin, SessionBase session, ChannelsRecord record ) {

            base.OnRecordReceivedPreProcess( plugin, session, record );
            ProcessSurveying( plugin, session, record );
        }

        protected void PopulateSettingsCommands( PluginType plugin ) {
            // The pattern both tests the type and binds settings; plugins with any other settings
            // type get no commands.
            if ( !( plugin.MySetting is SurveySettingsBase settings ) ) {
                return;
            }

            settings.AddPointCommand = plugin.AddPointCommand;
            settings.StartCaptureCommand = plugin.StartCaptureCommand;
            settings.SaveSurveyCommand = plugin.SaveSurveyCommand;
            settings.CancelSurveyCommand = plugin.CancelSurveyCommand;
        }

        protected void ProcessSurveying( PluginType plugin, SessionBase session, ChannelsRecord currentRecord ) {
            // Offline mode, non-survey settings and non-GNSS records each skip surveying entirely;
            // only the type test on gps matters here.
            if ( !plugin.IsInOnlineMode || !( plugin.MySetting is SurveySettingsBase settings ) || !( currentRecord is GNSSGroupChannelsRecord gps ) ) {
                return;
            }

            // A missing Rtk value becomes -1, which falls through to the gray unknown status.
            SetRTKStatus( settings, currentRecord.GetChannelValue( VBoxChannel.Rtk, plugin, false ) ?? -1 );

            // While AcquireSamples stays set, every qualifying record adds one sample.
            if ( plugin.AcquireSamples ) {
                AcquireSample( plugin, session, currentRecord );
            }

            // AcquireSample is a one-shot flag, cleared before sampling so only this record is
            // taken.
            if ( plugin.AcquireSample ) {
                plugin.AcquireSample = false;

                //hack - not sure why we sometimes miss single sample during acquisition
                AcquireSample( plugin, session, currentRecord );

                // The suffix pluralises the count: 1 sample gives an empty suffix, 3 samples give
                // "s".
                settings.SurveyInstructions = string.Format( Resources.SurveyInstructions_2, plugin.AcquiredSamples.Count, plugin.AcquiredSamples.Count == 1 ? string.Empty : "s" );
            }
        }

        private static void SetRTKStatus( SurveySettingsBase settings, double value = -1 ) {
            // Codes 4, 3, 1 and 0 each have their own status; 2, -1 and any other value take the
            // default branch.
            switch ( value ) {
                case 4:
                    settings.RtkStatusName = Resources.RtkStatusFixed;
                    settings.RtkStatusColour = Brushes.Green;
                    break;

                case 3:
                    settings.RtkStatusName = Resources.RtkStatusFloat;
                    settings.RtkStatusColour = Brushes.Orange;
                    break;

                case 1:
                    settings.RtkStatusName = Resources.RtkStatusNotFixed;
                    settings.RtkStatusColour = Brushes.Red;
                    break;

                case 0:
                    settings.RtkStatusName = Resources.RtkStatusNoSolution;
                    settings.RtkStatusColour = Brushes.Red;
                    break;

                default:
                    settings.RtkStatusName = Resources.RtkStatusUnknown;
                    settings.RtkStatusColour = Brushes.Gray;
                    break;
            }
        }

        private static void AcquireSample( PluginType plugin, SessionBase session, ChannelsRecord currentRecord ) {
            plugin.AcquiredSamples.Add( currentRecord.ToSample( session ) );
        }

        protected void RefreshLanes( PluginType plugin ) {
            if ( !( plugin.MySetting is SurveySettingsBase settings ) ) {
                return;
            }

            // Outlines are removed before the lane check, so a null or empty lane list leaves the
            // map cleared.
            RemoveAllMapOutlines( plugin, false );

            if ( settings.Lanes == null || !settings.Lanes.Any() ) {
                return;
            }

            // Each remaining lane is drawn with its colour, its definition's reference converted
            // to a geodetic position, and its points.
            settings.Lanes
                .Where( l => l.Definition is not null ) //Definition is read only file, the junctions are presented as part of the lanes vm, the definition is the read only json - causes exception if not ignored
                .ToList()
                .ForEach( l => AddOrModifyMapOutline( plugin, l.Id, l.Id, true, l.Colour.ToMediaColour(), l.Definition.Reference.ToNewGeodetic().Value, l.Points, false, true, true ) );

        }

        protected void RefreshLaneDepartures( PluginType plugin ) {
            // The list is reset first, so no stale departures survive an early return.
            plugin.LaneDepartures = new List<List<LaneDeparture>>();
            if ( plugin.Corners == null || !plugin.Corners.Any() ) {
                // Without corners, the online corners are used when the vehicle dimension toggle
                // is on in online mode; otherwise a single VehiclePoint(1, 0, 0) is used.
                plugin.Corners = plugin.MapVM?.VehicleDimensionToggled == true && plugin.IsInOnlineMode ? plugin.OnlineCorners : new List<VehiclePoint>() { new VehiclePoint( 1, 0, 0 ) };
            }

            if ( plugin.Corners == null || !( plugin.MySetting is SurveySettingsBase settings ) ) {
                return;
            }

            // The departures are built from the settings' lanes, with the corner count passed in.
            plugin.LaneDepartures = settings.Lanes.PopulateDepartures( plugin.Corners.Count );
        }
    }
}
