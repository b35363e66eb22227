/*
 * Top-level window view model: it holds the ribbon, context, queue, graph, editor and output view
 * models passed to it and exposes them for binding. The constructor applies the user's language as
 * UI culture while leaving the formatting culture alone, then registers resource converters for
 * the enums shown in the UI. Title is computed on every read from the assembly's file version, the
 * scenario file name with an unsaved-changes marker, and the licensed features. Feature changes,
 * device or connection changes and full refreshes raise Title asynchronously on the UI.
 */
using Melmevo.SatGen;
using Melmevo.SatGen.Core;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using Melmevo.Utilities;
using Melmevo.SatGen.Properties;
using Melmevo.Gnss;
using System.Globalization;
using Melmevo.Almanacs;
using Melmevo.Geodetics;
using Melmevo.Gnss.SatGen;
using Melmevo.MapsLibrary.Model;
using Infralution.Localization.Wpf;

internal partial class ShellViewModel : ScenarioEditorViewModel
{
	/// <summary>
	/// Read in GetTitle for the licensed feature list.
	/// </summary>
	private readonly FeatureLicenseService featureLicenseService;
	private readonly MainViewModel ribbonViewModel;
	private readonly ContextViewModel contextPanelViewModel;
	private readonly QueueViewModel queueViewModel;
	private readonly GraphViewModel graphsViewModel;
	private readonly EditorViewModel mainViewModel;
	private readonly OutputViewModel outputManager;

	#region Constructor

	public ShellViewModel(SimulationModel model, FeatureLicenseService aFeatureLicenseService, MainViewModel aRibbonViewModel, ContextViewModel aContextPanelViewModel, QueueViewModel aQueueViewModel, GraphViewModel aGraphsViewModel, EditorViewModel aMainContentViewModel, OutputViewModel aOutputManager) : base(model)
	{
		featureLicenseService = aFeatureLicenseService;
		ribbonViewModel = aRibbonViewModel;
		contextPanelViewModel = aContextPanelViewModel;
		queueViewModel = aQueueViewModel;
		graphsViewModel = aGraphsViewModel;
		mainViewModel = aMainContentViewModel;
		outputManager = aOutputManager;

		// Use the "real" current culture for tasks like date/time and number formatting
		CultureInfo currentCulture = CultureInfo.CurrentCulture;

		// Then set the UI culture to be the one specified by the user
		CultureManager.UICulture = new CultureInfo(Settings.Default.Language);

		// Finally reset the current culture back to the default value
		CultureInfo.CurrentCulture = currentCulture;

		// Each call registers a converter for one enum type; an enum added to the UI without a
		// call here is not covered by this registration.
		EnumResourceConverter.ApplyEnumConverter(typeof(EditorMode));
		EnumResourceConverter.ApplyEnumConverter(typeof(OutputMode));
		EnumResourceConverter.ApplyEnumConverter(typeof(OutputDevice));
		EnumResourceConverter.ApplyEnumConverter(typeof(LabSat2RTOutputReferenceClock));
		EnumResourceConverter.ApplyEnumConverter(typeof(LabSat4RTOutputReferenceClock));
		EnumResourceConverter.ApplyEnumConverter(typeof(OutputSampleRates));
		EnumResourceConverter.ApplyEnumConverter(typeof(AltitudeUnit));
		EnumResourceConverter.ApplyEnumConverter(typeof(AlmanacMode));
		EnumResourceConverter.ApplyEnumConverter(typeof(AlmanacProvider));
		EnumResourceConverter.ApplyEnumConverter(typeof(ConnectionStatus));
		EnumResourceConverter.ApplyEnumConverter(typeof(ConstellationType));
		EnumResourceConverter.ApplyEnumConverter(typeof(Dynamics));
		EnumResourceConverter.ApplyEnumConverter(typeof(WorldBaseMapType));
		EnumResourceConverter.ApplyEnumConverter(typeof(GravitationalModel));
		EnumResourceConverter.ApplyEnumConverter(typeof(Quantization));
		EnumResourceConverter.ApplyEnumConverter(typeof(RoutingMode));
		EnumResourceConverter.ApplyEnumConverter(typeof(SatCountLimitMode));
		EnumResourceConverter.ApplyEnumConverter(typeof(SignalType));
		EnumResourceConverter.ApplyEnumConverter(typeof(GraphType));
		EnumResourceConverter.ApplyEnumConverter(typeof(AtmosphericModel));
		EnumResourceConverter.ApplyEnumConverter(typeof(ImportMode));
		EnumResourceConverter.ApplyEnumConverter(typeof(AdvancedSections));
		EnumResourceConverter.ApplyEnumConverter(typeof(ScriptingExample));
		EnumResourceConverter.ApplyEnumConverter(typeof(RouteDefinition));
		EnumResourceConverter.ApplyEnumConverter(typeof(MapProvider));
		EnumResourceConverter.ApplyEnumConverter(typeof(OrbitalTrajectoryEpochMode));
		EnumResourceConverter.ApplyEnumConverter(typeof(OrbitalTrajectoryMetricMode));
		EnumResourceConverter.ApplyEnumConverter(typeof(OrbitalTrajectoryLongitudeOfAscendingNodeMode));
	}

	#endregion

	#region Properties

	public string Title
	{
		get
		{
			return this.GetTitle();
		}
	}

