using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO.Compression;
using System.Linq;
using System.Windows;
using System.Xml;
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using Melmevo.Geodetics;
using Melmevo.Libraries.Adas;
using Melmevo.SessionManager;
using Melmevo.TestConditions;
using Melmevo.Utilities;
using Melmevo.VBOXTestSuite.PluginBase.Dashboard;
using Melmevo.VBOXTestSuite.PluginBase.Map;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
using Melmevo.VBOXTestSuite.PluginBase.Settings;
using Melmevo.WPF.Controls;

namespace Melmevo.VBOXTestSuite.PluginBase;

public partial class PluginServiceBase
{
	/// <summary>
	/// Yields one ISO-MME run per selected, completed, non-aggregate result row across every result
	/// grid area. Nothing is yielded when the context's plugin is not a multiple-runs test or it
	/// has no result grid areas. The sequence is lazy, so no run is built until the caller
	/// enumerates it.
	/// </summary>
	public virtual IEnumerable<EuroNcapRun> BuildIsoMmeRuns(IsoMmeExport.IsoMmeExportContext context)
	{
		var plugin = context?.Plugin as MultipleRunsTest.MultipleRunsTestViewModel;
		if (plugin == null)
		{
			yield break;
		}

		ObservableCollection<ResultGridAreaViewModel>? resultGridAreas = plugin.ResultGridAreasInternal;
		if (resultGridAreas == null)
		{
			yield break;
		}

		foreach (ResultGridAreaViewModel area in resultGridAreas)
		{
			if (area?.ResultItems == null)
			{
				continue;
			}

			foreach (TestRunResultBase row in area.ResultItems)
			{
				// Aggregate rows summarise other rows and carry no samples of their own.
				// Incomplete or unselected runs are left out of the export.
				if (row == null || row.IsAggregateRow || !row.RunComplete || !row.IsSelected)
				{
					continue;
				}

				// A null result means the row could not produce data (no session, no mapped
				// channel found, or no GNSS records), so it is dropped silently.
				EuroNcapRun? run = BuildStandardIsoMmeRun(row, context);
				if (run != null)
				{
					yield return run;
				}
			}
		}
	}

