/*
 * Extends the GMap.NET WPF map so its context menu opens only after a right-button release that
 * did not end a map drag. A mouse-up sets IsContextMenuOpen from the released button and the drag
 * flag. The opening handler cancels the menu while that flag is false. Closing the menu clears the
 * flag through a 100 ms one-shot timer.
 */
using GMap.NET;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Melmevo.MapsLibrary.Win.Views.Controls;

/// <summary>
/// Interaction logic for GMapControl.xaml
/// </summary>
public partial class GMapControl : GMap.NET.WindowsPresentation.GMapControl
{
    private readonly System.Timers.Timer _contextMenuClosedDelayTimer;
    private bool _isDraggingMap;

    public GMapControl()
    {
        // With AutoReset false the timer fires once per Start, 100 ms after the menu begins
        // closing, and then resets the flag.
        this._contextMenuClosedDelayTimer = new System.Timers.Timer(100)
                                            {
                                                AutoReset = false
                                            };
        this._contextMenuClosedDelayTimer.Elapsed += (_, _) =>
        {
            this.IsContextMenuOpen = false;
        };
        this.InitializeComponent();
    }

    public bool IsContextMenuOpen { get; private set; }

    private void GMapControl_ContextMenuOpening(object sender, ContextMenuEventArgs e)
    {
        if (!this.IsContextMenuOpen)
        {
            // Handled cancels the opening, so right-clicks that ended a drag and releases of other
            // buttons show no menu.
            e.Handled = true;
        }
    }

    private void GMapControl_MouseUp(object sender, MouseButtonEventArgs e)
    {
        // Only a right-button release without a map drag allows the context menu
        if (e.ChangedButton == MouseButton.Right && !this._isDraggingMap)
        {
            this.IsContextMenuOpen = true;
        }
        else
        {
            this.IsContextMenuOpen = false;
        }

        // Cleared on every release so the next drag has to set it again.
        this._isDraggingMap = false;
    }

    private void GMapControl_OnMapDrag()
    {
        this._isDraggingMap = true;
    }

    private void GMapControl_ContextMenuClosing(object sender, ContextMenuEventArgs e)
    {
        this._contextMenuClosedDelayTimer.Start();
    }
}
