using CommunityToolkit.Mvvm.Messaging;
using Melmevo.Charts;
using Melmevo.Core;
using Melmevo.Core.Win;
using Melmevo.DataSource;
using Melmevo.DataTypes;
using Melmevo.LapTiming;
using Melmevo.MathsChannel;
using Melmevo.SessionManager;
using Melmevo.VBOXTestSuite.Framework;
using Melmevo.VBOXTestSuite.PluginBase.Graph.Measurement;
using Melmevo.VBOXTestSuite.PluginBase.Messages;
using Melmevo.VBOXTestSuite.PluginBase.Settings;
using Melmevo.VBOXTestSuite.PluginBase.Ufm;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using MelmevoCommand = Melmevo.Core.MelmevoCommand;
using Melmevo.Utilities;

namespace Melmevo.VBOXTestSuite.PluginBase.Graph
{
	// the marker region here is a chart region of GraphRegions; inside the namespace so that it comes
	// before the base namespace's Region
	using Region = Melmevo.Charts.Region;

	/// <summary>
	/// View model handling the graphical time based plot display.
	/// </summary>
	public partial class GraphAreaViewModel : INotifyPropertyChanged, IChartVM, IDynamicDetailedLegendSupportingChart, IDisposable
	{
		#region Properties

		private void ShowPlaybackRefusedMessage(PlaybackRefusedReason reason)
		{
			string caption = Properties.Resources.Playback_DialogTitle;
			string message;
			switch (reason)
			{
				case PlaybackRefusedReason.NoRecordingSelected:
					message = Properties.Resources.Playback_NoRecordingSelected;
					break;
				case PlaybackRefusedReason.RecordingNoLongerLoaded:
					message = Properties.Resources.Playback_RecordingNoLongerLoaded;
					break;
				case PlaybackRefusedReason.NoDataToPlay:
					message = Properties.Resources.Playback_NoDataToPlay;
					break;
				case PlaybackRefusedReason.NoLogRate:
					message = Properties.Resources.Playback_NoLogRate;
					break;
				default:
					return;
			}

			MessageBoxHelper.ShowMessage(parent?.ParentWindowViewModel?.MainWindow, message, caption, MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK);
		}

		internal void Played()
		{
			PropertyChanged.Raise(this, nameof(IsPlaying));
		}

		/// <summary>
		/// Get the UTC time based on selected value from X axis
		/// </summary>
		/// <param name="session">session key</param>
		private double? GetUtcTimeBasedOnCursor(string session)
		{
			MelmevoChannel xAxisChannel = selectedXAxis;

			//UTC axis
			if (xAxisChannel != null && xAxisChannel.StandardChannel == VBoxChannel.Time)
			{
				return CursorValue; // CursorValue is already in UTC seconds
			}

			var session1 = SessionsMaster.Instance.GetSession(parent?.HostId, session);
			var xAxisValue = CursorValue;

			if (session1 == null) { return null; }
			if (selectedXAxis?.Name == "Elapsed time")
			{
				var dict = session1.UTCTimeByElapsedTime;
				return GetUtcTimeFromElapsedTime(dict, xAxisValue, out bool lessThanMinValue, out bool moreThanMaxValue);
			}
			if (selectedXAxis?.Name == "Distance")
			{
				var dict = session1.UTCTimeByDistance;
				return GetUTCTimeFromDistance(dict, xAxisValue, out bool lessThanMinValue, out bool moreThanMaxValue);
			}
			// Check if selectedXAxis is a plugin-defined linear channel
			if (parent.IsPluginDefinedLinearChannel(selectedXAxis?.Name, out ParameterUnitType channelParameterType))
			{
				// Get UTC time by interpolating based on the channel value
				return GetUtcTimeFromLinearChannelValue(session1, selectedXAxis.Name, CursorValue, channelParameterType, out bool lessThanMinValue, out bool moreThanMaxValue);
			}
			return null;
		}

		#endregion

		#region Commands

		/// <summary>
		/// Gets the stop command.
		/// </summary>
		/// <value>The stop command.</value>
		public MelmevoCommand StopCommand
		{
			get
			{
				if (stopCommand == null)
				{
					stopCommand = new Melmevo.Core.Win.MelmevoCommand(OnStop, CanStop);
				}

				return stopCommand;
			}
		}

		private bool CanStop(object parameter)
		{
			return parent.TheReplayDriver.CanStop() || (parent.HasVideo && parent.VideoVM.IsPlaying);
		}

		private void OnStop(object parameter)
		{
			parent.TheReplayDriver.Stop(true);
		}

		internal void PlayStopped()
		{
			if (chartMovingSize != 0)
			{
				chartMovingSize = 0;
				IDataSeries series = GraphData.FirstOrDefault(c => c.SeriesKey == parent.TheReplayDriver.SessionPlayed);
				if (series != null) { series.DisplayedRangeX = new Range<double>(); }
			}
			PropertyChanged.Raise(this, nameof(IsPlaying));
		}


