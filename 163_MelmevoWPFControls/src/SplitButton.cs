using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.ComponentModel;
using System.Linq;
using System.Windows.Shapes;
using Microsoft.Windows.Themes;
using System.Collections;
using System.Windows.Markup;

namespace Melmevo.WPF.Controls
{
    /// <summary>
    /// Only DropDownBox and DropDownMenu are looked up by this class. A template without them gives
    /// a button whose Click always goes to the base and whose menu never opens.
    /// </summary>
    [TemplatePart(Name = "ContentPresenter", Type = typeof(ContentPresenter))]
    [TemplatePart(Name = "Splitter", Type = typeof(Rectangle))]
    [TemplatePart(Name = "DropDownBox", Type = typeof(Grid))]
    [TemplatePart(Name = "DropDownArrow", Type = typeof(System.Windows.Shapes.Path))]
    [TemplatePart(Name = "DropDownMenu", Type = typeof(System.Windows.Controls.ContextMenu))]
    [TemplatePart(Name = "ButtonChrome", Type = typeof(ButtonChrome))]
    public class SplitButton : Button
    {
        #region Dependency properties declarations ----------------------------------------

        /// <summary>
        /// Identifies the <see cref="DropDownMenuItemsSource"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty DropDownMenuItemsSourceProperty = DependencyProperty.Register(
            "DropDownMenuItemsSource",
            typeof(IEnumerable),
            typeof(SplitButton),
            new FrameworkPropertyMetadata());

