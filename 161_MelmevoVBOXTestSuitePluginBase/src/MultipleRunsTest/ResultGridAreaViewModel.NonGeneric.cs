/*
 * Base view model for one results grid in a multiple-runs test. It keeps the state that the grid
 * kinds share: session info, filter cells, the selected result category and the selected frequency
 * distribution. It lazily builds toggle-button lists from the parent's settings, and passes a
 * category change on to the sibling grids in Parent.ResultGrids through the application
 * dispatcher. Derived classes supply the results, columns, commands and per-sample test logic,
 * which Process drives through TestSetupProcess. Grid cells can become row filters, and a clicked
 * cell can move the chart, map and video cursor to a time that depends on the column kind.
 */
using CommunityToolkit.Mvvm.Messaging;
using Infralution.Localization.Wpf;
using Melmevo.Charts;
using Melmevo.Core;
using Melmevo.Core.Win;
using Melmevo.DataSource;
using Melmevo.DataTypes;
using Melmevo.LapTiming;
using Melmevo.Libraries.Adas;
using Melmevo.Maths;
using Melmevo.Utilities;
using Melmevo.Utilities.Win;
using Melmevo.VBOXTestSuite.PluginBase.Messages;
using Melmevo.VBOXTestSuite.PluginBase.Settings;
using Melmevo.WPF.Controls;
using Melmevo.WPF.Controls.Grids;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Data;
using Melmevo.DataSource.Win;
using Melmevo.VBOXTestSuite.PluginBase.Properties;
using Melmevo.WPF.VlcPlayer;
using System.Data;
using Melmevo.SessionManager;
using CommunityToolkit.Mvvm.Input;
using Melmevo.VBOXTestSuite.PluginBase.Settings.SessionInfo;
using Melmevo.TestConditions;
using Melmevo.Licensing;
using Melmevo.MathsChannel;
using Melmevo.Geodetics;
using MelmevoCommand = Melmevo.Core.MelmevoCommand;

namespace Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest
{
	/// <summary>
	/// Change notifications go through the Raise extension on PropertyChanged. Dispose does nothing
	/// here, so any clean-up belongs to derived classes.
	/// </summary>
	public abstract class ResultGridAreaViewModel: INotifyPropertyChanged, IDisposable
	{
		#region public Properties

		#region Override Properties
		internal abstract void Clear();
		internal abstract void RefreshTitle();
		internal abstract bool IsConditionHavingDistanceDelay(string conditionId);
		internal abstract List<TestRunResultBase> MyResults { get; }
		internal abstract ICollection ResultsAsObservableCollection { get; }
		internal abstract void RefreshOverallTestSummaryText();
		internal abstract List<TestConditionBase> GetConditions();
		internal abstract void AdditionalConditionTestResultReceived(string ConditionID, TestRunResultBase testResult);
		public abstract bool CanEditTitle { get; }
		public abstract Nullable<bool> IsAllRunsSelected { get; set; }
		public abstract bool HasLineCondition { get; }
		public abstract bool IsTitleInEditMode { get; set; }
		public abstract MelmevoCommand MainGridExportCommand { get; }
		public abstract ListCollectionView ResultsView { get; }
		public abstract MelmevoCommand RenameColumnCommand { get; }
        public abstract TestRunResultBase SelectedMainResult { get; }
		protected abstract void ResetCategoryModes();
		protected abstract void UnSelectFilteredRuns();
		protected abstract void CategoryChanged(string oldCategory);
		public abstract List<GridColumnInfo> GridColumns { get; }
		public abstract Dictionary<string, List<GridColumnInfo>> InactiveCategoryDynamicColumns { get; }
        public abstract Melmevo.Core.Win.MelmevoCommand SelectAllRunsCommand { get; }
		public abstract MelmevoCommand DeSelectAllRunsCommand { get; }

        public abstract void SetSelectedLineResult(TestRunLineResultBase value);

		public abstract void ExportMainResultsTo(string fileName, string extension);
		public abstract void ExportInterimLineResultsTo(string fileName, string extension);
		internal abstract bool SessionLoaded { get; set; }
		public abstract MultipleRunsTestViewModel Parent { get; }
		public abstract bool SessionDataInvalidForTestRun { get; }
		public abstract bool SessionDataInvalidForSave { get; }
		public abstract bool SessionDataInvalidForReport { get; }
		internal abstract string SessionDataInvalidMessage { get; }
		public abstract SessionDataBase SessionData { get; }
		internal abstract void RefreshUnits();
		internal abstract void ClearSelection();
		internal abstract void RefreshIsAllRunsSelected();
		#endregion Override Properties

