namespace Melmevo.Charts
{
   using System;
   using System.Linq;
   using System.Windows;
   using System.Windows.Controls;
   using System.Windows.Controls.Primitives;
   using System.Windows.Input;
   using System.Windows.Threading;

   using Melmevo.DataTypes;
   using Melmevo.WPF.Controls;
   using Melmevo.WPF.Utilities;

#if WPF_CONTROLS_CURSOR // unused here; no file declares Melmevo.WPF.Controls.Cursor
   using Cursor = Melmevo.WPF.Controls.Cursor;
#endif

   public partial class Chart : Control
   {
      #region Command handlers

      private void CommandSelectSampleLeft_Executed(object sender, ExecutedRoutedEventArgs e)
      {
         var graph = this.GetGraph(e);
         if (!graph.IsSelectionAllowed)
         {
            return;
         }

         MakeSelection(graph, ChartCommands.MoveSampleLeft);
      }

      private void CommandSelectSampleRight_Executed(object sender, ExecutedRoutedEventArgs e)
      {
         var graph = this.GetGraph(e);
         if (!graph.IsSelectionAllowed)
         {
            return;
         }

         MakeSelection(graph, ChartCommands.MoveSampleRight);
      }

      private void CommandSelectStepLeft_Executed(object sender, ExecutedRoutedEventArgs e)
      {
         var graph = this.GetGraph(e);
         if (!graph.IsSelectionAllowed)
         {
            return;
         }

         MakeSelection(graph, ChartCommands.MoveStepLeft);
      }

      private void CommandSelectStepRight_Executed(object sender, ExecutedRoutedEventArgs e)
      {
         var graph = this.GetGraph(e);
         if (!graph.IsSelectionAllowed)
         {
            return;
         }

         MakeSelection(graph, ChartCommands.MoveStepRight);
      }

      private void CommandSelectSmallStepLeft_Executed(object sender, ExecutedRoutedEventArgs e)
      {
         var graph = this.GetGraph(e);
         if (!graph.IsSelectionAllowed)
         {
            return;
         }

         MakeSelection(graph, ChartCommands.MoveSmallStepLeft);
      }

      private void CommandSelectSmallStepRight_Executed(object sender, ExecutedRoutedEventArgs e)
      {
         var graph = this.GetGraph(e);
         if (!graph.IsSelectionAllowed)
         {
            return;
         }

         MakeSelection(graph, ChartCommands.MoveSmallStepRight);
      }

      private void CommandSelectPageLeft_Executed(object sender, ExecutedRoutedEventArgs e)
      {
         var graph = this.GetGraph(e);
         if (!graph.IsSelectionAllowed)
         {
            return;
         }

         MakeSelection(graph, ChartCommands.MovePageLeft);
      }

      private void CommandSelectPageRight_Executed(object sender, ExecutedRoutedEventArgs e)
      {
         var graph = this.GetGraph(e);
         if (!graph.IsSelectionAllowed)
         {
            return;
         }

         MakeSelection(graph, ChartCommands.MovePageRight);
      }

      private void CommandSelectToViewStartOrMoveToSelectionStart_Executed(object sender, ExecutedRoutedEventArgs e)
      {
         var graph = this.GetGraph(e);
         if (!graph.IsSelectionAllowed)
         {
            return;
         }

         if (graph.SelectedRange.IsEmpty)
         {
            MakeSelection(graph, ChartCommands.MoveToViewStart);
         }
         else
         {
            // This is just updated the cursor to the start of the selection
            graph.CursorValue = graph.SelectedRange.Min;
            // Don't cancel the selection
         }
      }

      private void CommandSelectToViewEndOrMoveToSelectionEnd_Executed(object sender, ExecutedRoutedEventArgs e)
      {
         var graph = this.GetGraph(e);
         if (!graph.IsSelectionAllowed)
         {
            return;
         }

         if (graph.SelectedRange.IsEmpty)
         {
            MakeSelection(graph, ChartCommands.MoveToViewEnd);
         }
         else
         {
            // This is just updated the cursor to the end of the selection
            graph.CursorValue = graph.SelectedRange.Max;
            // Don't cancel the selection
         }
      }

      private void CommandSelectToStart_Executed(object sender, ExecutedRoutedEventArgs e)
      {
         var graph = this.GetGraph(e);
         if (!graph.IsSelectionAllowed)
         {
            return;
         }

         MakeSelection(graph, ChartCommands.MoveToStart);
      }

