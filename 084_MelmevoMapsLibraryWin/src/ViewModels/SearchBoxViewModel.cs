namespace Melmevo.MapsLibrary.Win.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Timers;
    using System.Windows.Input;
    using Melmevo.Geodetics;
    using Melmevo.MapsLibrary.Model;
    using Melmevo.MapsLibrary.Service;
    using Melmevo.WPF.Utilities;

    /// <summary>
    /// View model that binds to the search box control.
    /// </summary>
    public class SearchBoxViewModel : BaseViewModel
    {
        /// <summary>
        /// Delay in milliseconds between the last edit of SearchString and the auto-complete query.
        /// </summary>
        private const int AutoCompleteDelay = 500;
        private readonly IMapService _mapService;
        private readonly ISearchService _searchService;
        private readonly IApplicationService _applicationService;
        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread. This is why UI updates after
        /// a query go through _applicationService.Invoke.
        /// </summary>
        private readonly Timer _autoCompleteDelayTimer;

        private bool _isVisible;
        private List<SearchResult> _autoCompleteResults;
        private SearchResult _selectedAutoCompleteResult;

        private Geodetic? _startingLocation;
        private int? _startingZoom;

        /// <summary>
        /// Initializes a new instance of the <see cref="SearchBoxViewModel" /> class.
        /// </summary>
        /// <param name="mapModel">An instance of <see cref="IMapModel" /> that represents the map model.</param>
        /// <param name="mapService">An instance of <see cref="IMapService" />.</param>
        /// <param name="searchService">An instance of <see cref="ISearchService" />.</param>
        /// <param name="applicationService">An instance of <see cref="IApplicationService" />.</param>
        public SearchBoxViewModel(IMapModel mapModel, IMapService mapService, ISearchService searchService, IApplicationService applicationService)
            : base(mapModel)
        {
            _mapService = mapService;
            _searchService = searchService;
            _applicationService = applicationService;
            SelectPreviousAutoCompleteResultCommand = new RelayCommand(SelectPreviousAutoCompleteResultExecute, SelectPreviousAutoCompleteResultCanExecute);
            SelectNextAutoCompleteResultCommand = new RelayCommand(SelectNextAutoCompleteResultExecute, SelectNextAutoCompleteResultCanExecute);
            ClearSearchCommand = new RelayCommand(ClearSearchExecute, ClearSearchCanExecute);
            ApplySearchResultCommand = new RelayCommand(ApplySearchResultExecute, ApplySearchResultCanExecute);
            CancelAutoCompleteCommand = new RelayCommand(CancelAutoCompleteExecute, CancelAutoCompleteCanExecute);
            // AutoReset false: each restart produces one Elapsed and no repeats.
            _autoCompleteDelayTimer = new Timer(AutoCompleteDelay) { AutoReset = false };
            _autoCompleteDelayTimer.Elapsed += OnAutoCompleteDelayTimerElapsed;
        }

        /// <summary>
        /// Event triggered when a search has started.
        /// </summary>
        public event EventHandler SearchStarted;

        /// <summary>
        /// Event triggered when a search result has been selected.
        /// </summary>
        public event EventHandler<SearchResult> SearchResultSelected;

        /// <summary>
        /// Gets or sets the results of the auto-complete search.
        /// </summary>
        public List<SearchResult> AutoCompleteResults
        {
            get => _autoCompleteResults;
            set
            {
                _autoCompleteResults = value;
                OnPropertyChangedUI(nameof(AutoCompleteResults));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the search text box can be edited.
        /// </summary>
        public bool CanUseSearch
        {
            get => MapModel.CanEditMap;
            set
            {
                // Stored as the model's CanEditMap, so search and map editing are enabled
                // together.
                MapModel.CanEditMap = value;
                OnPropertyChangedUI(nameof(CanUseSearch));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the control is visible.
        /// </summary>
        public bool IsVisible
        {
            get => _isVisible;
            set
            {
                _isVisible = value;
                OnPropertyChangedUI(nameof(IsVisible));
            }
        }

        /// <summary>
        /// Gets or sets the selected auto-complete result.
        /// </summary>
        public SearchResult SelectedAutoCompleteResult
        {
            get => _selectedAutoCompleteResult;
            set
            {
                // Any non-null assignment applies the result at once: it moves the map and ends
                // the search. Keyboard navigation writes the backing field directly to avoid this.
                _selectedAutoCompleteResult = value;
                RaisePropertyChangedOnUI(nameof(SelectedAutoCompleteResult));

                // Ensures that the Apply search result is invoked when the value changes and is set to an actual search result
                // (as opposed to being set to null by the arrow keys on the search string text box
                if (_selectedAutoCompleteResult != null)
                {
                    this.ApplySearchResult();
                }
            }
        }

        /// <summary>
        /// Gets or sets the search string.
        /// </summary>
        public string SearchString
        {
            get => MapModel.SearchString;
            set
            {
                MapModel.SearchString = value;
                RaisePropertyChangedOnUI(nameof(SearchString));
                // Stale results are dropped immediately. Stop then Start restarts the full delay,
                // so a query runs only once typing has paused for AutoCompleteDelay.
                AutoCompleteResults = null;
                _autoCompleteDelayTimer.Stop();
                _autoCompleteDelayTimer.Start();
            }
        }

        /// <summary>
        /// Gets the command that navigates to the previous auto-complete result.
        /// </summary>
        public RelayCommand SelectPreviousAutoCompleteResultCommand { get; }

        /// <summary>
        /// Gets the command that navigates to the next auto-complete search result.
        /// </summary>
        public RelayCommand SelectNextAutoCompleteResultCommand { get; }

        /// <summary>
        /// Gets the command that applies the current search result.
        /// </summary>
        public RelayCommand ApplySearchResultCommand { get; }

        /// <summary>
        /// Gets the command that clears the results of the search.
        /// </summary>
        public RelayCommand ClearSearchCommand { get; }

        /// <summary>
        /// Gets the command that cancels the auto-complete results preview.
        /// </summary>
        public RelayCommand CancelAutoCompleteCommand { get; }

        /// <summary>
        /// Cancel the current search.
        /// </summary>
        /// <param name="clear">Whether the search was cancelled by the user. Determines whether to clear the search text box.</param>
        /// <param name="resetPosition">True if the map position should be reset to where it was when the search was started.</param>
        public void EndSearch(bool clear, bool resetPosition)
        {
            if (clear)
            {
                SearchString = string.Empty;
            }

            // Restores the map only if both values were saved. SelectAutoCompleteResult records
            // them together when the first result is previewed.
            if (resetPosition && _startingLocation.HasValue && _startingZoom.HasValue)
            {
                MapModel.SetCurrentPosition(_startingLocation.Value, clear);
                MapModel.Zoom = _startingZoom.Value;
            }

            // Cleared so the next preview records a fresh starting view.
            _startingLocation = null;
            _startingZoom = null;
            this.SelectedAutoCompleteResult = null;
            this.AutoCompleteResults = null;
        }

        /// <summary>
        /// Start the search with the specified string at the specified location.
        /// </summary>
        /// <param name="resetAutoCompleteResults">True if the results of any previous auto-complete searches should cleared.</param>
        public void StartSearch(bool resetAutoCompleteResults)
        {
            // Null does not trigger the apply step in the setter.
            SelectedAutoCompleteResult = null;

            if (resetAutoCompleteResults)
            {
                AutoCompleteResults = null;
            }

            // Raised whether or not results were cleared.
            this.SearchStarted?.Invoke(this, EventArgs.Empty);
        }

        /// <inheritdoc/>
        protected override void OnMapModelReset()
        {
            base.OnMapModelReset();

            this.OnPropertyChangedUI(nameof(this.SearchString));
        }

        /// <summary>
        /// Apply the search result as the map position.
        /// </summary>
        private void ApplySearchResult()
        {
            if (AutoCompleteResults == null || AutoCompleteResults.Count == 0)
            {
                return;
            }

            // Ensure that there is a selected auto-complete result so that the first auto-complete result may be applied from just the enter key press.
            if (SelectedAutoCompleteResult == null)
            {
                // With nothing highlighted, moving "next" from index -1 gives index 0. This lets
                // Enter apply the first result.
                this.SelectAutoCompleteResult(true);
            }

            if (SelectedAutoCompleteResult == null)
            {
                return;
            }

            // Runs off the UI thread. When SetMapPosition reports true, a result with no location
            // takes the map's current location.
            var selectedResult = SelectedAutoCompleteResult;
            Task.Run(async () =>
            {
                // Update the map so the results are in view
                if (await _mapService.SetMapPosition(selectedResult))
                {
                    selectedResult.Location ??= MapModel.CurrentLocation;
                }

                // Request that the changes are propagated to the main thread
                _applicationService.Invoke(() =>
                {
                    // This check runs on the UI thread through Invoke, so a result still without a
                    // location throws there.
                    if (!selectedResult.Location.HasValue)
                    {
                        throw new NullReferenceException("A location could not be determined for the selected search result");
                    }

                    // Don't set the search string to the name of the road, or it will look odd when rerouting and the user wants to search again
                    MapModel.SearchString = selectedResult.Id == "8256980C-C115-43D8-9686-D9E1B40F5672" ?
                        selectedResult.Location.Value.ToCoordinateString(5) :
                        selectedResult.Name;
                    // The model is written directly, not through the SearchString setter, so the
                    // auto-complete timer is not restarted and results are not cleared by this
                    // change.
                    this.RaisePropertyChangedOnUI(nameof(this.SearchString));

                    // Raised before EndSearch clears the selection, so handlers still get the
                    // chosen result.
                    SearchResultSelected?.Invoke(this, selectedResult);

                    // Cancel the search and automatically load the route to the destination
                    EndSearch(false, false);
                });
            });
        }

        /// <summary>
        /// Refresh the auto-complete results list.
        /// </summary>
        private async Task RefreshAutoCompleteResults()
        {
            // The map's current location is passed to the search service, or the default Geodetic
            // value when there is none.
            var results = await _searchService.GetSearchResults(MapModel.SearchProvider, SearchString, MapModel.CurrentLocation.GetValueOrDefault());

            // This runs on the timer's pool thread.
            AutoCompleteResults = results.ToList();
            
            // Clear the auto-complete list and reset its button, so that individual auto-complete results will be highlighted as the search results come in
            SelectedAutoCompleteResult = null;
            
            // Request that the changes are propagated to the main thread
            _applicationService.Invoke(() =>
            {
                // Command CanExecute methods depend on AutoCompleteResults.
                // InvalidateRequerySuggested makes WPF re-query them after new results arrive.
                this.RaisePropertyChangedOnUI(nameof(this.AutoCompleteResults));
                CommandManager.InvalidateRequerySuggested();
            });
        }

        /// <summary>
        /// Selects the auto-complete result.
        /// </summary>
        /// <param name="next">Determines whether to select the next (when value is true) or the previous (false) auto-complete result.</param>
        private void SelectAutoCompleteResult(bool next)
        {
            if (AutoCompleteResults == null || AutoCompleteResults.Count == 0)
            {
                return;
            }

            // Get the currently selected item
            var autoCompleteResultIndex = this.SelectedAutoCompleteResult != null ? AutoCompleteResults.IndexOf(this.SelectedAutoCompleteResult) : -1;

            // Enables reverting to the current search by navigating up (pressing the up arrow) from the first location
            if (autoCompleteResultIndex <= 0 && !next)
            {
                // Moving up from the first result, or with nothing selected, returns to the typed
                // search. Results are kept.
                this.StartSearch(false);

                return;
            }

            // The view before the first preview is saved so EndSearch can return to it.
            if (!_startingLocation.HasValue && !_startingZoom.HasValue)
            {
                _startingLocation = MapModel.CurrentLocation;
                _startingZoom = MapModel.Zoom;
            }

            // Sets the direction by which to move the selected auto-complete result (up or down a standard list).
            var autoCompleteResultIndexDirection = next ? autoCompleteResultIndex + 1 : autoCompleteResultIndex - 1;

            // Only select the search result if it lies within the list bounds.
            _selectedAutoCompleteResult = this.AutoCompleteResults[Math.Min(Math.Max(autoCompleteResultIndexDirection, 0), this.AutoCompleteResults.Count - 1)];

            // The backing field was set directly above, so the result is previewed and not
            // applied. The index is clamped to the list: with 3 results at index 2, "next" gives 3
            // and stays at 2.
            RaisePropertyChangedOnUI(nameof(SelectedAutoCompleteResult));
            // Fire-and-forget preview; the returned value is not used.
            _ = Task.Run(async () => await _mapService.SetMapPosition(SelectedAutoCompleteResult));
        }

        /// <summary>
        /// Determines whether <see cref="SelectPreviousAutoCompleteResultCommand"/> can be executed.
        /// </summary>
        /// <param name="sender">The command source.</param>
        /// <returns>True if the command can be executed; otherwise false.</returns>
        private bool SelectPreviousAutoCompleteResultCanExecute(object sender)
        {
            return AutoCompleteResults?.Any() == true;
        }

        /// <summary>
        /// Executes <see cref="SelectPreviousAutoCompleteResultCommand"/>.
        /// </summary>
        /// <param name="sender">The command source.</param>
        private void SelectPreviousAutoCompleteResultExecute(object sender)
        {
            SelectAutoCompleteResult(false);
        }

        /// <summary>
        /// Determines whether <see cref="SelectNextAutoCompleteResultCommand"/> can be executed.
        /// </summary>
        /// <param name="sender">The command source.</param>
        /// <returns>True if the command can be executed; otherwise false.</returns>
        private bool SelectNextAutoCompleteResultCanExecute(object sender)
        {
            return AutoCompleteResults?.Any() == true;
        }

        /// <summary>
        /// Executes <see cref="SelectNextAutoCompleteResultCommand"/>.
        /// </summary>
        /// <param name="sender">The command source.</param>
        private void SelectNextAutoCompleteResultExecute(object sender)
        {
            SelectAutoCompleteResult(true);
        }

        /// <summary>
        /// Determines whether <see cref="ClearSearchCommand"/> can be executed.
        /// </summary>
        /// <param name="sender">The command source.</param>
        /// <returns>True if the command can be executed; otherwise false.</returns>
        private bool ClearSearchCanExecute(object sender) => true;

        /// <summary>
        /// Executes <see cref="ClearSearchCommand" />.
        /// </summary>
        /// <param name="sender">The command source.</param>
        private void ClearSearchExecute(object sender)
        {
            // The text is cleared only when it is not blank. The map is always asked to return to
            // its pre-search view.
            EndSearch(!String.IsNullOrWhiteSpace(SearchString), true);
        }

        /// <summary>
        /// Determines whether <see cref="CancelAutoCompleteCommand"/> can be executed.
        /// </summary>
        /// <param name="sender">The command source.</param>
        /// <returns>True if the command can be executed; otherwise false.</returns>
        private bool CancelAutoCompleteCanExecute(object sender) => true;

        /// <summary>
        /// Executes <see cref="CancelAutoCompleteCommand"/>.
        /// </summary>
        /// <param name="sender">The command source.</param>
        private void CancelAutoCompleteExecute(object sender)
        {
            // Leaves the results in place and drops only the highlighted one.
            this.StartSearch(false);
        }

        /// <summary>
        /// Determines whether <see cref="ApplySearchResultCommand"/> can be executed.
        /// </summary>
        /// <param name="sender">The command source.</param>
        /// <returns>True if the command can be executed; otherwise false.</returns>
        private bool ApplySearchResultCanExecute(object sender)
        {
            return AutoCompleteResults?.Count > 0;
        }

        /// <summary>
        /// Executes <see cref="ApplySearchResultCommand"/>.
        /// </summary>
        /// <param name="sender">The command source.</param>
        private void ApplySearchResultExecute(object sender)
        {
            this.ApplySearchResult();
        }

        /// <inheritdoc/>
        protected override void OnMapModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnMapModelPropertyChanged(sender, e);

            switch (e.PropertyName)
            {
                case nameof(MapModel.CanEditMap):
                    this.RaisePropertyChangedOnUI(nameof(CanUseSearch));
                    break;
            }
        }

        /// <summary>
        /// async void is required by the event signature. ConfigureAwait(false) keeps the
        /// continuation on the pool thread.
        /// </summary>
        private async void OnAutoCompleteDelayTimerElapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                await RefreshAutoCompleteResults().ConfigureAwait(false);
            }
            catch (Exception)
            {
                // The query failed; results stay empty until the next edit of SearchString.
            }
        }

        /// <inheritdoc/>
        protected override void DisposeVM()
        {
            // Unhooked before disposal, so a later Elapsed does not reach this instance.
            _autoCompleteDelayTimer.Elapsed -= OnAutoCompleteDelayTimerElapsed;
            _autoCompleteDelayTimer.Dispose();
            base.DisposeVM();
        }
    }
}