		/// <summary>
		/// These callbacks are filled in by other code and stay null until then. BeforeClearFilter
		/// is invoked here with a null-conditional call, so leaving it unassigned is allowed.
		/// </summary>
		internal Action<string> CopyMainResultsToClipBoard;
		internal Action CopySelectedRowInMainResultToClipBoard;
		internal Action CopyMainResultCells;
		internal Action CopyLineResultCells;
		internal Action CopyLineResultsToClipBoard;
		internal Action CopySelectedRowInLineResultToClipBoard;
		internal Action<GridColumnInfo, GridColumnInfo, List<GridColumnInfo>> AddSingleDynamicColumnInTestResult;
		internal Action<GridColumnInfo> RemoveColumnInTestResult;
		internal Func<GridColumnInfo, bool> HasColumnInTestResult;
		internal Action WhenSessionLoaded;
		internal Action BeforeClearFilter;

		public List<TestConditionBase> ConditionsUsed
		{
			get
			{
				return conditionsUsed;
			}
		}


        /// <summary>
        /// Reading Categories here can trigger the lazy build of the category list. HasCategories
        /// is therefore false until Parent and its available categories exist.
        /// </summary>
        public bool HasCategories
        {
            get
            {
                if (Categories != null && Categories.Count != 0)
                {
                    return true;
                }

                return false;
            }
        }

		


		/// <summary>
		/// Returns null unless the session is a VboSession flagged as down-sampled. In that case
		/// the session log rate is formatted into the localized resource text.
		/// </summary>
		public string DownSampledMessage
		{
			get
			{
				if (sessionInfo != null && sessionInfo.Session != null)
				{
					VboSession session = sessionInfo.Session as VboSession;
					if (session != null && session.DownSampled)
					{
						return string.Format(Properties.Resources.DataDownSampledMessage, sessionInfo.Session.LogRate);
					}
				}

				return null;
			}
		}

		/// <summary>
		/// Registered with WeakReferenceMessenger in the constructor, so a culture change re-raises
		/// DownSampledMessage and the text is localized again.
		/// </summary>
		protected virtual void CultureManager_UICultureChanged(object o, UICultureChangedMessage message)
		{
			RaisePropertyChanged("DownSampledMessage");
		}

		protected void RaisePropertyChanged(string propertyname)
		{
			// Passes false for beginInvoke, the same value OnPropertyChanged uses by default.
			PropertyChanged.Raise(this, propertyname, false);
		}

		protected List<GridColumnInfo> sessionBasedDynamicColumns = new List<GridColumnInfo>();
		internal List<GridColumnInfo> SessionBasedDynamicColumns
		{
			get { return sessionBasedDynamicColumns; }
		}

		protected internal int DayCountWhenTestStarted { get; protected set; }



		public string SessionKey
		{
			get
			{
				return sessionInfo?.SessionKey;
			}
		}

		/// <summary>
		/// Cache for Categories. A null value means rebuild on the next read; RefreshCategories and
		/// OnConfigurationChanged reset it to null.
		/// </summary>
		List<Melmevo.WPF.Controls.IToggleButtonItem> resultCategories;
		public List<Melmevo.WPF.Controls.IToggleButtonItem> Categories
		{
			get
			{
				// Returns null until Parent and its available categories exist. Each category adds
				// a button, followed by a connector when the category overlaps at its end. For
				// example, categories A (overlapping) and B give the list A, connector A, B.
				if (resultCategories == null && Parent != null && Parent.ResultCategoriesAvailable != null)
				{
					resultCategories = new List<IToggleButtonItem>();
					foreach (ResultCategory c in Parent.ResultCategoriesAvailable)
					{
						ToggleButtonItem tb = new ToggleButtonItem(c.Id, c.Display.Text);
						// The button caption is adjusted from the results currently in
						// ResultsAsObservableCollection, so the count shown is fixed at build time
						// until the cache is reset.
						c.UpdateCaptionBasedOnResultCount(tb, ResultsAsObservableCollection);
						resultCategories.Add(tb);
						if (c.HasOverlappingRegionAtEnd)
						{
							ToggleButtonConnectingItem connector = new ToggleButtonConnectingItem(c.Id);
							resultCategories.Add(connector);
						}
					}
				}

				return resultCategories;
			}
		}

