/*
 * Wraps one WPF element placed in a layout Grid, keeping its grid cell, spans, visibility and
 * layout context, and serialising those values with a data contract. On construction it reads the
 * element's Grid attached properties. For contexts other than containers and splitters, when the
 * element's data context is a PluginViewModelBase, it adds a toolbox with maximise/restore and
 * minimise buttons to the same parent Grid cell. Layout code moves an element in two steps: set
 * the Proposed* values, seeded by ResetProposedLayout, then CommitProposedLayout writes them to
 * the element and its toolbox. Culture-change messages clear the cached caption and refresh the
 * button texts until Release unregisters the element.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Melmevo.Core.Win;
using Melmevo.Core;
using Melmevo.VBOXTestSuite.PluginBase.Properties;
using Melmevo.WPF.Utilities;
using Melmevo.Utilities;
using System.Windows.Media.Imaging;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Messaging;
using Melmevo.VBOXTestSuite.PluginBase.Messages;
using MelmevoCommand = Melmevo.Core.Win.MelmevoCommand;

namespace Melmevo.VBOXTestSuite.PluginBase
{
    /// <summary>
    /// Only the DataMember fields are serialised: cell, spans, visibility and both contexts. The
    /// element, caption, toolbox and proposed values are not. DataContractSerializer does not run
    /// the constructor, so a deserialised instance has no element until Apply supplies one.
    /// </summary>
    [DataContract]
    public class LayoutElement : INotifyPropertyChanged
    {
        [DataMember]
        private int gridRow; // Row in layout grid
        /// <summary>
        /// Staging value set by layout code and written to the Grid only by CommitProposedLayout;
        /// the same applies to the other proposed fields.
        /// </summary>
        private int proposedGridRow; // Proposed new value

        [DataMember]
        private int gridColumn; // Column in layout grid
        private int proposedGridColumn; // Proposed new value

        [DataMember]
        private int rowSpan;  // Number of rows to span in layout grid.
        private int proposedRowSpan; // Proposed new value

        [DataMember]
        private int columnSpan; // Number of columns to span in layout grid.
        private int proposedColumnSpan; // Proposed new value

        private FrameworkElement element; // Associated UI element.
        private string caption;
        /// <summary>
        /// Null while the element is not maximised; otherwise holds exactly the elements that
        /// maximising hid, so that restoring shows those again and no others.
        /// </summary>
        private List<LayoutElement> elementsMadeInvisible;

        [DataMember]
        private bool visible;

        [DataMember]
        private LayoutContext context;

        [DataMember]
        private LayoutContext previousContext;

        /// <summary>
        /// Kept so that CommitProposedLayout can move the buttons together with the element.
        /// </summary>
        private LayoutToolBox topRightButtons;
        /// <summary>
        /// The element this one is currently dragged over; its Dragged flag is kept in step by the
        /// ElementDraggedOver setter.
        /// </summary>
        private LayoutElement elementDraggedOver;
        private bool dragged;

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Grid.GetRow and GetColumn return 0 and the span getters return 1 when the element has no
        /// explicit values, so an unplaced element is recorded as cell (0,0) spanning one cell.
        /// Hidden state is applied on the element's first Loaded event rather than here.
        /// </summary>
        public LayoutElement(FrameworkElement element, LayoutContext context, LayoutContext previousContext, bool visible, bool firstCreation)
        {
            this.visible = visible;
            this.element = element;
            this.element.Loaded += element_Loaded;
            this.element.MouseLeave += element_MouseLeave;
            this.context = context;
            this.previousContext = previousContext;

            // Get the rows and columns that the element spans.
            gridRow = Grid.GetRow(element);
            gridColumn = Grid.GetColumn(element);
            rowSpan = Grid.GetRowSpan(element);
            columnSpan = Grid.GetColumnSpan(element);

            Initialise(firstCreation);
        }

        private void Initialise(bool firstCreation)
        {
            // Registration comes before the early return, so containers and splitters also get
            // culture updates. The messenger holds the recipient weakly, and Release unregisters
            // it.
            WeakReferenceMessenger.Default.Register<UICultureChangedMessage>(this, CultureManager_UICultureChanged);

            // Containers and splitters get no buttons.
            if (context == LayoutContext.Container || context == LayoutContext.HorizontalSplitter || context == LayoutContext.VerticalSplitter)
            {
                return;
            }

            // On first creation, a video Border's child is pushed down by 20 to leave room for the
            // 20-high buttons; for example, a top margin of 5 becomes 25. Other margin sides are
            // kept.
            if (context == LayoutContext.Video && firstCreation && element is Border)
            {
                if (((Border)element).Child is FrameworkElement childElement)
                {
                    childElement.Margin = new Thickness(childElement.Margin.Left, childElement.Margin.Top + 20, childElement.Margin.Right, childElement.Margin.Bottom);
                }
            }

            // Only show the maximise/restore control if the element has an associated Plugin View model.
            if (element.DataContext is PluginViewModelBase)
            {
                topRightButtons = new LayoutToolBox()
                {
                    Orientation = Orientation.Horizontal,
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Right,
                    VerticalAlignment = System.Windows.VerticalAlignment.Top,
                    Margin = new Thickness(0, 2, 2, 0),
                };
                // One-way binding to the element's Visibility, so collapsing the element also
                // hides its buttons.
                topRightButtons.SetBinding(UIElement.VisibilityProperty, new Binding("Visibility") { Source = element, Mode = BindingMode.OneWay });

                // Create a maximise/restore button.
                Button maximiseButton = new Button
                {
                    Width = 20,
                    Height = 20,
                    Margin = new Thickness(0, 0, 4, 0),
                    Focusable = false,
                };

                var maximiseBitMapImage = new BitmapImage();
                maximiseBitMapImage.BeginInit();
                // Relative pack URI naming the image resource inside the PluginBase assembly.
                maximiseBitMapImage.UriSource = new Uri("/Melmevo.VBOXTestSuite.PluginBase;component/Images/Resize10.png", UriKind.Relative);
                maximiseBitMapImage.EndInit();

                // ToolBar.ButtonStyleKey is a system resource key, so the lookup resolves to the
                // theme's flat toolbar button style.
                maximiseButton.Style = (Style)element.FindResource(ToolBar.ButtonStyleKey);
                maximiseButton.Content = new Image()
                {
                    Source = maximiseBitMapImage,
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                    VerticalAlignment = System.Windows.VerticalAlignment.Center,
                    Height = 10,
                    Width = 10,
                };

                // The tooltip starts as the maximise text; MaximiseOrRestore rebinds it to
                // RestoreText while maximised and back again on restore.
                maximiseButton.SetBinding(FrameworkElement.ToolTipProperty, new Binding("MaximiseText") { Source = this });

                // No CommandParameter is set on the button, so MaximiseOrRestore normally finds
                // the view model through the element's DataContext.
                maximiseButton.Command = new MelmevoCommand(MaximiseOrRestore, CanMaximiseOrRestore);

                topRightButtons.Children.Add(maximiseButton);

                Button minimiseButton = new Button
                {
                    Width = 20,
                    Height = 20,
                    Margin = new Thickness(0, 0, 0, 0),
                    Focusable = false,
                };

                var minimiseBitMapImage = new BitmapImage();
                minimiseBitMapImage.BeginInit();
                minimiseBitMapImage.UriSource = new Uri("/Melmevo.VBOXTestSuite.PluginBase;component/Images/Cross10.png", UriKind.Relative);
                minimiseBitMapImage.EndInit();

                minimiseButton.Content = new Image()
                {
                    Source = minimiseBitMapImage,
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                    VerticalAlignment = System.Windows.VerticalAlignment.Center,
                    Height = 10,
                    Width = 10,
                };

                // For graphs, the minimise button's visibility follows HasMultipleGraph, negated
                // and then converted to a Visibility, with Hidden passed as the converter
                // parameter.
                if (context == LayoutContext.Graph)
                {
                    ValueConverterGroup visibilityConverterGroup = new ValueConverterGroup();
                    visibilityConverterGroup.Converters.Add(new NegatingConverter());
                    visibilityConverterGroup.Converters.Add(new BoolToVisibilityConverter());

                    minimiseButton.SetBinding(UIElement.VisibilityProperty, new Binding("HasMultipleGraph") { Source = element.DataContext, Converter = visibilityConverterGroup, ConverterParameter = Visibility.Hidden });
                }

                minimiseButton.SetBinding(FrameworkElement.ToolTipProperty, new Binding("MinimiseText") { Source = this });
                minimiseButton.Style = (Style)element.FindResource(ToolBar.ButtonStyleKey);
                // The minimise command hides this element through Visible, which also collapses
                // the toolbox through its Visibility binding.
                minimiseButton.Command = new MelmevoCommand(Minimize, CanMinimize);

                topRightButtons.Children.Add(minimiseButton);

                // The toolbox takes the element's cell and spans so that its right/top alignment
                // overlays the element's top-right corner. The next line requires the element's
                // Parent to be a Grid; the cast fails otherwise.
                Grid.SetRow(topRightButtons, gridRow);
                Grid.SetRowSpan(topRightButtons, rowSpan);
                Grid.SetColumn(topRightButtons, gridColumn);
                Grid.SetColumnSpan(topRightButtons, columnSpan);
                ((Grid)element.Parent).Children.Add(topRightButtons);
            }
        }

        private void CultureManager_UICultureChanged(object o, UICultureChangedMessage message)
        {
            // Clearing the cache makes the next Caption read fetch the text in the new culture.
            caption = null;
            PropertyChanged.Raise(this, "Caption");
            PropertyChanged.Raise(this, "MaximiseText");
            PropertyChanged.Raise(this, "MinimiseText");
            PropertyChanged.Raise(this, "RestoreText");
        }

        private bool CanMinimize(object parameter) => true;

        /// <summary>
        /// Minimising is only a visibility change; the element keeps its cell and can be shown
        /// again by setting Visible.
        /// </summary>
        private void Minimize(object parameter) => Visible = false;

        private bool CanMaximiseOrRestore(object parameter) => true;

        /// <summary>
        /// Toggles between maximised and normal. A non-null elementsMadeInvisible means the element
        /// is maximised. The view model comes from a LayoutContainer parameter's OwnerViewModel,
        /// else from the element's DataContext. With neither, the call does nothing.
        /// </summary>
        internal void MaximiseOrRestore(object parameter)
        {
            var vm = parameter as LayoutContainer;

            var viewModel = vm?.OwnerViewModel ?? (element?.DataContext as PluginViewModelBase);
            if (viewModel is null) return;

            // Restore: each element hidden earlier is made visible again, then the list is cleared
            // so the next call maximises.
            if (elementsMadeInvisible != null)
            {
                // Restore the other elements.
                foreach (LayoutElement le in elementsMadeInvisible)
                {
                    le.Visible = true;
                }

                elementsMadeInvisible = null;

                // Children[0] is the maximise button because it was added to the toolbox first.
                if (topRightButtons != null && topRightButtons.Children.Count > 0)
                {
                    ((Button)topRightButtons.Children[0]).SetBinding(FrameworkElement.ToolTipProperty, new Binding("MaximiseText") { Source = this });
                }
            }
            else
            {
                // Hide the other element.
                viewModel.Layout.HideAllElementsExcept(this, out elementsMadeInvisible);

                // The layout fills elementsMadeInvisible with the elements it hid; from here on
                // the maximise button shows the restore text.
                if (topRightButtons != null && topRightButtons.Children.Count > 0)
                {
                    ((Button)topRightButtons.Children[0]).SetBinding(FrameworkElement.ToolTipProperty, new Binding("RestoreText") { Source = this });
                }
            }
        }

        private void element_Loaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribing makes this run only on the first load. An element stored as hidden is
            // collapsed once WPF has loaded it, and later loads leave its visibility alone.
            element.Loaded -= new RoutedEventHandler(element_Loaded);
            if (!visible)
            {
                element.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Leaving the element closes the toolbar that belongs to its context: the graph toolbar
        /// for graphs, the map zoom toolbar for maps.
        /// </summary>
        private void element_MouseLeave(object sender, MouseEventArgs e)
        {
            var vm = element?.DataContext as PluginViewModelBase;

            //When the mouse leaves a UIElement we close the toolbars related to the associated context
            if (vm != null)
            {
                if (context == LayoutContext.Graph)
                {
                    vm.MakeGraphToolBarInvisible();
                }
                else if (context == LayoutContext.Map)
                {
                    if (vm.MapVM != null)
                    {
                        // The zoom toolbar action is a delegate that may be unset, so it is
                        // invoked only when present.
                        vm.MapVM.MakeZoomToolBarInvisible?.Invoke();
                    }
                }
            }
        }

        /// <summary>
        /// Gets the layout context for the UI element.
        /// </summary>
        public LayoutContext Context
        {
            get
            {
                return context;
            }
        }

        public LayoutContext PreviousContext
        {
            get
            {
                return previousContext;
            }
        }

        /// <summary>
        /// Gets the UI element.
        /// </summary>
        public FrameworkElement Element
        {
            get
            {
                return element;
            }
        }

        /// <summary>
        /// Gets the caption for a UI Element.
        /// </summary>
        public string Caption
        {
            get
            {
                // An empty or null cached caption is recomputed on each read. A custom caption
                // from LayoutManager takes priority over the context's localised name. Splitters
                // and a released element keep the cached value, which is null after a culture
                // change.
                if (string.IsNullOrEmpty(caption))
                {
                    if ((context != LayoutContext.HorizontalSplitter) && (context != LayoutContext.VerticalSplitter) && (element != null))
                    {
                        caption = LayoutManager.GetCustomLayoutCaption(element);
                        if (caption == null)
                        {
                            caption = context.LocalisedString();
                        }
                    }
                }

                return caption;
            }
        }

        /// <summary>
        /// Gets the row in the grid that the control is in.
        /// </summary>
        public int GridRow
        {
            get
            {
                return gridRow;
            }
        }

        /// <summary>
        /// Gets the localised string for the Maximise text.
        /// </summary>
        public string MaximiseText => Resources.Maximize;

        /// <summary>
        /// Gets the localised string for the Minimise text.
        /// </summary>
        public string MinimiseText => Resources.Minimize;

        /// <summary>
        /// Gets the localised string for the Restore text.
        /// </summary>
        public string RestoreText => Resources.Restore;

        /// <summary>
        /// Gets the column in the grid that the control is in.
        /// </summary>
        public int GridColumn
        {
            get
            {
                return gridColumn;
            }
        }

        /// <summary>
        /// Gets the number of columns that the element spans.
        /// </summary>
        public int ColumnSpan
        {
            get
            {
                return columnSpan;
            }
        }

        /// <summary>
        /// Gets the number of rows the element spans.
        /// </summary>
        public int RowSpan
        {
            get
            {
                return rowSpan;
            }
        }

        public LayoutElement ElementDraggedOver
        {
            get
            {
                return elementDraggedOver;
            }

            set
            {
                // Moving the drag target clears Dragged on the previous target and sets it on the
                // new one. For example, going from A to B leaves A false and B true. Assigning
                // null only clears the old target.
                if (elementDraggedOver != value)
                {
                    if (elementDraggedOver != null)
                    {
                        elementDraggedOver.Dragged = false;
                    }

                    elementDraggedOver = value;

                    if (elementDraggedOver != null)
                    {
                        elementDraggedOver.Dragged = true;
                    }

                    PropertyChanged.Raise(this, "ElementDraggedOver");
                }
            }
        }

        public bool Dragged
        {
            get
            {
                return dragged;
            }

            set
            {
                // Notifies only on a real change, so repeated assignments of the same value raise
                // nothing.
                if (dragged != value)
                {
                    dragged = value;
                    PropertyChanged.Raise(this, "Dragged");
                }
            }
        }

        /// <summary>
        /// The proposed properties raise no change notifications; nothing in the UI reflects them
        /// until CommitProposedLayout runs.
        /// </summary>
        internal int ProposedGridRow
        {
            get
            {
                return proposedGridRow;
            }

            set
            {
                proposedGridRow = value;
            }
        }

        internal int ProposedGridColumn
        {
            get
            {
                return proposedGridColumn;
            }

            set
            {
                proposedGridColumn = value;
            }
        }

        internal int ProposedRowSpan
        {
            get
            {
                return proposedRowSpan;
            }

            set
            {
                proposedRowSpan = value;
            }
        }

        internal int ProposedColumnSpan
        {
            get
            {
                return proposedColumnSpan;
            }

            set
            {
                proposedColumnSpan = value;
            }
        }

        /// <summary>
        /// Writes the proposed cell and spans to the element and, if present, its toolbox. The
        /// serialised gridRow, gridColumn and span fields are not changed here, so GridRow and the
        /// other getters still return the values read at construction or deserialisation.
        /// </summary>
        internal void CommitProposedLayout()
        {
            Grid.SetRow(element, proposedGridRow);
            Grid.SetRowSpan(element, proposedRowSpan);
            Grid.SetColumn(element, proposedGridColumn);
            Grid.SetColumnSpan(element, proposedColumnSpan);

            if (topRightButtons != null)
            {
                Grid.SetRow(topRightButtons, proposedGridRow);
                Grid.SetRowSpan(topRightButtons, proposedRowSpan);
                Grid.SetColumn(topRightButtons, proposedGridColumn);
                Grid.SetColumnSpan(topRightButtons, proposedColumnSpan);
            }
        }

        /// <summary>
        /// Seeds every proposed value from the stored layout, so committing without further changes
        /// places the element back at its recorded cell and spans.
        /// </summary>
        internal void ResetProposedLayout()
        {
            proposedGridRow = gridRow;
            proposedGridColumn = gridColumn;
            proposedRowSpan = rowSpan;
            proposedColumnSpan = columnSpan;
        }

        /// <summary>
        /// Attaches a replacement element, for example after deserialisation, when no constructor
        /// has run. Visibility is set directly from the stored flag instead of waiting for Loaded.
        /// Initialise(true) registers for culture messages again, reapplies the video margin and
        /// builds a new toolbox. That toolbox uses the stored cell and spans, not the new element's
        /// attached values. The result is always true.
        /// </summary>
        internal bool Apply(FrameworkElement element)
        {
            this.element = element;
            this.element.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
            this.element.MouseLeave += element_MouseLeave;
            Initialise(true);
            return true;
        }

        public bool Visible
        {
            get
            {
                return visible;
            }

            set
            {
                // Visible is raised even when no element is attached, so bindings still see the
                // change. The element's Visibility is updated only when an element is present.
                if (visible != value)
                {
                    visible = value;
                    PropertyChanged.Raise(this, "Visible");
                    if (element is null) return;

                    if (visible)
                    {
                        element.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        element.Visibility = Visibility.Collapsed;

                        if (context == LayoutContext.Video)
                        {
                            // Hiding a video element by this setter records on the video view
                            // model that its invisibility was set manually, but only when the view
                            // model reports a video and has a VideoVM.
                            if (element.DataContext is PluginViewModelBase vm && vm.HasVideo && vm.VideoVM != null)
                            {
                                vm.VideoVM.InVisibilitySetManually = true;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Stops culture updates, clears the element's DataContext and drops the element and
        /// toolbox references. After this, Visible only updates the flag and Caption returns the
        /// cached value. Derived classes can extend the cleanup by overriding.
        /// </summary>
        public virtual void Release()
        {
            WeakReferenceMessenger.Default.Unregister<UICultureChangedMessage>(this);

            if (element != null)
            {
                element.DataContext = null;
            }

            element = null;

            topRightButtons = null;
        }
    }
}