      private void CommandSelectToStartOrMarker_Executed(object sender, ExecutedRoutedEventArgs e)
      {
         var graph = this.GetGraph(e);
         if (!graph.IsSelectionAllowed)
         {
            return;
         }

         MakeSelection(graph, ChartCommands.MoveToStartOrMarker);
      }

      private void CommandSelectToEnd_Executed(object sender, ExecutedRoutedEventArgs e)
      {
         var graph = this.GetGraph(e);
         if (!graph.IsSelectionAllowed)
         {
            return;
         }

         MakeSelection(graph, ChartCommands.MoveToEnd);
      }

      private void CommandSelectToEndOrMarker_Executed(object sender, ExecutedRoutedEventArgs e)
      {
         var graph = this.GetGraph(e);
         if (!graph.IsSelectionAllowed)
         {
            return;
         }

         MakeSelection(graph, ChartCommands.MoveToEndOrMarker);
      }


      private void CommandShiftSelectionLeft_Executed(object sender, ExecutedRoutedEventArgs e)
      {
         var graph = this.GetGraph(e);
         if (!graph.IsSelectionAllowed)
         {
            return;
         }

         var selectionWidth = graph.SelectedRange.Width;
         // The width is read first and max is derived from the new min, so the shifted selection
         // keeps its width whatever Cap returns. For example, 40..60 (width 20) becomes 20..40
         // when 20 lies inside the absolute range.
         var min = graph.ActiveAxisX.AbsoluteRange.Cap(graph.SelectedRange.Min - selectionWidth);
         var max = min + selectionWidth;
         // The scroll call converts the value to a physical point only when it runs, so it uses
         // the axis layout after the new selection has been applied.
         graph.SelectedRange = new Range<double>(min, max);

         // Need to wait until the selection rectangle has put in its place before attempting 
         // to scroll the graph for when it's at the edge off the graph. It can't be awaited
         // so it just defers the work through the dispatcher.
         this.Dispatcher.BeginInvoke(
            new Action(() => ScrollGraphForObject(graph, ScrollDirection.Left, graph.ActiveAxisX.ValueToPhysicalPoint(min).X)),
            DispatcherPriority.Render);
      }

      private void CommandShiftSelectionRight_Executed(object sender, ExecutedRoutedEventArgs e)
      {
         var graph = this.GetGraph(e);
         if (!graph.IsSelectionAllowed)
         {
            return;
         }

         var selectionWidth = graph.SelectedRange.Width;
         // This mirrors the left shift: the new max is capped and min is derived from it. For
         // example, 40..60 becomes 60..80 when 80 lies inside the absolute range.
         var max = graph.ActiveAxisX.AbsoluteRange.Cap(graph.SelectedRange.Max + selectionWidth);
         var min = max - selectionWidth;
         graph.SelectedRange = new Range<double>(min, max);

         // Need to wait until the selection rectangle has put in its place before attempting 
         // to scroll the graph for when it's at the edge off the graph. It can't be awaited
         // so it just defers the work through the dispatcher.
         this.Dispatcher.BeginInvoke(
            new Action(() => ScrollGraphForObject(graph, ScrollDirection.Right, graph.ActiveAxisX.ValueToPhysicalPoint(max).X)),
            DispatcherPriority.Render);
      }

      private static void MakeSelection(Graph graph, RoutedCommand moveCommand)
      {
         double selectionAnchor;
         if (graph.NearSelectionBorder(new Point(graph.CursorLocalPosition, 0), out selectionAnchor))
         {
            // On a selection border the anchor flips to the opposite border, so the far end stays
            // fixed and the selection is resized from the end under the cursor. Otherwise the
            // anchor is the cursor itself and a new selection starts there.
            selectionAnchor = selectionAnchor == graph.SelectedRange.Min ? graph.SelectedRange.Max : graph.SelectedRange.Min;
         }
         else
         {
            selectionAnchor = graph.CursorValue;
         }

         // The move command changes CursorValue, so the anchor has to be read before this call and
         // the range built only after it.
         moveCommand.Execute("select", graph);
         graph.SelectedRange = new Range<double>(selectionAnchor, graph.CursorValue);
      }

      private void CommandSwitchDataSeries_CanExecute(object sender, CanExecuteRoutedEventArgs e)
      {
         // True when at least one deck has a series shown in the legend.
         e.CanExecute = this.Decks.Any(d => d.Graph.DataSeriesInfos.Where(dsi => !dsi.DataSeries.IsHiddenFromLegend).Count() > 0);
      }

