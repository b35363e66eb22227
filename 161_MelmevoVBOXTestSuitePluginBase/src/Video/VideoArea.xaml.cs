/*
 * Hosts a grid of video controls, keeps the paused state and size of the video panel in step with
 * window moves and resizes, and lets the user reorder videos by dragging one onto another. Every
 * data context cast targets a VideoAreaViewmodel, which receives forwarded playback events, the
 * new panel size and a callback that rebuilds the grid's rows and columns. Size changes are
 * debounced: the first change takes a one-slot semaphore and starts an async wait, later changes
 * only extend that wait, and the panel's explicit size is recomputed once the mouse is released.
 * Static sets let a header drag on any secondary window pause every loaded video area. Dragging
 * starts only after ten mouse moves, carries the item's SessionKey as string data, and tracks one
 * insertion adorner at a time.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Threading;
using System.Threading;
using Melmevo.Core.Interfaces;
using Melmevo.Core.Win;
using Melmevo.Core;
using Melmevo.WPF.Utilities;
using Melmevo.WPF.VlcPlayer;
using Color = System.Drawing.Color;
using DateTime = System.DateTime;
using Image = System.Windows.Controls.Image;
using Rectangle = System.Windows.Shapes.Rectangle;
using Point = System.Drawing.Point;
using Size = System.Drawing.Size;

namespace Melmevo.VBOXTestSuite.PluginBase.Video
{
    /// <summary>
    /// Interaction logic for VideoArea.xaml
    /// </summary>
    public partial class VideoArea : UserControl
    {
        #region members

        /// <summary>
        /// Counts mouse moves since the last button press or release, so small jitter after a click
        /// does not start a drag.
        /// </summary>
        private int mousemoveCount;

        private Window parentWindow;

        private OperatingSystemMessageHelper windowsMessageHelper;

        /// <summary>
        /// True from the first debounced size change until ResizingDone finishes; while set, mouse
        /// up is ignored and header drags are marked handled.
        /// </summary>
        private bool sizeChanging;
        /// <summary>
        /// Initial count 1, so at most one ResizingDone loop runs at a time; it is taken without
        /// waiting in UserControl_SizeChanged and released only at the end of ResizingDone.
        /// </summary>
        private SemaphoreSlim resizeBlocker = new SemaphoreSlim(1);
        /// <summary>
        /// Set by each size change that arrives while a resize wait is running, which makes
        /// ResizingDone wait another 500 ms.
        /// </summary>
        private bool continueWaitForResize;

        /// <summary>
        /// Shared by all instances so that a header drag on any guarded dialog can pause every
        /// video area currently loaded.
        /// </summary>
        private static readonly HashSet<VideoArea> loadedVideoAreas = new();
        /// <summary>
        /// Windows that already have a header-drag helper, so a window that raises Loaded again is
        /// not given a second one.
        /// </summary>
        private static readonly HashSet<Window> guardedDialogs = new();
        private static bool dialogDragGuardRegistered;

        private Grid videoGrid;
        /// <summary>
        /// Video item under the last mouse down; a non-null value arms VideoControl_MouseMove to
        /// start a drag.
        /// </summary>
        private VideoItem itemDragged;
        /// <summary>
        /// The single adorner shown during a drag; DragEnter creates one only when this is null,
        /// and it is detached on drag leave or when the drag ends.
        /// </summary>
        private InsertionAdorner lastInsertionAdorner;
        private FrameworkElement draggedElement;
        private object locker = new object();

        #endregion

        #region constructor

        /// <summary>
        /// Pausing on resize is subscribed here, and the DataContextChanged subscription is what
        /// hands the view model its grid callback.
        /// </summary>
        public VideoArea()
        {
            InitializeComponent();

            SizeChanged += VideoArea_SizeChanged;
            IsVisibleChanged += VideoArea_IsVisibleChanged;
            videoPanel.DataContextChanged += VideoPanel_DataContextChanged;
            Loaded += VideoArea_Loaded;
            Unloaded += VideoArea_Unloaded;
        }

        private void VideoArea_Loaded(object sender, RoutedEventArgs e)
        {
            // Added on each load and removed on unload, so only areas in the visual tree are
            // paused by dialog drags.
            loadedVideoAreas.Add(this);
            RegisterDialogDragGuard();

            // Null when the control is not inside a Window; then no header-drag helper is attached
            // to it.
            parentWindow = Window.GetWindow(this);
            if (parentWindow != null)
            {
                windowsMessageHelper = new OperatingSystemMessageHelper(parentWindow);
                windowsMessageHelper.WindowsHeaderDragged += Helper_WindowsHeaderDragged;
            }
        }

        /// <summary>
        /// Registers a one-time process-wide <c>LoadedEvent</c> handler that attaches a
        /// <see cref="OperatingSystemMessageHelper"/> to every newly loaded window (other than
        /// the application main window). When that window's header is dragged, every loaded
        /// video area is paused. The handler unregisters itself when its helper's window closes.
        /// </summary>
        private static void RegisterDialogDragGuard()
        {
            if (dialogDragGuardRegistered)
            {
                return;
            }
            dialogDragGuardRegistered = true;
            EventManager.RegisterClassHandler(typeof(Window), FrameworkElement.LoadedEvent,
                new RoutedEventHandler(OnAnyWindowLoaded));
        }

        private static void OnAnyWindowLoaded(object sender, RoutedEventArgs e)
        {
            // Skips non-windows, the application main window (its drags are handled per area
            // through parentWindow) and windows already guarded.
            if (!(sender is Window window) || window == Application.Current?.MainWindow || guardedDialogs.Contains(window))
            {
                return;
            }
            var helper = new OperatingSystemMessageHelper(window);
            helper.WindowsHeaderDragged += DialogHeaderDragged;
            guardedDialogs.Add(window);
            // On close the helper is detached and the window is forgotten, so the guarded set does
            // not keep closed windows.
            window.Closed += (s, args) =>
            {
                helper.WindowsHeaderDragged -= DialogHeaderDragged;
                guardedDialogs.Remove(window);
            };
        }

        /// <summary>
        /// Pauses every loaded video area while a dialog is dragged by its header and
        /// leaves <see cref="HandledEventArgs.Handled"/> false.
        /// </summary>
        private static void DialogHeaderDragged(object sender, HandledEventArgs e)
        {
            // Iterates over a copy, so an area that unloads while being paused does not change the
            // set being enumerated.
            foreach (var videoArea in loadedVideoAreas.ToList())
            {
                videoArea.PausePlayingVideo();
            }
        }

        /// <summary>
        /// Invokes the <see cref="VideoAreaViewmodel.PauseCommand"/> via the ViewModel.
        /// </summary>
        private void PausePlayingVideo()
        {
            if (videoPanel.DataContext is VideoAreaViewmodel viewModel
                && viewModel.PauseCommand?.CanExecute(null) == true)
            {
                viewModel.PauseCommand.Execute(null);
            }
        }

        private void Helper_WindowsHeaderDragged(object sender, HandledEventArgs e)
        {
            var viewModel = videoPanel.DataContext as VideoAreaViewmodel;
            if (viewModel?.HasVideo == true)
            {
                // During a debounced resize the drag is marked handled and nothing is paused.
                if (sizeChanging)
                {
                    e.Handled = true;
                    return;
                }
                // Reuses the size-changed handler only for its pause; it does not read its null
                // sender and arguments.
                VideoArea_SizeChanged(null, null);
            }
        }

        /// <summary>
        /// Debounces resizing: it polls every 500 ms until no new size change has arrived and the
        /// left button is up, then recomputes the panel size once on the dispatcher. For example, a
        /// two-second resize drag raises many SizeChanged events, but only the first starts this
        /// loop.
        /// </summary>
        private async void ResizingDone()
        {
            do
            {
                // Cleared before each delay, so only a size change during the delay causes another
                // round.
                continueWaitForResize = false;
                await Task.Delay(500);
            } while (continueWaitForResize || OperatingSystemMessageHelper.IsLeftMouseButtonPressed());

            Helper.ApplicationCurrentDispatcher.Invoke(() =>
            {
                // NaN clears the fixed size so layout can give the panel its natural size in the
                // new space.
                videoPanel.Width = double.NaN;
                videoPanel.Height = double.NaN;
                // Pumps the dispatcher to idle so layout runs and ActualWidth and ActualHeight
                // hold the new values before they are read.
                CommandHelper.DoEvents(DispatcherPriority.ApplicationIdle);
                // Pins the panel to the size just measured; it keeps this fixed size until the
                // next debounced resize.
                videoPanel.Width = videoPanel.ActualWidth;
                videoPanel.Height = videoPanel.ActualHeight;
                
                if (videoGrid?.DataContext is VideoAreaViewmodel viewModel)
                {
                    viewModel.VideoAreaSizeChanged(videoPanel.ActualWidth, videoPanel.ActualHeight);
                }
            });
            // Cleared and released only after the dispatcher work, so no new resize loop can start
            // while the panel is being measured.
            sizeChanging = false;
            resizeBlocker.Release();
        }

        private void VideoArea_Unloaded(object sender, RoutedEventArgs e)
        {
            loadedVideoAreas.Remove(this);
            if (windowsMessageHelper != null)
            {
                // Only the event is detached; the helper itself is left as is.
                windowsMessageHelper.WindowsHeaderDragged -= Helper_WindowsHeaderDragged;
            }
        }

        private void VideoArea_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Resizing can leave a partially-rendered VLC surface, so pause any playing video;
            // the user resumes manually.
            if (videoPanel.DataContext is VideoAreaViewmodel viewModel
                && viewModel.PauseCommand?.CanExecute(null) == true)
            {
                viewModel.PauseCommand.Execute(null);
            }
        }

        /// <summary>
        /// Hands the view model a callback through which it can rebuild the grid's rows and
        /// columns; a data context that is not a VideoAreaViewmodel throws here.
        /// </summary>
        private void VideoPanel_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (videoPanel.DataContext != null)
            {
                ((VideoAreaViewmodel)videoPanel.DataContext).GridRowsColumnsChanged = new Action<int, int>(VideoGridRowsColumnsChanged);
            }
        }

        /// <summary>
        /// Passes the new visibility to the view model; nothing is sent while there is no data
        /// context.
        /// </summary>
        private void VideoArea_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (videoPanel.DataContext != null)
            {
                ((VideoAreaViewmodel)videoPanel.DataContext).Visible = (bool)e.NewValue;
            }
        }

        #region Video Control

        /// <summary>
        /// Reads IsPlaying from the control that raised the event and forwards it with the position
        /// to the view model.
        /// </summary>
        private void VideoControl_PositionChanged(object sender, string file, long time, bool videoPositionManuallyAdjustedFromVideoFrame)
        {
            var isVideoControlPlaying = ((VideoControl)sender).IsPlaying;
            ((VideoAreaViewmodel)videoPanel.DataContext).VideoControl_PositionChanged(file, time, isVideoControlPlaying, videoPositionManuallyAdjustedFromVideoFrame);
        }

        /// <summary>
        /// Reports which file reached its end, taken from the control that raised the event.
        /// </summary>
        private void VideoControl_VideoEndReached(object sender, EventArgs e)
        {
            var videoControl = (VideoControl)sender;
            ((VideoAreaViewmodel)videoPanel.DataContext).VideoEndReached(videoControl.File);
        }

        #endregion

        #region Video Area

        /// <summary>
        /// Keeps the grid for later row and column rebuilds and sends the panel's current size to
        /// its view model.
        /// </summary>
        private void Grid_Loaded(object sender, RoutedEventArgs e)
        {
            videoGrid = sender as Grid;
            if (videoGrid?.DataContext is VideoAreaViewmodel viewModel)
            {
                viewModel.VideoAreaSizeChanged(videoPanel.ActualWidth, videoPanel.ActualHeight);
            }
        }

        /// <summary>
        /// Does nothing until Grid_Loaded has stored the grid; Invoke runs the rebuild on the
        /// dispatcher thread whichever thread the view model calls from.
        /// </summary>
        private void VideoGridRowsColumnsChanged(int row, int col)
        {
            if (videoGrid != null)
            {
                Helper.ApplicationCurrentDispatcher.Invoke(() =>
                {
                    // Rebuilds from scratch with equal star shares; for example (2, 3) gives two
                    // rows and three columns, each taking a third of the width and half the
                    // height. Zero for either adds no definitions of that kind.
                    videoGrid.RowDefinitions.Clear();
                    videoGrid.ColumnDefinitions.Clear();

                    for (var loop = 0; loop < row; loop++)
                    {
                        videoGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                    }
                    for (var loop = 0; loop < col; loop++)
                    {
                        videoGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                    }
                });
            }
        }

        /// <summary>
        /// Ignored during a debounced resize, so releasing the mouse after resizing does not count
        /// as a click on the video.
        /// </summary>
        private void VideoArea_PreviewMouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (sizeChanging)
            {
                return;
            }

            // Resetting here keeps the next drag from counting moves from before this click.
            mousemoveCount = 0;

            if (videoPanel.DataContext is VideoAreaViewmodel viewModel)
            {
                viewModel.MouseDownOnVideo();
            }
        }

        #endregion

        #region Drag Drop


        /// <summary>
        /// Mouse down to store which item is being dragged ready for the move over
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void VideoControl_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Stores both the item and its element; DragEnter later looks for the element's
            // adorner layer.
            itemDragged = (sender as System.Windows.FrameworkElement).DataContext as VideoItem;
            draggedElement = sender as FrameworkElement;
            mousemoveCount = 0;
        }
        /// <summary>
        /// Dragging the video around
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void VideoControl_MouseMove(object sender, EventArgs e)
        {
            // Moves without a stored item, such as moves with no preceding mouse down on a video,
            // are ignored.
            if (itemDragged != null)
            {
                mousemoveCount++;
                // Example: after a mouse down, moves 1 to 9 return here and the 10th starts the
                // drag.
                if (mousemoveCount < 10)
                {
                    return;
                }

                lock (locker)
                {
                    if (itemDragged?.SessionKey != null)
                    {
                        // DoDragDrop blocks until the drop or cancel, so the cleanup below runs
                        // once the whole drag is over. The SessionKey string is the drag data that
                        // the drop handlers look up.
                        System.Windows.DragDrop.DoDragDrop(sender as System.Windows.DependencyObject,
                            itemDragged.SessionKey, DragDropEffects.Move);
                        // Restores the dragged item's border and disarms dragging, so the next
                        // move does not start a second drag.
                        itemDragged.DontShowBorder = false;

                        itemDragged = null;
                        if (lastInsertionAdorner != null)
                        {
                            lastInsertionAdorner.Detach();
                            lastInsertionAdorner = null;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Dragging the video over
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void VideoControl_DragOver(object sender, System.Windows.Forms.DragEventArgs e)
        {
            // The dragged key is read as the string placed by DoDragDrop.
            var itemTarget = (sender as System.Windows.FrameworkElement).DataContext as VideoItem;
            var draggeditemKey = e.Data.GetData(typeof(String)) as string;
            //we check if its the same as the original place to save moving calls

            if (itemTarget.SessionKey != draggeditemKey)
            {
                // Move is allowed only over a different item; over the item's own control the
                // effect is left unchanged.
                e.Effect = System.Windows.Forms.DragDropEffects.Move;
            }
        }


        /// <summary>
        /// Dropping the video on the target
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void VideoControl_DragDrop(object sender, System.Windows.Forms.DragEventArgs e)
        {
            // Resolves the dragged item through its SessionKey in the view model's FileList and
            // lets the target item handle the move.
            var itemTarget = (sender as System.Windows.FrameworkElement).DataContext as VideoItem;
            var draggeditemKey = e.Data.GetData(typeof(String)) as string;
            var draggedItem = ((VideoAreaViewmodel)videoPanel.DataContext).FileList.Find(b => b.SessionKey == draggeditemKey);
            //we can move it here now
            itemTarget.Dropped(draggedItem);

        }
        private void VideoControl_DragEnter(object sender, System.Windows.Forms.DragEventArgs e)
        {
            // Only one adorner is shown at a time; entering another target while one exists
            // changes nothing.
            if (lastInsertionAdorner == null)
            {
                var target = (System.Windows.FrameworkElement)sender;
                var itemTarget = (sender as System.Windows.FrameworkElement).DataContext as VideoItem;
                var draggeditemKey = e.Data.GetData(typeof(String)) as string;
                //we check if its the same as the original place to save moving calls
                var draggedItem = ((VideoAreaViewmodel)videoPanel.DataContext).FileList.Find(b => b.SessionKey == draggeditemKey);
                if (draggedItem != null)
                {
                    // Over a different item, both borders are hidden and an insertion adorner in
                    // the dragged item's color marks the target; over its own control the dragged
                    // item's border is restored.
                    if (itemTarget != draggedItem)
                    {
                        //adorn it
                        AdornerLayer aly = AdornerLayer.GetAdornerLayer(target);
                        lastInsertionAdorner = new InsertionAdorner(target, aly, draggedItem.Color, true, 5);
                        AdornerLayer aly2 = AdornerLayer.GetAdornerLayer(draggedElement);
                        draggedItem.DontShowBorder = true;
                        itemTarget.DontShowBorder = true;

                    }
                    else
                    {
                        //make sure its off
                        draggedItem.DontShowBorder = false;
                    }
                }
            }
        }
        /// <summary>
        /// Restores the target's border and removes the adorner, so the next DragEnter can add one
        /// again.
        /// </summary>
        private void VideoControl_DragLeave(object sender, EventArgs e)
        {
            var target = (System.Windows.FrameworkElement)sender;
            var itemTarget = target.DataContext as VideoItem;
            itemTarget.DontShowBorder = false;
            if (lastInsertionAdorner != null)
            {
                lastInsertionAdorner.Detach();
                lastInsertionAdorner = null;
            }
        }
        /// <summary>
        /// The first size change takes the semaphore and starts the debounce loop; changes that
        /// come while it is held only ask the loop to wait longer.
        /// </summary>
        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (resizeBlocker.Wait(0))
            {
                sizeChanging = true;
                ResizingDone();
            }
            else
            {
                continueWaitForResize = true;
            }
        }

        /// <summary>
        /// Fixes the panel to its first laid-out size; later size changes of the panel are applied
        /// only when ResizingDone recomputes it.
        /// </summary>
        private void videoPanel_Loaded(object sender, RoutedEventArgs e)
        {
            videoPanel.Width = videoPanel.ActualWidth;
            videoPanel.Height = videoPanel.ActualHeight;
        }

        #endregion //drag drop
    }
    #endregion
}