		List<Melmevo.WPF.Controls.IToggleButtonItem> frequencyDistributionCategories;
		public List<Melmevo.WPF.Controls.IToggleButtonItem> FrequencyDistributionCategories
		{
			get
			{
				// Built only when at least one distribution is ready. The first button has a null
				// id. Each ready setting gets a button whose id is its Guid text, plus two
				// children whose ids are the enum mode names that
				// SelectedFrequencyDistributionMode later parses. For example, settings A (ready),
				// B (not ready) and C (ready) give Test, A, C.
				if (frequencyDistributionCategories == null 
					&& Parent?.MySetting?.FrequencyDistributions?.Count(c=>c.IsReady) > 0)
				{
					frequencyDistributionCategories = new List<IToggleButtonItem>();
					ToggleButtonItem tbiPpa = new ToggleButtonItem(null, Properties.Resources.Test);
					frequencyDistributionCategories.Add(tbiPpa);
					foreach (FrequencyDistributionSetting c in Parent.MySetting.FrequencyDistributions)
					{
						if (c.IsReady)
						{

							List<ToggleButtonItem> children = new List<ToggleButtonItem>();
							children.Add(new ToggleButtonItem(eFrequencyDistributionMode.Frequency.ToString(), "Σ"));
							children.Add(new ToggleButtonItem(eFrequencyDistributionMode.Percentage.ToString(), "%"));
							tbiPpa = new ToggleButtonItem(c.Id.ToString(), c.ConditionChannel.Caption, children);
							frequencyDistributionCategories.Add(tbiPpa);
						}
					}
				}

				return frequencyDistributionCategories;
			}
		}

		/// <summary>
		/// Guid.Empty means no distribution is selected, which is what
		/// FrequencyDistributionSelected tests.
		/// </summary>
		Guid selectedFrequencyDistribution;
		public Guid SelectedFrequencyDistribution
		{
			get { return selectedFrequencyDistribution; }
			set
			{
				// The matching setting is looked up again on every change. If no setting has this
				// id, the lookup yields null, so the mode reads as an empty string and mode
				// changes are ignored. After the dependent notifications, the graph and the grid
				// columns are refreshed. The column refresh runs synchronously on the dispatcher
				// before the view is refreshed.
				if (selectedFrequencyDistribution != value)
				{
					selectedFrequencyDistribution = value;
					selectedFrequencyDistributionSetting = Parent.mySetting.FrequencyDistributions.FirstOrDefault(c => c.Id.Equals(selectedFrequencyDistribution));
					OnPropertyChanged("SelectedFrequencyDistribution");
					OnPropertyChanged("IsAllFreqDistRunsSelected");
					OnPropertyChanged("SelectedFrequencyDistributionMode");
					OnPropertyChanged("FrequencyDistributionSelected");

					Parent.RefreshActiveGraph();

					Melmevo.Core.Win.Helper.ApplicationCurrentDispatcher.Invoke(() =>
					{
						this.Parent?.RefreshFreqDistColumnsInGrid?.Invoke();
					});
					freqDistResultsView?.Refresh();
				}
			}
		}

		protected internal List<FrequencyDistributionResult> CurrentlyPopulatingFrequencyDistributionResults { get; } = new List<FrequencyDistributionResult>();

		protected ListCollectionView freqDistResultsView;

		/// <summary>
		/// Tri-state value for the header check box. Null means only some results of the selected
		/// distribution are selected: for example, one of three selected gives null, and three of
		/// three give true.
		/// </summary>
		public Nullable<bool> IsAllFreqDistRunsSelected
		{
			get
			{
				if ((FrequencyDistributionResults?.Count ?? 0) == 0)
				{
					return false;
				}

				if (System.Guid.Empty.Equals(SelectedFrequencyDistribution))
				{
					return false;
				}

				if (FrequencyDistributionResults 
					.Where(b=>b.FrequrncyDistributionSetting.Id == SelectedFrequencyDistribution).All(c => c.IsSelected))
				{
					return true;
				}

				if (FrequencyDistributionResults
					.Where(b=>b.FrequrncyDistributionSetting.Id == SelectedFrequencyDistribution).Any(c => c.IsSelected))
				{
					return null;
				}

				return false;
			}
			// A null value, the check box's indeterminate state, becomes false through
			// GetValueOrDefault. Nothing happens while no distribution is selected.
			set
			{
				if (FrequencyDistributionResults != null && !System.Guid.Empty.Equals(SelectedFrequencyDistribution))
				{
					FrequencyDistributionResults
						.Where(b=>b.FrequrncyDistributionSetting.Id == SelectedFrequencyDistribution).ToList()
						.ForEach(c => c.IsSelected = value.GetValueOrDefault());
					OnPropertyChanged("IsAllFreqDistRunsSelected");
				}
			}
		}
		

		public bool FrequencyDistributionSelected => !SelectedFrequencyDistribution.Equals(System.Guid.Empty);