      private void CommandSwitchToPreviousDataSeries_Executed(object sender, ExecutedRoutedEventArgs e)
      {
         if (this.ActiveDataSeriesInfo == null)
         {
            // Set the ActiveDataSeriesInfo to the last one
            this.ActiveDataSeriesInfo = this.Decks.SelectMany(d => d.Graph.DataSeriesInfos).Where(
               dsi => !dsi.DataSeries.IsHiddenFromLegend).Last();
         }
         else
         {
            var allDataSeriesInfos = this.Decks.SelectMany(d => d.Graph.DataSeriesInfos).ToList();
            // If the active info is in no deck, IndexOf gives -1, and the loop below goes to -2
            // and clears the active series.
            var index = allDataSeriesInfos.IndexOf(this.ActiveDataSeriesInfo);
            // The do-while always steps at least once and then skips entries hidden from the
            // legend.
            do
            {
               index--;
            } while (index >= 0 && allDataSeriesInfos[index].DataSeries.IsHiddenFromLegend);

            // Stepping past the first visible series clears the active series. The next press then
            // starts again from the last deck, so the cycle passes through a "none" state.
            if (index < 0)
            {
               this.ActiveDataSeriesInfo = null;
            }
            else
            {
               // Move the selection one back
               this.ActiveDataSeriesInfo = allDataSeriesInfos.ElementAt(index);
            }
         }
      }

      private void CommandSwitchToNextDataSeries_Executed(object sender, ExecutedRoutedEventArgs e)
      {
         if (this.ActiveDataSeriesInfo == null)
         {
            // Set the ActiveDataSeriesInfo to the first one
            this.ActiveDataSeriesInfo = this.Decks.SelectMany(d => d.Graph.DataSeriesInfos).Where(
               dsi => !dsi.DataSeries.IsHiddenFromLegend).First();
         }
         else
         {
            var allDataSeriesInfos = this.Decks.SelectMany(d => d.Graph.DataSeriesInfos).ToList();
            // An index of -1 from IndexOf steps to 0 here, so an active info found in no deck
            // continues from the first visible series.
            var index = allDataSeriesInfos.IndexOf(this.ActiveDataSeriesInfo);
            var max = allDataSeriesInfos.Count;
            do
            {
               index++;
            } while (index < max && allDataSeriesInfos[index].DataSeries.IsHiddenFromLegend);

            // Stepping past the last visible series clears the active series, and the next press
            // restarts from the first deck.
            if (index >= max)
            {
               this.ActiveDataSeriesInfo = null;
            }
            else
            {
               // Move the selection one forward
               this.ActiveDataSeriesInfo = allDataSeriesInfos.ElementAt(index);
            }
         }
      }

      private void CommandStoreView_CanExecute(object sender, CanExecuteRoutedEventArgs e)
      {
         var graph = this.GetGraph(e);
         if (graph == null)
         {
            return;
         }

         int index;
         // The parameter must parse to a slot from 1 to 9. Otherwise CanExecute keeps its default
         // of false.
         if (!int.TryParse(e.Parameter.ToString(), out index) || index < 1 || index > 9)
         {
            return;
         }

         e.CanExecute = graph.DataSeriesInfos.Count > 0;
      }

      private void CommandRestoreView_CanExecute(object sender, CanExecuteRoutedEventArgs e)
      {
         var graph = this.GetGraph(e);
         if (graph == null)
         {
            return;
         }

         int index;
         if (!int.TryParse(e.Parameter.ToString(), out index) || index < 1 || index > 9)
         {
            return;
         }

         // A slot can be restored only after something has been stored in it.
         e.CanExecute = this.storedViews[index] != null;
      }

      private void CommandStoreView_Executed(object sender, ExecutedRoutedEventArgs e)
      {
         var graph = this.GetGraph(e);
         var index = int.Parse(e.Parameter.ToString());
         // The slot number is used as the array index as is. Only the displayed ranges of the
         // active X and Y axes are kept.
         this.storedViews[index] = new DisplayedRangeInfo(graph.ActiveAxisX.DisplayedRange, graph.ActiveAxisY.DisplayedRange);
      }

