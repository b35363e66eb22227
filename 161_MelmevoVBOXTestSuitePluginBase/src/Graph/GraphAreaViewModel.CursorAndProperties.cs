/*
 * Moves the graph cursor and keeps each series' legend value in step with it, and holds the
 * view-model properties that change what is drawn and whether playback can start. Setting
 * CursorValue skips NaN transitions and re-entrant calls, recentres the replayed series' window
 * during playback, and throttles updates while video plays. It then rebuilds every series' legend
 * text from the data point nearest the cursor or from the two points around it, and finishes with
 * GraphPositionChanged. The setter and CursorMovedByLeftOrRightArrow share
 * cursorMouseClickRecursiveLocker and lastMouseDownUtcTimeOnChart. Many property setters end in
 * DrawInSeperateThread, so toggling them redraws the chart.
 */
using CommunityToolkit.Mvvm.Messaging;
using Melmevo.Charts;
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.DataTypes.Win;
using Melmevo.FileRoutines;
using Melmevo.Utilities;
using Melmevo.Utilities.Win;
using Melmevo.SessionManager;
using Melmevo.VBOXTestSuite.PluginBase.Messages;
using Melmevo.WPF.Controls;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using System.Windows.Threading;

namespace Melmevo.VBOXTestSuite.PluginBase.Graph
{
	public partial class GraphAreaViewModel : INotifyPropertyChanged, IChartVM, IDynamicDetailedLegendSupportingChart, IDisposable
	{
		/// <summary>
		/// This is the float value where the graph cursor should be positioned
		/// </summary>
		public double CursorValue
		{
			get
			{
				return cursorValue;
			}
			set
			{
				if(double.IsNaN(value))
				{
					//when switching sessions, first the channels change and then x axis is ***. Because of this cursor value is becomming
					//Nan. We don't want to do anything with Nan. Just set flag to release Nan if there is same non-nan value as previous value.
					previousCursorValueIsNan = true;
					return;
				}

                // A value of 0 right after NaN is ignored and previousCursorValueIsNan stays set,
                // so the next non-zero value passes the check below even if it equals the value
                // held before NaN.
                if(previousCursorValueIsNan && value == 0)
                {
					//We don't want to continue with same value when we have just become non-Nan from Nan value.
					return;
                }

				if(cursorValue != value || previousCursorValueIsNan)
				{
					previousCursorValueIsNan = false;

					// Non-blocking acquire: if another cursor update or
					// CursorMovedByLeftOrRightArrow holds the locker, this value is dropped, not
					// queued. Every return inside the try still releases it in the finally.
					if(!cursorMouseClickRecursiveLocker.Wait(0))
					{
						return;
					}

					try
					{
						if(GraphData == null)
						{
							return;
						}

						// The move counts as user-driven if the chart got a mouse-down (or an
						// arrow-key stamp) in the last 500 ms, or if the left button is still held
						// after a mouse-down on the graph.
						bool playingFromArrowKeys = false;

						if(!playingFromArrowKeys)
						{
							playingFromArrowKeys = (DateTime.UtcNow - lastMouseDownUtcTimeOnChart).TotalMilliseconds < 500;
						}

						if(!playingFromArrowKeys && lastMouseDownOnGraph && Mouse.LeftButton == MouseButtonState.Pressed)
						{
							playingFromArrowKeys = true;
						}

                        // During playback that is not user-driven, the played session's window
                        // follows the cursor. CursorValue still returns the previous value here,
                        // because cursorValue is assigned further down. Example: window 10..30,
                        // cursor 21, grandMaxX 100 gives width 20 and a new window 11..31. Once
                        // the cursor is left of centre or the window reaches grandMaxX, the range
                        // is reset once; the chartMovingSize check stops repeated resets.
                        if (!playingFromArrowKeys && IsPlaying)
                        {
							var rtAnimationDataSeries = GraphData.FirstOrDefault(c => c.SeriesKey == parent?.TheReplayDriver?.SessionPlayed);
							if(CursorValue >= rtAnimationDataSeries.ActualDisplayedRangeX.Center && rtAnimationDataSeries.ActualDisplayedRangeX.Max < grandMaxX)
							{
								chartMovingSize = rtAnimationDataSeries.ActualDisplayedRangeX.Width;
								rtAnimationDataSeries.DisplayedRangeX = new Melmevo.DataTypes.Range<double>(CursorValue - chartMovingSize / 2, CursorValue + chartMovingSize / 2);
							}
							else
							{
								if (chartMovingSize != 0)
								{
									chartMovingSize = 0;
									rtAnimationDataSeries.DisplayedRangeX = new Melmevo.DataTypes.Range<double>();
								}
							}
							// Pumps the dispatcher at background priority so the new displayed
							// range can render before the legend is rebuilt.
							CommandHelper.DoEvents(DispatcherPriority.Background);
						}

						// Only while video plays: a user-driven move stamps waitForHalfSeconds.
						// Any non-user update within 500 ms of that stamp is dropped without
						// changing cursorValue. The first one after 500 ms clears the stamp and
						// goes through.
						if(parent.HasVideo && parent.VideoVM.IsPlaying)
						{
							videoLoopBackLocker.Wait(5000);
							try
							{
								if(!playingFromArrowKeys && waitForHalfSeconds != null)
								{
									var diff = DateTime.UtcNow - waitForHalfSeconds.Value;
									if(diff.TotalMilliseconds > 500)
									{
										waitForHalfSeconds = null;
									}
									else
									{
										// This return leaves through both finally blocks, which
										// release videoLoopBackLocker and
										// cursorMouseClickRecursiveLocker.
										return;
									}
								}

								if(playingFromArrowKeys)
								{
									waitForHalfSeconds = DateTime.UtcNow;
								}

							}
							finally
							{
								videoLoopBackLocker.Release();
							}
						}

						// The new value is stored and announced before the legend texts are
						// rebuilt.
						cursorValue = value;
						PropertyChanged.Raise(this, "CursorValue");

						if(!double.IsNaN(cursorValue))
						{
							// For each series, a null legend text hides the series from the
							// legend, while "---" shows it with no value. A series with no
							// original data always gets null.
							for(int legendIndex = 0; legendIndex < GraphData.Count; legendIndex++)
							{
								GraphDataSeries graphDataSeries = (GraphDataSeries)GraphData[legendIndex];
								GraphDataSeries lookupDataSeries = null;
								if(graphDataSeries.OriginalData.Count > 0)
								{
									lookupDataSeries = graphDataSeries;
								}

								string valueText = string.Empty;
								if(lookupDataSeries != null && !string.IsNullOrEmpty(lookupDataSeries.SeriesKey))
								{
									// Looks up the Y-axis channel selected for this series. A
									// smoothed series falls back to its base channel by removing
									// YAxisSmoothedSuffixKey from the key.
									var dataseriesTemplate = ChannelsAvailableList.Where(d => d.SelectedForYAxis && d.Channel.UniqueChannelKeyIncludingGroupId == lookupDataSeries.YAxisKey).FirstOrDefault();

									if(dataseriesTemplate == null)
									{
										if(lookupDataSeries.YAxisKey.EndsWith(YAxisSmoothedSuffixKey))
										{
											dataseriesTemplate = ChannelsAvailableList.Where(d => d.SelectedForYAxis && d.Channel.UniqueChannelKeyIncludingGroupId == lookupDataSeries.YAxisKey.Replace(YAxisSmoothedSuffixKey, string.Empty)).FirstOrDefault();
										}
									}

									if(dataseriesTemplate != null)
									{
										// If the cursor is outside the series' stored min and max,
										// valueText stays empty and later becomes null, so the
										// series is hidden.
										if(cursorValue >= dataseriesMinValue[lookupDataSeries.SeriesKey] && cursorValue <= dataseriesMaxValue[lookupDataSeries.SeriesKey])
										{
											// For low-quality, non-linear data, finds the X
											// nearest the cursor (on a tie the later point wins),
											// then lists the Y values at that X. Example: four
											// points at X=5 with Y 1,2,3,4 give "1, 2, 3,---" with
											// unit suffixes on the numbers.
											if(lookupDataSeries.DataQuality == Charts.DataQuality.LowQuality && lookupDataSeries.Linear==false)
											{
												var nearestXValue = lookupDataSeries.OriginalData.Cast<GraphDataPoint>().Aggregate(double.MaxValue, (currentMin, currentX) =>
														Math.Abs(currentMin - cursorValue) < Math.Abs(currentX.X - cursorValue) ? currentMin : currentX.X);

												int j = 0;
												foreach(var point in lookupDataSeries.OriginalData.Cast<GraphDataPoint>().Where(c => c.X == nearestXValue))
												{
													if(j == 3)
													{
														valueText += ",---";
														break;
													}
													else
													{
														if(!string.IsNullOrEmpty(valueText))
														{
															valueText += ", ";
														}
														valueText += dataseriesTemplate.Channel.GetChannelValueAsStringWithoutUnitConversion(point.Y, includeUnitStringAsSuffix: true);
														j++;
													}

												}
											}
											else if(lookupDataSeries.OriginalData.Count != 0)
											{
												// Bracketing search over OriginalData, which must be
												// sorted by X for the result to be right. A cursor
												// before the first X or after the last X shows
												// "---".
												int minRememberedIndex = 0;
												int maxRememberedIndex = lookupDataSeries.OriginalData.Count - 1;

												var minPoint = (GraphDataPoint)lookupDataSeries.OriginalData[minRememberedIndex];
												var maxPoint = (GraphDataPoint)lookupDataSeries.OriginalData[maxRememberedIndex];

												if(minPoint.X > cursorValue || maxPoint.X < cursorValue)
												{
													valueText = "---";
												}
												else
												{
													//now binary search to get below and above points
													while(maxRememberedIndex - minRememberedIndex > 1)
													{

														minPoint = (GraphDataPoint)lookupDataSeries.OriginalData[minRememberedIndex];
														maxPoint = (GraphDataPoint)lookupDataSeries.OriginalData[maxRememberedIndex];

														double diffToMinPoint = Math.Abs(cursorValue - minPoint.X);
														double diffToMaxPoint = Math.Abs(cursorValue - maxPoint.X);

														if(diffToMinPoint < diffToMaxPoint)
														{
															int midPoint = (minRememberedIndex + maxRememberedIndex) / 2;
															maxPoint = (GraphDataPoint)lookupDataSeries.OriginalData[midPoint];
															diffToMaxPoint = cursorValue - maxPoint.X;

															if(diffToMaxPoint > 0)
															{
																//this is between assumed minimum point and maximum point
																minRememberedIndex = midPoint;
															}
															else
															{
																//this is less than minimum point
																maxRememberedIndex = midPoint;
															}
														}
														else
														{
															int midPoint = (minRememberedIndex + maxRememberedIndex) / 2;
															minPoint = (GraphDataPoint)lookupDataSeries.OriginalData[midPoint];

															if((cursorValue - minPoint.X) < 0)
															{
																//this is less than assumed minimum
																maxRememberedIndex = midPoint;
															}
															else
															{
																//this is between assumed minimum point and maximum point
																minRememberedIndex = midPoint;
															}
														}
													}

													// Reloads the final bracket points, because the loop
													// may have left the midpoint in minPoint or
													// maxPoint.
													minPoint = (GraphDataPoint)lookupDataSeries.OriginalData[minRememberedIndex];
													maxPoint = (GraphDataPoint)lookupDataSeries.OriginalData[maxRememberedIndex];

													double interpolatedValue;

													// Integer channels and the Time channel take the
													// nearer point's Y; all other channels are
													// interpolated linearly.
													if(dataseriesTemplate.Channel.Channel.IsIntegerChannel() || dataseriesTemplate.Channel.StandardChannel == VBoxChannel.Time)
													{
														interpolatedValue = GetNearestYValue(minPoint, maxPoint,CursorValue);
													}
													else
													{
														interpolatedValue = InterpolateYValue(minPoint, maxPoint,CursorValue);
													}

													valueText = dataseriesTemplate.Channel.GetChannelValueAsStringWithoutUnitConversion(interpolatedValue, includeUnitStringAsSuffix: true);
												}
											}
										}

										// A channel that matched but produced no text is hidden,
										// not shown blank.
										if(string.IsNullOrEmpty(valueText))
										{
											valueText = null;
										}
									}
								}
								else
								{
									valueText = null;
								}

								graphDataSeries.IsHiddenFromLegend = valueText == null;
								graphDataSeries.LegendText = valueText;
							}

							//it is not unnecessary to use TotalMilliseconds. showDynamicToolBarStartTime might be DateTime.MinValue
							if((DateTime.UtcNow - showDynamicToolBarStartTime).TotalMilliseconds < 500)
							{
								// Toggling the property raises its notification again, so a
								// toolbar shown in the last 500 ms refreshes. It always ends
								// visible.
								ZoomToolBarVisible = false;
								ZoomToolBarVisible = true;
							}

							GraphPositionChanged(playingFromArrowKeys);
							return;
						}
						else
						{
							for(int legendIndex = 0; legendIndex < GraphData.Count; legendIndex++)
							{
								GraphDataSeries graphDataSeries = (GraphDataSeries)GraphData[legendIndex];
								graphDataSeries.LegendText = "---";
							}
						}
					}
					finally
					{
						cursorMouseClickRecursiveLocker.Release();
					}
				}
			}
		}