	/// <summary>Default ISO-MME run builder (residual details, point count,
	/// end offsets, timestamp, channel list and per-sample data).</summary>
	protected virtual EuroNcapRun? BuildStandardIsoMmeRun(TestRunResultBase run,
		IsoMmeExport.IsoMmeExportContext context)
	{
		// Without a session there is nothing to sample, so the row yields no export run.
		if (run?.Session == null)
		{
			return null;
		}

		SessionBase session = run.Session;
		double runStartSeconds = (double)run.StartTime;
		double runEndSeconds = (double)run.EndTime;

		// Resolve each mapped session-level channel from the channel map.
		List<SessionChannelInfo> sessionLevelChannels = session.AvailableSessionLevelChannels;

		var mappedChannels = new List<(string IsoCode, SessionChannelInfo Info)>();
		// A null map is treated as empty, which leads to the empty-channel return below rather
		// than an exception.
		foreach (KeyValuePair<string, string> kv in context.PreSetChannelMap ?? new Dictionary<string, string>())
		{
			// An entry with an empty value is an ISO code that was left unmapped, and it is
			// skipped.
			if (string.IsNullOrEmpty(kv.Value))
			{
				continue;
			}

			// Channel names are matched case-insensitively, and the first match wins when names
			// differ only by case.
			SessionChannelInfo? info = sessionLevelChannels?.FirstOrDefault(
				c => string.Equals(c.ChannelName, kv.Value, StringComparison.OrdinalIgnoreCase));
			if (info != null)
			{
				// Two ISO codes may map to the same session channel. Both entries are kept here so
				// each code still gets its own output column.
				mappedChannels.Add((kv.Key, info));
			}
		}

		// A run is only exported when at least one mapped channel exists in this session.
		if (mappedChannels.Count == 0)
		{
			return null;
		}

		// Reduce the selected mapped channels to the distinct underlying channels.
		var channels = new List<SessionChannelInfo>();
		// This de-duplicates so each underlying channel is requested once from the session. For
		// example, three ISO codes mapped to two channels request two channels.
		foreach ((string _, SessionChannelInfo info) in mappedChannels)
		{
			if (!channels.Contains(info))
			{
				channels.Add(info);
			}
		}

		// Sample the run on the session's GNSS timebase, reading each channel from any group.
		List<GNSSGroupChannelsRecord> gpsRecords = session
			.GetGNSSRecordsInRange(runStartSeconds, runEndSeconds, channels)
			.Cast<GNSSGroupChannelsRecord>()
			.ToList();

		// With no records in the run window there are no points to write, so the run is skipped.
		if (gpsRecords.Count == 0)
		{
			return null;
		}

		// The output has one column per mapped ISO code, not per distinct channel, so data[j]
		// stays aligned with exportChannels[j].
		var exportChannels = new List<EuroNcapChannel>(mappedChannels.Count);
		var data = new double[mappedChannels.Count][];
		for (int j = 0; j < mappedChannels.Count; j++)
		{
			(string isoCode, SessionChannelInfo info) = mappedChannels[j];

			// Every column has exactly gpsRecords.Count samples, which matches the Points value
			// reported below.
			double[] samples = new double[gpsRecords.Count];
			for (int i = 0; i < gpsRecords.Count; i++)
			{
				// A missing value is written as 0.0, so gaps in the data become zeros rather than
				// shortening the column.
				samples[i] = gpsRecords[i].GetChannelValueFromAnyGroup(info, true) ?? 0.0;
			}

			(double[] converted, string convertedUnits) = IsoMmeExport.SiUnitConverter.ConvertToIsoMme(samples, info.Units, isoCode);
			// Conversion to ISO-MME units happens per code, and the returned units replace the
			// channel's own units in the header.
			data[j] = converted;

			exportChannels.Add(new EuroNcapChannel
			{
				Name = info.ChannelName,
				Units = convertedUnits,
				ChannelCode = isoCode
			});
		}

		// Test date and timestamp derived from the session date and the run start.
		DateTime runStart = session.GetCreationDateTime().Date.AddSeconds(runStartSeconds);
		return new EuroNcapRun
		{
			Description = session.SessionDisplayName,
			Date = runStart.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
			StartTimeSecondsOfDay = runStartSeconds,
			Points = gpsRecords.Count,
			TestEndSeconds = runEndSeconds - runStartSeconds,
			Timestamp = runStart.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture),
			Channels = exportChannels,
			Data = data
		};
	}

	/// <summary>
	/// Exports the recordset into Google Earth file format
	/// </summary>
	/// <param name="filename">Filename to save the recordset to.</param>
	/// <param name="session">Session infromation containing the start and end time of the file to beecorded</param>
    /// <param name="gates">List of gates to export as KML polylines</param>
    /// <param name="includeBrakeTrigger">When true, emits a point placemark at each brake
    /// trigger position recorded during the run.</param>
    protected internal virtual void ExportToKml(PluginViewModelBase plugin, string filename, PluginLevelSessionInfo session, List<GateSettings> gates, bool includeBrakeTrigger = false)
	{
		// The base track is written first. The gate and brake-trigger steps below reload and
		// rewrite this same file, so they depend on it existing with a Document node.
		IEnumerable<Sample> samplesToExportAsKml = SessionsMaster.Instance.GetSession(plugin.HostId, session.SessionKey).GetSamplesToExportAsKml();
		KmlFile.Save(filename, samplesToExportAsKml, session.SessionTitle, null, session.Session.StartTime, session.Session.EndTime);

		// Add gates to the KML file if any are provided
		if (gates != null && gates.Count > 0)
		{
			// Gates are appended before the brake triggers. Each step loads the file, appends to
			// it and saves it again.
			AppendGatesToKml(filename, gates);
		}

		// Add brake-trigger placemark(s)
		if (includeBrakeTrigger)
		{
			AppendBrakeTriggerToKml(plugin, filename, session);
		}
	}

	/// <summary>
	/// Computes the brake-trigger position(s) for the run and adds a Point placemark
	/// for each of them to the KML file.
	/// </summary>
	private static void AppendBrakeTriggerToKml(PluginViewModelBase plugin, string filename, PluginLevelSessionInfo sessionInfo)
	{
		// UtcTime is requested alongside Brake, and its value is what gets passed as the speed
		// arguments of the trigger-time adjustment.
		SessionBase session = SessionsMaster.Instance.GetSession(plugin.HostId, sessionInfo.SessionKey);
		VBoxType vboxType = session.Type;
		double gpsLatency = session.GpsLatency ?? 0.0;

		var headerChannels = new List<MelmevoChannel>
		{
			new(string.Empty, 0.0, VBoxChannel.BrakeTrigger),
			new(string.Empty, 0.0, VBoxChannel.Time)
		};

		var brakeTriggerPositions = new List<(double Latitude, double Longitude)>();
		double lastBrakeValue = 0.0;
		double lastSpeedValue = 0.0;

		foreach (ChannelsRecord record in session.GetAllRecords(headerChannels))
		{
			double brakeValue = record.GetChannelValue(VBoxChannel.BrakeTrigger) ?? 0.0;
			// This value is read from the UtcTime channel even though it is named speed.
			double speedValue = record.GetChannelValue(VBoxChannel.Time) ?? 0.0;

			// A trigger is the rising edge where brake goes from zero to non-zero. Records whose
			// UtcTime-channel value is zero are ignored. A brake already non-zero on the first
			// record counts as an edge, because lastBrakeValue starts at 0.
			if (brakeValue != 0.0 && lastBrakeValue == 0.0 && speedValue != 0.0)
			{
				double adjustedTime = TestSetup.GetAdjustedBrakeTriggerTime(
					vboxType,
					gpsLatency,
					brakeValue,
					speedValue,
					lastSpeedValue);

				// Position is taken at the adjusted trigger time rather than at the record where
				// the edge was seen.
				ChannelsRecord? triggerRecord = session
					.GetRecordAt(adjustedTime, null, true, false);
				if (triggerRecord != null)
				{
					double lat = triggerRecord.GetChannelValue(VBoxChannel.Latitude) ?? 0.0;
					double lon = triggerRecord.GetChannelValue(VBoxChannel.Longitude) ?? 0.0;
					// A 0,0 position is treated as having no fix and is not exported.
					if (lat != 0.0 || lon != 0.0)
					{
						// Latitude and longitude are divided by 60 here, whereas gate coordinates
						// are converted from radians. For example, a channel value of 3120.0
						// becomes 52.0.
						brakeTriggerPositions.Add((lat / 60.0, lon / 60.0));
					}
				}
			}

			// The previous values are updated for every record, including ones with no trigger, so
			// the edge test always compares neighbouring records.
			lastBrakeValue = brakeValue;
			lastSpeedValue = speedValue;
		}

		// Returning here before loading the file means no style is added when there are no
		// triggers.
		if (brakeTriggerPositions.Count == 0)
		{
			return;
		}

		var xmlDoc = new XmlDocument();
		xmlDoc.Load(filename);
		var ns = new XmlNamespaceManager(xmlDoc.NameTable);
		ns.AddNamespace("kml", "http://www.opengis.net/kml/2.2");
		XmlNode? kmlDocNode = xmlDoc.SelectSingleNode("//kml:Document", ns);
		// If the file has no KML Document element, it is left exactly as it was saved.
		if (kmlDocNode == null)
		{
			return;
		}

		XmlElement styleEl = xmlDoc.CreateElement("Style", "http://www.opengis.net/kml/2.2");
		// This id must match the "#braketrigger" styleUrl used by each placemark below.
		styleEl.SetAttribute("id", "braketrigger");
		XmlElement iconStyleEl = xmlDoc.CreateElement("IconStyle", "http://www.opengis.net/kml/2.2");
		XmlElement colourEl = xmlDoc.CreateElement("color", "http://www.opengis.net/kml/2.2");
		// Google Earth uses aabbggrr ordering, so pure red is ff0000ff.
		colourEl.InnerText = "ff0000ff";
		iconStyleEl.AppendChild(colourEl);
		XmlElement iconScaleEl = xmlDoc.CreateElement("scale", "http://www.opengis.net/kml/2.2");
		iconScaleEl.InnerText = "1.0";
		iconStyleEl.AppendChild(iconScaleEl);
		XmlElement iconEl = xmlDoc.CreateElement("Icon", "http://www.opengis.net/kml/2.2");
		XmlElement hrefEl = xmlDoc.CreateElement("href", "http://www.opengis.net/kml/2.2");
		// Google's public red circle pushpin asset.
		hrefEl.InnerText = "http://maps.google.com/mapfiles/kml/shapes/circle.png";
		iconEl.AppendChild(hrefEl);
		iconStyleEl.AppendChild(iconEl);
		styleEl.AppendChild(iconStyleEl);
		kmlDocNode.AppendChild(styleEl);

		int triggerIndex = 1;
		foreach ((double lat, double lon) in brakeTriggerPositions)
		{
			XmlElement placemarkEl = xmlDoc.CreateElement("Placemark", "http://www.opengis.net/kml/2.2");
			XmlElement nameEl = xmlDoc.CreateElement("name", "http://www.opengis.net/kml/2.2");
			// The index is only shown when there is more than one trigger, giving names such as
			// "<label> 1" and "<label> 2".
			nameEl.InnerText = brakeTriggerPositions.Count == 1
				? Properties.Resources.KmlExportBrakeTrigger
				: $"{Properties.Resources.KmlExportBrakeTrigger} {triggerIndex}";
			placemarkEl.AppendChild(nameEl);

			XmlElement styleUrlEl = xmlDoc.CreateElement("styleUrl", "http://www.opengis.net/kml/2.2");
			styleUrlEl.InnerText = "#braketrigger";
			placemarkEl.AppendChild(styleUrlEl);

			XmlElement pointEl = xmlDoc.CreateElement("Point", "http://www.opengis.net/kml/2.2");
			XmlElement coordsEl = xmlDoc.CreateElement("coordinates", "http://www.opengis.net/kml/2.2");
			// KML point coordinates are in lon,lat order, with optional elevation as the third value.
			coordsEl.InnerText = string.Format(CultureInfo.InvariantCulture, "{0},{1},0", lon, lat);
			pointEl.AppendChild(coordsEl);
			placemarkEl.AppendChild(pointEl);

			kmlDocNode.AppendChild(placemarkEl);
			triggerIndex++;
		}

		xmlDoc.Save(filename);
	}

	/// <summary>
	/// Adds gate placemarks and styles to an existing KML file
	/// </summary>
	/// <param name="filename">KML file to modify</param>
	/// <param name="gates">List of gates to add</param>
	private static void AppendGatesToKml(string filename, List<GateSettings> gates)
	{
		// Load existing KML file
		XmlDocument xmlDoc = new XmlDocument();
		xmlDoc.Load(filename);

		// Add namespace manager
		XmlNamespaceManager ns = new XmlNamespaceManager(xmlDoc.NameTable);
		ns.AddNamespace("kml", "http://www.opengis.net/kml/2.2");

		// Find the Document node
		XmlNode kmlDocNode = xmlDoc.SelectSingleNode("//kml:Document", ns);
		if (kmlDocNode == null)
		{
			return;
		}

		// Create a style for gates (green, bold line)
		XmlElement styleEl = xmlDoc.CreateElement("Style", "http://www.opengis.net/kml/2.2");
		styleEl.SetAttribute("id", "gateline");

		XmlElement lineStyleEl = xmlDoc.CreateElement("LineStyle", "http://www.opengis.net/kml/2.2");
		XmlElement colorEl = xmlDoc.CreateElement("color", "http://www.opengis.net/kml/2.2");
		colorEl.InnerText = "ff00ff00"; // fluoro green color in ABGR format
		lineStyleEl.AppendChild(colorEl);
		XmlElement widthEl = xmlDoc.CreateElement("width", "http://www.opengis.net/kml/2.2");
		widthEl.InnerText = "3";
		lineStyleEl.AppendChild(widthEl);
		styleEl.AppendChild(lineStyleEl);

		XmlElement iconStyleEl = xmlDoc.CreateElement("IconStyle", "http://www.opengis.net/kml/2.2");
		XmlElement iconScaleEl = xmlDoc.CreateElement("scale", "http://www.opengis.net/kml/2.2");
		// A zero icon scale hides the pushpin drawn at each gate's reference point, so only its
		// label and the line show.
		iconScaleEl.InnerText = "0";
		iconStyleEl.AppendChild(iconScaleEl);
		styleEl.AppendChild(iconStyleEl);

		XmlElement labelStyleEl = xmlDoc.CreateElement("LabelStyle", "http://www.opengis.net/kml/2.2");
		XmlElement labelColorEl = xmlDoc.CreateElement("color", "http://www.opengis.net/kml/2.2");
		labelColorEl.InnerText = "ff00ff00"; // fluoro green color in ABGR format
		labelStyleEl.AppendChild(labelColorEl);
		XmlElement labelScaleEl = xmlDoc.CreateElement("scale", "http://www.opengis.net/kml/2.2");
		labelScaleEl.InnerText = "0.8";
		labelStyleEl.AppendChild(labelScaleEl);
		styleEl.AppendChild(labelStyleEl);

		kmlDocNode.AppendChild(styleEl);

		// Add each gate as a placemark with point and line
		foreach (GateSettings gate in gates)
		{
			// Gates with any of reference, start or end missing cannot be placed and are skipped
			// without notice.
			if (!gate.Reference.HasValue || !gate.StartPoint.HasValue || !gate.EndPoint.HasValue)
			{
				continue;
			}

			// Convert the gate points to lat/long/height
			Geodetic referencePoint = gate.Reference.Value;
			// Start and end points are stored relative to the gate reference. They are converted
			// through ECEF to absolute geodetic coordinates, using the EGM96 variants on both
			// legs.
			Geodetic startPointLLH = gate.StartPoint.Value.ToEcefEGM96(referencePoint).ToGeodeticEGM96();
			Geodetic endPointLLH = gate.EndPoint.Value.ToEcefEGM96(referencePoint).ToGeodeticEGM96();

			// Convert radians to decimal degrees. The gates elevation must be flat or the line maybe draw under ground
			double startLat = startPointLLH.Latitude * DataConversion.RADIANS_TO_DEGREES;
			double startLon = startPointLLH.Longitude * DataConversion.RADIANS_TO_DEGREES;
			double endLat = endPointLLH.Latitude * DataConversion.RADIANS_TO_DEGREES;
			double endLon = endPointLLH.Longitude * DataConversion.RADIANS_TO_DEGREES;

			double refLat = referencePoint.Latitude * DataConversion.RADIANS_TO_DEGREES;
			double refLon = referencePoint.Longitude * DataConversion.RADIANS_TO_DEGREES;

			// Create Placemark element
			XmlElement placemarkEl = xmlDoc.CreateElement("Placemark", "http://www.opengis.net/kml/2.2");

			// Add name element
			XmlElement nameEl = xmlDoc.CreateElement("name", "http://www.opengis.net/kml/2.2");
			// Key is the fallback name when the gate has no caption.
			nameEl.InnerText = gate.Caption ?? gate.Key;
			placemarkEl.AppendChild(nameEl);

			// Add style reference
			XmlElement styleUrlEl = xmlDoc.CreateElement("styleUrl", "http://www.opengis.net/kml/2.2");
			styleUrlEl.InnerText = "#gateline";
			placemarkEl.AppendChild(styleUrlEl);

			// Create MultiGeometry element to hold both LineString and Point
			XmlElement multiGeomEl = xmlDoc.CreateElement("MultiGeometry", "http://www.opengis.net/kml/2.2");

			// Create LineString
			XmlElement lineStringEl = xmlDoc.CreateElement("LineString", "http://www.opengis.net/kml/2.2");

			XmlElement altitudeModeEl = xmlDoc.CreateElement("altitudeMode", "http://www.opengis.net/kml/2.2");
			// Clamping to ground draws the line on the terrain surface regardless of the altitude
			// value, which is written as 0.
			altitudeModeEl.InnerText = "clampToGround";
			lineStringEl.AppendChild(altitudeModeEl);

			// coordinates add lon, lat, height
			XmlElement coordsEl = xmlDoc.CreateElement("coordinates", "http://www.opengis.net/kml/2.2");
			// Both line vertices are written in lon,lat order and in invariant culture, just like
			// the trigger points.
			coordsEl.InnerText = string.Format(CultureInfo.InvariantCulture, "{0},{1},0 {2},{3},0", startLon, startLat, endLon, endLat);
			lineStringEl.AppendChild(coordsEl);

			multiGeomEl.AppendChild(lineStringEl);

			// Create Point for reference
			XmlElement pointEl = xmlDoc.CreateElement("Point", "http://www.opengis.net/kml/2.2");
			XmlElement pointCoordsEl = xmlDoc.CreateElement("coordinates", "http://www.opengis.net/kml/2.2");
			pointCoordsEl.InnerText = string.Format(CultureInfo.InvariantCulture, "{0},{1},0", refLon, refLat);
			pointEl.AppendChild(pointCoordsEl);

			multiGeomEl.AppendChild(pointEl);
			placemarkEl.AppendChild(multiGeomEl);

			kmlDocNode.AppendChild(placemarkEl);
		}

		// Save the updated KML file
		xmlDoc.Save(filename);
	}

	/// <summary>
	/// This hook returns the records unchanged by default, so an override can filter or replace the
	/// second-pass records.
	/// </summary>
	protected virtual IEnumerable<ChannelsRecord> OnRecordsReceivedForSecondIteration(PluginViewModelBase plugin, SessionBase session, IEnumerable<ChannelsRecord> recordsProcessed)
	{
		return recordsProcessed;
	}

	protected internal virtual SessionChannelInfo? GetMainDependantChannelOfPluginDefinedChannel(SessionBase session,
		PluginViewModelBase plugin, PluginDefinedChannel pluginChannel)
	{
		return null;
	}

	protected internal virtual IEnumerable<SessionChannelInfo>? GetDependantChannelsForPluginDefinedGauge(
		SessionBase session, PluginViewModelBase plugin, string pluginDefinedGaugeKey)
	{
		return null;
	}
	
	protected virtual IEnumerable<SessionChannelInfo>? GetDependantChannelsForPluginDefinedChannel(SessionBase session,
		PluginViewModelBase plugin, PluginDefinedChannel pluginChannel)
	{
		// Only the XYCompare_Distance channel has dependencies defined here. Any other channel, or
		// a missing map or session, gives null.
		if (pluginChannel?.Channel?.Name == "XYCompare_Distance")
		{
			if (plugin?.MapVM != null && session != null)
			{
				// Return the channels needed to compute the XYCompare_Distance channel.
				var result = new List<SessionChannelInfo>();

				// The latitude, longitude and heading channels of every active comparison are
				// included, so the distance can be recomputed against each of them.
				foreach (XYComparisonSettings xySettings in plugin.MapVM.xyComparisonSettings.Values)
				{
					if (xySettings != null && xySettings.IsActive)
					{
						AddSessionChannelInfo(result, session, plugin, xySettings.LatitudeChannel?.Channel);
						AddSessionChannelInfo(result, session, plugin, xySettings.LongitudeChannel?.Channel);
						AddSessionChannelInfo(result, session, plugin, xySettings.HeadingChannel?.Channel);
					}
				}

				// Fixed channels
				AddSessionChannelInfo(result, session, plugin, new MelmevoChannel(string.Empty, 0.0, VBoxChannel.Speed));
				AddSessionChannelInfo(result, session, plugin, new MelmevoChannel(string.Empty, 0.0, VBoxChannel.Latitude));
				AddSessionChannelInfo(result, session, plugin, new MelmevoChannel(string.Empty, 0.0, VBoxChannel.Longitude));
				// These two time-of-day channels are looked up by name only. If the session lacks
				// them, AddSessionChannelInfo drops them.
				AddSessionChannelInfo(result, session, plugin, new MelmevoChannel("GNSSToD", 0.0));
				AddSessionChannelInfo(result, session, plugin, new MelmevoChannel("IMUToD", 0.0));

				return result;
			}
		}

		return null;
	}

	private static void AddSessionChannelInfo(List<SessionChannelInfo> list, SessionBase session, PluginViewModelBase plugin, MelmevoChannel? ch)
	{
		if (ch == null) return;
		SessionChannelInfo? sci = session.GetSessionChannelInfo(ch, plugin);
		// Duplicates are suppressed, so a channel shared by a comparison and the fixed list
		// appears once.
		if (sci != null && !list.Contains(sci))
		{
			list.Add(sci);
		}
	}

	/// <summary>
	/// This function is called when the plugin is initialised.
	/// </summary>
	protected virtual void OnPluginInitialise(PluginViewModelBase plugin)
	{
	}
	
	protected internal virtual void OnlineOfflineModeChanged(PluginViewModelBase plugin, bool isonline)
	{
	}

	protected virtual void OnDeserialized(PluginViewModelBase plugin, System.Runtime.Serialization.StreamingContext context)
	{
		// Multiple-runs tests skip the main initialisation after deserialisation.
		if (plugin is not MultipleRunsTestViewModel)
		{
			PluginInitialisedMain(plugin);
		}
	}

	protected virtual void OnConfigurationChanged(PluginViewModelBase plugin)
	{
	}

	protected internal virtual void OnRestart(PluginViewModelBase plugin)
	{
		// This clears the per-run live state so a restarted test does not carry over the previous
		// UTC times, speed extremes or progress.
		plugin.CurrentGPSRecord = null;
		plugin.CurrentUTCTime = 0;
		plugin.PreviousUTCTime = 0;
		plugin.MaxSpeed = 0;
		plugin.MinSpeed = 0;

		plugin.SampleProgress = 0;
		plugin.PrevSampleProgress = 0;

		plugin.TestInProgressInOnlineMode = false;
		plugin.LastSessionInitiated = null;
	}

	protected virtual void OnRecordReceivedPreProcess(PluginViewModelBase plugin, SessionBase session, ChannelsRecord record)
	{

	}

	protected virtual void OnRecordReceived(PluginViewModelBase plugin, SessionBase session, ChannelsRecord record, bool passToTest)
	{

	}

	protected virtual void OnSessionBeforeRemove(PluginViewModelBase plugin, SessionBase session, bool removedForRescanning, bool resetMode = false)
	{

	}

	protected virtual void OnCalibrationInitiatedOnSession(PluginViewModelBase plugin, SessionBase session)
	{

	}

	/// <summary>
	/// This function is called when the session has been removed from the session but before the plugin is removed.
	/// </summary>
	/// <param name="plugin"></param>
	/// <param name="session"></param>
	/// <param name="removedForRescanning"></param>
	/// <param name="resetMode">true if we are resetting the plugin 
	/// (i.e. Removing all data in a VehicleExplorer plugin followed by a restart</param>
	protected virtual void OnSessionRemoved(PluginViewModelBase plugin, SessionBase session, bool removedForRescanning, bool resetMode = false)
	{

	}


	/// <summary>
	/// This function is called when the scan of the session information on the timing screen has been aborted.
	/// </summary>
	protected virtual void OnSessionScanAborted(PluginViewModelBase plugin, SessionBase session)
	{

	}

	/// <summary>
	/// This function is called whenever a different session is selected on the timing screen.
	/// Currently this function is called when the session has been changed on the RESULTS tab only(by right clicking on an actual result again).
	/// This session information may or may not be populated, no plugin specific session information can be retrieved here as the plugin derived class 
	/// has not been initialised.
	/// </summary>
	/// <param name="plugin"></param>
	/// <param name="session"></param>
	protected virtual void OnSessionSelectionChange(PluginViewModelBase plugin, PluginLevelSessionInfo? session)
	{
	}

	/// <summary>
	/// This function is called when the session information on the timing screen has been scanned for and before the plugin is initialsed.
	/// No plugin specific session information can be retrieved here as the plugin derived class has not been initialised.
	/// </summary>
	protected virtual void OnSessionScanFinished(PluginViewModelBase plugin, SessionBase session)
	{

	}


	/// <summary>
	/// This function is called when the scan of the session information on the timing screen is initiated.
	/// </summary>
	protected virtual void OnSessionScanInitiated(PluginViewModelBase plugin, SessionBase session)
	{

	}

	/// <summary>
	/// This function is called when ALL session scanning has finished on the timing screen
	/// </summary>
	protected virtual void OnAllSessionScansFinished(PluginViewModelBase plugin, bool channelSmoothingReload)
	{
		// Build the XYCompare outline files
		if (plugin?.MapVM == null) return;
		// Outlines are rebuilt from the fresh scan state before the distance channel is added to
		// the Y axis.
		BuildOrRefreshXYCompareOutlines(plugin);

		// Add the XYCompare distance channel to the Y-Axis if that was requested.
		if (plugin.MapVM.autoAddXYCompareChannelPending)
		{
			// The flag is cleared before the channel is added, so the channel is added at most
			// once per request.
			plugin.MapVM.autoAddXYCompareChannelPending = false;
			// The name must match "XYCompare_Distance" exactly, because the dependency lookup
			// compares it with ==.
			ChannelInfo xyChannel = new ChannelInfo(new MelmevoChannel("XYCompare_Distance", 0.0, "m"), (ResourceMapper?)null);
			IncludeChannelInYAxis(plugin, xyChannel);
		}
	}

	private void BuildOrRefreshXYCompareOutlines(PluginViewModelBase plugin)
	{
		// A snapshot copy is iterated, so the session list can change without breaking this loop.
		List<PluginLevelSessionInfo> sessions = plugin.SessionInfoList?.ToList() ?? new List<PluginLevelSessionInfo>();
		foreach (PluginLevelSessionInfo session in sessions)
		{
			string? sessionKey = session?.Session?.SessionKey;
			if (string.IsNullOrEmpty(sessionKey)) continue;

			// Outline keys are per session. Removing before re-adding means a refresh replaces the
			// old outline rather than duplicating it.
			string outlineKey = "XYCompare_" + sessionKey;

			// First time round this will be empty so nothing to remove
			plugin.MapVM.RemoveOutlineFile(outlineKey);

			XYComparisonSettings? compareSettings = plugin.MapVM.GetXYComparisonSettings(sessionKey);
			if (IsCompareSettingsUsable(compareSettings) == false) continue;

			// Session-scoped snapshot of the points, times and lags of this scan.
			XYComparePerScanState scanState = plugin.GetXYComparePerScanState(sessionKey);
			// At least two points are needed to form an outline. Point and time lists of different
			// lengths cannot be paired, so that session is skipped.
			if (scanState.FreshPoints.Count < 2
				|| scanState.FreshPoints.Count != scanState.FreshUtcTimes.Count)
			{
				continue;
			}
			session.Session.GetPositionReference(out Ecef? referenceEcef, out Geodetic? referencePoint);
			if(!referencePoint.HasValue) continue;

			// Copies are taken so the outline does not share lists with the per-scan state.
			var outlinePoints = new List<Melmevo.WPF.Controls.LatLongAndXY>(scanState.FreshPoints);

			var utcTimesTicks = new List<double>(scanState.FreshUtcTimes);

			// Lags are only included when time lag auto-detection is enabled
			List<double>? lags = (compareSettings.AutoDetectTimeLag && scanState.FreshLagSeconds.Count == scanState.FreshPoints.Count)
				? new List<double>(scanState.FreshLagSeconds)
				: null;

			var file = new Melmevo.VBOXTestSuite.PluginBase.Map.OutlineFile(outlineKey, "XY Compare", outlinePoints, referencePoint.Value, plugin.MapVM.CompareReferenceColour, false, true, false, false, null, sessionKey)
			{
				UtcTimes = utcTimesTicks,
				Lags = lags
			};

			plugin.MapVM.AddOutlineFile(file, true);
		}
	}


	/// <summary>
	/// This function is called when the graph is being built and the plugin is to be selected/activated on the UI by calling
	/// pluginContainerDetails.SelectItem(plugin);, do not call this multiple times from this function as it can initiate further
	/// events that should only be initiated once
	/// No plugin specific session information can be retrieved here as the plugin derived class has not been initialised.
	/// </summary>
	protected virtual void OnGraphSelected(PluginViewModelBase plugin)
	{

	}

	protected virtual void PluginLoaded(PluginViewModelBase plugin)
	{

	}

	/// <summary>
	/// This function is called when the plugin is closing.
	/// </summary>
	protected virtual void OnPluginClosing(PluginViewModelBase plugin)
	{

	}

	/// <summary>
	/// This function is called a Session has either been added to or removed from the collection of Sessions.
	/// </summary>
	/// <param name="goingtoRescanData">This paramter indicates that the data will be rescanned and the parameter can be whether or not a session is valid or not.</param>
	protected virtual void OnSessionDataChanged(PluginViewModelBase plugin, bool goingtoRescanData)
	{

	}

	protected virtual void OnOnlineConnection(OnlineEmptySession info, PluginViewModelBase plugin)
	{
		// On a new online connection, a toggled vehicle-dimension overlay is switched off and its
		// drawing cleared.
		if (plugin != null && plugin.HasMap && plugin.MapVM.VehicleDimensionToggled)
		{
			plugin.MapVM.VehicleDimensionToggled = false;
			plugin.MapVM.ClearDimensionsIfNotToggled();
		}
	}

	/// <summary>
	/// This function is called when the data of an online empty session has changed.
	/// </summary>
	protected virtual void OnlineEmptySessionDataChanged(PluginViewModelBase plugin, OnlineEmptySession session)
	{

	}

	protected internal virtual void Activated(PluginViewModelBase plugin)
	{
		if (plugin.HasDashboard)
		{
			plugin.DashBoardVM.PluginActivated();
		}

		// Logging is skipped while a session is still loading.
		if (!plugin.IsSessionLoading)
		{
			Log(plugin);
		}

		// Refresh only this plugin if it's predefined channel map is effected by changes in other plugin
		plugin.RefreshThisPluginBasedOnOtherPluginChannelChangesIfRequired();
	}
	
	protected internal virtual void DeActivated(PluginViewModelBase plugin)
	{
		if (plugin.HasDashboard)
		{
			plugin.DashBoardVM.PlunDeActivated();
		}
	}
	
	protected internal virtual object? GetCustomGaugeValue(PluginViewModelBase plugin, string key, ChannelsRecord? record, SessionBase? session,
		TimeSeconds currentTime, SpeedKilometresPerHour currentSpeed, bool isOffline, out DashBoardDataEventArgs.ValueCategory valueCategory)
	{
		// The base returns no custom gauge value, so valueCategory falls back to its default.
		valueCategory = default;
		return null;
	}

	protected internal virtual ReportHeaderBase? FetchReportHeader(PluginViewModelBase plugin)
	{
		return null;
	}

	protected internal virtual Size? GetReportAutoExportPdfSizeInInches(PluginViewModelBase plugin)
	{
		return null;
	}

	/// <summary>
	/// Allows the plugin to return an error message about why a report cannot be generated. If empty or null a report will be generated
	/// </summary>
	/// <returns></returns>
	protected internal virtual string? ReportValidationErrorMessage(PluginViewModelBase plugin)
	{
		return null;
	}

	/// <summary>
	/// Allows the plugin to return a warning message about the report to be generated.
	/// </summary>
	/// <returns></returns>
	protected internal virtual string? ReportValidationWarningMessage(PluginViewModelBase plugin)
	{
		return null;
	}

	protected internal virtual IEnumerable<ReportDataBase> GetReportDataSet(PluginViewModelBase plugin, Type ReportDatabaseType, ReportHeaderBase? header)
	{
		// The report data type must have a constructor that accepts the header. Exactly one
		// instance is yielded by default.
		var subReport = (ReportDataBase)Activator.CreateInstance(ReportDatabaseType, header)!;
		yield return subReport;
	}

	protected internal virtual string? CsvExportContent(PluginViewModelBase plugin)
	{
		return null;
	}

	protected internal virtual string? TxtExportContent(PluginViewModelBase plugin)
	{
		return null;
	}

	#region Calibration

	/// <summary>
	/// Displays the title description of the calibration type
	/// </summary>
	/// <returns></returns>
	public virtual string? CalibrationTitle(PluginViewModelBase plugin, Type? calibrationType)
	{
		return null;
	}

	/// <summary>
	/// Indentifies if the plugin returns a null value it has no need of the calibration type.
	/// </summary>
	/// <returns></returns>
	[Obsolete]
	public virtual bool SkipCalibration(PluginViewModelBase plugin, Type? calibrationType)
	{
		return false;
	}

	public virtual string FileNotCalibratedMessage(PluginViewModelBase plugin, Type CalibrationType)
	{
		// This resource message is the default shown when a file is not calibrated.
		return Melmevo.VBOXTestSuite.PluginBase.Properties.Resources.FileNotCalibrated;
	}

	/// <summary>
	/// Returns the MelmevoChannels required to be able to calibrate the specific calibration. If  this function returns null, 
	/// the Calibration to happen will happen on Initialize, normally this is used when the calibration uses session specific information
	/// like, Sensitivity, range.
	/// For example, if it is a Slip Angle calibration (having a steer and correction sensitivity) it would 
	/// set the session specific steer and correction sensitivity first (defaults->CalibrationInfo.CalibrationSetting)
	/// The Density Slip calibration would require to calibrate at the start of the session
	/// </summary>
	/// <param name="plugin"></param>
	/// <param name="calibrationtype"></param>
	/// <returns></returns>
	public virtual IEnumerable<MelmevoChannel>? ChannelsToCalibrate(PluginViewModelBase plugin, Type calibrationType)
	{
		// Null means no channels are required, so per the summary the calibration happens on
		// initialise.
		return null;
	}

	/// <summary>
	/// Returns the CalibrationOrder number for the calibration type.
	/// </summary>
	/// <param name="calibrationtype"></param>
	/// <returns></returns>
	public virtual int CalibrationOrder(PluginViewModelBase plugin, Type? calibrationType)
	{
		// The default order is 0 for every calibration type.
		return 0;
	}

	/// <summary>
	/// Sets one of the default calibration settings on a Plugin for online (based on functionality in the plugin base)
	/// for example Steer and Correction Sensitivty
	/// Wheel base Front, Inertia, Speed and Correction Sensitivity for Slip Angle.
	/// Inertia Front and Inertia, Rear and Correction Sensitivity for Density Slip.
	/// </summary>
	/// <param name="plugin"></param>
	/// <param name="calibrationType"></param>
	protected internal virtual void CalibrationSettingChangeDefault(PluginViewModelBase plugin, Type calibrationType)
	{

	}

	#endregion
}