      private void CommandRestoreView_Executed(object sender, ExecutedRoutedEventArgs e)
      {
         var graph = this.GetGraph(e);
         var index = int.Parse(e.Parameter.ToString());
         // storedViews belongs to the chart, not to a graph, so a view stored from one graph can
         // be restored onto the active axes of another.
         graph.ActiveAxisX.DisplayedRange = this.storedViews[index].RangeX;
         graph.ActiveAxisY.DisplayedRange = this.storedViews[index].RangeY;
      }

      private void NavigationCommandZoom_CanExecute(object sender, CanExecuteRoutedEventArgs e)
      {
         var navCommandArgs = (NavigationCommandArgs)e.Parameter;
         var graph = navCommandArgs.Target as Graph;
         if (graph == null || !navCommandArgs.Position.HasValue || !navCommandArgs.Value1.HasValue ||
            !(navCommandArgs.Parameter1 is ZoomDirection) || !(navCommandArgs.Parameter2 is Melmevo.WPF.Controls.ZoomOrientation))
         {
            return;
         }

         var zoomFactor = navCommandArgs.Value1.Value;
         var direction = (ZoomDirection)navCommandArgs.Parameter1;
         var orientation = (Melmevo.WPF.Controls.ZoomOrientation)navCommandArgs.Parameter2;

         // Position is in chart coordinates, and going through screen coordinates maps it into the
         // graph's local space.
         var position = graph.PointFromScreen(PointToScreen(navCommandArgs.Position.Value));

         // CanExecute asks ChartCommands.Zoom with exactly the arguments Executed will pass.
         e.CanExecute = ChartCommands.Zoom.CanExecute(new ZoomArgs(orientation, direction, zoomFactor, position), graph);
      }

      private void NavigationCommandZoom_Executed(object sender, ExecutedRoutedEventArgs e)
      {
         // The casts and the .Value reads rely on CanExecute having checked the target type, the
         // parameter types and that the values are present.
         var navCommandArgs = (NavigationCommandArgs)e.Parameter;
         var graph = (Graph)navCommandArgs.Target;
         var zoomFactor = navCommandArgs.Value1.Value;
         var direction = (ZoomDirection)navCommandArgs.Parameter1;
         var orientation = (Melmevo.WPF.Controls.ZoomOrientation)navCommandArgs.Parameter2;

         var position = graph.PointFromScreen(PointToScreen(navCommandArgs.Position.Value));

         ChartCommands.Zoom.Execute(new ZoomArgs(orientation, direction, zoomFactor, position), graph);
      }

      private void NavigationCommandZoomAxis_CanExecute(object sender, CanExecuteRoutedEventArgs e)
      {
         var navCommandArgs = (NavigationCommandArgs)e.Parameter;
         var axis = navCommandArgs.Target as Axis;
         if (axis == null || !navCommandArgs.Position.HasValue || !navCommandArgs.Value1.HasValue || !(navCommandArgs.Parameter1 is ZoomDirection))
         {
            return;
         }

         var direction = (ZoomDirection)navCommandArgs.Parameter1;
         // A locked axis never zooms. Zooming out is refused once the axis is fully zoomed out,
         // while zooming in is always allowed.
         e.CanExecute = !axis.Locked && ((direction == ZoomDirection.ZoomOut && !axis.IsZoomedOut) || direction == ZoomDirection.ZoomIn);
      }
      private void NavigationCommandZoomAxis_Executed(object sender, ExecutedRoutedEventArgs e)
      {
         var navCommandArgs = (NavigationCommandArgs)e.Parameter;
         var axis = (Axis)navCommandArgs.Target;
         // Value1 is the zoom-in factor, and zooming out uses its reciprocal. For example, Value1
         // = 2 gives 2 when zooming in and 0.5 when zooming out.
         var zoomFactor = (ZoomDirection)navCommandArgs.Parameter1 == ZoomDirection.ZoomIn ? navCommandArgs.Value1.Value : 1.0 / navCommandArgs.Value1.Value;

         var position = axis.PointFromScreen(PointToScreen(navCommandArgs.Position.Value));

         axis.Zoom(zoomFactor, position);
      }

      private void NavigationCommandPan_CanExecute(object sender, CanExecuteRoutedEventArgs e)
      {
         var navCommandArgs = (NavigationCommandArgs)e.Parameter;

         // Cancel is always allowed, so a drag can be aborted even without a target or position.
         if (navCommandArgs.State == NavigationCommandState.Cancel)
         {
            e.CanExecute = true;
            return;
         }

         var graph = navCommandArgs.Target as Graph;
         if (graph == null || !navCommandArgs.Position.HasValue)
         {
            return;
         }

         // Panning needs at least one active axis zoomed in. With both fully zoomed out there is
         // nothing to move.
         if (!graph.ActiveAxisX.IsZoomedOut || !graph.ActiveAxisY.IsZoomedOut)
         {
            e.CanExecute = true;
         }
      }