		/// <summary>
		/// Linear interpolation between two points. Example: (2,10) and (4,20) at x=3 give a ratio
		/// of 0.5 and a result of 15. An empty or reversed X span returns the lower Y and avoids
		/// dividing by zero.
		/// </summary>
		private double InterpolateYValue(GraphDataPoint lowerEnd, GraphDataPoint higherEnd, double interPolateAtX)
		{
			double xDiff = higherEnd.X - lowerEnd.X;

			if(xDiff <= 0)
			{
				return lowerEnd.Y;
			}

			double interpolationRatio = (interPolateAtX - lowerEnd.X) / xDiff;

			if(interpolationRatio == 0)
			{
				return lowerEnd.Y;
			}
			else if(interpolationRatio == 1)
			{
				return higherEnd.Y;
			}
			return (lowerEnd.Y + ((higherEnd.Y - lowerEnd.Y) * interpolationRatio));
		}

		/// <summary>
		/// Picks the Y of the nearer point, and an exact midpoint goes to the higher end. Example:
		/// (2,10) and (4,20) at x=3 return 20, and at x=2.9 return 10.
		/// </summary>
		private double GetNearestYValue(GraphDataPoint lowerEnd, GraphDataPoint higherEnd, double interPolateAtX)
		{
			double xDiff = higherEnd.X - lowerEnd.X;

			if(xDiff <= 0)
			{
				return lowerEnd.Y;
			}

			double interpolationRatio = (interPolateAtX - lowerEnd.X) / xDiff;

			if(interpolationRatio < 0.5)
			{
				return lowerEnd.Y;
			}
				
			return higherEnd.Y;
		}

