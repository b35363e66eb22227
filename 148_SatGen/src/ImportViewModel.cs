/*
 * Loads routes and trajectories into the edited scenario from KML, NMEA, VBOX and CSV files, from
 * scripts and from orbital parameters, with the import options stored in AppSettings. ImportFile
 * picks the ImportService parser for the mode and passes its ImportedData to ApplyImportedData,
 * which checks it on the UI dispatcher, adds map markers and loads any trajectory as read-only.
 * The Browse methods show a file dialog, set ImportStatus to Importing and run the import on a
 * background task. OnMapChanged later ends that state when the map raises event 0, switches the
 * editor mode and zooms to the markers once the map has initialised. ReloadImportedTrajectory
 * re-reads a linked NMEA or VBOX file. The event handlers added in the constructor are removed in
 * DisposeVM.
 */
using Microsoft.Win32;
using Melmevo.Geodetics;
using Melmevo.Gnss.SatGen;
using Melmevo.Kinematics;
using Melmevo.MapsLibrary.Model;
using Melmevo.SatGen;
using Melmevo.SatGen.Core;
using Melmevo.SatGen.Core.Services;
using Melmevo.SatGen.Properties;
using Melmevo.Utilities;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using static Melmevo.SatGen.Core.Services.ImportService;
using ViewModelLocator = Melmevo.SatGen.ViewModelLocator;
using Dynamics = Melmevo.Kinematics.Dynamics;

// 'Import' module includes functionality that is unique to all scenarios with imported route.
internal partial class ImportViewModel : ScenarioEditorViewModel
{
	
	/// <summary>
	/// Map that gets the imported markers and is reset before a trajectory is applied; its
	/// MapChanged event ends the Importing state.
	/// </summary>
	private readonly RouteMapViewModel routeMap;
	
	/// <summary>
	/// Gets the imported trajectory as read-only and is asked for a route update after it.
	/// </summary>
	private readonly ScenarioRouteViewModel2 scenarioRoute;
	
	/// <summary>
	/// Holds the parsers for each import source; every import path in this class goes through it.
	/// </summary>
	private readonly ImportService importService;
	/// <summary>
	/// Backing store for the import option properties below, so their values live in the settings
	/// object, not in this view model.
	/// </summary>
	private readonly AppSettings settings;
	/// <summary>
	/// Set to Importing by BrowseAndImport; OnMapChanged, ClearBusyStatus and the background task's
	/// catch block set it back to None.
	/// </summary>
	private ImportStatus importStatus;

	/// <summary>
	/// The two subscriptions made here keep this view model referenced by routeMap and settings
	/// until DisposeVM removes them.
	/// </summary>
	public ImportViewModel(SimulationModel simulationModel, RouteMapViewModel routeMap, ScenarioRouteViewModel2 scenarioRoute, ImportService importService, AppSettings settings) : base(simulationModel)
	{
		this.routeMap = routeMap;
		this.scenarioRoute = scenarioRoute;
		this.importService = importService;
		this.settings = settings;
		this.routeMap.MapChanged += new EventHandler<MarkerEventArgs>(this.OnMapChanged);
		settings.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(this.OnSettingsPropertyChanged);
	}

	/// <summary>
	/// Each option property reads and writes the matching settings value and raises a UI change
	/// notification, with the property name taken from StringLookup.
	/// </summary>
	public ImportMode ImportMode
	{
		get
		{
			return this.settings.ImportMode;
		}
		set
		{
			this.settings.ImportMode = value;
			base.OnPropertyChangedUI(StringLookup.LookupString(31015), (InvokeMode)ResourceArrays.GetInt32(3));
		}
	}

	public ImportStatus ImportStatus
	{
		get
		{
			return this.importStatus;
		}
		set
		{
			this.importStatus = value;
			base.OnPropertyChangedUI(StringLookup.LookupString(30986), (InvokeMode)ResourceArrays.GetInt32(3));
		}
	}

	public bool KmlUseHeightAsStopTime
	{
		get
		{
			return this.settings.KmlUseHeightAsStopTime;
		}
		set
		{
			this.settings.KmlUseHeightAsStopTime = value;
			base.OnPropertyChangedUI(StringLookup.LookupString(31099), (InvokeMode)ResourceArrays.GetInt32(3));
		}
	}