		FrequencyDistributionSetting selectedFrequencyDistributionSetting;
		/// <summary>
		/// Returns an empty string when no setting is selected. The setter expects an enum member
		/// name, such as the child ids built above. Enum.Parse throws for any other text.
		/// </summary>
		public string SelectedFrequencyDistributionMode
		{
			get
			{
				return selectedFrequencyDistributionSetting?.Mode.ToString()??string.Empty;
			}

			set
			{
				if (selectedFrequencyDistributionSetting != null && value != null)
				{
					selectedFrequencyDistributionSetting.Mode = (eFrequencyDistributionMode)Enum.Parse(typeof(eFrequencyDistributionMode), value);
					OnPropertyChanged("SelectedFrequencyDistributionMode");

					Melmevo.Core.Win.Helper.ApplicationCurrentDispatcher.Invoke(() =>
					{
						this.Parent?.RefreshFreqDistColumnsInGrid?.Invoke();
					});
					// After the columns and the view, every result recomputes its frequency values
					// so that they match the new mode.
					freqDistResultsView?.Refresh();

					this.FrequencyDistributionResults?.ToList().ForEach(c => c.RefreshAllFrequencyResults());
				}
			}
		}

		/// <summary>
		/// Assigned by derived classes; the public property returns null until then.
		/// </summary>
		protected ObservableCollection<FrequencyDistributionResult> frequencyDistributionResults;

		public ObservableCollection<FrequencyDistributionResult> FrequencyDistributionResults
		{
			get { return frequencyDistributionResults; }
		}	

		string filterText;
		public string FilterText
		{
			get
			{
				return filterText;
			}
			set
			{
				if (filterText != value)
				{
					filterText = value;
					OnPropertyChanged("FilterText");
				}
			}
		}

		public double ResultCategoryTabButtonWidth
		{
			get
			{
				return Parent?.ResultCategoryTabButtonWidth??0;
			}
		}
		string selectedCategory;

        /// <summary>
        /// Sets the field without raising notifications, calling CategoryChanged or updating
        /// sibling grids. Nothing here restores the previous value.
        /// </summary>
        internal void TemporarilySilentlySetSelectedCategoryForReport(string category)
		{
			selectedCategory = category;
		}

		public string SelectedCategory
		{
			get
			{
				return selectedCategory;
			}
			set
			{
				if (selectedCategory != value)
				{
					// The old value is captured before the overwrite because CategoryChanged needs
					// both values.
					string oldCategory = selectedCategory;
					selectedCategory = value;
					OnPropertyChanged("SelectedCategory");

					Melmevo.Core.Win.Helper.ApplicationCurrentDispatcher.Invoke(() =>
					{
						RefreshIsAllRunsSelected();
						CategoryChanged(oldCategory);
						// Propagation ends through the equality check in this setter. For grids A,
						// B and C, setting A updates B. B's loop then finds A already equal and
						// updates C, so A's own loop finds C already equal.
						foreach (ResultGridAreaViewModel rg in this.Parent.ResultGrids)
						{
							if (rg != this)
							{
								rg.SelectedCategory = value;
							}
						}

						// Frames are redrawn only in the per-category drawing mode, and not while
						// a session is being loaded or removed.
						if (Parent.DrawChartAndMapOnlyForSelectedSessionAndCategory && !Parent.IsSessionLoading && !Parent.IsSessionRemoving)
						{ Parent.GetService().RedrawFrames(Parent); }
					});
				}
			}
		}

		GridCellDetail selectedMainGridCell;
		public GridCellDetail SelectedMainGridCell
		{
			get
			{
				return selectedMainGridCell;
			}
			set
			{
				if (selectedMainGridCell != value)
				{
					selectedMainGridCell = value;
					PropertyChanged.Raise(this, "SelectedMainGridCell");
					// Each column re-evaluates its style because the grid's cell selection has
					// changed.
					this.GridColumns.ForEach(c => c.RefreshGridStyle());
				}
			}
		}

		/// <summary>
		/// Cells are appended without a duplicate check. The filter list keeps cells from every
		/// category.
		/// </summary>
		internal void AddThisCellToFilter(GridCellDetail cell)
		{
			cellsUsedForFilter.Add(cell);
			RefreshFilterText();
			if (ResultsView != null)
			{
				// Any pending edit is committed first because ListCollectionView.Refresh throws
				// while an EditItem transaction is open. UnSelectFilteredRuns runs after the
				// refresh, once the filter has been applied.
				if (ResultsView.IsEditingItem)
				{ ResultsView.CommitEdit(); }
				ResultsView.Refresh();
				UnSelectFilteredRuns();
			}
		}