		/// <summary>
		/// Stamps this graph so the next CursorValue set within 500 ms counts as user-driven. It
		/// sets the stamp of every other graph in the parent to DateTime.MinValue so those graphs
		/// treat their updates as not user-driven. It is skipped while a cursor update holds the
		/// locker.
		/// </summary>
		internal void CursorMovedByLeftOrRightArrow()
        {
			if(!cursorMouseClickRecursiveLocker.Wait(0))
			{
				return;
			}
			try
			{
				lastMouseDownUtcTimeOnChart = DateTime.UtcNow;
            
                foreach(var item in parent.GraphVMCollection)
                {
					if(item != this)
					{
						item.lastMouseDownUtcTimeOnChart = DateTime.MinValue;
					}
				}
			}
			finally
			{
				cursorMouseClickRecursiveLocker.Release();
			}
		}

		/// <summary>
		/// This is the collection that is used to fill the datagridview column header context menu and the chartarea panelgroup button menu.
		/// This collection includes float channels, integer channels, binary channels and pseudo channels.
		/// Information here is regardless of any regions present, if any is present.
		/// 
		/// This also serves as the collection instance from which we get the min and max x values of grids and charts.
		/// This is also the backup collection from where we get data when regions in multirun test is changed or when visible channels are changed.
		/// </summary>
		public ObservableCollection<IChannelOrganiserItem> ChannelsAvailable
		{
			get
			{
				return channelsAvailable;
			}
		}