	public int KmlRepeatCount
	{
		get
		{
			return this.settings.KmlRepeatCount;
		}
		set
		{
			this.settings.KmlRepeatCount = value;
			base.OnPropertyChangedUI(StringLookup.LookupString(32017), (InvokeMode)ResourceArrays.GetInt32(3));
		}
	}

	public bool NmeaSmoothData
	{
		get
		{
			return this.settings.NmeaSmoothData;
		}
		set
		{
			this.settings.NmeaSmoothData = value;
			base.OnPropertyChangedUI(StringLookup.LookupString(32091), (InvokeMode)ResourceArrays.GetInt32(3));
		}
	}

	public int NmeaSmoothingLevel
	{
		get
		{
			return this.settings.NmeaSmoothingLevel;
		}
		set
		{
			this.settings.NmeaSmoothingLevel = value;
			base.OnPropertyChangedUI(StringLookup.LookupString(32190), (InvokeMode)ResourceArrays.GetInt32(3));
		}
	}

	/// <summary>
	/// Stored as a single bool: the getter maps false and true to two fixed option values, and the
	/// setter stores true only for the second, so any other value reads back as the first.
	/// </summary>
	public NmeaTrajectoryOptions NmeaTrajectoryOptions
	{
		get
		{
			if (!this.settings.NmeaUseRmcVtgGroundSpeed)
			{
				return (NmeaTrajectoryOptions)ResourceArrays.GetInt32(1);
			}
			return (NmeaTrajectoryOptions)ResourceArrays.GetInt32(4);
		}
		set
		{
			this.settings.NmeaUseRmcVtgGroundSpeed = (int)value == ResourceArrays.GetInt32(4);
			base.OnPropertyChangedUI(StringLookup.LookupString(32158), (InvokeMode)ResourceArrays.GetInt32(3));
		}
	}

	public bool CsvInDegrees
	{
		get
		{
			return this.settings.CsvInDegrees;
		}
		set
		{
			this.settings.CsvInDegrees = value;
			base.OnPropertyChangedUI(StringLookup.LookupString(32253), (InvokeMode)ResourceArrays.GetInt32(3));
		}
	}

	public char CsvDelimiter
	{
		get
		{
			return this.settings.CsvDelimiter;
		}
		set
		{
			this.settings.CsvDelimiter = value;
			base.OnPropertyChangedUI(StringLookup.LookupString(25097), (InvokeMode)ResourceArrays.GetInt32(3));
		}
	}