		/// <summary>
		/// Lists only the cells of the selected category, or all cells when no category is
		/// selected, separated by "; ". For example, caption Speed, condition "&gt;" and value 50
		/// give "Speed &gt;50". An empty result sets FilterText to null.
		/// </summary>
		protected void RefreshFilterText()
		{
			string text = string.Empty;
			foreach (GridCellDetail c in cellsUsedForFilter)
			{
				if (string.IsNullOrEmpty(SelectedCategory) || SelectedCategory == c.Category)
				{
					if (!string.IsNullOrEmpty(text))
					{
						text += "; ";
					}
					text += c.Col.Caption + " " + c.ConditionText + c.FilterValue.ToString();
				}
			}

			if (!string.IsNullOrEmpty(text))
			{
				FilterText = string.Format(Properties.Resources.FilterHeader, text);
			}
			else
			{
				FilterText = null;
			}
		}


		

		public ListCollectionView FreqDistResultsView
		{
			get { return this.freqDistResultsView; }
		}


		protected bool sessionLoaded;

		protected PluginLevelSessionInfo sessionInfo;

		/// <summary>
		/// Aggregate rows are skipped, so run 1 is the first non-aggregate item. An out-of-range
		/// number throws after earlier numbers in the sequence have already been selected. For
		/// example, with three runs the input {1, 4} selects run 1 and then throws.
		/// </summary>
		public void SelectOnlyRunsByOneBasedIndex(IEnumerable<int> oneBasedRunNumbers)
		{
			DeSelectAllRunsCommand.Execute(null);
			var resultItems = ResultItems.Where(r => !r.IsAggregateRow).ToList();
			foreach(var runNumber in oneBasedRunNumbers)
			{
				if (runNumber < 1 || runNumber > resultItems.Count) throw new ArgumentOutOfRangeException(nameof(oneBasedRunNumbers), $"Run {runNumber} is out of range; only {resultItems.Count} runs present.");
				resultItems[runNumber - 1].IsSelected = true;
			}
		}

		public GridColumnInfo FindColumnByChannelName(string userVisibleName)
		{
			// Returns null both when GridColumns is null and when no channel matches.
			return this.GridColumns?.FirstOrDefault(c => c.Channel != null && c.Channel.MatchesName(userVisibleName));
		}

		public GridColumnInfo FindColumnByCaption(string caption)
		{
			// Tries the caption without unit and aggregate first, then the binding property name.
			// A TestTime request with neither match falls back to the column captioned Time.
			var result = this.GridColumns.FirstOrDefault(c => c.CaptionWithoutUnitAndAggregate == caption) ?? 
						 this.GridColumns.FirstOrDefault(c => c.BindingPropertyName == caption);

			if (result == null && caption == "TestTime")
			{
				result = this.GridColumns.FirstOrDefault(c => c.CaptionWithoutUnitAndAggregate == "Time");
			}

			return result;
		}

		internal virtual void Process(List<GNSSGroupChannelsRecord> bufferedSamples, SessionBase session, out GNSSGroupChannelsRecord sampleProcessed, out GNSSGroupChannelsRecord sampleTobeProcessedNext, int overrideIndex = -1, bool lastSampleInSession = false)
		{
			sampleTobeProcessedNext = null;
			sampleProcessed = null;
			// Leaves both outputs null when the session is already loaded, when only the online
			// placeholder session exists, or when the data is invalid for a test run.
			if (SessionLoaded || !TestUsed || SessionDataInvalidForTestRun)
			{
				return;
			}

			// By default the sample at index 5 is processed, leaving five samples before it. Short
			// buffers use their last sample: 3 samples give index 2, and 10 samples give index 5
			// with sample 6 as the next one. With 6 samples, index 5 has no next sample, so
			// sampleTobeProcessedNext stays null.
			var indexToProcessNow = overrideIndex == -1 ? bufferedSamples.Count <= 5 ? bufferedSamples.Count - 1 : 5 : overrideIndex;
			TestSetupProcess(bufferedSamples, indexToProcessNow, session, lastSampleInSession);
			if (bufferedSamples.Count > indexToProcessNow) 
			{ 
				sampleProcessed = bufferedSamples[indexToProcessNow];
				if (bufferedSamples.Count > indexToProcessNow + 1)
				{ 
					sampleTobeProcessedNext = bufferedSamples[indexToProcessNow + 1]; 
				}
			}
		}

		protected virtual void OnSessionLoaded()
		{
		}

		/// <summary>
		/// True only for a real session, not the online placeholder. IsEmpty below is its exact
		/// negation.
		/// </summary>
		public bool TestUsed
		{
			get
			{ return sessionInfo != null && !sessionInfo.OnlineModeNoSession; }
		}