		/// <summary>
		/// We need this for performance enhancement purposes. 
		/// This gets regenerated when "ChannelsAvailable" are modified.
		/// </summary>
		internal List<AxisChannel> ChannelsAvailableList
		{
			// Built lazily and cached until channelsAvailableList is set back to null. The copy is
			// made even when the read lock is not acquired within 100 ms, and the lock is exited
			// only if it was entered. Cast throws if any item is not an AxisChannel.
			get
			{
				if(channelsAvailableList == null)
				{
					var lockEntered = RefreshChannelsReadWriteLock.TryEnterReadLock(100);

					try
					{
						channelsAvailableList = channelsAvailable.Cast<AxisChannel>().ToList();
					}
					finally
					{
						if(lockEntered)
						{
							RefreshChannelsReadWriteLock.ExitReadLock();
						}
					}
				}
				return channelsAvailableList;
			}

		}

		public ObservableCollection<IChannelOrganiserItem> XAxisChannels
		{
			get
			{
				return xAxisChannels;
			}
		}

		public bool HasChannels
		{
			get
			{
				// Reading this builds the cached list if it is not already built.
				return ChannelsAvailableList.Count > 0;
			}
		}


		public bool IsLegendVisible
		{
			get
			{
				return isLegendVisible;
			}
			set
			{
				if(isLegendVisible != value)
				{
					isLegendVisible = value;
					PropertyChanged.Raise(this, "IsLegendVisible");
				}
			}
		}

