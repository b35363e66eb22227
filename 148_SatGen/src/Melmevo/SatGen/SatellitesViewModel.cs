/*
 * Presents, per constellation, the satellites at the timeline's selected position and turns user
 * edits to them into timeline changes. The lists are rebuilt from
 * timelineViewModel.GetSatellitesAtPosition when this tab is the selected context tab and is
 * activated or resorted, when the context tab selection changes, or when the timeline reports
 * IsTrajectoryDefined. Each per-constellation BindingList raises ListChanged into
 * SatelliteViewModel_PropertyChanged, which records Attenuation or Selected edits at the selected
 * waypoint or elapsed time. A per-constellation link flag spreads one attenuation edit to the
 * whole constellation, and isNotifyingCollectionChanged stops that spreading while bulk writes
 * run. Tab-dependent members map SelectedTabIndex to a constellation through dictionary
 * enumeration order, so they need that index to fall inside the loaded constellations.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using Melmevo.Gnss;
using Melmevo.SatGen.Core;
using Melmevo.SatGen.Properties;
using Melmevo.Utilities;
using Melmevo.WPF.Utilities;

namespace Melmevo.SatGen
{
    /// <summary>
    /// The view model for the satellites tab
    /// </summary>
    internal class SatellitesViewModel : ContextItemViewModel
    {
        #region Fields

        private readonly ScenarioRouteViewModel2 scenarioRouteViewModel;
        /// <summary>
        /// Injected collaborators: the map supplies the selected waypoint, and the timeline
        /// supplies positions and elapsed time and receives every recorded change.
        /// </summary>
        private readonly RouteMapViewModel mapViewModel;
        private readonly SimulationTimelineViewModel timelineViewModel;

        private readonly SatellitesService satellitesService;

        /// <summary>
        /// Satellite at positions
        /// </summary>
        private Dictionary<ConstellationType, BindingList<SatelliteAtPositionViewModel>> satellites;

        /// <summary>
        /// Per constellation, true when an attenuation edit on one satellite is copied to all
        /// satellites of that constellation. An entry is added as false the first time a
        /// constellation appears in SatellitesAtPositionChanged, and indexing a constellation that
        /// was never loaded throws KeyNotFoundException.
        /// </summary>
        private Dictionary<ConstellationType, bool> lockAttenuation;

        /// <summary>
        /// The constellation tab index
        /// </summary>
        private int constellationTabIndex;

        /// <summary>
        /// Name of the public SatelliteAtPositionViewModel property that OrderSatellites sorts by.
        /// A name that matches no property gives every satellite a null key, so the order falls
        /// through to PRN.
        /// </summary>
        private string lastSortBy;

        /// <summary>
        /// True for ascending. SatellitesBy resets it to true for a new property name and flips it
        /// when the same name is sorted again.
        /// </summary>
        private bool lastSortDirection;

        /// <summary>
        /// Set while this class writes Attenuation or Selected on many satellites at once. The
        /// ListChanged handler checks it before copying a linked attenuation, so copied writes do
        /// not spread again; each write is still recorded on the timeline.
        /// </summary>
        private bool isNotifyingCollectionChanged;

        #endregion

        #region Properties

        /// <summary>
        /// Gets the satellite position display text
        /// </summary>
        public string SatellitesPositionDisplayText
        {
            get
            {
                // Shows the selected map location's name, or a resource text when no location is
                // selected.
                return
                    $"{Resources.Satellites_SatellitesPositionDisplayText} (@{(mapViewModel.SelectedLocation != null ? mapViewModel.SelectedLocation.Name : Resources.Receiver_Position_Selected_Not)}):";
            }
        }

        /// <summary>
        /// Gets a value indicating whether a route has been defined
        /// </summary>
        public bool IsTrajectoryDefined
        {
            get { return EditedScenario.IsTrajectoryDefined; }
        }

        /// <summary>
        /// Gets a value indicating whether this view model can edit the satellite positions
        /// </summary>
        public bool CanEditSatellites
        {
            // Editing needs the view model enabled and the scenario in standard editor mode, so
            // script mode always disables it.
            get { return IsEnabled && EditedScenario.EditorMode == EditorMode.Standard; }
        }

        /// <summary>
        /// Gets a value indicating whether this view model is in script mode
        /// </summary>
        public bool IsScriptMode
        {
            get { return EditedScenario.EditorMode == EditorMode.Script; }
        }

        /// <summary>
        /// Gets or sets the satellites
        /// </summary>
        public Dictionary<ConstellationType, BindingList<SatelliteAtPositionViewModel>> Satellites
        {
            get { return satellites; }
            private set
            {
                satellites = value;
                // Notification is asynchronous, so bindings see the new dictionary after the
                // setter returns.
                OnPropertyChangedUI(nameof(Satellites), InvokeMode.ASync);
            }
        }

        /// <summary>
        /// Gets or sets the index of the constellation tab
        /// </summary>
        public int SelectedTabIndex
        {
            get { return constellationTabIndex; }
            set
            {
                // Changing tab changes which constellation the link state and the
                // per-constellation texts refer to, so all of them are raised again.
                constellationTabIndex = value;
                OnPropertyChangedUI(nameof(SelectedTabIndex), InvokeMode.ASync);
                OnPropertyChangedUI(nameof(IsAttenuationLinked), InvokeMode.ASync);
                OnPropertyChangedUI(nameof(ToggleLinkAttenuationDisplayText), InvokeMode.ASync);
                OnPropertyChangedUI(nameof(SelectAllSatellitesInConstellationDisplayText), InvokeMode.ASync);
                OnPropertyChangedUI(nameof(DeselectAllSatellitesInConstellationDisplayText), InvokeMode.ASync);
                OnPropertyChangedUI(nameof(ToggleLinkAttenuationInConstellationDisplayText), InvokeMode.ASync);
            }
        }

        /// <summary>
        /// Gets or sets the selected position time
        /// </summary>
        public DateTime PositionTime
        {
            get { return timelineViewModel.PositionTime; }
            set
            {
                // Clamps the value to the range from SimulationTime to SimulationTime plus
                // RouteTime seconds. With RouteTime 600, a value 700 s after the start becomes
                // start plus 600 s, and the timeline receives 600.
                DateTime startTime = EditedScenario.SimulationTime;
                DateTime endTime = EditedScenario.SimulationTime.AddSeconds(timelineViewModel.RouteTime);
                if (value < startTime)
                {
                    value = startTime;
                }
                else if (value > endTime)
                {
                    value = endTime;
                }

                // The timeline keeps its selection as seconds from the simulation start, so the
                // clamped time is converted before it is passed on.
                timelineViewModel.SetSelectedTime((value - startTime).TotalSeconds, null);
                OnPropertyChangedUI(nameof(PositionTime), InvokeMode.ASync);
            }
        }

        /// <summary>
        /// Tab index N maps to the Nth key in the Satellites dictionary's enumeration order.
        /// </summary>
        public bool IsAttenuationLinked => lockAttenuation[Satellites.ElementAt(SelectedTabIndex).Key];

        /// <summary>
        /// The localisation key is built by appending the constellation's enum name, so every
        /// ConstellationType needs a matching resource string.
        /// </summary>
        public string SelectAllSatellitesInConstellationDisplayText => string.Format(Resources.Satellites_SelectAllSatellitesInConstellation_Format, ViewModelLocator.Localisation.GetString("Timeline_SelectAllSatellitesInConstellation_Constellation" + Satellites.ElementAt(SelectedTabIndex).Key.ToString()));
        public string DeselectAllSatellitesInConstellationDisplayText => string.Format(Resources.Satellites_DeselectAllSatellitesInConstellation_Format, ViewModelLocator.Localisation.GetString("Timeline_DeselectAllSatellitesInConstellation_Constellation" + Satellites.ElementAt(SelectedTabIndex).Key.ToString()));
        public string ToggleLinkAttenuationDisplayText => lockAttenuation[Satellites.ElementAt(SelectedTabIndex).Key] ? Resources.Satellites_UnlinkAttenuation : Resources.Satellites_LinkAttenuation;
        public string ToggleLinkAttenuationInConstellationDisplayText => string.Format(lockAttenuation[Satellites.ElementAt(SelectedTabIndex).Key] ? Resources.Timeline_UnlinkAttenuation_Format : Resources.Timeline_LinkAttenuation_Format, ViewModelLocator.Localisation.GetString("Timeline_ToggleLinkAttenuationInConstellation_Constellation" + Satellites.ElementAt(SelectedTabIndex).Key.ToString()));

        /// <summary>
        /// Falls back to 0 when the timeline or its selected elapsed time is absent.
        /// </summary>
        private double SelectedElapsedTime => timelineViewModel?.SelectedElapsedTime ?? 0;

        #endregion

        /// <summary>
        /// Initialises a new instance of the <see cref="SatellitesViewModel" /> class.
        /// </summary>
        /// <param name="simulationModel">The simulation model.</param>
        /// <param name="scenarioRouteViewModel">The scenario route view model.</param>
        /// <param name="mapViewModel">The map view model.</param>
        /// <param name="timelineViewModel">The timeline view model.</param>
        /// <param name="outputViewModel">The output view model.</param>
        /// <param name="satellitesService">The <see cref="SatellitesService" /> instance</param>
        public SatellitesViewModel(SimulationModel simulationModel, ScenarioRouteViewModel2 scenarioRouteViewModel,
            RouteMapViewModel mapViewModel, SimulationTimelineViewModel timelineViewModel, OutputViewModel outputViewModel,
            SatellitesService satellitesService) : base(simulationModel, outputViewModel)
        {
            this.scenarioRouteViewModel = scenarioRouteViewModel;
            this.mapViewModel = mapViewModel;
            this.timelineViewModel = timelineViewModel;
            this.satellitesService = satellitesService;

            satellites = new Dictionary<ConstellationType, BindingList<SatelliteAtPositionViewModel>>();
            lockAttenuation = new Dictionary<ConstellationType, bool>();
            lastSortBy = "";
            lastSortDirection = true;

            // The four navigation commands call StepSelection(forward, toEnd). Their enablement
            // compares the elapsed time with 0 or RouteTime, combined with whether a map location
            // is selected.
            GoToStartCommand = new RelayCommand(
                o => timelineViewModel.StepSelection(false, true), 
                o => SelectedElapsedTime > 0 || mapViewModel.SelectedLocation != null);
            GoToPreviousEventCommand = new RelayCommand(
                o => timelineViewModel.StepSelection(false, false), 
                o => SelectedElapsedTime > 0 || mapViewModel.SelectedLocation == null);
            GoToNextEventCommand = new RelayCommand(
                o => timelineViewModel.StepSelection(true, false), 
                o => SelectedElapsedTime < timelineViewModel.RouteTime || mapViewModel.SelectedLocation == null);
            GoToEndCommand = new RelayCommand(
                o => timelineViewModel.StepSelection(true, true), 
                o => SelectedElapsedTime < timelineViewModel.RouteTime || mapViewModel.SelectedLocation != null);
            // The command parameter is the property name to sort by; a null parameter becomes an
            // empty string.
            SortSatellitesCommand = new RelayCommand(o => SatellitesBy(o?.ToString() ?? string.Empty));
            SelectAllSatellitesCommand = new RelayCommand(o => SelectOrDeselectAllSatellites(selected: true, allConstellations: true));
            DeselectAllSatellitesCommand = new RelayCommand(o => SelectOrDeselectAllSatellites(selected: false, allConstellations: true));
            SelectAllSatellitesInConstellationCommand = new RelayCommand(o => SelectOrDeselectAllSatellites(selected: true, allConstellations: false));
            DeselectAllSatellitesInConstellationCommand = new RelayCommand(o => SelectOrDeselectAllSatellites(selected: false, allConstellations: false));
            // The clicked satellite's attenuation becomes the constellation's value when the link
            // is toggled. A null satellite passes no attenuation, so ToggleLinkAttenuation uses
            // its fallback.
            ToggleLinkAttenuationCommand = new GalaSoft.MvvmLight.CommandWpf.RelayCommand<SatelliteAtPositionViewModel>(o => ToggleLinkAttenuation(attenuation: o?.Attenuation));
            ResetSatelliteChangesCommand = new RelayCommand(o => ResetSatelliteChanges());

            // DisposeVM removes this subscription.
            timelineViewModel.PropertyChanged += TimelineViewModel_PropertyChanged;
        }

        #region Commands

        /// <summary>
        /// Handles tasks to be carried out when the page is selected and visible
        /// </summary>
        public override void OnActivated()
        {
            base.OnActivated();
            // Rebuilds the lists each time the tab is shown, so they match the timeline's current
            // selection.
            SatellitesAtPositionChanged();
        }

        public RelayCommand GoToStartCommand { get; }
        public RelayCommand GoToPreviousEventCommand { get; }
        public RelayCommand GoToNextEventCommand { get; }
        public RelayCommand GoToEndCommand { get; }

        /// <summary>
        /// Sorts the satellite.
        /// </summary>
        /// <param name="sortBy">
        /// The sort by.
        /// </param>
        /// <param name="sortDirection">
        /// The sort direction, true for ascending.
        /// </param>
        private void SatellitesBy(string sortBy, bool? sortDirection = null)
        {
            // An explicit direction wins; otherwise a new property name starts ascending. Sorting
            // by the same name twice gives ascending, then descending.
            if (sortDirection != null)
            {
                lastSortDirection = sortDirection.Value;
            }
            else if (!string.Equals(lastSortBy, sortBy, StringComparison.Ordinal))
            {
                lastSortDirection = true;
            }
            else
            {
                lastSortDirection = !lastSortDirection;
            }

            lastSortBy = sortBy;

            // The rebuild reads lastSortBy and lastSortDirection, so both must be stored before
            // this call.
            SatellitesAtPositionChanged();
        }

        public RelayCommand SortSatellitesCommand { get; }

        /// <summary>
        /// Selects or deselects all satellites.
        /// </summary>
        private void SelectOrDeselectAllSatellites(bool selected, bool allConstellations)
        {
            // The Attenuation branch of the ListChanged handler checks this flag, but the Selected
            // branch does not, so each satellite's Selected change here is still recorded on the
            // timeline one by one.
            isNotifyingCollectionChanged = true;
            IEnumerable<ConstellationType> constellations;
            if (allConstellations)
            {
                // Takes a snapshot of the keys, so the dictionary is not enumerated while the
                // lists are written.
                constellations = Satellites.Keys.ToArray();
            }
            else
            {
                // Only the constellation of the selected tab.
                constellations = new[] { Satellites.Keys.ElementAt(SelectedTabIndex) };
            }
            foreach (var constellation in constellations)
            {
                Satellites[constellation].ForEach((satellite) => satellite.Selected = selected);
            }
            isNotifyingCollectionChanged = false;
        }

        public RelayCommand SelectAllSatellitesCommand { get; }

        public RelayCommand DeselectAllSatellitesCommand { get; }
        
        public RelayCommand SelectAllSatellitesInConstellationCommand { get; }
        
        public RelayCommand DeselectAllSatellitesInConstellationCommand { get; }

        /// <summary>
        /// Toggles or sets the attenuation link of a constellation.
        /// </summary>
        /// <param name="constellation">The constellation, or the one of the selected tab.</param>
        /// <param name="isAttenuationLinked">The new link state, or the toggled state.</param>
        /// <param name="attenuation">The attenuation of the selected satellite.</param>
        /// <param name="notifyPropertyChanged">True to apply the attenuation to all satellites of the constellation.</param>
        private void ToggleLinkAttenuation(ConstellationType? constellation = null, bool? isAttenuationLinked = null, double? attenuation = null, bool notifyPropertyChanged = true)
        {
            isNotifyingCollectionChanged = true;
            // When no constellation is given, the one shown in the selected tab is used.
            ConstellationType constellationType = constellation ?? Satellites.ElementAt(SelectedTabIndex).Key;
            double newAttenuation;
            // The attenuation comes from the argument, otherwise from the first satellite of the
            // selected tab's list, otherwise 0 when that list is empty.
            if (attenuation.HasValue)
            {
                newAttenuation = attenuation.Value;
            }
            else
            {
                var firstOrDefaultSatellite = Satellites.ElementAtOrDefault(SelectedTabIndex).Value.FirstOrDefault();
                if (firstOrDefaultSatellite == null)
                {
                    newAttenuation = 0;
                }
                else
                {
                    newAttenuation = firstOrDefaultSatellite.Attenuation;
                }
            }
            // When true, every satellite of the constellation gets the new attenuation. Each write
            // still reaches the ListChanged handler and is recorded on the timeline, but the flag
            // set above stops it from spreading again.
            if (notifyPropertyChanged)
            {
                 Satellites[constellationType].ForEach(satellite => satellite.Attenuation = newAttenuation);
            }
            // An explicit link state wins; otherwise the current state is flipped.
            lockAttenuation[constellationType] = isAttenuationLinked ?? !lockAttenuation[constellationType];
            isNotifyingCollectionChanged = false;
            // The link notifications are raised only after the flag is cleared and the new state
            // is stored.
            OnPropertyChangedUI(nameof(IsAttenuationLinked), InvokeMode.ASync);
            OnPropertyChangedUI(nameof(ToggleLinkAttenuationDisplayText), InvokeMode.ASync);
            OnPropertyChangedUI(nameof(ToggleLinkAttenuationInConstellationDisplayText), InvokeMode.ASync);
        }
        
        public GalaSoft.MvvmLight.CommandWpf.RelayCommand<SatelliteAtPositionViewModel> ToggleLinkAttenuationCommand { get; }

        public RelayCommand ResetSatelliteChangesCommand { get; }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Handles things that occur when the timeline properties are changed.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The event args.
        /// </param>
        private void TimelineViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only the IsTrajectoryDefined notification from the timeline is handled. After the
            // rebuild, every loaded constellation is unlinked without rewriting any attenuation.
            if (e.PropertyName == nameof(IsTrajectoryDefined))
            {
                OnPropertyChangedUI(nameof(IsTrajectoryDefined), InvokeMode.ASync);
                SatellitesAtPositionChanged();
                foreach (var constellation in Satellites.Keys)
                {
                    ToggleLinkAttenuation(constellation, isAttenuationLinked: false, notifyPropertyChanged: false);
                }
            }
        }

        /// <summary>
        /// Raises the satellite property changed event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="ListChangedEventArgs"/> instance containing the event data.</param>
        private void SatelliteViewModel_PropertyChanged(object sender, ListChangedEventArgs e)
        {
            // Only item-level changes are handled. Clear and Add during a rebuild raise Reset and
            // ItemAdded, which are ignored here, so rebuilding records nothing on the timeline.
            if (e.ListChangedType == ListChangedType.ItemChanged)
            {
                if (sender is IList<SatelliteAtPositionViewModel> satellite)
                {
                    // e.NewIndex locates the changed item in the list that raised the event.
                    SatelliteAtPositionViewModel satelliteAtPosition = satellite[e.NewIndex];
                    switch (e.PropertyDescriptor?.Name)
                    {
                        case nameof(SatelliteAtPositionViewModel.Attenuation):
                            // The edited satellite is recorded first. Its constellation comes from
                            // its timelineChange and is used as the key for the link flag and the
                            // list to update.
                            SetTimelineToSatelliteChange(satelliteAtPosition);
                            ConstellationType constellation = satelliteAtPosition.timelineChange.ConstellationType;
                            // Copies the attenuation only when the constellation is linked and no
                            // bulk write is running. Setting the flag stops each copied write from
                            // starting another round of copying.
                            if (!isNotifyingCollectionChanged && lockAttenuation[constellation])
                            {
                                isNotifyingCollectionChanged = true;
                                Satellites[constellation].ForEach((satellite) => satellite.Attenuation = satelliteAtPosition.Attenuation);
                                isNotifyingCollectionChanged = false;
                            }
                            break;
                        // Selection edits are only recorded and never spread to other satellites.
                        case nameof(SatelliteAtPositionViewModel.Selected):
                            SetTimelineToSatelliteChange(satelliteAtPosition);
                            break;
                    }
                }
            }
        }

        #endregion

        #region Inherited methods

        /// <summary>
        /// Called when a property of the simulation changes
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The event arguments
        /// </param>
        protected override void OnSimulationPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnSimulationPropertyChanged(sender, e);
            // Rebuilds when the selected context tab changes. SatellitesAtPositionChanged returns
            // early unless this tab is the selected one.
            if (e.PropertyName == nameof(ContextTabsViewModel.SelectedContextTab))
            {
                SatellitesAtPositionChanged();
            }
        }

        /// <summary>
        /// Raises all property changed on UI.
        /// </summary>
        protected override void RaiseAllOnPropertyChangedUI()
        {
            base.RaiseAllOnPropertyChangedUI();
            // Also raises the members this class adds, so a full refresh covers them.
            OnPropertyChangedUI(nameof(Satellites), InvokeMode.ASync);
            OnPropertyChangedUI(nameof(SelectedTabIndex), InvokeMode.ASync);
            OnPropertyChangedUI(nameof(PositionTime), InvokeMode.ASync);
        }

        /// <summary>
        /// Disposes the view model.
        /// </summary>
        protected override void DisposeVM()
        {
            // Unhooks every list that SatellitesAtPositionChanged created and subscribed to.
            foreach (KeyValuePair<ConstellationType, BindingList<SatelliteAtPositionViewModel>> satellite in satellites)
            {
                satellite.Value.ListChanged -= SatelliteViewModel_PropertyChanged;
            }

            timelineViewModel.PropertyChanged -= TimelineViewModel_PropertyChanged;
            base.DisposeVM();
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Creates the satellites.
        /// </summary>
        private void SatellitesAtPositionChanged()
        {
            // Skips the rebuild unless this is the visible context tab, so hidden tabs do no work.
            if (ViewModelLocator.Get<ContextTabsViewModel>().SelectedContextTab != this)
            {
                return;
            }

            // Runs synchronously on the UI thread, because the BindingLists are bound to the view
            // and their ListChanged events reach this class there.
            Application.Current.Dispatcher.Invoke(() =>
            {
                var allSatellites = timelineViewModel.GetSatellitesAtPosition(null);
                foreach (KeyValuePair<ConstellationType, List<SatelliteAtPositionViewModel>> satellitesInConstellation in allSatellites)
                {
                    // A list is created and subscribed once per constellation, then reused.
                    // Keeping the same instance keeps its handler and the view's binding, while
                    // its contents are cleared and refilled in sort order.
                    if (!satellites.ContainsKey(satellitesInConstellation.Key))
                    {
                        satellites[satellitesInConstellation.Key] = new BindingList<SatelliteAtPositionViewModel>();
                        satellites[satellitesInConstellation.Key].ListChanged += SatelliteViewModel_PropertyChanged;
                    }
                    var satellitesList = satellites[satellitesInConstellation.Key];
                    satellitesList.Clear();
                    foreach (SatelliteAtPositionViewModel satellite in OrderSatellites(satellitesInConstellation.Value, lastSortBy, lastSortDirection))
                    {
                        satellitesList.Add(satellite);
                    }
                    // A newly seen constellation starts unlinked; existing link flags are kept
                    // across rebuilds.
                    if (!lockAttenuation.ContainsKey(satellitesInConstellation.Key))
                    {
                        lockAttenuation[satellitesInConstellation.Key] = false;
                    }
                }

                RaisePropertyChangedOnUI("Satellites"); // so the view updates
                RaisePropertyChangedOnUI("SelectedTabIndex"); // so the view updates
            });
        }

        /// <summary>
        /// Orders the satellites by a property, then by PRN.
        /// </summary>
        /// <param name="satellites">The satellites.</param>
        /// <param name="sortBy">The name of the property to sort by.</param>
        /// <param name="ascending">True to sort in ascending order.</param>
        /// <returns>The ordered satellites.</returns>
        internal static IOrderedEnumerable<SatelliteAtPositionViewModel> OrderSatellites(IEnumerable<SatelliteAtPositionViewModel> satellites, string sortBy, bool ascending)
        {
            BindingFlags bindingFlags = BindingFlags.Instance | BindingFlags.Public;
            // For the two property names looked up here, the requested direction is inverted, so
            // an ascending request on them gives descending order.
            if (sortBy == StringLookup.LookupString(17759) || sortBy == StringLookup.LookupString(17845))
            {
                ascending = !ascending;
            }

            // The sort key is read by reflection from the runtime type's public instance property.
            // Ties, and a name with no matching property, fall back to PRN ascending in both
            // directions.
            if (!ascending)
            {
                return satellites
                    .OrderByDescending(satellite => satellite.GetType().GetProperty(sortBy, bindingFlags)?.GetValue(satellite, null))
                    .ThenBy(satellite => satellite.Prn);
            }

            return satellites
                .OrderBy(satellite => satellite.GetType().GetProperty(sortBy, bindingFlags)?.GetValue(satellite, null))
                .ThenBy(satellite => satellite.Prn);
        }

        /// <summary>
        /// Sets the timeline to satellite change.
        /// </summary>
        /// <param name="satellite">The satellite.</param>
        private void SetTimelineToSatelliteChange(SatelliteAtPositionViewModel satellite)
        {
            // With no selected time, an elapsed time of 0 is used.
            double elapsedSeconds = timelineViewModel.SelectedElapsedTime ?? 0.0;
            // A selected waypoint takes precedence, so the change is attached to the marker rather
            // than to a time.
            if (mapViewModel.SelectedLocation != null)
            {
                timelineViewModel.AddChangeAtWaypoint(mapViewModel.SelectedLocation.MarkerID, satellite.timelineChange, true);
            }
            else
            {
                timelineViewModel.AddChangeAtElapsedTime(elapsedSeconds, satellite.timelineChange, true);
            }
        }

        /// <summary>
        /// Removes the timeline entry at the selected location or time.
        /// </summary>
        private void ResetSatelliteChanges()
        {
            // Looks up the entry at the selected waypoint, or else at the selected elapsed time.
            // If neither is selected, null is passed to RemoveEntry.
            TimelineEntry toEntry = null;
            if (mapViewModel.SelectedLocation != null)
            {
                toEntry = timelineViewModel.GetEntryAtWaypoint(mapViewModel.SelectedLocation.MarkerID);
            } 
            else if (timelineViewModel.SelectedElapsedTime.HasValue)
            {
                toEntry = timelineViewModel.GetEntryAtElapsedTime(timelineViewModel.SelectedElapsedTime.Value);
            }

            timelineViewModel.RemoveEntry(toEntry);
        }

        #endregion
    }
}