      private void NavigationCommandPan_Executed(object sender, ExecutedRoutedEventArgs e)
      {
         var navCommandArgs = (NavigationCommandArgs)e.Parameter;

         var graph = navCommandArgs.Target as Graph;

         // Cancel may arrive without a Graph target, so it falls back to the graph recorded during
         // Continue.
         if (graph == null && navCommandArgs.State == NavigationCommandState.Cancel)
         {
            graph = this.panGraph;
         }

         if (graph != null)
         {
            switch (navCommandArgs.State)
            {
               case NavigationCommandState.Start:
               case NavigationCommandState.Pending:
                  break;
               case NavigationCommandState.Begin:
                  {
                     // panGraph is set only by Continue. A Cancel with no target that comes before
                     // any Continue therefore finds no graph and does nothing.
                     this.panGraph = null;
                     var position = graph.PointFromScreen(this.PointToScreen(navCommandArgs.Position.Value));
                     graph.ActiveAxisX.StartPanning(position);
                     graph.ActiveAxisY.StartPanning(position);
                  }
                  break;
               case NavigationCommandState.Continue:
                  {
                     this.panGraph = graph;
                     var position = graph.PointFromScreen(this.PointToScreen(navCommandArgs.Position.Value));
                     // Only the presence of Parameter1 matters: non-null requests a plot shift.
                     var plotShift = navCommandArgs.Parameter1 != null;
                     graph.ActiveAxisX.Pan(position, plotShift, false);
                     graph.ActiveAxisY.Pan(position, plotShift, false);
                  }
                  break;
               case NavigationCommandState.Finish:
                  {
                     this.panGraph = null;
                     graph.ActiveAxisX.FinishPanning();
                     graph.ActiveAxisY.FinishPanning();
                     var position = graph.PointFromScreen(this.PointToScreen(navCommandArgs.Position.Value));
                  }
                  break;
               case NavigationCommandState.Cancel:
                  this.panGraph = null;
                  graph.ActiveAxisX.CancelPanning();
                  graph.ActiveAxisY.CancelPanning();
                  break;
            }
         }
      }

      private void NavigationCommandPanAxis_CanExecute(object sender, CanExecuteRoutedEventArgs e)
      {
         var navCommandArgs = (NavigationCommandArgs)e.Parameter;

         if (navCommandArgs.State == NavigationCommandState.Cancel)
         {
            e.CanExecute = true;
            return;
         }

         var axis = navCommandArgs.Target as Axis;
         if (axis == null || !navCommandArgs.Position.HasValue)
         {
            return;
         }

         if (!axis.IsZoomedOut)
         {
            e.CanExecute = true;
         }
      }

      private void NavigationCommandPanAxis_Executed(object sender, ExecutedRoutedEventArgs e)
      {
         var navCommandArgs = (NavigationCommandArgs)e.Parameter;

         // During a drag the axis captured at Begin wins over Target, so moves keep reaching that
         // axis after the pointer leaves it.
         var axis = this.panAxis ?? navCommandArgs.Target as Axis;

         if (axis != null)
         {
            switch (navCommandArgs.State)
            {
               case NavigationCommandState.Start:
               case NavigationCommandState.Pending:
                  break;
               case NavigationCommandState.Begin:
                  {
                     this.panAxis = null;
                     var position = axis.PointFromScreen(this.PointToScreen(navCommandArgs.Position.Value));
                     axis.StartPanning(position);
                     // Stored only after StartPanning returns, so panAxis names an axis only while
                     // a pan on it is actually under way.
                     this.panAxis = axis;
                  }
                  break;
               case NavigationCommandState.Continue:
                  {
                     var position = axis.PointFromScreen(this.PointToScreen(navCommandArgs.Position.Value));
                     var plotShift = navCommandArgs.Parameter1 != null;
                     axis.Pan(position, plotShift, false);
                  }
                  break;
               case NavigationCommandState.Finish:
                  {
                     this.panAxis = null;
                     axis.FinishPanning();
                  }
                  break;
               case NavigationCommandState.Cancel:
                  this.panAxis = null;
                  axis.CancelPanning();
                  break;
            }
         }
      }

