namespace Melmevo.MapsLibrary.Win.ViewModels
{
    using System.ComponentModel;
    using System.Timers;
    using System.Windows.Input;
    using Melmevo.DataTypes;
    using Melmevo.Geodetics;
    using Melmevo.MapsLibrary.Model;
    using Melmevo.MapsLibrary.Service;
    using Melmevo.WPF.Utilities;

    /// <summary>
    /// A view model for a search box on a map.
    /// </summary>
    public class SearchBoxViewModel : BaseViewModel
    {
        /// <summary>
        /// Initialises a new instance of the <see cref="SearchBoxViewModel"/> class.
        /// </summary>
        /// <param name="mapModel">The map model to associate with the view model.</param>
        /// <param name="mapService">The service to use to control the map.</param>
        /// <param name="searchService">The service to use for searches for the map.</param>
        /// <param name="applicationService">The service to use for application information.</param>
        public SearchBoxViewModel(IMapModel mapModel, IMapService mapService, ISearchService searchService, IApplicationService applicationService)
            : base(mapModel)
        {
            _mapService = mapService;
            _searchService = searchService;
            _applicationService = applicationService;

            // The can-execute checks read AutoCompleteResults, so they are re-queried after each
            // refresh.
            SelectPreviousAutoCompleteResultCommand = new (SelectPreviousAutoCompleteResultExecute, SelectPreviousAutoCompleteResultCanExecute);
            SelectNextAutoCompleteResultCommand = new (SelectNextAutoCompleteResultExecute, SelectNextAutoCompleteResultCanExecute);
            ClearSearchCommand = new (ClearSearchExecute, ClearSearchCanExecute);
            ApplySearchResultCommand = new (ApplySearchResultExecute, ApplySearchResultCanExecute);
            CancelAutoCompleteCommand = new (CancelAutoCompleteExecute, CancelAutoCompleteCanExecute);

            // AutoReset is false, so the timer fires once per restart. This makes the search a
            // debounce rather than a repeating poll.
            _autoCompleteDelayTimer = new System.Timers.Timer(AutoCompleteDelay) { AutoReset = false };
            _autoCompleteDelayTimer.Elapsed += OnAutoCompleteDelayTimerElapsed;
        }

        /// <summary>
        /// Gets or sets the results for the current possible auto complete selections.
        /// </summary>
        public List<SearchResult> AutoCompleteResults
        {
            get => _autoCompleteResults;
            set { _autoCompleteResults = value; OnPropertyChangedUI(nameof(AutoCompleteResults)); }
        }

