/*
 * Gives services a cached reference to the SimulationModel's edited scenario and keeps it current.
 * When the model reports a new EditedScenario, the handler moves from the old scenario to the new
 * one. Subclasses receive that scenario's property changes through
 * OnEditedScenarioPropertyChanged. Changes to the model's EditedMapModel are re-raised under the
 * same property name.
 */
using Melmevo.MapsLibrary.Model;
using System.ComponentModel;

using IMapModel = Melmevo.MapsLibrary.Model.IMapModel;

namespace Melmevo.SatGen.Core;

public abstract class BaseSatGenService : BaseService
{
    #region Members
    /// <summary>
    /// Null while the model has no scenario; handlers are attached only to a non-null scenario.
    /// </summary>
    private Scenario editedScenario;
    #endregion
    protected readonly SimulationModel SimulationModel;

    protected BaseSatGenService(SimulationModel simulationModel)
    {
        this.SimulationModel = simulationModel;
        // Runs before the model subscription, so the scenario handler is attached without waiting
        // for a change notification.
        GetEditedScenario();
        this.SimulationModel.PropertyChanged += OnSimulationModelPropertyChanged;
    }

    #region Protected properties
    protected Scenario EditedScenario => this.editedScenario;
    protected IMapModel EditedMapModel => this.SimulationModel.EditedMapModel;
    #endregion

    #region Private methods
    private void GetEditedScenario()
    {
        // Detaching first keeps at most one handler on a scenario when the model swaps scenarios.
        if (EditedScenario is not null)
            EditedScenario.PropertyChanged -= OnEditedScenarioPropertyChanged;

        this.editedScenario = this.SimulationModel.EditedScenario;
        OnPropertyChanged();

        if (EditedScenario is not null)
            EditedScenario.PropertyChanged += OnEditedScenarioPropertyChanged;
    }
    #endregion

    #region Event handlers
    protected virtual void OnEditedScenarioPropertyChanged(object? sender, PropertyChangedEventArgs e)
    { }

    protected virtual void OnSimulationModelPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        switch (e.PropertyName)
        {
            case nameof(SimulationModel.EditedScenario):
                GetEditedScenario();
                break;
            case nameof(SimulationModel.EditedMapModel):
                OnPropertyChanged(e.PropertyName);
                break;
        }
    }
    #endregion

    protected override void DisposeService()
    {
        // The scenario may be absent, so it is only unhooked when present.
        if (EditedScenario is not null)
            EditedScenario.PropertyChanged -= OnEditedScenarioPropertyChanged;
        this.SimulationModel.PropertyChanged -= OnSimulationModelPropertyChanged;
        base.DisposeService();
    }
}