      private void NavigationCommandCenterAxis_CanExecute(object sender, CanExecuteRoutedEventArgs e)
      {
         var navCommandArgs = (NavigationCommandArgs)e.Parameter;

         var axis = navCommandArgs.Target as Axis;
         if (axis == null || !navCommandArgs.Position.HasValue)
         {
            return;
         }

         if (!axis.IsZoomedOut)
         {
            e.CanExecute = true;
         }
      }

      private void NavigationCommandCenterAxis_Executed(object sender, ExecutedRoutedEventArgs e)
      {
         var navCommandArgs = (NavigationCommandArgs)e.Parameter;

         var axis = (Axis)navCommandArgs.Target;
         // Only axes docked top or bottom are centered. Other axes pass CanExecute but are left
         // unchanged.
         if (axis.Dock == Dock.Bottom || axis.Dock == Dock.Top)
         {
            var position = axis.PointFromScreen(this.PointToScreen(navCommandArgs.Position.Value));
            axis.Center(position);
         }
      }

      private void NavigationCommandMoveCursor_CanExecute(object sender, CanExecuteRoutedEventArgs e)
      {
         NavigationCommandArgs navCommandArgs = (NavigationCommandArgs)e.Parameter;

         // Finish and Cancel are always allowed, so a cursor drag can always end or be undone.
         if (navCommandArgs.State == NavigationCommandState.Cancel || navCommandArgs.State == NavigationCommandState.Finish)
         {
            e.CanExecute = true;
            return;
         }

         Graph graph = navCommandArgs.Target as Graph;
         if (graph == null || !navCommandArgs.Position.HasValue)
         {
            return;
         }

         // In Navigate mode a drag starts only near the cursor. Once in Continue it keeps going
         // wherever the pointer is. Other detection modes allow moving from anywhere.
         if (navCommandArgs.Detection == NavigationObjectDetection.Navigate)
         {
            try
            {
               var position = graph.PointFromScreen(this.PointToScreen(navCommandArgs.Position.Value));
               if (graph.NearCursor(position) || navCommandArgs.State == NavigationCommandState.Continue)
               {
                  e.CanExecute = true;
               }
            }
            catch
            {
               // PointFromScreen throws when the visual is not connected to a presentation source,
               // and that case counts as not executable.
               e.CanExecute = false;
            }
         }
         else
         {
            e.CanExecute = true;
         }
      }

      private void NavigationCommandMoveCursor_Executed(object sender, ExecutedRoutedEventArgs e)
      {
         NavigationCommandArgs navCommandArgs = (NavigationCommandArgs)e.Parameter;

         var graph = navCommandArgs.Target as Graph;

         if (graph == null && navCommandArgs.State == NavigationCommandState.Cancel)
         {
            graph = this.moveCursorGraph;
         }

         // Begin records the start value for Cancel. Start moves the cursor straight to the
         // pointer. Pending clears the drag state.
         switch (navCommandArgs.State)
         {
            case NavigationCommandState.Begin:
               {
                  this.moveCursorGraph = null;
                  var position = graph.ActiveAxisX.PointFromScreen(this.PointToScreen(navCommandArgs.Position.Value));
                  this.moveCursorStartValue = graph.ActiveAxisX.PhysicalPointToValue(position);
                  this.CursorDragStartedCommand?.Execute(this.moveCursorStartValue);
               }
               break;
            case NavigationCommandState.Start:
               {
                  this.moveCursorGraph = null;
                  // NaN marks that there is no drag start to restore. Cancel checks for it.
                  this.moveCursorStartValue = double.NaN;
                  var position = graph.ActiveAxisX.PointFromScreen(this.PointToScreen(navCommandArgs.Position.Value));
                  graph.CursorValue = graph.ActiveAxisX.PhysicalPointToValue(position);
               }
               break;
            case NavigationCommandState.Pending:
               this.moveCursorGraph = null;
               this.moveCursorStartValue = double.NaN;
               break;
            case NavigationCommandState.Continue:
               {
                  this.moveCursorGraph = graph;
                  var position = graph.ActiveAxisX.PointFromScreen(this.PointToScreen(navCommandArgs.Position.Value));
                  // Pointer moves are skipped while the scroll timer is running.
                  if (!this.scrollTimer.IsEnabled)
                  {
                     this.MoveCursor(graph, position);
                  }
               }
               break;
            case NavigationCommandState.Finish:
               this.moveCursorGraph = null;
               this.moveCursorStartValue = double.NaN;
               this.scrollTimer.Stop();
               if (graph != null)
               {
                  var position = graph.ActiveAxisX.PointFromScreen(this.PointToScreen(navCommandArgs.Position.Value));
                  // On release the cursor is moved only when the pointer is inside the graph
                  // horizontally, from 0 inclusive to ActualWidth exclusive.
                  if (position.X >= 0 && position.X < graph.ActualWidth)
                  {
                     this.MoveCursor(graph, position);
                  }
               }

               this.CursorDragFinishedCommand?.Execute(null);
               break;
            case NavigationCommandState.Cancel:
               this.moveCursorGraph = null;
               this.scrollTimer.Stop();
               this.scrollTimerGraph = null;
               // The cursor is restored only when a Begin recorded a start value.
               if (graph != null && !double.IsNaN(this.moveCursorStartValue))
               {
                  // Restore the cursor
                  graph.CursorValue = this.moveCursorStartValue;
                  // Need to wait until the cursor has put in its place before attempting 
                  // to scroll the graph for when it's at the edge off the graph. It can't be awaited
                  // so it just defers the work through the dispatcher.
                  this.Dispatcher.BeginInvoke(
                     new Action(
                        () =>
                           {
                              var scrollDirection = graph.NeededScrollDirection();
                              if (scrollDirection != null)
                              {
                                 ScrollGraphForCursor(graph, scrollDirection.Value);
                              }
                           }),
                     DispatcherPriority.DataBind);
               }

               this.moveCursorStartValue = double.NaN;
               break;
         }
      }

