/*
 * Code-behind for the map view that links view-model callbacks, rebuilds the context menu's extra
 * items and pushes visibility into the view models. Visibility of the whole control sets
 * MapVM.Visible and, once a map first appears, notifies the model and initialises the board's
 * commands. Visibility of the board sets IsActive, waiting for a data context if none is set yet.
 * Mouse handlers compare press and release positions so that a drag is not treated as a
 * right-click.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Melmevo.Core;
using Melmevo.Core.Win;
using Melmevo.SessionManager;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest.TestSetupRibbonGroups;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Ribbon;
using System.Windows.Input;

namespace Melmevo.VBOXTestSuite.PluginBase.Map
{
	/// <summary>
	/// Interaction logic for MapArea.xaml
	/// </summary>
	public partial class MapArea
	{
		/// <summary>
		/// Position within mainGrid at the last preview press; Grid_PreviewMouseUp compares against
		/// it to tell a click from a drag.
		/// </summary>
		private Point mousedownPoint;

		/// <summary>
		/// Position relative to this control at the last right-button press, read by
		/// mainControl_MouseRightButtonUp.
		/// </summary>
		private Point rightMouseDownPoint;

		public MapArea()
		{
			this.InitializeComponent();
			IsVisibleChanged += MapArea_IsVisibleChanged;
			mapBoard.DataContextChanged += MapBoard_DataContextChanged;
		}

		private void mainGrid_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if (((Grid)sender).DataContext is MapAreaViewModel gm)
			{
				// Lets the view model request a rebuild later, while the direct call fills the
				// menu for the new context at once.
				gm.RefreshContextMenuAction = RefreshContextMenu;
				RefreshContextMenu(gm);
			}
		}

		private void MapBoard_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if (e.NewValue is MapAreaViewModel gm &&
				gm.MapPolyLines != null && gm.MapPolyLines.Count != 0)
			{
				// This perform better in terms of drawing by waiting for all the other draw to complete.
				Helper.ApplicationCurrentDispatcher.BeginInvoke(new Action(() =>
				{
					// Pumps queued dispatcher work down to Background priority before asking the
					// view model to redraw the map.
					CommandHelper.DoEvents(System.Windows.Threading.DispatcherPriority.Background);
					gm?.RefreshMapCommand?.Execute(this);
				}));
			}
		}

		private void RefreshContextMenu(MapAreaViewModel gm)
		{
			// Only tagged items are ones added below, so menu items declared without a tag
			// survive; ToList snapshots them before removal.
			var itemsToRemove = contextmenu.Items.Cast<FrameworkElement>().Where(c => c.Tag != null).ToList();
			while (itemsToRemove.Count != 0)
			{
				contextmenu.Items.Remove(itemsToRemove[0]);
				itemsToRemove.RemoveAt(0);
			}

			var additionalItems = gm.Parent.GetGraphOrMapContextMenuItems();
			if (additionalItems.Count != 0)
			{
				// The separator is tagged as well, so the next rebuild removes it together with
				// the items.
				contextmenu.Items.Add(new Separator() { Tag = "Dynamic" });
			}

			foreach (var item in additionalItems)
			{
				item.Tag = "Dynamic";
				contextmenu.Items.Add(item);
			}
		}

		private void MapArea_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if (DataContext is not null)
			{
				// HasMap is read before Visible is set and compared after, so only a false-to-true
				// change triggers MapVMChanged and command initialisation.
				bool hadMap = ((PluginViewModelBase)DataContext).HasMap;
				((PluginViewModelBase)DataContext).MapVM.Visible = (bool)e.NewValue;
				if (!hadMap && ((PluginViewModelBase)DataContext).HasMap)
				{
					((PluginViewModelBase)DataContext).MapVMChanged();
					mapBoard.InitialiseCommands();
				}
			}
		}

		private void MakeZoomToolBarInvisible()
		{
			var gridModel = mainGrid.DataContext;
			mapBoard.ZoomToolBarVisible = false;
		}

		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
			((PluginViewModelBase)DataContext).MapVM.MakeZoomToolBarInvisible = MakeZoomToolBarInvisible;
		}

		private void mapBoard_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			var board = (FrameworkElement)sender;
			if (board.DataContext is MapAreaViewModel model)
			{
				model.IsActive = (bool)e.NewValue;
			}
			else
			{
				// With no view model yet, IsActive is deferred until one is assigned;
				// board_DataContextChanged then unsubscribes itself.
				board.DataContextChanged += board_DataContextChanged;
			}
		}

		private void board_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			var board = (FrameworkElement)sender;
			if (board.DataContext is MapAreaViewModel model)
			{
				// Reads the board's current visibility rather than the value from the earlier
				// visibility event.
				model.IsActive = board.IsVisible;
				board.DataContextChanged -= board_DataContextChanged;
			}
		}

		private void Grid_PreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
			mousedownPoint = e.GetPosition(mainGrid);
			this.Focus();
		}

		private void Grid_PreviewMouseUp(object sender, MouseButtonEventArgs e)
		{
			var mainGrid = (Grid)sender;
			Point p = e.GetPosition(this.mainGrid);
			// Only a right release at the exact press point with a non-empty menu moves the menu
			// to the pointer's position in canvasRegion.
			if (mousedownPoint.Equals(p) && e.ChangedButton == MouseButton.Right && contextmenu.Items.Count != 0)
			{
				Canvas.SetLeft(contextmenu, e.GetPosition(canvasRegion).X);
				Canvas.SetTop(contextmenu, e.GetPosition(canvasRegion).Y);
			}
		}

		private void mainControl_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
		{
			// A right release at a different point than the press, such as press at (10,10) and
			// release at (40,12), is marked handled so it is not routed further.
			if (!e.GetPosition(this).Equals(rightMouseDownPoint))
			{
				e.Handled = true;
			}
		}

		private void mainControl_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
		{
			rightMouseDownPoint = e.GetPosition(this);
		}

		private void SaveAsImage_Click(object sender, RoutedEventArgs e)
		{
			CommonFunctions.Instance.SaveImageFile(this, "Map");
		}

		private void CopyImage_Click(object sender, RoutedEventArgs e)
		{
			CommonFunctions.Instance.CopyImage(this);
		}
	}
}
