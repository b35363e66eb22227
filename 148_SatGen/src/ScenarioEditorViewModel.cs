using System;
using System.ComponentModel;

using Melmevo.SatGen;
using Melmevo.SatGen.Core;
using Melmevo.Utilities;

// This is a base view model to all top level view models in the context manager
abstract class ScenarioEditorViewModel : BaseViewModel
{
    /// <summary>
    /// Holds a reference to the simulation model.
    /// </summary>
    protected readonly SimulationModel simulation;
    /// <summary>
    /// Holds a reference to the currently edited scenario.
    /// </summary>
    Scenario editedScenario;

    /// <summary>
    /// Subscribes to the simulation and to the static FeaturesChanged event. DisposeVM must run to
    /// release them, or the static event keeps this instance alive.
    /// </summary>
    protected ScenarioEditorViewModel(SimulationModel simulation)
    {
        this.simulation = simulation;
        // A virtual call from the constructor: derived overrides run here before the derived
        // constructor body has set its fields.
        RefreshEditedScenario();
        this.simulation.PropertyChanged += this.OnSimulationPropertyChanged;
        FeatureLicenseService.FeaturesChanged += this.OnFeaturesChanged;
    }

    /// <summary>
    /// Gets an instance of SatGen simulation model.
    /// <para>Convenience method to reduce casts in View Models.</para>
    /// </summary>
    /// <value>The instance of the SatGen simulation model.</value>
    public SimulationMapModel SatGenSimulationModel => (SimulationMapModel)simulation;

    /// <summary>
    /// Gets the instance of the <see cref="Scenario" /> currently being edited.
    /// <para>Convenience method to reduce casts in View Models.</para>
    /// </summary>
    protected Scenario EditedScenario => editedScenario;

    /// <summary>
    /// Gets the instance of the <see cref="Melmevo.MapsLibrary.Model.MapModel" /> currently being edited.
    /// <para>Convenience method to reduce casts in View Models.</para>
    /// </summary>
    /// <value>The instance of the <see cref="Melmevo.MapsLibrary.Model.MapModel" />.</value>
    protected Melmevo.MapsLibrary.Model.MapModel EditedMapModel => (Melmevo.MapsLibrary.Model.MapModel)simulation.EditedMapModel;

    /// <summary>
    /// Checked on every read; no change notification is raised for it here.
    /// </summary>
    public bool IsDongleConnected => DongleChecks.IsDongleConnected();

    public bool DeveloperModeEnabled => SatGenSimulationModel.DeveloperModeEnabled;

    // Called when the licensed features change
    protected virtual void OnFeaturesChanged(object sender, EventArgs e)
    {
        // IfRequired lets this handler run on any thread.
        OnPropertyChangedUI(nameof(this.DeveloperModeEnabled), InvokeMode.IfRequired);
    }

    /// <summary>
    /// Refreshes the reference to the <see cref="Scenario" /> currently being edited.
    /// </summary>
    protected virtual void RefreshEditedScenario()
    {
        this.editedScenario = simulation.EditedScenario;

        // If a scenario is being edited, we subscribe to its Property Change event
        if (editedScenario is not null)
        {
            // Subscribes without removing a previous subscription, so callers must call
            // UnsubscribeScenario first, as the EditedScenario case does.
            editedScenario.PropertyChanged += this.EditedScenario_PropertyChanged;
        }

        RaiseAllOnPropertyChangedUI();
    }

    protected virtual void UnsubscribeScenario()
    {
        if (editedScenario is not null)
        {
            // Remove the link to the edited scenario
            editedScenario.PropertyChanged -= this.EditedScenario_PropertyChanged;
        }
    }

    protected virtual void OnSimulationPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        switch (e.PropertyName)
        {
            case "Language":
                OnPropertyChangedUI("Language", InvokeMode.IfRequired);
                break;

            case "EditedScenario":
                // Must run before RefreshEditedScenario, while the field still refers to the old
                // scenario.
                UnsubscribeScenario();
                // Update all the bindings to Edited Scenario in the UI
                OnPropertyChangedUI("EditedScenario", InvokeMode.IfRequired);
                RefreshEditedScenario();
                break;

            case "EditedMapModel":
                // Update all of the bindings to the edited map model
                OnPropertyChangedUI("EditedMapModel", InvokeMode.IfRequired);
                break;

            default:
                break;
        }
    }

    protected virtual void EditedScenario_PropertyChanged(object sender, PropertyChangedEventArgs e) { }

    protected override void RaiseAllOnPropertyChangedUI()
    {
        base.RaiseAllOnPropertyChangedUI();
        // The string must match ContextViewModel.ContextManager for the binding to refresh.
        OnPropertyChangedUI("ContextManager", InvokeMode.IfRequired);
    }

    protected override void DisposeVM()
    {
        UnsubscribeScenario();
        // Remove event subscriptions
        FeatureLicenseService.FeaturesChanged -= this.OnFeaturesChanged;
        this.simulation.PropertyChanged -= this.OnSimulationPropertyChanged;
        base.DisposeVM();
    }
}
