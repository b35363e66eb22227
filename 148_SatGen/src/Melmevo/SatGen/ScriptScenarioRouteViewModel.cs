/*
 * Adapts the shared simulation settings view model to scenarios driven by a script. A
 * ScriptEditorViewModel holds the scripts themselves; the auto-preview flag is passed through to
 * it, and every ScriptingExample value is offered as a list. Choosing an example through the
 * command goes to LoadExample, which looks up the example text in resources, asks for
 * confirmation, replaces the selected script's contents with it and requests a preview.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows.Input;
using GalaSoft.MvvmLight.CommandWpf;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using OxyPlot.Wpf;
using Melmevo.Maths;
using Melmevo.SatGen.Core;
using Melmevo.Utilities;

namespace Melmevo.SatGen
{
    internal class ScriptScenarioRouteViewModel : SimulationSettingsViewModel
    {
        private readonly ScriptEditorViewModel _scriptManager;
        /// <summary>
        /// Filled once in the constructor with every ScriptingExample value in declaration order,
        /// and returned as the same list by Examples.
        /// </summary>
        private readonly List<ScriptingExample> _examples;

        private readonly ICommand _selectExampleCommand;

        public ScriptScenarioRouteViewModel(SimulationModel simulationModel,
                                            RouteMapViewModel routeMapViewModel,
                                            ScriptEditorViewModel scriptManager,
                                            ScenarioRouteViewModel2 scenarioRouteViewModel,
                                            ImportViewModel importViewModel,
                                            OutputViewModel outputViewModel) :
            base(simulationModel, routeMapViewModel, scenarioRouteViewModel, importViewModel, outputViewModel)
        {
            _scriptManager = scriptManager;
            _examples = System.Enum.GetValues<ScriptingExample>().ToList();
            // Uses the typed RelayCommand from MvvmLight so the command parameter arrives as a
            // ScriptingExample.
            _selectExampleCommand = new RelayCommand<ScriptingExample>(SelectExampleCommand_Selected);
        }

        /// <summary>Gets or sets whether the simulation should automatically update after a period of inactivity, this
        /// is <see langword="true"/> if the simulation should automatically update; otherwise
        /// <see langword="false"/>.</summary>
        public bool AutoPreview
        {
            get => _scriptManager.AutoPreview;

            set
            {
                // Setting the current value again does nothing and raises no notification.
                if (_scriptManager.AutoPreview == value)
                {
                    return;
                }

                _scriptManager.AutoPreview = value;
                OnPropertyChangedUI(nameof(AutoPreview));
            }
        }

        /// <summary>Gets the list of example scripts</summary>
        public List<ScriptingExample> Examples
        {
            get => _examples;
        }

        public ScriptEditorViewModel ScriptManager
        {
            get => _scriptManager;
        }

        /// <summary>Gets the command that gets called when a script example is selected</summary>
        public ICommand SelectExampleCommand
        {
            get => _selectExampleCommand;
        }

        public void LoadExample(ScriptingExample scriptingExample, bool verifyAction = true)
        {
            // Without a selected script there is nothing to replace, so no prompt is shown.
            if (_scriptManager.SelectedScript is null)
            {
                return;
            }

            // Starts empty so that any ScriptingExample value with no case below falls through to
            // the early return.
            string scriptingExampleText = string.Empty;
            switch (scriptingExample)
            {
                case ScriptingExample.Acceleration:         scriptingExampleText = Properties.ScriptExamples.Acceleration;                  break;
                case ScriptingExample.Circle:               scriptingExampleText = Properties.ScriptExamples.Circle;                        break;
                case ScriptingExample.Square:               scriptingExampleText = Properties.ScriptExamples.Square;                        break;
                case ScriptingExample.FigureOfEight:        scriptingExampleText = Properties.ScriptExamples.FigureOfEight;                 break;
                case ScriptingExample.AirportTakeoff:       scriptingExampleText = Properties.ScriptExamples.AirportTakeoff;                break;
                case ScriptingExample.NorthPoleCircle:      scriptingExampleText = Properties.ScriptExamples.NorthPoleCircle;               break;
                case ScriptingExample.SouthPoleCircle:      scriptingExampleText = Properties.ScriptExamples.SouthPoleCircle;               break;
                case ScriptingExample.EquatorCircle:        scriptingExampleText = Properties.ScriptExamples.EquatorCircle;                 break;
                case ScriptingExample.CircleAroundASetPoint:scriptingExampleText = Properties.ScriptExamples.CircleAroundASetPoint;           break;
                case ScriptingExample.SquareWithStopsUsingRepeatCommand:scriptingExampleText = Properties.ScriptExamples.SquareWithStopsUsingRepeatCommand; break;
                case ScriptingExample.Rocket:               scriptingExampleText = Properties.ScriptExamples.Rocket;                        break;
                case ScriptingExample.ConstantAcceleration: scriptingExampleText = Properties.ScriptExamples.ConstantAcceleration;          break;
            }

            // Also returns when a matched resource string is null or empty, leaving the script
            // untouched.
            if (string.IsNullOrEmpty(scriptingExampleText))
            {
                // Nothing to do
                return;
            }

            // With verifyAction false the confirmation is skipped and the script is replaced at
            // once; otherwise only a Yes answer replaces it.
            if (!verifyAction ||
                ViewModelLocator.Messenger.ShowConfirmation(Properties.Messages.SCM018_ConfirmReplaceScriptWithExample) == MessageResult.Yes)
            {
                // Include the script so it can be rendered
                _scriptManager.SelectedScript.Contents = scriptingExampleText;
                // The preview is requested only after the new contents are assigned, so it renders
                // the example text.
                _scriptManager.RequestPreview(null);
            }
        }

        private void SelectExampleCommand_Selected(ScriptingExample example)
        {
            // Examples chosen from the UI always ask before overwriting the current script.
            LoadExample(example, true);
        }
    }
}