        /// <summary>
        /// Gets a value indicating whether the search can be used.
        /// </summary>
        public bool CanUseSearch
        {
            // Search access is tied to the model's CanEditMap flag, so changing it here also
            // changes whether the map can be edited.
            get => MapModel.CanEditMap;
            set { MapModel.CanEditMap = value; OnPropertyChangedUI(nameof(CanUseSearch)); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the search box is visible.
        /// </summary>
        public bool IsVisible
        {
            get => _isVisible;
            set { _isVisible = value; OnPropertyChangedUI(nameof(IsVisible)); }
        }

        /// <summary>
        /// Gets or sets the currently selected auto complete result.
        /// </summary>
        public SearchResult SelectedAutoCompleteResult
        {
            get => _selectedAutoCompleteResult;
            set
            {
                _selectedAutoCompleteResult = value;
                RaisePropertyChangedOnUI(nameof(SelectedAutoCompleteResult));

                // Any non-null assignment through this setter applies the result at once.
                // SelectAutoCompleteResult writes the backing field directly so that browsing only
                // previews the result.
                if (_selectedAutoCompleteResult != null)
                {
                    ApplySearchResult();
                }
            }
        }

        /// <summary>
        /// Gets or sets the current search string.
        /// </summary>
        public string SearchString
        {
            get => MapModel.SearchString;
            set
            {
                MapModel.SearchString = value;
                RaisePropertyChangedOnUI(nameof(SearchString));

                // Old suggestions are cleared at once, so they never sit next to text they no
                // longer match.
                AutoCompleteResults = null;
                // Stop followed by Start restarts the 500 ms countdown on every edit, so results
                // are fetched only after typing pauses.
                this._autoCompleteDelayTimer.Stop();
                this._autoCompleteDelayTimer.Start();
            }
        }

        /// <summary>
        /// Gets the command to select the previous auto complete result.
        /// </summary>
        public RelayCommand SelectPreviousAutoCompleteResultCommand { get; }

        /// <summary>
        /// Gets the command to select the next auto complete result.
        /// </summary>
        public RelayCommand SelectNextAutoCompleteResultCommand { get; }

        /// <summary>
        /// Gets the command to apply the search result.
        /// </summary>
        public RelayCommand ApplySearchResultCommand { get; }

        /// <summary>
        /// Gets the command to clear the search results.
        /// </summary>
        public RelayCommand ClearSearchCommand { get; }

        /// <summary>
        /// Gets the command to cancel an auto complete result.
        /// </summary>
        public RelayCommand CancelAutoCompleteCommand { get; }

        /// <summary>
        /// Occurs when the search is started.
        /// </summary>
        public event EventHandler SearchStarted;

        /// <summary>
        /// Occurs when a search result is selected.
        /// </summary>
        public event EventHandler<SearchResult> SearchResultSelected;

        /// <summary>
        /// Ends the current search.
        /// </summary>
        /// <param name="clear">Whether to clear the current search.</param>
        /// <param name="resetPosition">Whether to reset the map's current position.</param>
        public void EndSearch(bool clear, bool resetPosition)
        {
            if (clear)
            {
                // Clearing the text also restarts the debounce timer, which causes one search for
                // the empty string.
                SearchString = string.Empty;
            }

            // The view is restored only when keyboard browsing captured a starting view. The map
            // model's second argument receives the clear flag.
            if (resetPosition && this._startingLocation != null && this._startingZoom != null)
            {
                MapModel.SetCurrentPosition(this._startingLocation.Value, clear);
                MapModel.Zoom = (int)this._startingZoom;
            }

            // The captured view is cleared in every case, so the next browse captures a fresh one.
            this._startingLocation = null;
            this._startingZoom = null;

            SelectedAutoCompleteResult = null;
            AutoCompleteResults = null;
        }

        /// <summary>
        /// Starts the search.
        /// </summary>
        /// <param name="resetAutoCompleteResults">Whether to reset the auto complete search results.</param>
        public void StartSearch(bool resetAutoCompleteResults)
        {
            // Going through the property with null never applies a result.
            SelectedAutoCompleteResult = null;

            if (resetAutoCompleteResults)
            {
                AutoCompleteResults = null;
            }

            this.SearchStarted?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Occurs when the map model was reset.
        /// </summary>
        protected override void OnMapModelReset()
        {
            base.OnMapModelReset();

            OnPropertyChangedUI(nameof(SearchString));
        }

        /// <summary>
        /// Applies the search result.
        /// </summary>
        private void ApplySearchResult()
        {
            if (AutoCompleteResults == null || AutoCompleteResults.Count == 0)
            {
                return;
            }

            // Applying with nothing highlighted picks the next result, which is the first one
            // because the current index is -1.
            if (SelectedAutoCompleteResult == null)
            {
                SelectAutoCompleteResult(true);
            }

            if (SelectedAutoCompleteResult == null)
            {
                return;
            }

            // The map move is awaited off the UI thread, and the result is then finished on the UI
            // thread through the application service.
            var selectedResult = SelectedAutoCompleteResult;
            Task.Run(async () =>
            {
                if (await this._mapService.SetMapPosition(selectedResult))
                {
                    // If the search result does not have a location then set it to the current map location
                    if (!selectedResult.Location.HasValue)
                    {
                        selectedResult.Location = MapModel.CurrentLocation;
                    }
                }

                _applicationService.Invoke(() =>
                {
                    // This exception is raised inside the application service's Invoke callback,
                    // not in the caller of ApplySearchResult.
                    if (selectedResult.Location == null)
                    {
                        throw new NullReferenceException("A location could not be determined for the selected search result");
                    }

                    // A result with this fixed Id shows its coordinates to 5 decimals in the box,
                    // while every other result shows its name. The model is written directly so
                    // the debounce timer is not restarted.
                    MapModel.SearchString = selectedResult.Id == "8256980C-C115-43D8-9686-D9E1B40F5672" ? selectedResult.Location.Value.ToCoordinateString(5) : selectedResult.Name;
                    RaisePropertyChangedOnUI(nameof(SearchString));
                    this.SearchResultSelected?.Invoke(this, selectedResult);
                    // EndSearch is called with false, false, so the chosen text and the new map
                    // view are kept.
                    EndSearch(false, false);
                });
            });
        }

        /// <summary>
        /// Occurs when searching for search results to auto complete.
        /// </summary>
        /// <returns>A task to wait on.</returns>
        private async Task RefreshAutoCompleteResults()
        {
            // The timer raises this on a thread-pool thread, so this code runs off the UI thread.
            try
            {
                var searchResults = await this._searchService.GetSearchResults(MapModel.SearchProvider, SearchString, MapModel.CurrentLocation.GetValueOrDefault());
                AutoCompleteResults = searchResults.ToList();
            }
            catch (Exception)
            {
                // A failed search leaves no suggestions; the next edit searches again.
                return;
            }

            // A fresh result list starts with no highlight, and assigning null does not apply
            // anything.
            SelectedAutoCompleteResult = null;

            // Ensure we can update the executable state of commands bound to this property
            this._applicationService.Invoke(() =>
            {
                RaisePropertyChangedOnUI(nameof(AutoCompleteResults));
                CommandManager.InvalidateRequerySuggested();
            });
        }

        /// <summary>
        /// Selects the previous or next auto complete result.
        /// </summary>
        /// <param name="next">Whether to select the next item.</param>
        private void SelectAutoCompleteResult(bool next)
        {
            if (AutoCompleteResults == null || AutoCompleteResults.Count == 0)
            {
                return;
            }

            int currentIndex = SelectedAutoCompleteResult != null ? AutoCompleteResults.IndexOf(SelectedAutoCompleteResult) : -1;
            // Moving up from the first result, or when nothing is selected, returns to the typed
            // text instead of wrapping around.
            if (currentIndex <= 0 && !next)
            {
                StartSearch(false);
                return;
            }

            // The view before browsing is captured only once per search, so EndSearch can restore
            // it however many results were previewed.
            if (this._startingLocation == null && this._startingZoom == null)
            {
                this._startingLocation = MapModel.CurrentLocation;
                this._startingZoom = MapModel.Zoom;
            }

            // The index is clamped at both ends. For example, with 3 results, next from -1 gives
            // 0, next from 2 stays 2, and previous from 2 gives 1.
            int newIndex = next ? Math.Min(currentIndex + 1, AutoCompleteResults.Count - 1) : Math.Max(currentIndex - 1, 0);
            this._selectedAutoCompleteResult = AutoCompleteResults[newIndex];
            RaisePropertyChangedOnUI(nameof(SelectedAutoCompleteResult));

            // Previewing moves the map without waiting for the move to finish.
            Task.Run(async () => await this._mapService.SetMapPosition(SelectedAutoCompleteResult));
        }

        /// <summary>
        /// Gets a value indicating whether the command to select the previous auto complete result can execute.
        /// </summary>
        /// <param name="sender">The object that invoked the command.</param>
        /// <returns>A value indicating whether the command to select the previous auto complete result can execute.</returns>
        private bool SelectPreviousAutoCompleteResultCanExecute(object sender) => AutoCompleteResults?.Any() == true;

        /// <summary>
        /// Invokes the command to select the previous auto complete result.
        /// </summary>
        /// <param name="sender">The object that invoked the command.</param>
        private void SelectPreviousAutoCompleteResultExecute(object sender) => SelectAutoCompleteResult(false);

        /// <summary>
        /// Gets a value indicating whether the command to select the next auto complete result can execute.
        /// </summary>
        /// <param name="sender">The object that invoked the command.</param>
        /// <returns>A value indicating whether the command to select the next auto complete result can execute.</returns>
        private bool SelectNextAutoCompleteResultCanExecute(object sender) => AutoCompleteResults?.Any() == true;

        /// <summary>
        /// Invokes the command to select the next auto complete result.
        /// </summary>
        /// <param name="sender">The object that invoked the command.</param>
        private void SelectNextAutoCompleteResultExecute(object sender) => SelectAutoCompleteResult(true);

        /// <summary>
        /// Gets a value indicating whether the command to clear the search results can execute.
        /// </summary>
        /// <param name="sender">The object that invoked the command.</param>
        /// <returns>A value indicating whether the command to clear the search results can execute.</returns>
        private bool ClearSearchCanExecute(object sender) => true;

        /// <summary>
        /// Invokes the command to clear the search results.
        /// </summary>
        /// <param name="sender">The object that invoked the command.</param>
        private void ClearSearchExecute(object sender) => EndSearch(!string.IsNullOrWhiteSpace(SearchString), true);

        /// <summary>
        /// Gets a value indicating whether the command to cancel an auto complete result can execute.
        /// </summary>
        /// <param name="sender">The object that invoked the command.</param>
        /// <returns>A value indicating whether the command to cancel an auto complete result can execute.</returns>
        private bool CancelAutoCompleteCanExecute(object sender) => true;

        /// <summary>
        /// Invokes the command to cancel an auto complete result.
        /// </summary>
        /// <param name="sender">The object that invoked the command.</param>
        private void CancelAutoCompleteExecute(object sender) => StartSearch(false);

        /// <summary>
        /// Gets a value indicating whether the command to apply the selected search result can execute.
        /// </summary>
        /// <param name="sender">The object that invoked the command.</param>
        /// <returns>A value indicating whether the command to apply the selected search result can execute.</returns>
        private bool ApplySearchResultCanExecute(object sender) => AutoCompleteResults?.Count > 0;

        /// <summary>
        /// Invokes the command to apply the selected search result.
        /// </summary>
        /// <param name="sender">The object that invoked the command.</param>
        private void ApplySearchResultExecute(object sender) => ApplySearchResult();
        #region EventHandlers

        /// <summary>
        /// Occurs when a property in the map model has changed.
        /// </summary>
        /// <param name="sender">The object that invoked the event.</param>
        /// <param name="e">The event args.</param>
        protected override void OnMapModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnMapModelPropertyChanged(sender, e);

            switch (e.PropertyName)
            {
                case nameof(MapModel.CanEditMap):
                    RaisePropertyChangedOnUI(nameof(CanUseSearch));
                    break;
            }
        }

        /// <summary>
        /// Occurs when the auto complete result search timer has elapsed and should update the auto complete results.
        /// </summary>
        private async void OnAutoCompleteDelayTimerElapsed(object sender, ElapsedEventArgs e) => await RefreshAutoCompleteResults().ConfigureAwait(false);
        #endregion

        /// <summary>
        /// Dispose event handlers.
        /// </summary>
        protected override void DisposeVM()
        {
            // The handler is detached before the timer is disposed, so a pending tick cannot start
            // a search afterwards.
            this._autoCompleteDelayTimer.Elapsed -= OnAutoCompleteDelayTimerElapsed;
            this._autoCompleteDelayTimer.Dispose();

            base.DisposeVM();
        }

        /// <summary>
        /// Associates the search box with a map service.
        /// </summary>
        private readonly IMapService _mapService;

        /// <summary>
        /// Associates the search box with a search service.
        /// </summary>
        private readonly ISearchService _searchService;

        /// <summary>
        /// Associates the search box with an application service.
        /// </summary>
        private readonly IApplicationService _applicationService;

        /// <summary>
        /// The timer to wait before running the auto complete search in search boxes.
        /// </summary>
        private readonly System.Timers.Timer _autoCompleteDelayTimer;

        /// <summary>
        /// The delay in milliseconds to wait before performing auto complete searches.
        /// </summary>
        private const int AutoCompleteDelay = 500;

        /// <summary>
        /// A value indicating whether the search box is visible.
        /// </summary>
        private bool _isVisible;

        /// <summary>
        /// The results for the current possible auto complete selections.
        /// </summary>
        private List<SearchResult>? _autoCompleteResults;

        /// <summary>
        /// The currently selected auto complete result.
        /// </summary>
        private SearchResult? _selectedAutoCompleteResult;

        /// <summary>
        /// The current location of the map before searching.
        /// </summary>
        private Geodetic? _startingLocation;

        /// <summary>
        /// The current zoom of the map before searching.
        /// </summary>
        private int? _startingZoom;
    }
}