	/// <summary>
	/// Returns ApplyImportedData's result. KML and CSV files are read here on the calling thread,
	/// and NMEA and VBOX paths go to the service. File read errors are not caught here;
	/// BrowseAndImport catches them.
	/// </summary>
	public bool ImportFile(ImportMode mode, string filePath, bool confirmReplace = true)
	{
		bool result = false;
		// For every mode but NMEA, one particular altitude datum is swapped for another before
		// parsing; NMEA keeps the scenario's datum and passes it on to the parser.
		if (mode != ImportMode.NMEA && (int)EditedScenario.AltitudeDatum == ResourceArrays.GetInt32(58))
		{
			EditedScenario.AltitudeDatum = (GravitationalModel)ResourceArrays.GetInt32(59);
		}
		switch (mode)
		{
		case ImportMode.KML:
			string kmlText = File.ReadAllText(filePath);
			ImportedData kmlData = this.importService.ImportKML(kmlText, this.KmlRepeatCount, this.KmlUseHeightAsStopTime);
			result = this.ApplyImportedData(filePath, kmlData, confirmReplace);
			// Set after ApplyImportedData and only when the file gave a route, so a KML import
			// leaves the scenario read-only and linked to the file. ApplyImportedData returns
			// false for a route without a trajectory, so its result does not tell this.
			if (string.IsNullOrEmpty(kmlData.ErrorMessage) && kmlData.Route != null && kmlData.Route.Any())
			{
				EditedScenario.CanEdit = false;
				EditedScenario.ImportedTrajectoryData = new ImportedTrajectoryData((ImportedTrajectoryData.ImportedDataType)ResourceArrays.GetInt32(27), filePath, this.KmlUseHeightAsStopTime, null);
			}
			break;
		case ImportMode.NMEA:
		{
			// The start time is the scenario's UTC simulation time turned into GNSS time with the
			// current leap seconds; each delay is passed only when enabled, or null.
			GnssTime nmeaStartTime = GnssTime.FromUtc(EditedScenario.SimulationTime, LeapSecondsHelper.GetLeapSeconds());
			TimeSpan? nmeaStartDelay = ((!EditedScenario.IsStartDelayEnabled) ? null : new TimeSpan?(EditedScenario.StartDelay));
			TimeSpan? nmeaEndDelay = ((!EditedScenario.IsEndDelayEnabled) ? null : new TimeSpan?(EditedScenario.EndDelay));
			// A smoothing level of 0 is passed when smoothing is off, whatever NmeaSmoothingLevel
			// holds.
			ImportedData nmeaData = this.importService.ImportNMEA(filePath, nmeaStartTime, EditedScenario.AltitudeDatum, this.NmeaSmoothData ? this.NmeaSmoothingLevel : 0, this.NmeaTrajectoryOptions, nmeaStartDelay, nmeaEndDelay);
			result = this.ApplyImportedData(filePath, nmeaData, confirmReplace);
			break;
		}
		case ImportMode.VBOX:
		{
			GnssTime vboxStartTime = GnssTime.FromUtc(EditedScenario.SimulationTime, LeapSecondsHelper.GetLeapSeconds());
			TimeSpan? vboxStartDelay = ((!EditedScenario.IsStartDelayEnabled) ? null : new TimeSpan?(EditedScenario.StartDelay));
			TimeSpan? vboxEndDelay = ((!EditedScenario.IsEndDelayEnabled) ? null : new TimeSpan?(EditedScenario.EndDelay));
			ImportedData vboxData = this.importService.ImportVBOX(filePath, vboxStartTime, EditedScenario.AltitudeDatum, vboxStartDelay, vboxEndDelay);
			result = this.ApplyImportedData(filePath, vboxData, confirmReplace);
			break;
		}
		case ImportMode.CSV:
		{
			string[] csvLines = File.ReadAllLines(filePath);
			// CsvInDegrees is negated, so the service gets true when the values are not in
			// degrees.
			ImportedData csvData = this.importService.ImportCSV(csvLines, CsvDelimiter, !CsvInDegrees);
			result = this.ApplyImportedData(filePath, csvData, confirmReplace);
			// As with KML, the CSV import locks editing and records the file link when the
			// file gave a route.
			if (string.IsNullOrEmpty(csvData.ErrorMessage) && csvData.Route != null && csvData.Route.Any())
			{
				EditedScenario.CanEdit = false;
				// CSV passes a fixed true where KML passes KmlUseHeightAsStopTime.
				EditedScenario.ImportedTrajectoryData = new ImportedTrajectoryData((ImportedTrajectoryData.ImportedDataType)ResourceArrays.GetInt32(27), filePath, true, null);
			}
			break;
		}
		}
		return result;
	}

	/// <summary>
	/// The four Browse methods share BrowseAndImport, each with a wrapper that calls ImportFile
	/// with confirmReplace true.
	/// </summary>
	public void BrowseAndImportKml()
	{
		this.BrowseAndImport(ImportMode.KML, this.ImportKmlFile);
	}

	public void BrowseAndImportNmea()
	{
		this.BrowseAndImport(ImportMode.NMEA, this.ImportNmeaFile);
	}

	public void BrowseAndImportVbox()
	{
		this.BrowseAndImport(ImportMode.VBOX, this.ImportVboxFile);
	}

	public void BrowseAndImportCsv()
	{
		this.BrowseAndImport(ImportMode.CSV, this.ImportCsvFile);
	}