		/// <summary>
		/// Gets the add marker command.
		/// </summary>
		/// <value>The add marker command.</value>
		public MelmevoCommand AddMarkerCommand
		{
			get
			{
				if (addMarkerCommand == null)
				{
					addMarkerCommand = new Melmevo.Core.Win.MelmevoCommand(AddMarker, CanAddMarker);
				}

				return addMarkerCommand;
			}
		}

		private bool CanAddMarker(object parameter)
		{
			if (selectedXAxis != null)
			{
				if (!markerCursorValue1.HasValue || !markerCursorValue2.HasValue)
				{
					return !parent.ParentWindowViewModel.IsRunningTestInOnlineMode;
				}
			}

			return false;
		}

		private void AddMarker(object parameter)
		{
			if (!markerCursorValue1.HasValue)
			{
				markerCursorValue1 = CursorValue;
			}
			else if (!markerCursorValue2.HasValue)
			{
				markerCursorValue2 = CursorValue;
			}

			RefreshMarkerRegion();
		}

		internal void RefreshMarkerRegion()
		{
			// Do nothing if the graph data is not set
			if ((this.graphData == null) || emptyGraph)
			{
				return;
			}
			Helper.ApplicationCurrentDispatcher.Invoke(delegate
			{
				for (int graphIdx = 0; graphIdx < graphData.Count; graphIdx++)
				{
					GraphDataSeries series = (GraphDataSeries)graphData[graphIdx];

					// Remove existing threshold lines
					ThresholdLine threshold = series.VerticalThresholdLines.FirstOrDefault(c => c.Key == MarkerLine1Key);
					if (threshold != null)
					{
						series.VerticalThresholdLines.Remove(threshold);
					}

					threshold = series.VerticalThresholdLines.FirstOrDefault(c => c.Key == MarkerLine2Key);
					if (threshold != null)
					{
						series.VerticalThresholdLines.Remove(threshold);
					}
				}

				// Add the new threshold lines

				if (graphData.Count != 0)
				{
					GraphDataSeries series = (GraphDataSeries)graphData[0];

					if (markerCursorValue1.HasValue)
					{
						var marker1 = new GraphThresholdLine(MarkerLine1Key, GraphThresholdLineType.MeasurementMarker,
																	markerCursorValue1.Value, Colors.SteelBlue, true, null, true, null, null);

						marker1.DashStyle = DashStyles.Solid;

						series.VerticalThresholdLines.Add(marker1);
					}
					if (markerCursorValue2.HasValue)
					{
						var marker2 = new GraphThresholdLine(MarkerLine2Key, GraphThresholdLineType.MeasurementMarker,
																	markerCursorValue2.Value, Colors.SteelBlue, true, null, true, null, null);

						marker2.DashStyle = DashStyles.Solid;

						series.VerticalThresholdLines.Add(marker2);
					}
				}

				// Remove existing marker region area if there is one
				Region region = GraphRegions.FirstOrDefault(c => c.RegionKey == MarkerRegionKey);
				if (region != null)
				{
					GraphRegions.Remove(region);
				}
				// Clear the markers on the other graphs
				if (markerCursorValue1.HasValue || markerCursorValue2.HasValue)
				{
					foreach (GraphAreaViewModel gvm in parent.GraphVMCollection.Where(x => x != this))
					{
						gvm.ClearMarkers();
					}
				}
				// Add the shaded region if needed
				if (markerCursorValue1.HasValue && markerCursorValue2.HasValue)
				{
					Region r = new Region(null, MarkerRegionKey, Math.Min(markerCursorValue1.Value, markerCursorValue2.Value), Math.Max(markerCursorValue1.Value, markerCursorValue2.Value),
													Colors.SteelBlue, 0.1);
					GraphRegions.Add(r);
				}

				RefreshMeasurementWindowIfExists();

			});

		}

		internal void RefreshMeasurementWindowIfExists()
		{
			if (currentMeasureVM != null)
			{
				currentMeasureVM.Refresh(this);
			}
		}

		/// <summary>
		/// Gets the remove marker command.
		/// </summary>
		/// <value>The remove marker command.</value>
		public MelmevoCommand RemoveMarkerCommand
		{
			get
			{
				if (removeMarkerCommand == null)
				{
					removeMarkerCommand = new Melmevo.Core.Win.MelmevoCommand(RemoveMarker, CanRemoveMarker);
				}

				return removeMarkerCommand;
			}
		}

		private bool CanRemoveMarker(object parameter)
		{
			if (selectedXAxis != null)
			{
				if (markerCursorValue1.HasValue || markerCursorValue2.HasValue)
				{
					return !parent.ParentWindowViewModel.IsRunningTestInOnlineMode;
				}
			}

			return false;
		}

