/*
 * Keeps a text editor document in step with the selected script of a script editor view model, and
 * runs previews after typing stops. Edits are written back into the script's contents. When
 * AutoPreview is on, each edit restarts a one-shot timer whose elapse calls RunPreview. A preview
 * request is dropped while a run is in progress, that is, between RunStarted and ScriptParsed.
 * ScriptParsed either marks the failing lines or, if the map has no markers, drops a marker at the
 * stored start position. A start-position mode lets the user place a map marker, and its location
 * is saved to the app settings.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Timers;
using System.Windows;
using System.Windows.Input;
using QuaneniaSoftware.Text;
using QuaneniaSoftware.Text.Implementation;
using GalaSoft.MvvmLight.Command;
using Melmevo.Geodetics;
using Melmevo.MapsLibrary.Model;
using Melmevo.MapsLibrary.Win.ViewModels;
using Melmevo.SatGen.Core;
using Melmevo.Utilities;


/// <summary>
/// Editor view model for script-driven simulation scenarios, sharing the map, route, timeline and
/// output view models through its base class.
/// </summary>
internal class ScriptEditorViewModel2 : RealTimeEditorBase
{
	public override EditorMode EditorMode
	{
		get
		{
			return EditorMode.SimulationMode;
		}
	}

	public ScriptEditorViewModel2(Melmevo.SatGen.Core.SimulationModel dataModel, ScriptEditorViewModel scriptEditorViewModel, RouteMapViewModel routeMapViewModel, ScenarioRouteViewModel2 scenarioRouteViewModel, SimulationTimelineViewModel simulationTimelineViewModel, OutputViewModel outputViewModel, AppSettings settings) : base(dataModel, routeMapViewModel, scenarioRouteViewModel, simulationTimelineViewModel, outputViewModel)
	{
		this._scenarioGenerationModel = scriptEditorViewModel;
		this._settings = settings;
		this._document = new EditorDocument
		{
			Language = EditorEvents.CreateSyntaxLanguage()
		};
		// AutoReset is false, so the timer fires once per Start; restarting it on each edit delays
		// the preview until edits pause for the full interval.
		this._previewTimer = new Timer(TimeSpan.FromSeconds(ResourceArrays.GetDouble(4)).TotalMilliseconds)
		{
			AutoReset = false
		};
		this._previewTimer.Elapsed += this._previewTimer_Elapsed;
		// The initial text is loaded before Document.TextChanged is subscribed, so loading it
		// neither writes the contents back nor starts the preview timer.
		this.UpdateScript();
		this._scenarioGenerationModel.PropertyChanged += this._scenarioGenerationModel_PropertyChanged;
		this._scenarioGenerationModel.ScriptChanged += this._scenarioGenerationModel_ScriptChanged;
		this._scenarioGenerationModel.RunStarted += this._scenarioGenerationModel_RunStarted;
		this._scenarioGenerationModel.ScriptParsed += this._scenarioGenerationModel_ScriptParsed;
		this.Document.TextChanged += this._document_TextChanged;
		routeMapViewModel.MapChanged += this._editor_MapChanged;
		// All three commands use ShowToolbar as their can-execute check, so they are enabled only
		// while no real-time map view model is attached.
		this.SetStartPositionCommand = new RelayCommand(new Action(this.ToggleSetStartPosition), new Func<bool>(this.CanSetStartPosition));
		this.IntelliPromptCommand = new RelayCommand(new Action(this.ShowIntelliPrompt), new Func<bool>(this.CanIntelliPrompt));
		this.PreviewCommand = new RelayCommand(new Action(this.RunPreview), new Func<bool>(this.CanPreview));
	}

	public IEditorDocument Document
	{
		get
		{
			return this._document;
		}
	}

	public bool ShowToolbar
	{
		get
		{
			return this.RealTimeMapViewModel == null;
		}
	}

	/// <summary>
	/// The setter stores the value and then raises change notifications for three dependent
	/// properties, so bindings that depend on the real-time map refresh.
	/// </summary>
	protected override RealTimeMapViewModel RealTimeMapViewModel
	{
		get
		{
			return this.realTimeMapVm;
		}
		set
		{
			this.realTimeMapVm = value;
			this.OnPropertyChangedUI(StringLookup.LookupString(17794), InvokeMode.Invoke);
			this.OnPropertyChangedUI(StringLookup.LookupString(17815), InvokeMode.Invoke);
			this.OnPropertyChangedUI(StringLookup.LookupString(17888), InvokeMode.Invoke);
		}
	}

	public bool IsSettingStartPosition
	{
		get
		{
			return this._isSettingStartPosition;
		}
		set
		{
			this._isSettingStartPosition = value;
			this.OnPropertyChangedUI("IsSettingStartPosition", InvokeMode.Invoke);
		}
	}

	public ScriptItem SelectedScript
	{
		get
		{
			return this._scenarioGenerationModel.SelectedScript;
		}
	}

	public ScriptOutputLog ScriptOutput
	{
		get
		{
			return this._scenarioGenerationModel.ScriptOutput;
		}
	}

	public ICommand SetStartPositionCommand { get; }

	public ICommand IntelliPromptCommand { get; }

	public ICommand PreviewCommand { get; }

	/// <summary>
	/// Resets the scenario, turns on waypoint editing and the search box, and logs an information
	/// message. With placeMarker true it also adds a waypoint at once, and _editor_MapChanged then
	/// picks up that marker.
	/// </summary>
	public void BeginSettingStartPosition(bool placeMarker)
	{
		this.IsSettingStartPosition = true;
		this.editor.MapViewModel.CanEditWaypoints = true;
		this.editor.MapViewModel.ShowSearchBox = true;
		this.editor.ResetScenario(true);
		this.ScriptOutput.AddMessage(ScriptStatus.Information, StringLookup.LookupString(17881), -1);
		if (placeMarker)
		{
			this.editor.MapViewModel.AddWaypointAtPositionCommand.Execute(null);
		}
	}

	/// <summary>
	/// Turns off only the flag and waypoint editing; the scenario reset done when the mode began is
	/// not undone.
	/// </summary>
	public void CancelSettingStartPosition()
	{
		this.IsSettingStartPosition = false;
		this.editor.MapViewModel.CanEditWaypoints = false;
	}

	/// <summary>
	/// With no selected script, the file name and text are cleared. Otherwise the text is replaced
	/// only when it differs, which avoids a TextChanged that would write the same contents back and
	/// restart the preview timer.
	/// </summary>
	private void UpdateScript()
	{
		if (this.SelectedScript == null)
		{
			this.Document.FileName = string.Empty;
			this.Document.SetText(string.Empty);
			return;
		}
		this.Document.FileName = this.SelectedScript.Title;
		if (!string.Equals(this.Document.CurrentSnapshot.Text, this.SelectedScript.Contents))
		{
			this.Document.SetText(this.SelectedScript.Contents);
		}
	}

	/// <summary>
	/// Stopping the timer first keeps a pending preview from firing while the user is choosing a
	/// position.
	/// </summary>
	public void ToggleSetStartPosition()
	{
		this._previewTimer.Stop();
		if (!this.IsSettingStartPosition)
		{
			this.BeginSettingStartPosition(false);
			return;
		}
		this.CancelSettingStartPosition();
	}

	public void ShowIntelliPrompt()
	{
		EditorEvents.RaiseLanguageLoaded();
	}

	/// <summary>
	/// Called from the UI command and from the timer's Elapsed event, which System.Timers.Timer
	/// raises on a thread-pool thread. The request is skipped with no script, during a run, or
	/// outside simulation mode, and start-position mode is ended before asking the model for a
	/// preview.
	/// </summary>
	public void RunPreview()
	{
		if (this.SelectedScript == null || this._suppressUpdates || (this.EditedScenario.EditorMode != EditorMode.SimulationMode))
		{
			return;
		}
		if (this.IsSettingStartPosition)
		{
			this.CancelSettingStartPosition();
		}
		this._scenarioGenerationModel.RequestPreview(null);
	}

	private void _scenarioGenerationModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
	{
		if (e.PropertyName == "SelectedScript")
		{
			this.OnPropertyChangedUI("SelectedScript", InvokeMode.Invoke);
			this.UpdateScript();
		}
	}

	/// <summary>
	/// Reloads the document only when the changed script is the one being edited.
	/// </summary>
	private void _scenarioGenerationModel_ScriptChanged(object sender, ScriptItem script)
	{
		if (script == this.SelectedScript)
		{
			this.UpdateScript();
		}
	}

	/// <summary>
	/// Blocks further preview requests until ScriptParsed arrives and removes the error marks left
	/// by the last parse.
	/// </summary>
	private void _scenarioGenerationModel_RunStarted(object sender, EventArgs e)
	{
		this._suppressUpdates = true;
		ErrorIndicatorManager.ClearErrorIndicators(this.Document);
		this.OnPropertyChangedUI(StringLookup.LookupString(20400), InvokeMode.Invoke);
	}

	private void _scenarioGenerationModel_ScriptParsed(object sender, SatGenScriptParsedOutput e)
	{
		if (e != null && e.Errors.Length != 0)
		{
			foreach (SatGenScriptParsingError satGenScriptParsingError in e.Errors)
			{
				if (satGenScriptParsingError.Line >= 0 && satGenScriptParsingError.Line < this.Document.CurrentSnapshot.Lines.Count)
				{
					ErrorIndicatorManager.AddErrorIndicator(this.Document, this.Document.CurrentSnapshot.Lines[satGenScriptParsingError.Line].SnapshotRange, satGenScriptParsingError.Message);
				}
			}
		}
		else if (this.EditedMapModel.Markers.Count == 0)
		{
			Application.Current.Dispatcher.Invoke(delegate
			{
				this.editor.MapService.AddMarker(new Geodetic?(this._settings.ScriptStartPosition), 0);
				this.editor.ZoomToMarkers(null);
			});
		}
		this._suppressUpdates = false;
		this.OnPropertyChangedUI("HasSatelliteInformation", InvokeMode.Invoke);
	}

	/// <summary>
	/// Every edit ends start-position mode. Stop then Start resets the countdown, so keystrokes
	/// typed closer together than the interval push the preview back until the last one.
	/// </summary>
	private void _document_TextChanged(object sender, TextSnapshotChangedEventArgs e)
	{
		if (this.SelectedScript != null)
		{
			this.SelectedScript.Contents = e.NewSnapshot.Text;
			if (this.IsSettingStartPosition)
			{
				this.CancelSettingStartPosition();
			}
		}
		if (this._scenarioGenerationModel.AutoPreview)
		{
			this._previewTimer.Stop();
			this._previewTimer.Start();
		}
	}

	/// <summary>
	/// Acts only during start-position mode. For an event value of 1 it ends the mode, stores the
	/// first marker's location as the start position and saves the settings; this relies on a
	/// marker being present, because First throws on an empty list.
	/// </summary>
	private void _editor_MapChanged(object sender, MarkerEventArgs e)
	{
		if (!this.IsSettingStartPosition)
		{
			return;
		}
		if ((int)e.Event == 1)
		{
			this.CancelSettingStartPosition();
			this._settings.ScriptStartPosition = this.EditedMapModel.Markers.First<Marker>().Location;
			this._settings.Save();
		}
	}

	/// <summary>
	/// The base handler runs first. One property mirrors the scenario's IsChanged into the
	/// document's modified flag, and another ends start-position mode.
	/// </summary>
	protected override void EditedScenario_PropertyChanged(object sender, PropertyChangedEventArgs e)
	{
		base.EditedScenario_PropertyChanged(sender, e);
		string propertyName = e.PropertyName;
		if (propertyName == StringLookup.LookupString(20474))
		{
			this.Document.IsModified = this.EditedScenario.IsChanged;
			return;
		}
		if (propertyName != StringLookup.LookupString(13053))
		{
			return;
		}
		this.IsSettingStartPosition = false;
	}

	/// <summary>
	/// After the base refresh, raises one change notification and leaves start-position mode,
	/// because the refreshed scenario has no pending start-position edit.
	/// </summary>
	protected override void RefreshEditedScenario()
	{
		base.RefreshEditedScenario();
		this.OnPropertyChangedUI(StringLookup.LookupString(13000), InvokeMode.Invoke);
		this.IsSettingStartPosition = false;
	}

	/// <summary>
	/// Detaches the event handlers attached in the constructor before the base class disposes.
	/// </summary>
	protected override void DisposeVM()
	{
		this.editor.MapChanged -= this._editor_MapChanged;
		this.Document.TextChanged -= this._document_TextChanged;
		this._scenarioGenerationModel.ScriptParsed -= this._scenarioGenerationModel_ScriptParsed;
		this._scenarioGenerationModel.RunStarted -= this._scenarioGenerationModel_RunStarted;
		this._scenarioGenerationModel.ScriptChanged -= this._scenarioGenerationModel_ScriptChanged;
		this._scenarioGenerationModel.PropertyChanged -= this._scenarioGenerationModel_PropertyChanged;
		base.DisposeVM();
	}

	private void _previewTimer_Elapsed(object sender, ElapsedEventArgs e)
	{
		this.RunPreview();
	}

	private bool CanSetStartPosition()
	{
		return this.ShowToolbar;
	}

	private bool CanIntelliPrompt()
	{
		return this.ShowToolbar;
	}

	private bool CanPreview()
	{
		return this.ShowToolbar;
	}

	private readonly ScriptEditorViewModel _scenarioGenerationModel;

	private readonly AppSettings _settings;

	private readonly EditorDocument _document;

	private readonly Timer _previewTimer;

	private bool _isSettingStartPosition;

	/// <summary>
	/// True between RunStarted and ScriptParsed; RunPreview returns early while it is set.
	/// </summary>
	private bool _suppressUpdates;
}