	/// <summary>
	/// An empty sample list resets the map on the UI thread, clears the read-only trajectory and
	/// counts as success. Otherwise data is applied only when the parse status equals one set
	/// value, with no file path; any other status returns false and leaves the scenario as it was.
	/// </summary>
	public bool ImportScript(string script, OutputParameters outputParameters, out SatGenScriptParsedOutput parsedOutput)
	{
		GnssTime gnssTime = GnssTime.FromUtc(EditedScenario.SimulationTime, LeapSecondsHelper.GetLeapSeconds());
		Dynamics dynamics = TransportHelper.GetDynamics(EditedScenario);
		// Falls back to a fixed datum when simulation.EditedScenario is null.
		GravitationalModel altitudeDatum = this.simulation.EditedScenario?.AltitudeDatum ?? (GravitationalModel)ResourceArrays.GetInt32(1);
		ImportedData importedData = this.importService.ImportScript(script, gnssTime, dynamics, altitudeDatum, outputParameters.OutputRateHz, out parsedOutput);
		if (parsedOutput.Samples.Count == 0)
		{
			System.Windows.Application.Current.Dispatcher.Invoke(new Action(this.ResetRouteMap));
			this.scenarioRoute.LoadReadOnlyTrajectory(null, null, null);
			return true;
		}
		if ((int)parsedOutput.Status == ResourceArrays.GetInt32(4))
		{
			return this.ApplyImportedData(null, importedData, true);
		}
		return false;
	}

	/// <summary>
	/// Start time comes from OutputHelper and duration from the scenario's SimulationLength. Data
	/// without a trajectory returns false and is not applied; with one, ApplyImportedData still
	/// needs a non-empty route.
	/// </summary>
	public bool ImportOrbitalTrajectory(OrbitalTrajectoryParameters parameters)
	{
		GnssTime gnssTime = OutputHelper.GetStartTime(EditedScenario);
		GnssTimeSpan duration = new GnssTimeSpan(EditedScenario.SimulationLength);
		ImportedData importedData = this.importService.ImportOrbitalTrajectory(gnssTime, duration, parameters);
		if (importedData.Trajectory != null)
		{
			return this.ApplyImportedData(null, importedData, true);
		}
		return false;
	}

	/// <summary>
	/// Returns true when there is nothing to reload: no link, an empty path, or a data type other
	/// than NMEA or VBOX, so KML and CSV links are not re-read here. Returns false when the file is
	/// missing and no prompt is allowed, when the prompt is declined, or when the dialog gives no
	/// existing file.
	/// </summary>
	public bool ReloadImportedTrajectory(bool askForMissingFile)
	{
		if (EditedScenario.ImportedTrajectoryData == null || string.IsNullOrEmpty(EditedScenario.ImportedTrajectoryData.FilePath))
		{
			return true;
		}
		ImportMode mode;
		switch (EditedScenario.ImportedTrajectoryData.DataType)
		{
		case ImportedTrajectoryData.ImportedDataType.NMEA:
			mode = ImportMode.NMEA;
			break;
		case ImportedTrajectoryData.ImportedDataType.VBOX:
			mode = ImportMode.VBOX;
			break;
		default:
			return true;
		}
		string text = string.Empty;
		if (File.Exists(EditedScenario.ImportedTrajectoryData.FilePath))
		{
			text = EditedScenario.ImportedTrajectoryData.FilePath;
		}
		else if (askForMissingFile)
		{
			// The error box shows the missing path; only one answer value opens the file dialog,
			// and any other returns false.
			if ((int)ViewModelLocator.Messenger.ShowError(StringLookup.LookupString(25213) + Environment.NewLine + Environment.NewLine + EditedScenario.ImportedTrajectoryData.FilePath + Environment.NewLine + Environment.NewLine + StringLookup.LookupString(25237)) == ResourceArrays.GetInt32(4))
			{
				OpenFileDialog openFileDialog = ImportViewModel.CreateOpenFileDialog(mode);
				if (true == openFileDialog.ShowDialog() && File.Exists(openFileDialog.FileName))
				{
					text = openFileDialog.FileName;
				}
			}
			else
			{
				return false;
			}
		}
		else
		{
			return false;
		}
		if (!string.IsNullOrEmpty(text))
		{
			// This status, set around ImportFile, makes ApplyImportedData skip RequestRouteUpdate;
			// confirmReplace is false, so no replace prompt appears. True is returned whatever
			// ImportFile gives back.
			this.ImportStatus = (ImportStatus)ResourceArrays.GetInt32(3);
			this.ImportFile(mode, text, false);
			this.ImportStatus = ImportStatus.None;
			return true;
		}
		return false;
	}