		public bool OnlineEmptySession 
		{ 
			get 
			{ 
				return this.sessionInfo?.OnlineModeNoSession == true; 
			} 
		}

		public bool EmptySessionInOfflineMode
		{
			// Reads Parent.IsInOnlineMode, so Parent must be set once sessionInfo is null.
			get { return sessionInfo == null && !this.Parent.IsInOnlineMode; }
		}

		public bool IsEmpty
		{
			get { return sessionInfo == null || sessionInfo.OnlineModeNoSession; }
		}

		public PluginLevelSessionInfo Session
		{
			get
			{ return sessionInfo; }
		}


		#region Commands
		MelmevoCommand editSessionCommand;
		public MelmevoCommand EditSessionCommand
		{
			get
			{
				// Each command is created once, on first access. CanEditSession and EditSession
				// come from the derived class.
				if (editSessionCommand == null)
				{
					editSessionCommand = new Melmevo.Core.Win.MelmevoCommand(EditSession, CanEditSession);
				}

				return editSessionCommand;
			}
		}

		MelmevoCommand clearFilterCommand;
		public MelmevoCommand ClearFilterCommand
		{
			get
			{
				if (clearFilterCommand == null)
				{
					clearFilterCommand = new Melmevo.Core.Win.MelmevoCommand(OnClearFilter, CanClearFilter);
				}

				return clearFilterCommand;
			}
		}

		/// <summary>
		/// Returning true keeps the clear-filter command enabled at all times.
		/// </summary>
		bool CanClearFilter(object parameter)
		{
			return true;
		}

		protected void OnClearFilter(object parameter)
		{
			this.BeforeClearFilter?.Invoke();
			// Without a category, the whole filter list is cleared. With a category, only that
			// category's cells are removed; Find returns just the first match, so it is repeated
			// until none is left.
			if (String.IsNullOrEmpty(SelectedCategory))
			{
				cellsUsedForFilter.Clear();
			}
			else
			{
				GridCellDetail cell = cellsUsedForFilter.Find(c => c.Category == SelectedCategory);
				while (cell != null)
				{
					cellsUsedForFilter.Remove(cell);
					cell = cellsUsedForFilter.Find(c => c.Category == SelectedCategory);
				}
			}

			RefreshFilterText();

			// Unlike AddThisCellToFilter, no runs are unselected after this refresh, because
			// removing a filter only adds rows back.
			if (ResultsView != null)
			{
				if (ResultsView.IsEditingItem)
				{ ResultsView.CommitEdit(); }
				ResultsView.Refresh();
			}
		}
		#endregion


		#endregion public Properties

		#region Internal Properties
		/// <summary>
		/// Both reset-result lists are created in the constructor and replaced by derived classes
		/// at most, so these properties are non-null from the base.
		/// </summary>
		protected List<TestRunResultBase> resettedResults;
		internal List<TestRunResultBase> ResettedResults
		{
			get
			{
				return resettedResults;
			}
		}
		protected List<TestRunResultBase> additionalConditionResettedResults;
		internal List<TestRunResultBase> AdditionalConditionResettedResults
		{
			get
			{
				return additionalConditionResettedResults;
			}
		}

		/// <summary>
		/// The Win32 locale-information type for the locale name and the user-default locale id,
		/// kept for use by derived classes.
		/// </summary>
		protected const int LOCALE_SNAME = 0x0000005c;
		protected const int LOCALE_USER_DEFAULT = 0x400;
		#endregion Internal Properties

		#region Protected Properties

		/// <summary>
		/// Nullable caches: null means the value is not yet computed. RefreshDataValidationBindings
		/// sets the test-run and report flags and the message back to null.
		/// </summary>
		protected System.Nullable<bool> sessionDataInvalidForTestRun;
		protected System.Nullable<bool> sessionDataInvalidForReport;
		protected System.Nullable<bool> sessionDataInvalidForSave;
		protected string sessionDataInvalidMessage;
		protected List<TestConditionBase> conditionsUsed;

        /// <summary>
        /// Holds filter cells from every category. Filter text and clearing are scoped to
        /// SelectedCategory.
        /// </summary>
        protected List<GridCellDetail> cellsUsedForFilter = new List<GridCellDetail>();
		#endregion Protected  Properties

		#region Internal Methods