		public bool IsSelected
		{
			get
			{
				return isSelected;
			}
			// Deselecting is always applied. Selecting is applied only when the parent has more
			// than one graph; otherwise it is ignored without a notification. The parent's active
			// main graph is refreshed, and a selection is broadcast as a GraphSelectedMessage.
			set
			{
				if(isSelected != value)
				{
					if(value == false || parent.HasMultipleGraph == true)
					{
						isSelected = value;
						PropertyChanged.Raise(this, "IsSelected");

						parent.RefreshActiveMainGraph();

						if(IsSelected == true)
						{
							WeakReferenceMessenger.Default.Send(new GraphSelectedMessage(this));
						}
					}
				}
			}
		}

		public bool IsDetailedLegendVisible
		{
			get
			{
				return isDetailedLegendVisible;
			}
			set
			{
				if(isDetailedLegendVisible != value)
				{
					isDetailedLegendVisible = value;
					PropertyChanged.Raise(this, "IsDetailedLegendVisible");

					// When the detailed legend is hidden, each session is pruned. If no
					// non-aggregate region is selected, all aggregate regions are removed; then
					// every unselected region is removed. Example: with {A selected, Avg selected,
					// B unselected} only B is removed, and with A unselected both Avg and A are
					// removed. The repeated FirstOrDefault and Remove calls avoid changing the
					// collection while enumerating it.
					if(isDetailedLegendVisible == false)
					{
						foreach(var item in parent.SessionInfos.Values)
						{
							if(item.Regions.All(c => (c.IsSelected==false && c.IsAggregateRegion==false) || c.IsAggregateRegion==true))
							{
								var aggregateRegion = item.Regions.FirstOrDefault(c => c.IsAggregateRegion == true);
								while(aggregateRegion != null)
								{
									item.Regions.Remove(aggregateRegion);
									aggregateRegion = item.Regions.FirstOrDefault(c => c.IsAggregateRegion == true);
								}
							}

							var nonSelectedRegion = item.Regions.FirstOrDefault(c => c.IsSelected == false);
							while(nonSelectedRegion != null)
							{
								item.Regions.Remove(nonSelectedRegion);
								nonSelectedRegion = item.Regions.FirstOrDefault(c => c.IsSelected == false);
							}
						}
					}
				}
			}
		}

		public bool IsInReportsMode
		{
			get
			{
				return isInReportsMode;
			}
			set
			{
				if(isInReportsMode != value)
				{
					// The report legend lists are rebuilt on every toggle, before the flag
					// changes. The normal legend is hidden while in reports mode.
					BuildReportLegendSeries();
					isInReportsMode = value;
					IsLegendVisible = !value;
					PropertyChanged.Raise(this, "IsInReportsMode");
				}
			}
		}

		/// <summary>
		/// Groups each session's own series, ordered by MergeOrder with null as 0, for the report
		/// legend. A series whose SeriesKey is a region Id goes to that region's list, and any
		/// other series goes to the session's main list. A series the same colour as its owner is
		/// left out and sets the owner's AtleastOneGraphDataSeriesHasSameColourAsThis flag instead.
		/// The flags are cleared first so earlier results do not carry over.
		/// </summary>
		internal void BuildReportLegendSeries()
		{
			if(GraphData == null)
			{
				return;
			}

			SessionInfos.Where(c => c.Regions != null).ToList().ForEach(d =>
			{
				d.Regions.ToList().ForEach(e => {e.AtleastOneGraphDataSeriesHasSameColourAsThis = false;});
			});

            SessionInfos.ToList().ForEach(c =>
            {
				c.AtleastOneGraphDataSeriesHasSameColourAsThis = false;
            });

            foreach(var sessionInfoItem in SessionInfos)
            {
				List<GraphDataSeries> mainGraphDataSeriesList = new List<GraphDataSeries>();
				var regionMultipleGraphs = new Dictionary<Guid, List<GraphDataSeries>>();

				//We are now able to print merged graphs below the original graph in session reports
				var thisSessionData = GraphData.OrderBy(c => c.MergeOrder == null ? 0 : c.MergeOrder);

				foreach(GraphDataSeries series in thisSessionData)
				{
					if(series.UsedJustForlegend == false && series.SessionName == sessionInfoItem.SessionKey)
					{
                        if (sessionInfoItem.Regions != null)
                        {
							var foundRegion = sessionInfoItem.Regions.FirstOrDefault(c => c.Id.ToString() == series.SeriesKey);
							if (foundRegion != null)
							{
								List<GraphDataSeries> regionMultipleGraphList;
								
								if(regionMultipleGraphs.ContainsKey(foundRegion.Id)==false)
								{
									regionMultipleGraphList = new List<GraphDataSeries>();
									regionMultipleGraphs.Add(foundRegion.Id, regionMultipleGraphList);
								}
								else
								{
									regionMultipleGraphList = regionMultipleGraphs[foundRegion.Id];
								}

								if (series.Color.Equals(foundRegion.Colour) == false)
								{
									regionMultipleGraphList.Add(series);
								}
								else
								{
									foundRegion.AtleastOneGraphDataSeriesHasSameColourAsThis = true;
								}
								 
								continue;
                            }
						}

                            if (series.Color.Equals(sessionInfoItem.Colour) == false)
                            {
                                mainGraphDataSeriesList.Add(series);
                            }
                            else
                            {
								sessionInfoItem.AtleastOneGraphDataSeriesHasSameColourAsThis = true;
							}
                        }
				}

				if(sessionInfoItem.Regions != null)
				{
					foreach(var item in sessionInfoItem.Regions)
					{
						if(regionMultipleGraphs.ContainsKey(item.Id))
						{
							item.GraphDataSeriesList = regionMultipleGraphs[item.Id];
						}
					}
				}

				sessionInfoItem.GraphDataSeriesList = mainGraphDataSeriesList;
            }
        }