		private void RemoveMarker(object parameter)
		{
			if (markerCursorValue2.HasValue)
			{
				markerCursorValue2 = null;
			}
			else if (markerCursorValue1.HasValue)
			{
				markerCursorValue1 = null;
			}

			RefreshMarkerRegion();
		}

		private void ClearMarkers()
		{
			if (markerCursorValue2.HasValue || markerCursorValue1.HasValue)
			{
				markerCursorValue2 = null;
				markerCursorValue1 = null;

				RefreshMarkerRegion();
			}
		}

		private void OnlineOfflineModeChanged(object o, OnlineOfflineModeChangedMessage message)
		{
			RefreshContextMenuAction?.Invoke(this);
		}

		/// <summary>
		/// Gets the range selected command.
		/// </summary>
		/// <value>The range selected command.</value>
		public MelmevoCommand RangeSelectedComamnd
		{
			get
			{
				if (rangeSelectedComamnd == null)
				{
					rangeSelectedComamnd = new Melmevo.Core.Win.MelmevoCommand(OnRangeSelected, CanRangeSelected);
				}

				return rangeSelectedComamnd;
			}
		}

		private bool CanRangeSelected(object parameter)
		{
			return true;
		}

		private void OnRangeSelected(object parameter)
		{
			if (parameter is Tuple<double, double> range && range.Item2 > range.Item1)
			{
				markerCursorValue1 = range.Item1;
				markerCursorValue2 = range.Item2;

				RefreshMarkerRegion();
			}
		}

		/// <summary>
		/// Zooms all graphs to the time range corresponding to the given video timestamp.
		/// </summary>
		/// <param name="plugin">The plugin view model.</param>
		/// <param name="sessionKey">Session key for data lookup.</param>
		/// <param name="startUtc">Start UTC time in seconds.</param>
		/// <param name="endUtc">End UTC time in seconds.</param>
		internal void ZoomToTimeRange(PluginViewModelBase plugin, string sessionKey, double startUtc, double endUtc)
		{
			AxisChannel selectedXAxis = ChannelsAvailableList.FirstOrDefault(c => c.SelectedForXAxis);
			if (selectedXAxis == null) { return; }

			if (GraphData == null || GraphData.Count == 0) { return; }

			// Get the data values at the video start and end UTC times
			ChannelsRecord startRecord = plugin.GetRecordAt(sessionKey, (TimeSeconds)startUtc, VBoxChannel.None);
			ChannelsRecord endRecord = plugin.GetRecordAt(sessionKey, (TimeSeconds)endUtc, VBoxChannel.None);

			if (startRecord == null || endRecord == null) { return; }

			PluginViewModelBase targetPlugin = selectedXAxis.Channel.DefinedByPlugin ? plugin : null;
			double startX = selectedXAxis.Channel.GetChannelValue(startRecord, targetPlugin);
			double endX = selectedXAxis.Channel.GetChannelValue(endRecord, targetPlugin);

			// Ensure valid range
			if (endX <= startX) { return; }

			// Apply zoom to all graphs
			Helper.ApplicationCurrentDispatcher.Invoke(() =>
			{
				foreach (IDataSeries series in GraphData)
				{
					series.DisplayedRangeX = new Range<double>(startX, endX);
				}
			});
		}

		/// <summary>
		/// Gets the vertical threshold line dragged command.
		/// </summary>
		/// <value>The vertical threshold line dragged command.</value>
		public MelmevoCommand VerticalThresholdLineDraggedCommand
		{
			get
			{
				if (verticalThresholdLineDraggedCommand == null)
				{
					verticalThresholdLineDraggedCommand = new Melmevo.Core.Win.MelmevoCommand(OnVerticalThresholdLineDragged, CanVerticalThresholdLineDragged);
				}

				return verticalThresholdLineDraggedCommand;
			}
		}

		private bool CanVerticalThresholdLineDragged(object parameter)
		{
			return true;
		}

		private void OnVerticalThresholdLineDragged(object parameter)
		{
			if (parameter is GraphThresholdLine dragged)
			{
				if (dragged.Key == MarkerLine1Key)
				{
					markerCursorValue1 = dragged.Value;

					if (markerCursorValue2.HasValue)
					{
						RefreshMarkerRegion();
					}
				}
				else if (dragged.Key == MarkerLine2Key)
				{
					markerCursorValue2 = dragged.Value;
					RefreshMarkerRegion();
				}
			}
		}

		/// <summary>
		/// Gets the cut command.
		/// </summary>
		/// <value>The cut command.</value>
		public MelmevoCommand CutCommand
		{
			get
			{
				if (cutComamnd == null)
				{
					cutComamnd = new Melmevo.Core.Win.MelmevoCommand(OnCut, CanCut);
				}

				return cutComamnd;
			}
		}

		#endregion
	}
}
