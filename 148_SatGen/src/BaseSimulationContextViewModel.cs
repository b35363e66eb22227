/*
 * Two base view models for the context tab area. ContextViewModel holds the tab manager and
 * listens to its property changes until it is disposed. ContextItemViewModel is the base for each
 * tab item. It manages a header and the edited scenario's name, offers a close command gated by
 * CanClose, and derives IsEnabled from whether the output view model reports live output. Each
 * event subscription made in a constructor is removed in DisposeVM before base disposal runs.
 */
using Melmevo.SatGen.Core;
using Melmevo.Utilities;
using Melmevo.WPF.Utilities;

using System.ComponentModel;
using System.Windows.Input;

class ContextViewModel : ScenarioEditorViewModel
{
    readonly ContextTabsViewModel contextManager;

    public ContextViewModel(SimulationModel simulation, ContextTabsViewModel contextManager) : base(simulation)
    {
        this.contextManager = contextManager;
        // This subscription must be undone in DisposeVM, or the manager's event keeps this view
        // model reachable after disposal.
        ContextManager.PropertyChanged += this.OptionsMenuViewModel_PropertyChanged;
    }

    void OptionsMenuViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
    }

    public ContextTabsViewModel ContextManager => contextManager;

    protected override void DisposeVM()
    {
        ContextManager.PropertyChanged -= this.OptionsMenuViewModel_PropertyChanged;
        base.DisposeVM();
    }
}

abstract class ContextItemViewModel : ScenarioEditorViewModel
{
    string header;

    protected readonly OutputViewModel simulationContext;

    readonly ICommand closeContextCommand;

    protected ContextItemViewModel(SimulationModel simulation, OutputViewModel simulationContext) : base(simulation)
    {
        this.simulationContext = simulationContext;
        // CanExecute re-reads CanClose on each query, so the command stays disabled unless a
        // subclass overrides CanClose. Execute goes through the virtual OnClose.
        closeContextCommand = new RelayCommand(p => this.CloseContextCommand_Executed(), p => this.CanClose);
        this.simulationContext.PropertyChanged += this.SimulationContext_PropertyChanged;
    }

    public virtual string Header
    {
        get => header;
        protected set
        {
            // An equal value returns early, so no notification is raised for a no-op set.
            if (value == header)
            {
                return;
            }

            header = value;
            OnPropertyChangedUI(nameof(Header), InvokeMode.IfRequired);
        }
    }

    public bool ShowHeader => !string.IsNullOrEmpty(Header);

    public virtual bool IsHeaderShowingOutput => false;

    public string ScenarioName
    {
        get => this.EditedScenario.Name;
        set
        {
            // Both read and write go straight to EditedScenario, so this property needs a scenario
            // to be loaded; with none it throws NullReferenceException.
            if (value == this.EditedScenario.Name)
            {
                return;
            }

            this.EditedScenario.Name = value;
            OnPropertyChangedUI(nameof(ScenarioName), InvokeMode.IfRequired);
        }
    }

    public virtual bool IsContextual => false;

    /// <summary>
    /// Whether the close command can be executed or not.
    /// </summary>
    public virtual bool CanClose => false;

    /// <summary>
    /// Gets a value indicating whether this ViewModel is enabled.
    /// </summary>
    public virtual bool IsEnabled => !IsRealTimeSimulationActive;

    /// <summary>
    /// Returns false when the output view model has no active output.
    /// </summary>
    public bool IsRealTimeSimulationActive => SerialPortFinder.IsLiveOutputActive(simulationContext);

    public ICommand CloseContextCommand => this.closeContextCommand;
    public virtual void OnActivated() { }

    protected virtual void OnClose() { }
    private void CloseContextCommand_Executed() => this.OnClose();

    private void SimulationContext_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        // Only "IsLiveOutput" matters here, and both IsRealTimeSimulationActive and IsEnabled
        // derive from it, so both are re-raised.
        if (e.PropertyName == "IsLiveOutput")
        {
            RaisePropertyChangedOnUI(nameof(IsRealTimeSimulationActive));
            RaisePropertyChangedOnUI(nameof(IsEnabled));
        }
    }

    protected override void RaiseAllOnPropertyChangedUI()
    {
        base.RaiseAllOnPropertyChangedUI();
        OnPropertyChangedUI(nameof(IsEnabled), InvokeMode.IfRequired);
        OnPropertyChangedUI(nameof(IsRealTimeSimulationActive), InvokeMode.IfRequired);
        OnPropertyChangedUI(nameof(Header), InvokeMode.IfRequired);
        OnPropertyChangedUI(nameof(ScenarioName), InvokeMode.IfRequired);
    }

    protected override void EditedScenario_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        base.EditedScenario_PropertyChanged(sender, e);
        switch (e.PropertyName)
        {
            // A metrics change is surfaced as an "IsValid" notification, so bindings re-read
            // validity either way.
            case "Metrics":
            case "IsValid":
                OnPropertyChangedUI("IsValid", InvokeMode.IfRequired);
                break;
        }
    }

    protected override void DisposeVM()
    {
        // Mirrors the constructor's subscription, so the output view model no longer calls into
        // this object.
        this.simulationContext.PropertyChanged -= this.SimulationContext_PropertyChanged;
        base.DisposeVM();
    }
}
