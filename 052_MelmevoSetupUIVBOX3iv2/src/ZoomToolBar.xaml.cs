using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Melmevo.SetupUI.VBOX3iv2 {
    /// <summary>
    /// Interaction logic for ZoomToolBar.xaml
    /// </summary>
    public partial class ZoomToolBar : UserControl, System.ComponentModel.INotifyPropertyChanged {
        /// <summary>
        /// Creates an instance of <see cref="ZoomToolBar"/>
        /// </summary>
        public ZoomToolBar() {
            this.InitializeComponent();
        }

        /// <summary>
        /// Flag to check whether the zoom tool bar is visible at point.
        /// </summary>
        private bool isZoomToolbarVisible = false;

        /// <summary>
        /// Gets a value indicating whether the zoom toolbar is visible.
        /// </summary>
        public bool IsZoomToolbarVisible {
            get => this.isZoomToolbarVisible;

            private set {
                this.isZoomToolbarVisible = value;
                // XAML binds to this plain CLR property, so without this notification the toolbar
                // would never show or hide.
                this.RaisePropertyChanged("IsZoomToolbarVisible");
            }
        }

        /// <summary>
        /// Identifies the ZoomInCommand dependency property.
        /// </summary>
        public static readonly DependencyProperty ZoomInCommandProperty =
            DependencyProperty.Register("ZoomInCommand", typeof(ICommand), typeof(ZoomToolBar));

        /// <summary>
        /// Identifies the ZoomOutCommand dependency property.
        /// </summary>
        public static readonly DependencyProperty ZoomOutCommandProperty =
            DependencyProperty.Register("ZoomOutCommand", typeof(ICommand), typeof(ZoomToolBar));

        /// <summary>
        /// Identifies the ZoomDefaultCommand dependency property.
        /// </summary>
        public static readonly DependencyProperty ZoomDefaultCommandProperty =
            DependencyProperty.Register("ZoomDefaultCommand", typeof(ICommand), typeof(ZoomToolBar));

        /// <summary>
        /// Identifies the SetPointToCentreZoomOn dependency property.
        /// </summary>
        public static readonly DependencyProperty SetPointToCentreZoomOnProperty =
            DependencyProperty.Register("SetPointToCentreZoomOn", typeof(Action<Point?>), typeof(ZoomToolBar), new PropertyMetadata(null));

        /// <summary>
        /// Backing field for ToolbarLocation
        /// </summary>
        private Thickness toolbarLocation = new Thickness(0);

        /// <summary>
        /// Gets to the location of the toolbar so the binding from Xaml can update.
        /// </summary>
        public Thickness ToolbarLocation {
            get => this.toolbarLocation;

            private set {
                this.toolbarLocation = value;
                // The toolbar's Margin binds here. Without this notification the toolbar would
                // stay at its old position.
                this.RaisePropertyChanged("ToolbarLocation");
            }
        }

        /// <summary>
        /// Gets or sets the dependency property for <see cref="SetPointToCentreZoomOnProperty"/>.
        /// </summary>
        public Action<Point?> SetPointToCentreZoomOn {
            get => (Action<Point?>)this.GetValue(SetPointToCentreZoomOnProperty);

            // Receives the release point when the toolbar opens, and null whenever it hides.
            set => this.SetValue(SetPointToCentreZoomOnProperty, value);
        }

        /// <summary>
        /// Identifies the MainCanvas dependency property.
        /// </summary>
        public static readonly DependencyProperty MainCanvasProperty =
            DependencyProperty.Register("MainCanvas", typeof(Canvas), typeof(ZoomToolBar), new PropertyMetadata(null, MainCanvasPropertyChanged));

        /// <summary>
        /// Gets or sets the dependency property for <see cref="MainCanvasProperty"/>.
        /// </summary>
        public Canvas MainCanvas {
            get => (Canvas)this.GetValue(MainCanvasProperty);

            set => this.SetValue(MainCanvasProperty, value);
        }

        /// <summary>
        /// Gets or sets the ZoomInCommand dependency property.
        /// </summary>
        public ICommand ZoomInCommand {
            get => (ICommand)this.GetValue(ZoomInCommandProperty);

            set => this.SetValue(ZoomInCommandProperty, value);
        }

        /// <summary>
        /// Gets or sets the ZoomOutCommand dependency property.
        /// </summary>
        public ICommand ZoomOutCommand {
            get => (ICommand)this.GetValue(ZoomOutCommandProperty);

            set => this.SetValue(ZoomOutCommandProperty, value);
        }

        /// <summary>
        /// Gets or sets the ZoomDefaultCommand dependency property.
        /// </summary>
        public ICommand ZoomDefaultCommand {
            get => (ICommand)this.GetValue(ZoomDefaultCommandProperty);

            set => this.SetValue(ZoomDefaultCommandProperty, value);
        }

        /// <summary>
        /// Called when the dependency property for <see cref="MainCanvasProperty"/> changes.
        /// </summary>
        /// <param name="obj">The <see cref="DependencyObject"/> that is changing.</param>
        /// <param name="e">The changed event args.</param>
        private static void MainCanvasPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e) {
            // Handlers move from the old canvas to the new one, so only the current canvas can
            // move or hide the toolbar.
            if (obj is ZoomToolBar ztb) {
                //Clean up old handler if any
                if (e.OldValue is Canvas oldCanvas) {
                    oldCanvas.MouseDown -= ztb.MainCanvas_OnMouseDown;
                    oldCanvas.MouseLeftButtonUp -= ztb.MainCanvas_OnMouseLeftButtonUp;
                    oldCanvas.MouseLeave -= ztb.MainCanvasOnMouseLeave;
                }

                //Hook up new handler
                if (e.NewValue is Canvas newCanvas) {
                    newCanvas.MouseDown += ztb.MainCanvas_OnMouseDown;
                    newCanvas.MouseLeftButtonUp += ztb.MainCanvas_OnMouseLeftButtonUp;
                    newCanvas.MouseLeave += ztb.MainCanvasOnMouseLeave;
                }
            }
        }

        /// <summary>
        /// Event raised when the mouse leaves the <see cref="MainCanvas"/> control.
        /// </summary>
        /// <param name="sender">The main canvas.</param>
        /// <param name="e">The mouse event args.</param>
        private void MainCanvasOnMouseLeave(object sender, MouseEventArgs e) {
            //If the user isn't hovering over the zoom toolbar then make it not visible
            if (!this.IsMouseOver) {
                this.IsZoomToolbarVisible = false;
                // Null clears the zoom centre that was set on the last release.
                this.SetPointToCentreZoomOn?.Invoke(null);
            }
        }

        /// <summary>
        /// Event raised when the user clicks the mouse button down on the <see cref="MainCanvas"/> control.
        /// </summary>
        /// <param name="sender">The main canvas.</param>
        /// <param name="e">The event args.</param>
        private void MainCanvas_OnMouseDown(object sender, MouseButtonEventArgs e) {
            // Any press hides the toolbar and clears the centre. The matching left release reopens
            // it at the new point.
            this.IsZoomToolbarVisible = false;
            this.SetPointToCentreZoomOn?.Invoke(null);
        }

        /// <summary>
        /// Event raised when the user releases the mouse button up on the <see cref="MainCanvas"/> control.
        /// </summary>
        /// <param name="sender">The main canvas.</param>
        /// <param name="e">The mouse button event args.</param>
        private void MainCanvas_OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            // The position is in canvas coordinates and is used directly as a Margin, so the
            // toolbar's top-left must line up with the canvas's top-left.
            var mousePosition = Mouse.GetPosition(this.MainCanvas);

            // 108 is the width of three 36-wide buttons, and 36 is their height, as set in
            // ZoomToolBar.xaml. Change these together with the button sizes.
            const int ZoomTBWidth = 108;
            const int ZoomTBHeight = 36;

            // The caller gets the zoom centre before the toolbar is positioned or shown.
            this.SetPointToCentreZoomOn?.Invoke(mousePosition);
            double left = 0;
            double top = 0;
            // The toolbar flips to the left when it would overrun the right edge. Example: on a
            // 500-wide canvas, a click at X=420 gives 420+108+10=538>500, so left=420-118=302 and
            // the toolbar ends 10 left of the cursor. A click at X=100 gives left=110. The
            // vertical check works the same way.
            if (mousePosition.X + ZoomTBWidth + 10 > this.MainCanvas.ActualWidth) {
                left = mousePosition.X - ZoomTBWidth - 10;
            }
            else {
                left = mousePosition.X + 10;
            }

            if (mousePosition.Y + ZoomTBHeight + 10 > this.MainCanvas.ActualHeight) {
                top = mousePosition.Y - ZoomTBHeight - 10;
            }
            else {
                top = mousePosition.Y + 10;
            }

            this.ToolbarLocation = new Thickness(left, top, 0, 0);

            // Visibility is set after the location, so the toolbar appears at the new point.
            this.IsZoomToolbarVisible = true;
        }

        /// <summary>
        /// Called when the property has changed. 
        /// </summary>
        /// <param name="propertyName">The property name</param>
        private void RaisePropertyChanged(string propertyName) {
            this.PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// The PropertyChanged event handler.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
    }
}