	/// <summary>
	/// Title and filter come from StringLookup for each of the four modes, with empty strings for
	/// any other; the start folder is a subfolder of a special folder.
	/// </summary>
	private static OpenFileDialog CreateOpenFileDialog(ImportMode mode)
	{
		string text = string.Empty;
		string filter = string.Empty;
		switch (mode)
		{
		case ImportMode.KML:
			text = StringLookup.LookupString(26527);
			filter = StringLookup.LookupString(26593);
			break;
		case ImportMode.NMEA:
			text = StringLookup.LookupString(25603);
			filter = StringLookup.LookupString(25631);
			break;
		case ImportMode.VBOX:
			text = StringLookup.LookupString(25694);
			filter = StringLookup.LookupString(25770);
			break;
		case ImportMode.CSV:
			text = StringLookup.LookupString(25743);
			filter = StringLookup.LookupString(25754);
			break;
		}
		return new OpenFileDialog
		{
			CheckFileExists = true,
			Title = text,
			Filter = filter,
			InitialDirectory = Path.Combine(Environment.GetFolderPath((Environment.SpecialFolder)ResourceArrays.GetInt32(10)), StringLookup.LookupString(25826))
		};
	}

	/// <summary>
	/// IsBusy is set before the dialog opens, and a cancelled dialog or missing file clears it. The
	/// import runs on the thread pool, so file reads and parsing keep off the UI thread, while
	/// ApplyImportedData goes back to the dispatcher.
	/// </summary>
	private void BrowseAndImport(ImportMode mode, Action<string> importAction)
	{
		this.simulation.IsBusy = true;
		OpenFileDialog dlg = ImportViewModel.CreateOpenFileDialog(mode);
		if (true != dlg.ShowDialog() || !File.Exists(dlg.FileName))
		{
			this.simulation.IsBusy = false;
			return;
		}
		if (!string.IsNullOrEmpty(dlg.FileName))
		{
			// On success Busy is not cleared here. It stays until OnMapChanged sees a map event
			// with value 0. Only the failure and decline paths reset it.
			this.ImportStatus = ImportStatus.Importing;
			// The task is not awaited; its exceptions are caught inside, shown with the
			// import-failed message, and ImportStatus is reset.
			Task.Run(delegate
			{
				try
				{
					Action<string> action = importAction;
					action?.Invoke(dlg.FileName);
				}
				catch (Exception ex)
				{
					ViewModelLocator.Messenger.ShowError(Resources.MessageBox_ImportFailed, ex);
					this.ImportStatus = ImportStatus.None;
				}
				finally
				{
					this.simulation.IsBusy = false;
				}
			});
		}
	}

	/// <summary>
	/// Runs the whole check on the UI dispatcher and blocks the caller until it returns. An error
	/// message or an empty route shows an error, clears Importing and returns false. With a
	/// trajectory, a scenario that already has locations or timeline entries needs confirmation
	/// when confirmReplace is set, and any answer but one aborts before ResetScenario(false).
	/// </summary>
	private bool ApplyImportedData(string filePath, ImportedData importedData, bool confirmReplace = true)
	{
		return System.Windows.Application.Current.Dispatcher.Invoke<bool>(delegate
		{
			if (!string.IsNullOrEmpty(importedData.ErrorMessage))
			{
				ViewModelLocator.Messenger.ShowError(importedData.ErrorMessage);
				this.ClearBusyStatus();
				return false;
			}
			if (importedData.Route == null || !importedData.Route.Any())
			{
				ViewModelLocator.Messenger.ShowError(Resources.Import_InvalidFile);
				this.ClearBusyStatus();
				return false;
			}
			if (importedData.Trajectory != null)
			{
				if (confirmReplace && (base.EditedScenario.Locations.Any() || base.EditedScenario.SimulationTimeline.Any()) && (int)ViewModelLocator.Messenger.ShowConfirmation(Resources.MessageBox_ImportWarning) != ResourceArrays.GetInt32(16))
				{
					this.ClearBusyStatus();
					return false;
				}
				this.routeMap.ResetScenario(false);
			}
			// Only imports without a trajectory stay editable; the KML and CSV branches of
			// ImportFile may lock the scenario afterwards.
			base.EditedScenario.CanEdit = importedData.Trajectory == null;
			// Only route positions that carry MarkerInfo become map markers.
			this.routeMap.MapService.AddMarkers(importedData.Route.Where((ImportedRoutePosition p) => p.MarkerInfo != null).Select((ImportedRoutePosition p) => p.MarkerInfo).ToList());
			foreach (ImportedRoutePosition item in importedData.Route)
			{
				// A delay is copied only when it is above a fixed threshold and the position has
				// MarkerInfo; positions with no location of the same marker ID are skipped.
				if (!(item.Delay > ResourceArrays.GetDouble(0)) || !(item.MarkerInfo != null))
				{
					continue;
				}
				MapLocation mapLocation = base.EditedScenario.Locations.FirstOrDefault((MapLocation l) => l.ID == item.MarkerInfo.MarkerId);
				if (mapLocation != null)
				{
					mapLocation.Delay = item.Delay;
				}
			}
			if (importedData.Trajectory != null)
			{
				// filePath is null for script and orbital imports. True is returned only with a
				// trajectory, so a route-only import returns false even though its markers were
				// added.
				this.scenarioRoute.LoadReadOnlyTrajectory(importedData.Trajectory, filePath, importedData.AdditionalParameters);
				if (this.ImportStatus != (ImportStatus)ResourceArrays.GetInt32(3))
				{
					this.scenarioRoute.RequestRouteUpdate(true, null);
				}
				return true;
			}
			return false;
		});
	}