		/// <summary>
		/// On replacement, every item of the previously used collection is disposed after the
		/// change is announced, so each item must implement IDisposable.
		/// </summary>
		public ObservableRangeCollection<IDataSeries> GraphData
		{
			get
			{
				return graphData;
			}
			set
			{
				if(graphData != value)
				{
					graphData = value;
					PropertyChanged.Raise(this, "GraphData");

					if(graphDataUsed != null)
					{
						foreach(var item in graphDataUsed)
						{
							((IDisposable)item).Dispose();
						}
					}

					graphDataUsed = graphData;
				}
			}
		}

		public ObservableRangeCollection<Melmevo.Charts.Region> GraphRegions
		{
			get
			{
				return graphRegions;
			}
			set
			{
				if(graphRegions != null)
				{
					graphRegions = value;
					PropertyChanged.Raise(this, "GraphRegions");
				}
			}
		}

		public bool IsActive
		{
			get
			{
				return isActive;
			}
			// Sets no notification; it only starts a draw that was deferred while the graph was
			// inactive.
			set
			{
				if(isActive!=value)
				{
					isActive = value;
					if(isActive == true && drawPending==true)
					{
						DrawInSeperateThread();
					}
				}
			}
		}

		/// <summary>
		/// You can keep drawing the chart as soon as chart is loaded
		/// even when the visibility is false.
		/// </summary>
		public bool ChartLoaded
		{
			get
			{
				return chartLoaded;
			}
			set
			{
				// Drawing starts on load unless the parent is reloading alone. While the initial
				// settings dialog is opening for custom settings, it starts only if there are no
				// sessions.
				if(chartLoaded != value)
				{
					chartLoaded = value;
					if(chartLoaded == true && parent.IsReloadingLonely == false)
					{
                        if(parent.InitialSettingsDialogOpeningForCustomSettings==false || SessionInfos.Count==0)
                        {
							DrawInSeperateThread();
						}
					}
				}
			}
		}

		public bool CursorVisible
		{

			get
			{
				return cursorVisible;
			}
			set
			{
				if(cursorVisible != value)
				{
					cursorVisible = value;
					PropertyChanged.Raise(this, "CursorVisible");
				}
			}
		}

		public bool IsEnabled
		{
			get
			{
				return isEnabled;
			}
			set
			{
				if(isEnabled != value)
				{
					isEnabled = value;
					PropertyChanged.Raise(this, "IsEnabled");
				}
			}
		}

		/// <summary>
		/// The stored callback runs whether or not the mode changed: after the redraw if it did, or
		/// at once if it did not.
		/// </summary>
		public void DrawInWholeSessionModeWhenNoRegionsSelected(Action callback)
		{
			DrawInWholeSessionModeWhenNoRegionsCallBack2 = callback;
            SetDefaultWholeSessionMode(true, out bool graphRefreshed, DrawInWholeSessionModeWhenNoRegionsSelectedCallBack);
            if(graphRefreshed==false)
            {
				DrawInWholeSessionModeWhenNoRegionsSelectedCallBack();
			}
		}