		#region Internal Module Methods
        /// <summary>
        /// Internal, so only subclasses in this assembly can be created. WeakReferenceMessenger
        /// holds the recipient weakly, so the registration does not keep this instance alive.
        /// </summary>
        internal ResultGridAreaViewModel()
        {
			WeakReferenceMessenger.Default.Register<UICultureChangedMessage>(this, CultureManager_UICultureChanged);
			resettedResults = new List<TestRunResultBase>();
			additionalConditionResettedResults = new List<TestRunResultBase>();	
        }
		/// <summary>
		/// Clearing the cache makes the next read of Categories rebuild the buttons with current
		/// result counts.
		/// </summary>
		internal void RefreshCategories()
		{
			resultCategories = null;
			OnPropertyChanged("Categories");
			OnPropertyChanged("HasCategories");
		}
		internal void OnConfigurationChanged()
		{
			// Both caches are dropped so that the category and distribution buttons are rebuilt
			// from the changed settings.
			this.resultCategories = null;

			this.frequencyDistributionCategories = null;
			OnPropertyChanged("Categories");
			OnPropertyChanged("HasCategories");

			OnPropertyChanged("FrequencyDistributionCategories");

			if (!SelectedFrequencyDistribution.Equals(Guid.Empty))
			{
				//that means the selectedFreqencyDistribution is deleted in the setting and if so
				//reset selectedfrequencydistribution
				if (!Parent.MySetting.FrequencyDistributions.Any(c => c.Id == SelectedFrequencyDistribution))
				{
					// Going through the setter, not the field, clears the cached setting and
					// refreshes the graph and columns.
					this.SelectedFrequencyDistribution = Guid.Empty;
				}
			}

			// Category modes are reset after the lists are rebuilt, and the session data is then
			// told that the settings changed.
			this.ResetCategoryModes();
			this.SessionData?.SettingsChanged();
		}
		internal void RefreshDataValidationBindings()
		{
			this.sessionDataInvalidForReport = null;
			this.sessionDataInvalidForTestRun = null;
			this.sessionDataInvalidMessage = null;
			OnPropertyChanged("SessionDataInvalidForTestRun");
			OnPropertyChanged("SessionDataInvalidForReport");
		}

		#endregion Internal Module Methods



		#endregion Internal Methods

		#region Protected Methods

		#region Property Changed

		/// <summary>
		/// CallerMemberName fills in the calling property's name. beginInvoke is passed to Raise
		/// unchanged.
		/// </summary>
		protected void OnPropertyChanged([CallerMemberName] string propertyName = null, bool beginInvoke = false)
		{
			PropertyChanged.Raise(this, propertyName, beginInvoke);
		}
		protected void OnPropertyChangedUI([CallerMemberName]string propertyName = null)
		{
			PropertyChanged.Raise(this, propertyName);
		}
		#endregion Property Changed

        internal void RaiseOnlineEmptySession()
        {
            // Online defaults are applied only while the online placeholder session is active.
            if (this.OnlineEmptySession && this.SessionData != null)
            {
				this.SessionData.SetOnlineDefaults();
            }
        }

		internal virtual void OnOnlineConnection()
		{
			// After this assignment TestUsed is false and IsEmpty is true, so Process returns
			// without processing.
			this.sessionInfo = Parent.OnlineNoSessionPluginLevelSessionInfo;
            PropertyChanged.Raise(this, "OnlineEmptySession");
            OnPropertyChanged("SessionData");
        }

		#endregion Protected Methods

		#region IDisposable Members

		public virtual void Dispose()
		{
		}

		#endregion //IDisposable Members

		#region INotifyPropertyChanged Members

		public event PropertyChangedEventHandler PropertyChanged;

		#endregion //INotifyPropertyChanged Members

		#region Video methods
		#region Video cursor


		internal void SnapCursorForColumn(TestRunResultBase result, GridColumnInfo column)
		{
            // A null time, as for the Notes column, leaves the cursor where it is.
            var timeToMove = GetCursorTimeForColumn(result, column);
            if (timeToMove != null)
            {
				Parent.GetService().SetPositionOnChartToDriveMapAndVideo(Parent, result.SessionKey, (TimeSeconds)timeToMove.Value);
			}
        }