	/// <summary>
	/// Events outside the Importing state are ignored. Event value 0 ends the import, sets the
	/// Import editor mode and subscribes OnMapInitialised so the map zooms to the markers.
	/// </summary>
	private void OnMapChanged(object sender, MarkerEventArgs e)
	{
		if (this.ImportStatus != ImportStatus.Importing)
		{
			return;
		}
		if ((int)e.Event == 0)
		{
			this.ImportStatus = ImportStatus.None;
			base.EditedScenario.EditorMode = EditorMode.Import;
			this.routeMap.MapViewModel.Initialised += this.OnMapInitialised;
		}
	}

	/// <summary>
	/// Relays a change to one settings property as a change notification for a property of this
	/// view model.
	/// </summary>
	private void OnSettingsPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
	{
		if (e.PropertyName == StringLookup.LookupString(25829))
		{
			base.OnPropertyChangedUI(StringLookup.LookupString(25814), (InvokeMode)ResourceArrays.GetInt32(3));
		}
	}

	/// <summary>
	/// The new delegates match the earlier ones, since delegate equality compares target and
	/// method, so these lines remove the constructor's subscriptions.
	/// </summary>
	protected override void DisposeVM()
	{
		this.settings.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(this.OnSettingsPropertyChanged);
		this.routeMap.MapChanged -= new EventHandler<MarkerEventArgs>(this.OnMapChanged);
		base.DisposeVM();
	}

	private void ImportKmlFile(string filePath)
	{
		this.ImportFile(ImportMode.KML, filePath, true);
	}

	private void ImportNmeaFile(string filePath)
	{
		this.ImportFile(ImportMode.NMEA, filePath, true);
	}

	private void ImportVboxFile(string filePath)
	{
		this.ImportFile(ImportMode.VBOX, filePath, true);
	}

	private void ImportCsvFile(string filePath)
	{
		this.ImportFile(ImportMode.CSV, filePath, true);
	}

	/// <summary>
	/// Passes true, unlike the ResetScenario(false) call made before a trajectory is applied.
	/// </summary>
	private void ResetRouteMap()
	{
		this.routeMap.ResetScenario(true);
	}

	/// <summary>
	/// Clears only Importing, so the status that ReloadImportedTrajectory sets stays in place until
	/// it resets it.
	/// </summary>
	private void ClearBusyStatus()
	{
		if (this.ImportStatus == ImportStatus.Importing)
		{
			this.ImportStatus = ImportStatus.None;
		}
	}

	/// <summary>
	/// Detaches itself after zooming, so each subscription from OnMapChanged gives one zoom.
	/// </summary>
	private void OnMapInitialised(object sender, EventArgs e)
	{
		this.routeMap.ZoomToMarkers(null);
		this.routeMap.MapViewModel.Initialised -= this.OnMapInitialised;
	}
}
