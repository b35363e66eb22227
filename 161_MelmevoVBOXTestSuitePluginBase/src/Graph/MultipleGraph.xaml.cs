/*
 * Keeps a grid of SingleGraph children in step with the plugin view model's GraphVMCollection, one
 * equal star-height row per graph area, and decides which chart receives keyboard navigation. On
 * load it reconciles the grid with the collection, subscribes to collection changes and registers
 * for GraphSelectedMessage; unloading detaches only the collection handler. Adding an area appends
 * a row at the bottom and marks it selected. Removing one disposes its chart, drops a row and
 * shifts lower children up. Selection messages and visibility changes set the chosen chart's
 * KeyboardNavigationMode to Custom and the others to None.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Melmevo.Charts;
using CommunityToolkit.Mvvm.Messaging;
using Melmevo.VBOXTestSuite.PluginBase.Messages;
using System.Collections.Specialized;

namespace Melmevo.VBOXTestSuite.PluginBase.Graph;

[SuppressMessage("ReSharper", "ArrangeAttributes")]
[SuppressMessage("ReSharper", "HeapView.PossibleBoxingAllocation")]
internal partial class MultipleGraph
{
    public MultipleGraph()
    {
        InitializeComponent();
        IsVisibleChanged += MultipleGraph_IsVisibleChanged;
    }

    private void MultipleGraph_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        // With no children there is nothing to switch, and First() below would throw.
        if (mainGrid.Children.Count == 0)
        {
            return;
        }

        if (IsVisible)
        {
            var singleGraphs = mainGrid.Children.Cast<SingleGraph>().ToList();

            // On becoming visible only the first chart is set to Custom; the others keep their
            // current mode. On hiding, every chart is set to None.
            singleGraphs.First().chartControl.KeyboardNavigationMode = KeyboardNavigationMode.Custom;

            return;
        }

        mainGrid.Children.Cast<SingleGraph>().ToList().ForEach(d => d.chartControl.KeyboardNavigationMode = KeyboardNavigationMode.None);
    }

    private void GraphAreas_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        // A Reset carries no item lists, so the grid is rebuilt by diffing against the whole
        // collection instead.
        if (e.Action == NotifyCollectionChangedAction.Reset)
        {
            if (DataContext is PluginViewModelBase plugin)
            {
                ReconcileChildrenWithCollection(plugin);
            }

            return;
        }

        if (e.NewItems != null)
        {
            foreach (GraphAreaViewModel item in e.NewItems)
            {
                GraphAreaAdded(item);
            }
        }

        if (e.OldItems != null)
        {
            foreach (var itm in e.OldItems)
            {
                // Matches by reference equality of DataContext; g is null when no child shows the
                // item, and RemoveGraphArea ignores null.
                var g = mainGrid.Children.Cast<SingleGraph>().FirstOrDefault(c => c.DataContext == itm);

                RemoveGraphArea(g);
            }

            // The first remaining chart takes Custom navigation so that one chart still receives
            // keys after a removal.
            if (mainGrid.Children.Count > 0)
            {
                 mainGrid.Children.Cast<SingleGraph>().First().
                    chartControl.KeyboardNavigationMode = KeyboardNavigationMode.Custom;
            }
        }
    }

    private void RemoveGraphArea(SingleGraph areaToBeRemoved)
    {
        if (areaToBeRemoved == null)
        {
            return;
        }

        areaToBeRemoved.chartControl.KeyboardNavigationMode = KeyboardNavigationMode.None;

        areaToBeRemoved.chartControl.Dispose();

        var oldRow = Grid.GetRow(areaToBeRemoved);

        mainGrid.Children.Remove(areaToBeRemoved);
        // Any one row can be dropped because all rows share the same star height. Children below
        // the removed row then move up one. Example: children in rows 0, 1 and 2, remove row 1:
        // two rows remain and the row-2 child moves to row 1.
        mainGrid.RowDefinitions.RemoveAt(0);

        foreach (var c in mainGrid.Children)
        {
            var lr = Grid.GetRow((UIElement)c);
            if (lr > oldRow)
            {
                Grid.SetRow((UIElement)c, lr - 1);
            }
        }
    }

    private void ReconcileChildrenWithCollection(PluginViewModelBase pl)
    {
        // remove source that is no longer in the vm
        var currentViewModels = new HashSet<GraphAreaViewModel>(pl.GraphVMCollection);
        // ToList is needed because RemoveGraphArea modifies mainGrid.Children, which cannot change
        // while it is being enumerated.
        mainGrid.Children
            .Cast<SingleGraph>()
            .Where(c => !currentViewModels.Contains(c.DataContext as GraphAreaViewModel))
            .ToList()
            .ForEach(RemoveGraphArea);

        // Add source for all the models that aren't currently present
        var currentSourceControls = new HashSet<GraphAreaViewModel>(mainGrid.Children
                    .Cast<SingleGraph>().Select(c => c.DataContext
                             as GraphAreaViewModel));

        // Missing view models are added in collection order, each appended as the new bottom row.
        foreach (var vm in pl.GraphVMCollection)
        {
            if (!currentSourceControls.Contains(vm))
            {
                GraphAreaAdded(vm);
            }
        }
    }

    private void GraphAreaAdded(GraphAreaViewModel vm)
    {
        // Every existing area is deselected before the new one is marked, so at most one area
        // added here stays selected.
        mainGrid.Children.Cast<SingleGraph>().ToList()
            .ForEach(d =>
            {
                if (d.DataContext is GraphAreaViewModel graphArea)
                {
                    graphArea.IsSelected = false;
                }
            });

        SingleGraph newArea = new SingleGraph()
        {
            ParentGraph = this,
            DataContext = vm
        };
        vm.IsSelected = true;

        mainGrid.RowDefinitions.Add(new RowDefinition
        {
            Height = new GridLength(1, GridUnitType.Star),
        });

        // Count - 1 is the row just added, placing the new graph at the bottom.
        Grid.SetRow(newArea, mainGrid.RowDefinitions.Count - 1);

        // Add the new user control
        mainGrid.Children.Add(newArea);
    }

    private void vm_Selected(object o, GraphSelectedMessage message)
    {
        // Ignores messages from graph areas whose Parent is not this control's view model.
        if ((object)message.Sender.Parent != DataContext)
        {
            return;
        }

        mainGrid.Children.Cast<SingleGraph>().ToList().ForEach(d =>
            d.chartControl.KeyboardNavigationMode = KeyboardNavigationMode.None);

        // Several controls, or none, may share the sender as DataContext; each match gets Custom.
        var sl = mainGrid.Children.Cast<SingleGraph>().Where(c => c.DataContext == (object)message.Sender).ToList();

        sl.ForEach(d => d.chartControl.KeyboardNavigationMode = KeyboardNavigationMode.Custom);
    }

    private void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
        if (DataContext is PluginViewModelBase pl)
        {
            ReconcileChildrenWithCollection(pl);

            // Unregistering and detaching before registering keeps repeated Loaded events from
            // adding duplicate handlers.
            WeakReferenceMessenger.Default.Unregister<GraphSelectedMessage>(pl);
            WeakReferenceMessenger.Default.Register<GraphSelectedMessage>(pl, vm_Selected);

            pl.GraphVMCollection.CollectionChanged -= GraphAreas_CollectionChanged;
            pl.GraphVMCollection.CollectionChanged += GraphAreas_CollectionChanged;
        }
    }

    private void UserControl_Unloaded(object sender, RoutedEventArgs e)
    {
        if (DataContext is PluginViewModelBase pl)
        {
            pl.GraphVMCollection.CollectionChanged -= GraphAreas_CollectionChanged;
        }
    }
}
