/*
 * Exposes the import options of an import view model to the view and runs imports. Each option
 * property reads from and writes to the import view model and raises its own change notification.
 * The constructor makes sure ImportMode and CsvDelimiter hold values the view can show.
 * ImportCommand runs the browse-and-import method for the current mode. Property changes from the
 * import view model are raised again on this object, with extra notifications for HasOutput and
 * HasErrors.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using Melmevo.Gnss.SatGen;
using Melmevo.SatGen;
using Melmevo.SatGen.Core;
using Melmevo.SatGen.Properties;
using Melmevo.Utilities;
using Melmevo.WPF.Utilities;


internal class ImportSettingsViewModel : RealTimeEditorBase
{
	public override EditorMode EditorMode
	{
		get
		{
			return EditorMode.SimulationMode;
		}
	}

	public ImportSettingsViewModel(Melmevo.SatGen.Core.SimulationModel dataModel, ImportViewModel importViewModel, RouteMapViewModel routeMapViewModel, ScenarioRouteViewModel2 scenarioRouteViewModel, SimulationTimelineViewModel simulationTimelineViewModel, OutputViewModel outputViewModel) : base(dataModel, routeMapViewModel, scenarioRouteViewModel, simulationTimelineViewModel, outputViewModel)
	{
		this._scenarioGenerationModel = importViewModel;
		// Lists every ImportMode value, so the check below only replaces a stored value that is
		// not a defined member, using the first listed mode.
		this.AvailableImportModes = Enum.GetValues<ImportMode>().ToList<ImportMode>();
		if (!this.AvailableImportModes.Contains(this.ImportMode))
		{
			this.ImportMode = this.AvailableImportModes.FirstOrDefault<ImportMode>();
		}
		// Maps localized display names to delimiter characters; the check below picks from this
		// map's values.
		this.AvailableCsvDelimiters = new Dictionary<string, char>
		{
			{
				Resources.Import_CsvColon,
				':'
			},
			{
				Resources.Import_CsvComma,
				','
			},
			{
				Resources.Import_CsvEquals,
				'='
			},
			{
				Resources.Import_CsvSemicolon,
				';'
			},
			{
				Resources.Import_CsvSpace,
				' '
			}
		};
		if (!this.AvailableCsvDelimiters.ContainsValue(this.CsvDelimiter))
		{
			// A stored delimiter not in the map is replaced by a comma when the map has one,
			// otherwise by the first value; a stored tab would become ','.
			this.CsvDelimiter = (this.AvailableCsvDelimiters.ContainsValue(',') ? this.AvailableCsvDelimiters.Values.First((char a) => a == ',') : this.AvailableCsvDelimiters.Values.First<char>());
		}
		this.ImportCommand = new RelayCommand(new Action<object>(this.ExecuteImportCommand));
		// Forwards the import view model's notifications, so property bindings on this object
		// update when the import view model changes.
		this._scenarioGenerationModel.PropertyChanged += this._scenarioGenerationModel_PropertyChanged;
	}

	public ImportMode ImportMode
	{
		get
		{
			return this._scenarioGenerationModel.ImportMode;
		}
		set
		{
			this._scenarioGenerationModel.ImportMode = value;
			this.OnPropertyChangedUI("ImportMode", InvokeMode.Invoke);
		}
	}

	public bool KmlUseHeightAsStopTime
	{
		get
		{
			return this._scenarioGenerationModel.KmlUseHeightAsStopTime;
		}
		set
		{
			this._scenarioGenerationModel.KmlUseHeightAsStopTime = value;
			this.OnPropertyChangedUI("KmlUseHeightAsStopTime", InvokeMode.Invoke);
		}
	}

	public int KmlRepeatCount
	{
		get
		{
			return this._scenarioGenerationModel.KmlRepeatCount;
		}
		set
		{
			this._scenarioGenerationModel.KmlRepeatCount = value;
			this.OnPropertyChangedUI("KmlRepeatCount", InvokeMode.Invoke);
		}
	}

	public bool NmeaSmoothData
	{
		get
		{
			return this._scenarioGenerationModel.NmeaSmoothData;
		}
		set
		{
			this._scenarioGenerationModel.NmeaSmoothData = value;
			this.OnPropertyChangedUI("NmeaSmoothData", InvokeMode.Invoke);
		}
	}

	public int NmeaSmoothingLevel
	{
		get
		{
			return this._scenarioGenerationModel.NmeaSmoothingLevel;
		}
		set
		{
			this._scenarioGenerationModel.NmeaSmoothingLevel = value;
			this.OnPropertyChangedUI("NmeaSmoothingLevel", InvokeMode.Invoke);
		}
	}

	/// <summary>
	/// Maps the NMEA trajectory option to a checkbox. It reads true only for RmcVtgGroundSpeed;
	/// writing false selects GroundSpeedAndHeading.
	/// </summary>
	public bool NmeaUseRmcVtgGroundSpeed
	{
		get
		{
			return this._scenarioGenerationModel.NmeaTrajectoryOptions == NmeaTrajectoryOptions.RmcVtgGroundSpeed;
		}
		set
		{
			this._scenarioGenerationModel.NmeaTrajectoryOptions = (value ? NmeaTrajectoryOptions.RmcVtgGroundSpeed : NmeaTrajectoryOptions.GroundSpeedAndHeading);
			this.OnPropertyChangedUI("NmeaUseRmcVtgGroundSpeed", InvokeMode.Invoke);
		}
	}

	public bool CsvInDegrees
	{
		get
		{
			return this._scenarioGenerationModel.CsvInDegrees;
		}
		set
		{
			this._scenarioGenerationModel.CsvInDegrees = value;
			this.OnPropertyChangedUI("CsvInDegrees", InvokeMode.Invoke);
		}
	}

	public char CsvDelimiter
	{
		get
		{
			return this._scenarioGenerationModel.CsvDelimiter;
		}
		set
		{
			this._scenarioGenerationModel.CsvDelimiter = value;
			this.OnPropertyChangedUI("CsvDelimiter", InvokeMode.Invoke);
		}
	}

	public List<ImportMode> AvailableImportModes { get; private set; }

	public Dictionary<string, char> AvailableCsvDelimiters { get; private set; }

	public ICommand ImportCommand { get; private set; }

	/// <summary>
	/// Each of the four named modes opens its own browse-and-import step; any other mode value does
	/// nothing.
	/// </summary>
	public void RunImport()
	{
		switch (this.ImportMode)
		{
		case ImportMode.KML:
			this._scenarioGenerationModel.BrowseAndImportKml();
			return;
		case ImportMode.NMEA:
			this._scenarioGenerationModel.BrowseAndImportNmea();
			return;
		case ImportMode.VBOX:
			this._scenarioGenerationModel.BrowseAndImportVbox();
			return;
		case ImportMode.CSV:
			this._scenarioGenerationModel.BrowseAndImportCsv();
			return;
		default:
			return;
		}
	}

	/// <summary>
	/// Every property name is raised again here, so HasOutput is raised twice. A HasErrors change
	/// also raises HasAnyOutput, because that value depends on the error state.
	/// </summary>
	private void _scenarioGenerationModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
	{
		this.OnPropertyChangedUI(e.PropertyName, InvokeMode.Invoke);
		string propertyName = e.PropertyName;
		if (propertyName == "HasOutput")
		{
			this.OnPropertyChangedUI("HasOutput", InvokeMode.Invoke);
			return;
		}
		if (propertyName != "HasErrors")
		{
			return;
		}
		this.OnPropertyChangedUI("HasAnyOutput", InvokeMode.Invoke);
	}

	/// <summary>
	/// Detaches from the import view model before the base class disposes.
	/// </summary>
	protected override void DisposeVM()
	{
		this._scenarioGenerationModel.PropertyChanged -= this._scenarioGenerationModel_PropertyChanged;
		base.DisposeVM();
	}

	/// <summary>
	/// The command parameter is ignored; the mode comes from ImportMode.
	/// </summary>
	private void ExecuteImportCommand(object parameter)
	{
		this.RunImport();
	}

	private readonly ImportViewModel _scenarioGenerationModel;
}