      private void NavigationCommandDragVerticalThreshold_CanExecute(object sender, CanExecuteRoutedEventArgs e)
      {
         NavigationCommandArgs navCommandArgs = (NavigationCommandArgs)e.Parameter;

         // Finish and Cancel are always allowed, so a line drag can always end or be undone.
         if (navCommandArgs.State == NavigationCommandState.Cancel || navCommandArgs.State == NavigationCommandState.Finish)
         {
            e.CanExecute = true;
            return;
         }

         Graph graph = navCommandArgs.Target as Graph;
         if (graph == null || !navCommandArgs.Position.HasValue)
         {
            return;
         }

         if (graph.VerticalThresholdLines == null)
         {
            return;
         }

         // The search runs from the end, the same order Begin uses to pick the line. In Continue
         // every draggable line passes the position test.
         for (var i = graph.VerticalThresholdLines.Count - 1; i >= 0; i--)
         {
            if (graph.VerticalThresholdLines[i].Draggable)
            {
               try
               {
                  var position = graph.PointFromScreen(this.PointToScreen(navCommandArgs.Position.Value));
                  if (graph.NearVerticalThresholdLine(position, graph.VerticalThresholdLines[i]) || 
                      navCommandArgs.State == NavigationCommandState.Continue)
                  {
                     // When VerticalThresholdLineDraggedCommand is set, it can refuse dragging a
                     // particular line.
                     if (this.VerticalThresholdLineDraggedCommand == null || 
                         this.VerticalThresholdLineDraggedCommand.CanExecute(graph.VerticalThresholdLines[i]))
                     {
                        e.CanExecute = true;
                     }
                  }
               }
               catch
               {
                  // A failed conversion ends the search as not executable, overriding any match
                  // found earlier in the loop.
                  e.CanExecute = false;
                  break;
               }
            }
         }
      }