		/// <summary>
		/// Clears the user's recorded choice, so WholeSessionModeSetByUser is null until the user
		/// sets WholeSessionMode. It redraws only when the mode changes, and graphRefreshed tells
		/// the caller whether it did.
		/// </summary>
		public void SetDefaultWholeSessionMode(bool wholesession, out bool graphRefreshed, Action callback = null)
		{
			wholeSessionModeSetByUser = null;

			graphRefreshed = false;
			if(wholeSessionMode != wholesession)
			{
				wholeSessionMode = wholesession;
				PropertyChanged.Raise(this, "WholeSessionMode");
				ClearMarkers();
				DrawInSeperateThread(callback);
				graphRefreshed = true;
			}
		}

        /// <summary>
        /// Marks that the graph was drawn in whole-session mode without runs, then runs the
        /// caller's callback stored by DrawInWholeSessionModeWhenNoRegionsSelected.
        /// </summary>
        private void DrawInWholeSessionModeWhenNoRegionsSelectedCallBack()
        {
			graphDrawnInWholeSessionModeWithoutRuns = true;
			PropertyChanged.Raise(this, "GraphDrawnInWholeSessionModeWithoutRuns");
			DrawInWholeSessionModeWhenNoRegionsCallBack2?.Invoke();
        }

        public bool GraphDrawnInWholeSessionModeWithoutRuns => graphDrawnInWholeSessionModeWithoutRuns;

		internal bool? WholeSessionModeSetByUser => wholeSessionModeSetByUser;
		public bool WholeSessionMode
		{
			get
			{
				return wholeSessionMode;
			}
			set
			{
				// Records the value as the user's choice. Turning the mode off in a multiple-runs
				// test clears highlights. Turning it on clears average-only through its field, so
				// that setter's own redraw does not run and only the one redraw below happens.
				if(wholeSessionMode != value)
				{
					wholeSessionMode = value;
					PropertyChanged.Raise(this, "WholeSessionMode");

					wholeSessionModeSetByUser = wholeSessionMode;
					if(wholeSessionMode==false && (parent is MultipleRunsTest.MultipleRunsTestViewModel))
                    {
						((MultipleRunsTest.MultipleRunsTestViewModel)parent).ClearHighlights(false);
                    }

					if(wholeSessionMode == true)
					{
						showAverageGraphOnly = false;
						PropertyChanged.Raise(this, "ShowAverageGraphOnly");
					}

					ClearMarkers();
					DrawInSeperateThread();
				}
			}
		}

		public bool ShowAverageGraphOnly
		{
			get
			{
				return showAverageGraphOnly;
			}
			set
			{
				// Enabling this selects the first Average region in each session, with
				// SilentOnSelectionChange set for the duration and reset in the finally even if
				// selection throws. It then sets the wholeSessionMode field directly, so the user
				// choice is not recorded and only one redraw happens.
				if(showAverageGraphOnly != value)
				{
					showAverageGraphOnly = value;
					PropertyChanged.Raise(this, "ShowAverageGraphOnly");

					if(showAverageGraphOnly == true)
					{
						foreach(var item in parent.SessionInfos)
						{
							item.Value.SilentOnSelectionChange = true;

							try
							{
								var firstAverageRegion = item.Value.Regions.FirstOrDefault(c => c.AggregateMode == RegionAggregate.Average);
								if(firstAverageRegion != null)
								{
									firstAverageRegion.IsSelected = true;
								}
							}
							finally 
							{ 
								item.Value.SilentOnSelectionChange = false; 
							}
						}

						wholeSessionMode = false;
						PropertyChanged.Raise(this, "WholeSessionMode");

						if (parent is MultipleRunsTest.MultipleRunsTestViewModel)
						{
							((MultipleRunsTest.MultipleRunsTestViewModel)parent).ClearHighlights(false);
						}
					}

					DrawInSeperateThread();
				}
			}
		}

		public bool HasRegions
		{
			get
			{
				if(parent.SessionInfos != null)
				{
					// True only if some selected session has at least one region.
					return parent.SessionInfos.Values.Any(c => c.IsSelected == true && c.Regions.Count > 0);
				}
				return false;
			}
		}

		public bool PreviouslyHadRegions
		{
			get
			{
				return previousRegionInAllSessionsCount != 0;
			}
		}

		public bool HasAverageRegionInAnySession
		{
			get
			{
				if(parent.SessionInfos != null)
				{
					return parent.SessionInfos.Values.Any(c => c.AverageRegions.Count > 0);
				}
				return false;
			}
		}

		internal bool EmptyGraph
		{
			get
			{
				return emptyGraph;
			}
		}