        /// <summary>
        /// Identifies the <see cref="DropDownMenuItemTemplate"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty DropDownMenuItemTemplateProperty = DependencyProperty.Register(
            "DropDownMenuItemTemplate",
            typeof(DataTemplate),
            typeof(SplitButton),
            new FrameworkPropertyMetadata());

        /// <summary>
        /// Identifies the <see cref="DropDownMenuItemTemplateSelector"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty DropDownMenuItemTemplateSelectorProperty = DependencyProperty.Register(
            "DropDownMenuItemTemplateSelector",
            typeof(DataTemplateSelector),
            typeof(SplitButton),
            new FrameworkPropertyMetadata());

        #endregion Dependency properties declarations -------------------------------------

        #region Private fields ------------------------------------------------------------

        private UIElement dropDownBox;
        private ContextMenu dropDownMenu;

        private Point dropDownMenuInitialOffset;

        #endregion Private fields ---------------------------------------------------------

        #region Construction --------------------------------------------------------------

        /// <summary>
        /// Initializes an instance of the <see cref="SplitButton"/> class.
        /// </summary>
        public SplitButton()
        {
            // We need to set the default style to our control type. We use the special convention that
            // each class has a <ClassName>Styles.xaml file which contains all the styling for the corresponding
            // class. We use the fully qualified name of the class on our class to load the corresponding styles.
            Type type = GetType();
            // GetType() returns the runtime type, so a subclass loads its own file, e.g.
            // "Melmevo.WPF.Controls;component/SplitButton/SplitButtonStyles.xaml". The namespace
            // stands in the assembly position of the pack path, so the assembly must carry the
            // same name as the namespace.
            Uri uri = new Uri(type.Namespace + ";component/" + type.Name + "/" + type.Name + "Styles.xaml", UriKind.Relative);
            ResourceDictionary resourceDictionary = Application.LoadComponent(uri) as ResourceDictionary;

            Resources.MergedDictionaries.Add(resourceDictionary);
        }

        #endregion Construction -----------------------------------------------------------

        #region Public / protected properties ---------------------------------------------

        /// <summary>
        /// The collection displayed in the drop down menu.
        /// </summary>
        [Category("Common")]
        [Description("List of drop down menu items")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public IEnumerable DropDownMenuItemsSource
        {
            get
            {
                return (IEnumerable)GetValue(DropDownMenuItemsSourceProperty);
            }
            set
            {
                SetValue(DropDownMenuItemsSourceProperty, value);
            }
        }

        [Category("Common")]
        [Description("DropDownMenuItemTemplate")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public DataTemplate DropDownMenuItemTemplate
        {
            get
            {
                return (DataTemplate)GetValue(DropDownMenuItemTemplateProperty);
            }
            set
            {
                SetValue(DropDownMenuItemTemplateProperty, value);
            }
        }

        /// <summary>
        /// Data template selector for items displayed in the drop down menu.
        /// </summary>
        [Category("Common")]
        [Description("Data template selector for items displayed in the drop down menu")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public DataTemplateSelector DropDownMenuItemTemplateSelector
        {
            get
            {
                return (DataTemplateSelector)GetValue(DropDownMenuItemTemplateSelectorProperty);
            }
            set
            {
                SetValue(DropDownMenuItemTemplateSelectorProperty, value);
            }
        }

        #endregion Public / protected properties ------------------------------------------

        #region Overrides -----------------------------------------------------------------

        /// <summary>
        /// Called when the template is applied.
        /// </summary>
        public override void OnApplyTemplate()
        {
            // Unhook the previous menu before the template is re-applied, so a replaced template's
            // menu stops driving this button's offsets and focus.
            if (dropDownMenu != null)
            {
                dropDownMenu.Opened -= OnDropDownMenuOpened;
                dropDownMenu.Closed -= OnDropDownMenuClosed;
            }

            base.OnApplyTemplate();
            dropDownBox = GetTemplateChild("DropDownBox") as UIElement;

            dropDownMenu = GetTemplateChild("DropDownMenu") as ContextMenu;

            if (dropDownMenu != null)
            {
                // WPF doesn't copy NameScope to PopUp children for us, so we copy it hard time
                NameScope.SetNameScope(dropDownMenu, NameScope.GetNameScope(this));

                dropDownMenu.Opened += OnDropDownMenuOpened;
                dropDownMenu.Closed += OnDropDownMenuClosed;
            }
        }

        /// <summary>
        /// Handles the Click event.
        /// </summary>
        protected override void OnClick()
        {
            // A click that lands over the drop-down box opens the menu instead of raising Click or
            // running Command.
            if ((dropDownBox != null) && dropDownBox.IsMouseOver)
            {
                ShowDropDownMenu();
            }
            else
            {
                base.OnClick();
            }
        }

        /// <summary>
        /// Supports keyboard navigation.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Up and Down never reach base.OnKeyDown. Every other key is handled as a normal
            // button would.
            if ((e.Key == Key.Up) || (e.Key == Key.Down))
            {
                // We dispatch the call for execution, as we need the SplitButton to propagate the event first.
                Dispatcher.BeginInvoke(
                    new Action(() => ShowDropDownMenu()));
            }
            else
            {
                base.OnKeyDown(e);
            }
        }

        #endregion Overrides --------------------------------------------------------------

        #region Private / internal methods ------------------------------------------------

        protected void ShowDropDownMenu()
        {
            // The menu opens only for a non-null, non-empty source. Any() enumerates up to the
            // first item.
            if (DropDownMenuItemsSource != null && DropDownMenuItemsSource.Cast<object>().Any() && dropDownMenu != null)
            {
                // Reset the offsets before opening, so the Opened handler measures from the
                // unshifted placement.
                dropDownMenu.HorizontalOffset = 0.0;
                dropDownMenu.VerticalOffset = 0.0;

                dropDownMenu.IsOpen = true;
            }
        }

        private void OnDropDownMenuOpened(object sender, RoutedEventArgs e)
        {
            // Records where the button's bottom-left corner lies in the menu's coordinates. For a
            // button of height 24, the point is taken from (0, 24) on the button.
            dropDownMenuInitialOffset = TranslatePoint(
                new Point(0.0, ActualHeight),
                dropDownMenu);

            UpdateDropDownMenuOffsets();
            // While the menu is open, the offsets are recomputed after every layout pass of the
            // button. OnDropDownMenuClosed detaches this handler again.
            LayoutUpdated += OnLayoutUpdated;
        }

        private void OnDropDownMenuClosed(object sender, RoutedEventArgs e)
        {
            LayoutUpdated -= OnLayoutUpdated;
            // Keyboard focus returns to the button once the menu closes.
            Focus();
        }

        private void OnLayoutUpdated(object sender, EventArgs e)
        {
            UpdateDropDownMenuOffsets();
        }

        /// <summary>
        /// Expects dropDownMenu to be non-null. It is only reached from handlers hooked on that
        /// menu.
        /// </summary>
        private void UpdateDropDownMenuOffsets()
        {
            // With the current offset at the origin, the delta equals the initial offset. An
            // initial point of (0, 24) gives HorizontalOffset 0 and VerticalOffset 24.
            Point dropDownMenuCurrentOffset = default(Point);

            Point currentToInitialOffsetDelta = new Point(
                dropDownMenuInitialOffset.X - dropDownMenuCurrentOffset.X,
                dropDownMenuInitialOffset.Y - dropDownMenuCurrentOffset.Y);

            dropDownMenu.HorizontalOffset = currentToInitialOffsetDelta.X;
            dropDownMenu.VerticalOffset = currentToInitialOffsetDelta.Y;

            if (this.FlowDirection == FlowDirection.RightToLeft)
            {
                // If we have right-to-left layout, we must negate horizontal offset,
                // due to bug in Popup control.
                dropDownMenu.HorizontalOffset *= -1.0;
            }
        }

        #endregion Private / internal methods ---------------------------------------------
    }
}