	public MainViewModel RibbonViewModel
	{
		get
		{ 
			return this.ribbonViewModel; 
		}
	}

	public ContextViewModel ContextPanelViewModel
	{
		get
		{ 
			return this.contextPanelViewModel; 
		}
	}

	public QueueViewModel QueueViewModel
	{
		get
		{ 
			return this.queueViewModel; 
		}
	}

	public GraphViewModel GraphsViewModel
	{
		get 
		{ 
			return this.graphsViewModel; 
		}
	}

	public EditorViewModel MainViewModel
	{
		get 
		{ 
			return this.mainViewModel; 
		}
	}

	public OutputViewModel OutputManager
	{
		get
		{
			return this.outputManager;
		}
	}

	/// <summary>
	/// Returns the name without folder or extension, e.g. "routes/drive.scn" gives "drive"; when
	/// FilePath is null, or invalid so that GetFileNameWithoutExtension throws ArgumentException,
	/// the localised Untitled text is used instead.
	/// </summary>
	private string ScenarioFileName
	{
		get
		{
			string filename = null;
			try
			{
				filename = Path.GetFileNameWithoutExtension(EditedScenario.FilePath);
			}
			catch (ArgumentException) { }
			if(filename == null)
			{
				filename = Resources.Untitled;
			}
			return filename;
		}
	}

	/// <summary>
	/// Both this and IsInitialisingSimulation read straight through to the simulation and keep no
	/// copy.
	/// </summary>
	public bool IsBusy
	{
		get
		{
			return simulation.IsBusy;
		}
	}

	public bool IsInitialisingSimulation
	{
		get
		{
			return simulation.IsInitialisingSimulation;
		}
	}

	#endregion

	#region Helper

	/// <summary>
	/// Builds "&lt;title&gt; &lt;major&gt;.&lt;minor&gt; - &lt;scenario&gt;&lt;features&gt;", e.g.
	/// "&lt;title&gt; 3.1 - *drive (A, B)" for a changed scenario with two extra features.
	/// </summary>
	private string GetTitle()
	{
		string title = Resources.MainWindow_SatGenTitle;
		// Only major and minor file version parts appear; build and revision are left out.
		FileVersionInfo versionInfo = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);

		string caption = $"{title} {versionInfo.FileMajorPart}.{versionInfo.FileMinorPart}";
		// A leading "*" marks a scenario with unsaved changes.
		string scenario = EditedScenario.IsChanged ? "*" + ScenarioFileName : ScenarioFileName;

		// BaseFeature is left out, each other feature is looked up as a "Feature_<name>" resource,
		// and OfType<string> drops features with no resource string.
		string[] pieces = featureLicenseService.Features.Where(f => f != Feature.BaseFeature).Select(f => Resources.ResourceManager.GetString($"Feature_{f}")).OfType<string>().ToArray()!;
		// With no extra feature names, the base feature's name is shown alone, or an empty string
		// if that resource is missing.
		if (pieces?.Length == 0)
		{
			pieces = new string[] { Resources.ResourceManager.GetString($"Feature_{Feature.BaseFeature}") ?? string.Empty };
		}

		string features = (pieces != null && pieces.Any()) ? " (" + string.Join(", ", pieces) + ")" : string.Empty;

		return $"{caption} - {scenario}{features}";
	}

	#endregion

	#region Protected Methods

	/// <summary>
	/// Licensed features change the title's feature list, so Title is refreshed after the base
	/// handling.
	/// </summary>
	protected override void OnFeaturesChanged(object sender, EventArgs e)
	{
		base.OnFeaturesChanged(sender, e);
		OnPropertyChangedUI(nameof(Title), InvokeMode.InvokeAsync);
	}

	/// <summary>
	/// FilePath and IsChanged are raised under their own names on this view model after the base
	/// handler runs; Title is not raised here.
	/// </summary>
	protected override void EditedScenario_PropertyChanged(object sender, PropertyChangedEventArgs e)
	{
		base.EditedScenario_PropertyChanged(sender, e);

		switch (e.PropertyName)
		{
			case nameof(EditedScenario.FilePath):
				OnPropertyChangedUI(nameof(EditedScenario.FilePath), InvokeMode.InvokeAsync);
				break;
			case nameof(EditedScenario.IsChanged):
				OnPropertyChangedUI(nameof(EditedScenario.IsChanged), InvokeMode.InvokeAsync);
				break;
		}
	}

	protected override void OnSimulationPropertyChanged(object sender, PropertyChangedEventArgs e)
	{
		base.OnSimulationPropertyChanged(sender, e);

		switch (e.PropertyName)
		{
			// The property names are given as plain strings rather than nameof; a rename on the
			// simulation side would stop these cases matching without any compile error.
			case "DeviceType":
			case "Connected":
				OnPropertyChangedUI(nameof(Title), InvokeMode.InvokeAsync);
				break;
		}
	}

	/// <summary>
	/// Adds Title to the full refresh, since it is computed on each read and has no field of its
	/// own.
	/// </summary>
	protected override void RaiseAllOnPropertyChangedUI()
	{
		base.RaiseAllOnPropertyChangedUI();
		OnPropertyChangedUI(nameof(Title), InvokeMode.InvokeAsync);
	}

	#endregion
}