		public bool ZoomToolBarVisible
		{
			get
			{
				return zoomToolBarVisible;
			}
			set
			{
				if(zoomToolBarVisible != value)
				{
					zoomToolBarVisible = value;
					PropertyChanged.Raise(this, "ZoomToolBarVisible");
				}
			}
		}

		public List<PluginLevelSessionInfo> SessionInfos
		{
			get
			{
				// Returns a new snapshot list on each read, so changes to the parent's dictionary
				// after the read are not reflected.
				return parent.SessionInfos.Values.ToList();
			}
		}

		ObservableCollection<IGraphSession> IDynamicDetailedLegendSupportingChart.Sessions
		{
			get
			{
				// A new collection on each read, so a binding to it will not see later session
				// changes.
				return new ObservableCollection<IGraphSession>(SessionInfos.Cast<IGraphSession>());
			}
		}

		/// <summary>
		/// This should be used only by a single user at a time.
		/// Else there is a risk of race conditions.
		/// </summary>
		public DataSeriesCollection ZeroIndexSeriesCollection
		{
			get
			{
				return zeroIndexDataSeriesCollection;
			}
			set
			{
				if(zeroIndexDataSeriesCollection != value)
				{
					zeroIndexDataSeriesCollection = value;
				}
			}
		}
		public PluginViewModelBase Parent
		{
			get
			{
				return parent;
			}
		}

		public IPluginHostWindowViewModel PluginHost
        {
            get
            {
                return parent?.ParentWindowViewModel;
            }
        }


		public bool PreserveZoom
		{
			get
			{
				return preserveZoom;
			}
			set
			{
				if(preserveZoom != value)
				{
					preserveZoom = value;
					// Raised through RaiseOnUI, unlike the other notifications here.
					PropertyChanged.RaiseOnUI(this, "PreserveZoom");
				}
			}
		}

		public Melmevo.Core.MelmevoCommand PlayCommand
		{
			get
			{
				if(playCommand == null)
				{
					// Created once on first read, and CanPlay decides whether it is enabled.
					playCommand = new Melmevo.Core.Win.MelmevoCommand(OnPlay, CanPlay);
				}

				return playCommand;
			}
		}

		private bool CanPlay(object parameter)
		{
			// Playing needs all of these: visible, a parent, whole-session mode, a non-null and
			// non-zero log rate, a selected X axis, no replay running, no video playing, and at
			// least one session.
			if(Visible && parent != null)
			{
				if(WholeSessionMode)
				{
					if(parent.LogRate != null)
					{
						if(parent.LogRate.Value != 0)
						{
							if(selectedXAxis != null)
							{
								if(parent.TheReplayDriver.IsPlaying == false)
								{
									if(parent.HasVideo == false || parent.VideoVM.IsPlaying == false)
									{
										if(SessionInfos != null)
										{
											return SessionInfos.Count > 0;
										}

									}
								}
							}


						}
					}
				}
			}

			return false;
		}

		private void OnPlay(object parameter)
		{
			// With a visible video layout that has a file, playback is handed to the video view
			// model. Otherwise the replay driver plays the largest session.
			if(parent.HasVideo && parent.HasVideoFile && parent.IsVideoLayoutVisible)
			{
                parent.VideoVM.PlayCommand.Execute(null);
                PropertyChanged.Raise(this, "IsPlaying");
            }
			else
            {
				string largestSessionUniqueId = GetLargestSession();

				if(string.IsNullOrEmpty(largestSessionUniqueId))
				{
					ShowPlaybackRefusedMessage(PlaybackRefusedReason.NoRecordingSelected);
					return;
				}

                // On time, elapsed time, distance or plugin-defined linear X axes, a cursor at or
                // past grandMaxX rewinds to grandMinX so playback starts from the beginning.
                if(selectedXAxis?.StandardChannel == VBoxChannel.Time
                    || selectedXAxis?.Name == "Elapsed time"
                    || selectedXAxis?.Name == "Distance" || parent.IsPluginDefinedLinearChannel(selectedXAxis?.Name, out _))
                {
                    if (CursorValue >= grandMaxX)
                    {
                        CursorValue = grandMinX;
                    }
                }

                // if session has no channel name UtcTime, this would return null.
                var currentUtc = GetUtcTimeBasedOnCursor(largestSessionUniqueId);
                // Replay starts at the UTC time under the cursor, and any refusal reason is shown
                // to the user.
                var playbackRefusedReason = parent.TheReplayDriver.Play(largestSessionUniqueId, currentUtc);

				if(playbackRefusedReason != PlaybackRefusedReason.None)
				{
					ShowPlaybackRefusedMessage(playbackRefusedReason);
				}
            }
		}

	}
}