      private void NavigationCommandDragVerticalThreshold_Executed(object sender, ExecutedRoutedEventArgs e)
      {
         NavigationCommandArgs navCommandArgs = (NavigationCommandArgs)e.Parameter;

         var graph = navCommandArgs.Target as Graph;

         if (graph == null && navCommandArgs.State == NavigationCommandState.Cancel)
         {
            graph = this.moveVerticalThresholdGraph;
         }

         switch (navCommandArgs.State)
         {
            case NavigationCommandState.Begin:
               {
                  this.moveVerticalThresholdGraph = null;
                  var position = graph.ActiveAxisX.PointFromScreen(this.PointToScreen(navCommandArgs.Position.Value));
                  // Cancel writes this pointer-derived value back onto the active line.
                  this.moveVerticalThresholdStartValue = graph.ActiveAxisX.PhysicalPointToValue(position);
                  this.moveVerticalThresholdActiveLine = null;

                  var gpos = graph.PointFromScreen(this.PointToScreen(navCommandArgs.Position.Value));
                  // The first hit from the end becomes the active line. It stays null when no
                  // draggable line is near the pointer.
                  for (var i = graph.VerticalThresholdLines.Count - 1; i >= 0; i--)
                  {
                     if (graph.VerticalThresholdLines[i].Draggable)
                     {
                        // A failure on one line is ignored, so the remaining lines are still
                        // tested.
                        try
                        {
                           if (graph.NearVerticalThresholdLine(gpos, graph.VerticalThresholdLines[i]))
                           {
                              this.moveVerticalThresholdActiveLine = graph.VerticalThresholdLines[i];
                              break;
                           }
                        }
                        catch
                        {
                        }
                     }
                  }
               }

               break; 
            case NavigationCommandState.Start:
               break;
            case NavigationCommandState.Pending:
               this.moveVerticalThresholdGraph = null;
               this.moveVerticalThresholdStartValue = double.NaN;
               this.moveVerticalThresholdActiveLine = null;
               break;
            case NavigationCommandState.Finish:
               {
                  this.moveVerticalThresholdGraph = null;
                  this.moveVerticalThresholdStartValue = double.NaN;
                  this.scrollTimer.Stop();
                  if (graph != null)
                  {
                     var position = graph.ActiveAxisX.PointFromScreen(this.PointToScreen(navCommandArgs.Position.Value));
                     if (position.X >= 0 && position.X < graph.ActualWidth)
                     {
                        this.MoveVerticalThresholdLine(graph, position);
                     }
                  }

                  // Runs with the line chosen at Begin, which may be null. CanExecute decides
                  // whether it fires at all.
                  if (this.VerticalThresholdLineDraggedCommand != null && 
                      this.VerticalThresholdLineDraggedCommand.CanExecute(this.moveVerticalThresholdActiveLine))
                  {
                     this.VerticalThresholdLineDraggedCommand.Execute(this.moveVerticalThresholdActiveLine);
                  }

                  // Cleared only after the dragged command has seen the line.
                  this.moveVerticalThresholdActiveLine = null;
               }
               break;
            case NavigationCommandState.Continue:
               {
                  this.moveVerticalThresholdGraph = graph;
                  var position = graph.ActiveAxisX.PointFromScreen(this.PointToScreen(navCommandArgs.Position.Value));
                  if (!this.scrollTimer.IsEnabled)
                  {
                     this.MoveVerticalThresholdLine(graph, position);
                  }
               }         
               break;
            case NavigationCommandState.Cancel:
               this.moveVerticalThresholdGraph = null;
               this.scrollTimer.Stop();
               this.scrollTimerGraph = null;
               // The line is restored only when a Begin recorded a start value and picked a line.
               if (graph != null && !double.IsNaN(this.moveVerticalThresholdStartValue))
               {
                  // Restore the activeLine
                  if (this.moveVerticalThresholdActiveLine != null)
                  {
                     this.moveVerticalThresholdActiveLine.Value = this.moveVerticalThresholdStartValue;
                     // Need to wait until the VerticalThresholdLine has put in its place before attempting 
                     // to scroll the graph for when it's at the edge off the graph. It can't be awaited
                     // so it just defers the work through the dispatcher.
                     this.Dispatcher.BeginInvoke(
                        new Action(
                           () =>
                              {
                                 var scrollDirection = graph.NeededScrollDirection();
                                 if (scrollDirection != null)
                                 {
                                    ScrollGraphForCursor(graph, scrollDirection.Value);
                                 }
                              }),
                        DispatcherPriority.DataBind);
                  }
               }

               this.moveVerticalThresholdStartValue = double.NaN;
               this.moveVerticalThresholdActiveLine = null;
               break;
         }
      }

      private void NavigationCommandRubberbandZoom_CanExecute(object sender, CanExecuteRoutedEventArgs e)
      {
         var navCommandArgs = (NavigationCommandArgs)e.Parameter;

         if (navCommandArgs.State == NavigationCommandState.Cancel)
         {
            e.CanExecute = true;
            return;
         }

         var graph = navCommandArgs.Target as Graph;
         // Rubber-band zoom needs both the start and the current position, plus a zoom orientation
         // in Parameter1.
         if (graph == null || !navCommandArgs.Position.HasValue || !navCommandArgs.StartPosition.HasValue || !(navCommandArgs.Parameter1 is Melmevo.WPF.Controls.ZoomOrientation))
         {
            return;
         }

         e.CanExecute = true;
      }

      #endregion Command handlers
   }
}