        private double? GetCursorTimeForColumn(TestRunResultBase result, GridColumnInfo column)
        {
			// Cases are tried in this order: line-condition columns, aggregate columns, known
			// result-content columns, the per-property time, and finally the start time.
			if (column.IsLineConditionBasedColumnInTestResult)
			{
				return column.GetUtcTimesOfLineResult(result);
            }
			else if (column.AggregateMode != null)
			{
				return column.AggregateMode.Mode switch
				{
					eAggregateMode.StartValue => (double)result.StartTime,
					eAggregateMode.EndValue => (double)result.EndTime,
					eAggregateMode.Maximum or eAggregateMode.Minimum => FindTimeOfChannelValue(result, column) ?? (double)result.StartTime,
					_ => (double)result.StartTime,
				};
			}
			else if (column.ColumnAttribute?.TestResultContent != null)
			{
				// Content values not listed in this switch fall through to the per-property time
				// lookup below.
				switch (column.ColumnAttribute.TestResultContent.Value)
				{
					case TestResultColumnContent.StartSpeed:
						return (double)result.StartTime;
					case TestResultColumnContent.EndSpeed:
						return (double)result.EndTime;
					case TestResultColumnContent.TestTime:
					case TestResultColumnContent.DistanceTravelled:
					case TestResultColumnContent.AverageAcceleration:
						return (double)result.StartTime;
					case TestResultColumnContent.Notes:
						return null;
				}
            }
            
			var timeOfColumn = result.GetUtcTimeForResultColumn(column.PropertyName);

			if (timeOfColumn != null)
			{
				return timeOfColumn;
			}
			else
			{
				return (double)result.StartTime;
			}
        }

        /// <summary>
        /// Attempt to find when the channel of this column reached the value which is present in this cell. This may not succeed.
        /// </summary>
        private double? FindTimeOfChannelValue(TestRunResultBase result, GridColumnInfo column)
        {
            // Returns null when there is no channel or session, when the cell is empty, or when
            // the cell value cannot be converted to a double.
            if (column.Channel == null || result.Session == null) return null;

			var value = result.GetPropertyValue(column);
			if (value == null) return null;

			double valueDouble;
			try
			{
				valueDouble = Convert.ToDouble(value, CultureInfo.InvariantCulture);
			}
			catch
			{
				return null;
			}

			// The channel is resolved together with the sync context that reading its values from
			// each record needs.
			var channel = column.Channel.GetChannelAndContext(Parent, out var syncContext);
			var recordsInResultRange = result.Session.GetRecordsInRange((double)result.StartTime, (double)result.EndTime, new List<MelmevoChannel>() { channel });
			if(recordsInResultRange == null)
			{
				return null;
			}
			else
			{
				double? previousChannelValue = null;
				double? previousTime = null;
				double closestDifference = double.MaxValue;
				double? closestTime = null;

				// The first pair of consecutive samples that brackets the target is interpolated
				// linearly and returned at once. For example, 40 at t=10.0 and 60 at t=10.2 give
				// 50 at t=10.1.
				foreach (var record in recordsInResultRange)
				{
                    var channelValue = record.GetChannelValue(channel, syncContext);
                    // Records without a value are skipped without resetting the previous sample,
                    // so interpolation can span the gap.
                    if (channelValue == null) continue;

                    var value2 = channelValue.Value;
                    var time2 = record.GetUtcTimeIncludingDay();

                    if (previousChannelValue != null)
                	{
                		if ((previousChannelValue <= valueDouble && valueDouble <= value2)
                		|| (previousChannelValue >= valueDouble && valueDouble >= value2))
                		{
                			// maths are easierwhen the value2s aren't the same
                			if (value2 != previousChannelValue)
                			{
                				// what fraction fof the way through the time range does the targetValue occur?
                				var proportion = (valueDouble - previousChannelValue.Value) / (value2 - previousChannelValue.Value);
                				return previousTime.Value + (proportion * (time2 - previousTime.Value));
                			}
                		}
                	}

                	// If no pair brackets the target, the nearest sample's time is returned.
                	// Because the test is strict, a tie keeps the earlier sample.
                	double difference = Math.Abs(value2 - valueDouble);
                	if (difference < closestDifference)
                	{
                		closestDifference = difference;
						closestTime = time2;
                	}

					previousChannelValue = value2;
					previousTime = time2;
                }

				return closestTime;
            }
		}
		#endregion
		#endregion

		/// <summary>
		/// Backs EditSessionCommand.
		/// </summary>
		protected abstract bool CanEditSession(object prm);

		protected abstract void EditSession(object prm);

		/// <summary>
		/// Called by Process with the index that Process chose. The samples before and after that
		/// index are available to the implementation.
		/// </summary>
		protected abstract void TestSetupProcess(List<GNSSGroupChannelsRecord> bufferedSamples, int index, SessionBase session, bool lastSampleInSession = false);

		/// <summary>
		/// SelectOnlyRunsByOneBasedIndex numbers runs over this list after removing aggregate rows.
		/// </summary>
		public abstract List<TestRunResultBase> ResultItems { get; }

		internal abstract void AddNewDynamicTest(DynamicTestCondition condition, Melmevo.TestConditions.ITestSetup testSetup);
    }
}
