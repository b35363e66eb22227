/*
 * Implements a hover tool tip that opens after the pointer rests on a target element, stays open
 * while the pointer is over it, and stays open after being clicked until something else hides it.
 * Setting the PopupContent attached property on an element creates one ClickableToolTip for it and
 * records it on the element through the internal Popup attached property; clearing it detaches and
 * hides that instance. Mouse events on the target drive three static DispatcherTimers shared by
 * every instance: a delay timer that shows the tool tip, and close and duration timers that hide
 * it. Show hides the instance recorded in the static lastShownPopup before recording itself, so
 * tool tips opened through it replace one another. Setting IsOpen to true the first time wraps the
 * control in a Popup, and later hides only collapse the control; window moves, resizes,
 * deactivation, clicks elsewhere and ClosePopupCommand also hide it.
 */
using Melmevo.WPF.Utilities;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace Melmevo.WPF.Controls
{
    /// <summary>
    /// A clickable tool tip that stays open while hovered and can be pinned by clicking it.
    /// </summary>
    [TemplatePart(Name = "ShadowChrome", Type = typeof(Microsoft.Windows.Themes.SystemDropShadowChrome))]
    public class ClickableToolTip : ContentControl
    {
        /// <summary>
        /// Length in milliseconds of both the fade-in and the fade-out storyboards.
        /// </summary>
        private const int animationDurationMilliseconds = 150;
        /// <summary>
        /// Popup that hosts this control. HookupParentPopup creates it the first time IsOpen
        /// becomes true, and it is kept afterwards; it is null until then.
        /// </summary>
        private Popup parentPopup;
        /// <summary>
        /// Window whose Deactivated, LocationChanged and SizeChanged events are subscribed.
        /// SubscribeWindowEvents sets it and UnsubscribeWindowEvents resets it to null, so a
        /// non-null value also means the handlers are attached.
        /// </summary>
        private Window parentWindow;
        /// <summary>
        /// Set by any mouse press on the tool tip. While it is true, leaving the tool tip starts no
        /// close or duration timer. Only Hide clears it, when it collapses the control.
        /// </summary>
        private bool isPinned;
        /// <summary>
        /// True only while HookupParentPopup runs, so window events raised during popup creation
        /// hide nothing.
        /// </summary>
        private bool ignoreWindowEvents;
        /// <summary>
        /// Shared across all instances: the tool tip most recently shown through Show, cleared when
        /// it is hidden without animation. Static handlers such as OnMouseDown, the close command
        /// and the hiding storyboard act on this instance, not on the one that raised the event.
        /// </summary>
        private static ClickableToolTip lastShownPopup;
        /// <summary>
        /// The timers are static, so all instances share them. Each user attaches its own Tick
        /// handler before starting, and the Reset methods detach it again. delayTimer waits for
        /// InitialShowDelay milliseconds of pointer rest before calling Show.
        /// </summary>
        private static readonly DispatcherTimer delayTimer = new DispatcherTimer();
        /// <summary>
        /// Started with CloseDelay when the pointer leaves the target or the tool tip, and stopped
        /// when it enters either one. Its tick hides the last shown tool tip with animation.
        /// </summary>
        private static readonly DispatcherTimer closeTimer = new DispatcherTimer();
        /// <summary>
        /// Started with ShowDuration when the tool tip is shown, so an untouched tool tip hides
        /// itself, e.g. after the 5000 ms default. It is stopped while the pointer is over the tool
        /// tip.
        /// </summary>
        private static readonly DispatcherTimer durationTimer = new DispatcherTimer();
        /// <summary>
        /// The storyboards are built once in InitStoryboards and carry no target of their own. They
        /// are begun on whichever instance is animating.
        /// </summary>
        private static readonly Storyboard showingStoryboard = new Storyboard();
        private static readonly Storyboard hidingStoryboard = new Storyboard();

        #region Dependency Property Definitions

        #region Popup (internal)

        /// <summary>
        /// Links a target element to the ClickableToolTip created for it. A repeated non-null
        /// PopupContent on the same element therefore reuses that instance instead of creating
        /// another.
        /// </summary>
        internal static readonly DependencyProperty PopupProperty =
            DependencyProperty.RegisterAttached("Popup", typeof(ClickableToolTip), typeof(ClickableToolTip),
            new PropertyMetadata(null));

        #endregion

        #region PopupContent

        /// <summary>
        /// Can be attached to any UIElement. A non-null value creates the tool tip for that
        /// element, and null removes it (see OnPopupContentChanged).
        /// </summary>
        public static readonly DependencyProperty PopupContentProperty = DependencyProperty.RegisterAttached("PopupContent",
            typeof(object),
            typeof(ClickableToolTip),
            new PropertyMetadata(null, OnPopupContentChanged));

        #endregion

        #region PopupContentTemplate

        /// <summary>
        /// This and the other Popup-prefixed attached properties below inherit down the element
        /// tree. A value set on a container applies to every descendant that does not set its own.
        /// </summary>
        public static readonly DependencyProperty PopupContentTemplateProperty =
            DependencyProperty.RegisterAttached("PopupContentTemplate",
                                                typeof(DataTemplate),
                                                typeof(ClickableToolTip),
                                                new FrameworkPropertyMetadata((DataTemplate)null,
                                                     FrameworkPropertyMetadataOptions.Inherits));

        #endregion

        #region PopupContentTemplateSelector

        public static readonly DependencyProperty PopupContentTemplateSelectorProperty =
            DependencyProperty.RegisterAttached("PopupContentTemplateSelector",
                                                typeof(DataTemplateSelector),
                                                typeof(ClickableToolTip),
                                               new FrameworkPropertyMetadata((DataTemplateSelector)null,
                                                     FrameworkPropertyMetadataOptions.Inherits));

        #endregion

        #region PopupInitialShowDelay

        /// <summary>
        /// Defaults to the system mouse hover time, truncated to whole milliseconds.
        /// </summary>
        public static readonly DependencyProperty PopupInitialShowDelayProperty =
            DependencyProperty.RegisterAttached("PopupInitialShowDelay",
                                                typeof(int),
                                                typeof(ClickableToolTip),
                                                new FrameworkPropertyMetadata((int)SystemParameters.MouseHoverTime.TotalMilliseconds, FrameworkPropertyMetadataOptions.Inherits));

        #endregion

        #region PopupShowDuration

        public static readonly DependencyProperty PopupShowDurationProperty =
            DependencyProperty.RegisterAttached("PopupShowDuration",
                                                typeof(int),
                                                typeof(ClickableToolTip),
                                                new FrameworkPropertyMetadata(5000, FrameworkPropertyMetadataOptions.Inherits));

        #endregion

        #region PopupCloseDelay

        public static readonly DependencyProperty PopupCloseDelayProperty =
            DependencyProperty.RegisterAttached("PopupCloseDelay",
                                                typeof(int),
                                                typeof(ClickableToolTip),
                                                new FrameworkPropertyMetadata(500, FrameworkPropertyMetadataOptions.Inherits));

        #endregion

        #region PopupPlacement

        public static readonly DependencyProperty PopupPlacementProperty =
            DependencyProperty.RegisterAttached("PopupPlacement",
                                                typeof(PlacementMode),
                                                typeof(ClickableToolTip),
                                                new FrameworkPropertyMetadata(PlacementMode.Mouse, FrameworkPropertyMetadataOptions.Inherits));

        #endregion

        #region PopupPlacementRectangle

        public static readonly DependencyProperty PopupPlacementRectangleProperty =
            DependencyProperty.RegisterAttached("PopupPlacementRectangle",
                                                typeof(Rect),
                                                typeof(ClickableToolTip),
                                                new FrameworkPropertyMetadata(Rect.Empty, FrameworkPropertyMetadataOptions.Inherits));

        #endregion

        #region PopupHorizontalOffset

        public static readonly DependencyProperty PopupHorizontalOffsetProperty =
            DependencyProperty.RegisterAttached("PopupHorizontalOffset",
                                                typeof(double),
                                                typeof(ClickableToolTip),
                                                new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.Inherits));

        #endregion

        #region PopupVerticalOffset

        public static readonly DependencyProperty PopupVerticalOffsetProperty =
            DependencyProperty.RegisterAttached("PopupVerticalOffset",
                                                typeof(double),
                                                typeof(ClickableToolTip),
                                                new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.Inherits));

        #endregion

        #region PopupCustomPlacementCallback

        public static readonly DependencyProperty PopupCustomPlacementCallbackProperty =
            DependencyProperty.RegisterAttached("PopupCustomPlacementCallback",
                                                typeof(CustomPopupPlacementCallback),
                                                typeof(ClickableToolTip),
                                                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits));

        #endregion

        #region IsPopupAnimationEnabled

        public static readonly DependencyProperty IsPopupAnimationEnabledProperty = DependencyProperty.RegisterAttached(
            "IsPopupAnimationEnabled",
            typeof(bool),
            typeof(ClickableToolTip),
            new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.Inherits)
        );

        #endregion

        #region InitialShowDelay

        /// <summary>
        /// Milliseconds the pointer must rest on the target before Show runs; each mouse move over
        /// the target restarts the wait. A negative value makes the DispatcherTimer Interval setter
        /// throw.
        /// </summary>
        public static readonly DependencyProperty InitialShowDelayProperty =
            DependencyProperty.Register("InitialShowDelay",
                                        typeof(int),
                                        typeof(ClickableToolTip),
                                        new FrameworkPropertyMetadata((int)SystemParameters.MouseHoverTime.TotalMilliseconds));

        #endregion

        #region ShowDuration

        /// <summary>
        /// Milliseconds an unhovered tool tip stays open after Show before the duration timer hides
        /// it.
        /// </summary>
        public static readonly DependencyProperty ShowDurationProperty =
            DependencyProperty.Register("ShowDuration",
                                        typeof(int),
                                        typeof(ClickableToolTip),
                                        new FrameworkPropertyMetadata(5000));
        #endregion

        #region CloseDelay

        /// <summary>
        /// Milliseconds between the pointer leaving the target or the tool tip and the tool tip
        /// being hidden. Re-entering either one within that time cancels the countdown.
        /// </summary>
        public static readonly DependencyProperty CloseDelayProperty =
            DependencyProperty.Register("CloseDelay",
                                        typeof(int),
                                        typeof(ClickableToolTip),
                                        new FrameworkPropertyMetadata(500));

        #endregion

        #region HasDropShadow

        public static readonly DependencyProperty HasDropShadowProperty =
             DependencyProperty.Register("HasDropShadow",
                                        typeof(bool),
                                        typeof(ClickableToolTip),
                                        new FrameworkPropertyMetadata(true));

        #endregion

        #region Placement

        public static readonly DependencyProperty PlacementProperty =
            DependencyProperty.Register("Placement",
                                        typeof(PlacementMode),
                                        typeof(ClickableToolTip),
                                        new FrameworkPropertyMetadata(PlacementMode.Mouse));

        #endregion

        #region PlacementTarget

        public static readonly DependencyProperty PlacementTargetProperty =
            DependencyProperty.Register("PlacementTarget",
                                        typeof(UIElement),
                                        typeof(ClickableToolTip),
                                        new FrameworkPropertyMetadata(null));

        #endregion

        #region PlacementRectangle

        public static readonly DependencyProperty PlacementRectangleProperty =
            DependencyProperty.Register("PlacementRectangle",
                                        typeof(Rect),
                                        typeof(ClickableToolTip),
                                        new FrameworkPropertyMetadata(Rect.Empty));

        #endregion

        #region HorizontalOffset

        /// <summary>
        /// Registered as an attached, inheriting property, unlike the plain dependency properties
        /// around it, so it can be set on ancestors as well as on this control.
        /// </summary>
        public static readonly DependencyProperty HorizontalOffsetProperty =
            DependencyProperty.RegisterAttached("HorizontalOffset",
                                                typeof(double),
                                                typeof(ClickableToolTip),
                                                new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.Inherits));

        #endregion

        #region VerticalOffset

        public static readonly DependencyProperty VerticalOffsetProperty =
            DependencyProperty.RegisterAttached("VerticalOffset",
                                                typeof(double),
                                                typeof(ClickableToolTip),
                                                new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.Inherits));

        #endregion

        #region CustomPopupPlacementCallback

        public static readonly DependencyProperty CustomPopupPlacementCallbackProperty =
            DependencyProperty.Register("CustomPopupPlacementCallback",
                                        typeof(CustomPopupPlacementCallback),
                                        typeof(ClickableToolTip),
                                        new FrameworkPropertyMetadata(null));

        #endregion

        #region IsOpen

        /// <summary>
        /// Binds two-way by default, so a binding on IsOpen receives the changes that Show and Hide
        /// make. OnIsOpenChanged creates the hosting Popup.
        /// </summary>
        public static readonly DependencyProperty IsOpenProperty =
            DependencyProperty.Register("IsOpen",
                                        typeof(bool),
                                        typeof(ClickableToolTip),
                                        new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnIsOpenChanged));
        #endregion

        #region StaysOpen

        /// <summary>
        /// OnCoerceStaysOpen forces this to true whatever value is assigned.
        /// </summary>
        public static readonly DependencyProperty StaysOpenProperty =
            DependencyProperty.Register("StaysOpen",
                                        typeof(bool),
                                        typeof(ClickableToolTip),
                                        new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.None, null, OnCoerceStaysOpen));

        #endregion

        #region IsAnimationEnabled

        public static readonly DependencyProperty IsAnimationEnabledProperty =
            DependencyProperty.Register("IsAnimationEnabled",
                                        typeof(bool),
                                        typeof(ClickableToolTip),
                                        new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.None));

        #endregion

        #region ClosePopupCommand

        /// <summary>
        /// Handled on every ClickableToolTip through the class binding in the static constructor.
        /// Executing it fades out the last shown tool tip.
        /// </summary>
        public static readonly RoutedCommand ClosePopupCommand = new RoutedCommand("ClosePopup", typeof(ClickableToolTip));

        #endregion

        #endregion

        static ClickableToolTip()
        {
            // Points the default style lookup at this type, so a theme style keyed by
            // ClickableToolTip applies instead of the ContentControl style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ClickableToolTip), new FrameworkPropertyMetadata(typeof(ClickableToolTip)));
            // A class-level binding, so the command works on any instance without a per-instance
            // CommandBinding.
            CommandManager.RegisterClassCommandBinding(
                typeof(ClickableToolTip),
                new CommandBinding(
                    ClosePopupCommand,
                    new ExecutedRoutedEventHandler(ExecuteClosePopupCommand)));

            // The storyboards are static and are filled once here. Calling InitStoryboards again
            // would add a second pair of animations and a second Completed handler.
            InitStoryboards();

            // Registers for MouseDown on every UIElement, including events already marked handled,
            // so a press on any element can dismiss the open tool tip.
            EventManager.RegisterClassHandler(typeof(UIElement), UIElement.MouseDownEvent, new MouseButtonEventHandler(OnMouseDown), true);
        }

        /// <summary>
        /// Parameterless constructor.
        /// </summary>
        public ClickableToolTip()
        {
            Type thisType = GetType();
            // Builds a relative pack URI from the namespace and type name, e.g.
            // "Melmevo.WPF.Controls;component/ClickableToolTip/ClickableToolTipStyles.xaml". The
            // assembly must be named like the namespace and the file must sit in a folder named
            // after the type. Because GetType() is used, a subclass looks for its own folder and
            // file.
            Uri stylesUri = new Uri(thisType.Namespace + ";component/" + thisType.Name + "/" + thisType.Name + "Styles.xaml", UriKind.Relative);
            // LoadComponent parses the dictionary on each construction. Merging it into this
            // instance's Resources makes the styles resolve for this control and its content.
            ResourceDictionary styles = Application.LoadComponent(stylesUri) as ResourceDictionary;
            this.Resources.MergedDictionaries.Add(styles);

            // Handlers for the tool tip's own pointer and lifetime events; they keep it open while
            // hovered and pin it on click.
            Loaded += OnPopupLoaded;
            Unloaded += OnPopupUnloaded;
            MouseEnter += OnPopupMouseEnter;
            MouseLeave += OnPopupMouseLeave;
            MouseDown += OnPopupMouseDown;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public ClickableToolTip(UIElement element) : this()
        {
            // PlacementTarget must be set before the subscriptions, because both read it and do
            // nothing while it is null.
            PlacementTarget = element;
            // Recording the instance on the element lets OnPopupContentChanged find and reuse or
            // remove it.
            SetPopup(element, this);
            SubscribePlacementTargetEvents();
            SubscribeWindowEvents();
        }

        #region GetPopup/SetPopup (internal)

        internal static ClickableToolTip GetPopup(DependencyObject obj)
        {
            return (ClickableToolTip)obj.GetValue(PopupProperty);
        }

        internal static void SetPopup(DependencyObject obj, ClickableToolTip value)
        {
            obj.SetValue(PopupProperty, value);
        }

        #endregion

        #region GetPopupContent/SetPopupContent

        public static object GetPopupContent(DependencyObject obj)
        {
            return obj.GetValue(PopupContentProperty);
        }

        public static void SetPopupContent(DependencyObject obj, object value)
        {
            obj.SetValue(PopupContentProperty, value);
        }

        /// <summary>
        /// Property-changed callback for PopupContent. Only UIElements are handled; values set on
        /// other dependency objects are ignored.
        /// </summary>
        private static void OnPopupContentChanged(DependencyObject dependencyObject,
                                                  DependencyPropertyChangedEventArgs e)
        {
            UIElement element = dependencyObject as UIElement;
            if (element == null)
            {
                return;
            }

            object newValue = e.NewValue;

            // A non-null value creates at most one tool tip per element: GetPopup returns the
            // existing one, and the constructor both subscribes and records itself on the element.
            if (newValue != null)
            {
                ClickableToolTip popup = GetPopup(element);
                if (popup == null)
                {
                    popup = new ClickableToolTip(element);
                }
            }
            else
            {
                // Clearing the content detaches the element's tooltip and drops the reference to it.
                ClickableToolTip popup = GetPopup(element);
                if (popup != null)
                {
                    // Undoes what the constructor and SubscribePlacementTargetEvents attached. The
                    // Loaded handler is removed separately because
                    // UnsubscribePlacementTargetEvents leaves it in place, so that a reloaded
                    // target can resubscribe.
                    popup.UnsubscribePlacementTargetEvents();
                    popup.UnsubscribeWindowEvents();
                    FrameworkElement target = element as FrameworkElement;
                    if (target != null)
                    {
                        target.Loaded -= popup.OnPlacementTargetLoaded;
                    }
                    // Hide without animation collapses the control at once and clears
                    // lastShownPopup if it pointed here.
                    popup.Hide();
                }
                SetPopup(element, null);
            }
        }

        #endregion

        #region GetPopupContentTemplate/SetPopupContentTemplate

        public static DataTemplate GetPopupContentTemplate(DependencyObject obj)
        {
            return (DataTemplate)obj.GetValue(PopupContentTemplateProperty);
        }

        public static void SetPopupContentTemplate(DependencyObject obj, DataTemplate value)
        {
            obj.SetValue(PopupContentTemplateProperty, value);
        }

        #endregion

        #region GetPopupContentTemplateSelector/SetPopupContentTemplateSelector

        public static DataTemplateSelector GetPopupContentTemplateSelector(DependencyObject obj)
        {
            return (DataTemplateSelector)obj.GetValue(PopupContentTemplateSelectorProperty);
        }

        public static void SetPopupContentTemplateSelector(DependencyObject obj, DataTemplateSelector value)
        {
            obj.SetValue(PopupContentTemplateSelectorProperty, value);
        }

        #endregion

        #region GetPopupInitialShowDelay/SetPopupInitialShowDelay

        public static int GetPopupInitialShowDelay(DependencyObject obj)
        {
            return (int)obj.GetValue(PopupInitialShowDelayProperty);
        }

        public static void SetPopupInitialShowDelay(DependencyObject obj, int value)
        {
            obj.SetValue(PopupInitialShowDelayProperty, value);
        }
        #endregion

        #region GetPopupShowDuration/SetPopupShowDuration

        public static int GetPopupShowDuration(DependencyObject obj)
        {
            return (int)obj.GetValue(PopupShowDurationProperty);
        }

        public static void SetPopupShowDuration(DependencyObject obj, int value)
        {
            obj.SetValue(PopupShowDurationProperty, value);
        }

        #endregion

        #region GetPopupCloseDelay/SetPopupCloseDelay

        public static int GetPopupCloseDelay(DependencyObject obj)
        {
            return (int)obj.GetValue(PopupCloseDelayProperty);
        }

        public static void SetPopupCloseDelay(DependencyObject obj, int value)
        {
            obj.SetValue(PopupCloseDelayProperty, value);
        }

        #endregion

        #region GetPopupPlacement/SetPopupPlacement

        public static PlacementMode GetPopupPlacement(DependencyObject obj)
        {
            return (PlacementMode)obj.GetValue(PopupPlacementProperty);
        }

        public static void SetPopupPlacement(DependencyObject obj, PlacementMode value)
        {
            obj.SetValue(PopupPlacementProperty, value);
        }

        #endregion

        #region GetPopupPlacementRectangle/SetPopupPlacementRectangle

        public static Rect GetPopupPlacementRectangle(DependencyObject obj)
        {
            return (Rect)obj.GetValue(PopupPlacementRectangleProperty);
        }

        public static void SetPopupPlacementRectangle(DependencyObject obj, Rect value)
        {
            obj.SetValue(PopupPlacementRectangleProperty, value);
        }

        #endregion

        #region GetPopupHorizontalOffset/SetPopupHorizontalOffset

        public static double GetPopupHorizontalOffset(DependencyObject obj)
        {
            return (double)obj.GetValue(PopupHorizontalOffsetProperty);
        }

        public static void SetPopupHorizontalOffset(DependencyObject obj, double value)
        {
            obj.SetValue(PopupHorizontalOffsetProperty, value);
        }

        #endregion

        #region GetPopupVerticalOffset/SetPopupVerticalOffset

        public static double GetPopupVerticalOffset(DependencyObject obj)
        {
            return (double)obj.GetValue(PopupVerticalOffsetProperty);
        }

        public static void SetPopupVerticalOffset(DependencyObject obj, double value)
        {
            obj.SetValue(PopupVerticalOffsetProperty, value);
        }

        #endregion

        #region GetPopupCustomPlacementCallback/SetPopupCustomPlacementCallback

        public static CustomPopupPlacementCallback GetPopupCustomPlacementCallback(DependencyObject obj)
        {
            return (CustomPopupPlacementCallback)obj.GetValue(PopupCustomPlacementCallbackProperty);
        }

        public static void SetPopupCustomPlacementCallback(DependencyObject obj, CustomPopupPlacementCallback value)
        {
            obj.SetValue(PopupCustomPlacementCallbackProperty, value);
        }

        #endregion

        #region GetIsPopupAnimationEnabled/SetIsPopupAnimationEnabled

        public static bool GetIsPopupAnimationEnabled(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsPopupAnimationEnabledProperty);
        }

        public static void SetIsPopupAnimationEnabled(DependencyObject obj, bool value)
        {
            obj.SetValue(IsPopupAnimationEnabledProperty, value);
        }

        #endregion

        #region InitialShowDelay

        public int InitialShowDelay
        {
            get { return (int)GetValue(InitialShowDelayProperty); }
            set { SetValue(InitialShowDelayProperty, value); }
        }
        #endregion

        #region ShowDuration

        public int ShowDuration
        {
            get { return (int)GetValue(ShowDurationProperty); }
            set { SetValue(ShowDurationProperty, value); }
        }

        #endregion

        #region CloseDelay

        public int CloseDelay
        {
            get { return (int)GetValue(CloseDelayProperty); }
            set { SetValue(CloseDelayProperty, value); }
        }

        #endregion

        #region HasDropShadow

        public bool HasDropShadow
        {
            get { return (bool)GetValue(HasDropShadowProperty); }
            set { SetValue(HasDropShadowProperty, value); }
        }

        #endregion

        #region Placement

        [Bindable(true)]
        public PlacementMode Placement
        {
            get { return (PlacementMode)GetValue(PlacementProperty); }
            set { SetValue(PlacementProperty, value); }
        }

        #endregion

        #region PlacementTarget

        [Bindable(true)]
        public UIElement PlacementTarget
        {
            get { return (UIElement)GetValue(PlacementTargetProperty); }
            set { SetValue(PlacementTargetProperty, value); }
        }

        #endregion

        #region PlacementRectangle

        [Bindable(true)]
        public Rect PlacementRectangle
        {
            get { return (Rect)GetValue(PlacementRectangleProperty); }
            set { SetValue(PlacementRectangleProperty, value); }
        }

        #endregion

        #region GetHorizontalOffset/SetHorizontalOffset

        public static double GetHorizontalOffset(DependencyObject obj)
        {
            return (double)obj.GetValue(HorizontalOffsetProperty);
        }

        public static void SetHorizontalOffset(DependencyObject obj, double value)
        {
            obj.SetValue(HorizontalOffsetProperty, value);
        }

        #endregion

        #region GetVerticalOffset/SetVerticalOffset

        public static double GetVerticalOffset(DependencyObject obj)
        {
            return (double)obj.GetValue(VerticalOffsetProperty);
        }

        public static void SetVerticalOffset(DependencyObject obj, double value)
        {
            obj.SetValue(VerticalOffsetProperty, value);
        }

        #endregion

        #region CustomPopupPlacementCallback

        [Bindable(true)]
        public CustomPopupPlacementCallback CustomPopupPlacementCallback
        {
            get { return (CustomPopupPlacementCallback)GetValue(CustomPopupPlacementCallbackProperty); }
            set { SetValue(CustomPopupPlacementCallbackProperty, value); }
        }

        #endregion

        #region IsOpen

        [Bindable(true)]
        public bool IsOpen
        {
            get { return (bool)GetValue(IsOpenProperty); }
            set { SetValue(IsOpenProperty, value); }
        }

        /// <summary>
        /// Only a change to true on an instance without a Popup does anything. Closing never
        /// removes the Popup, and later openings reuse it.
        /// </summary>
        private static void OnIsOpenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ClickableToolTip popup = d as ClickableToolTip;
            if (popup == null)
            {
                return;
            }

            bool newValue = (bool)e.NewValue;

            // Pop up the popup...
            if (newValue && popup.ParentPopup == null)
            {
                // ...but only if the popup is not popped up already
                popup.HookupParentPopup();
            }
        }

        /// <summary>
        /// Ensures that the ParentPopup is hooked-up to the ClickableToolTip
        /// </summary>
        private void HookupParentPopup()
        {
            // Creates the hosting Popup, once per instance.
            ParentPopup = new Popup();
            // Allows non-opaque content, so the opacity fades render against whatever lies beneath
            // the popup.
            ParentPopup.AllowsTransparency = true;

            // Switching ignoreWindowEvents to true here fixes the issue
            // where changing TabItems in a TabControl would fire the
            // LocationChanged events of the main window, thus causing
            // popups within the TabControl to be closed immediately.
            ignoreWindowEvents = true;
            // Popup.CreateRootPopup attaches this control as the popup's child and binds popup
            // settings such as IsOpen and Placement to the same-named properties on this control.
            Popup.CreateRootPopup(ParentPopup, this);
            ignoreWindowEvents = false;
        }

        #endregion
        
        #region StaysOpen

        [Bindable(true)]
        public bool StaysOpen 
        {
            get { return (bool)GetValue(StaysOpenProperty); }
            set { SetValue(StaysOpenProperty, value); }
        }

        /// <summary>
        /// Ignores the assigned value and always yields true. Dismissal comes from the timers,
        /// OnMouseDown and the window handlers instead.
        /// </summary>
        private static object OnCoerceStaysOpen(DependencyObject dependencyObject, object baseValue)
        {
            return true;
        }

        #endregion

        #region IsAnimationEnabled

        public bool IsAnimationEnabled
        {
            get { return (bool)GetValue(IsAnimationEnabledProperty); }
            set { SetValue(IsAnimationEnabledProperty, value); }
        }

        #endregion

        /// <summary>
        /// Read by OnIsOpenChanged to decide whether a Popup still has to be created; only this
        /// class sets it.
        /// </summary>
        internal Popup ParentPopup
        {
            get { return parentPopup; }
            private set { parentPopup = value; }
        }

        #region Event Handlers

        #region ClosePopupCommand

        /// <summary>
        /// Fades out the last shown tool tip, which may be a different instance from the one the
        /// command was executed on.
        /// </summary>
        private static void ExecuteClosePopupCommand(object sender, ExecutedRoutedEventArgs e)
        {
            HideLastShown(true);
        }

        #endregion

        #region Popup Lifetime Events

        /// <summary>
        /// Re-subscribes window events when the tool tip's own tree loads, since unloading it
        /// dropped them.
        /// </summary>
        private void OnPopupLoaded(object sender, RoutedEventArgs e)
        {
            SubscribeWindowEvents();
        }

        /// <summary>
        /// Leaving the tree unsubscribes from the window and hides the tool tip at once, without
        /// animation.
        /// </summary>
        private void OnPopupUnloaded(object sender, RoutedEventArgs e)
        {
            UnsubscribeWindowEvents();
            Hide();
        }

        /// <summary>
        /// Removing before adding keeps each handler attached only once. It also looks up the
        /// window again, in case the target now sits in a different one.
        /// </summary>
        private void OnPlacementTargetLoaded(object sender, RoutedEventArgs e)
        {
            UnsubscribePlacementTargetEvents();
            UnsubscribeWindowEvents();
            SubscribePlacementTargetEvents();
            SubscribeWindowEvents();
        }

        /// <summary>
        /// The Loaded handler stays attached, so loading the target again restores all
        /// subscriptions through OnPlacementTargetLoaded.
        /// </summary>
        private void OnPlacementTargetUnloaded(object sender, RoutedEventArgs e)
        {
            UnsubscribePlacementTargetEvents();
            UnsubscribeWindowEvents();
            Hide();
        }

        #endregion

        #region PlacementTarget Events

        /// <summary>
        /// Attaches pointer and lifetime handlers to PlacementTarget; does nothing while it is
        /// null.
        /// </summary>
        private void SubscribePlacementTargetEvents()
        {
            if (PlacementTarget != null)
            {
                PlacementTarget.MouseEnter += OnPlacementTargetMouseEnter;
                PlacementTarget.MouseLeave += OnPlacementTargetMouseLeave;
                PlacementTarget.MouseMove += OnPlacementTargetMouseMove;
                FrameworkElement target = PlacementTarget as FrameworkElement;
                if (target != null)
                {
                    // Removing first means a repeated call never stacks a second Loaded handler.
                    target.Loaded -= OnPlacementTargetLoaded;
                    target.Loaded += OnPlacementTargetLoaded;
                    target.Unloaded += OnPlacementTargetUnloaded;
                }
            }
        }

        /// <summary>
        /// Mirrors SubscribePlacementTargetEvents, except for Loaded, which stays subscribed.
        /// </summary>
        private void UnsubscribePlacementTargetEvents()
        {
            if (PlacementTarget != null)
            {
                PlacementTarget.MouseEnter -= OnPlacementTargetMouseEnter;
                PlacementTarget.MouseLeave -= OnPlacementTargetMouseLeave;
                FrameworkElement target = PlacementTarget as FrameworkElement;
                if (target != null)
                {
                    target.Unloaded -= OnPlacementTargetUnloaded;
                }
                PlacementTarget.MouseMove -= OnPlacementTargetMouseMove;
            }
        }

        #endregion

        #region Window Events

        /// <summary>
        /// Watches the target's window so that moving, resizing or deactivating it hides the tool
        /// tip.
        /// </summary>
        private void SubscribeWindowEvents()
        {
            if (PlacementTarget == null)
            {
                return;
            }

            // Tries the logical-tree lookup first and the visual-tree lookup when that yields
            // null. If both yield null, no window is watched, and the mouse-enter check treats the
            // window as active.
            parentWindow = PlacementTarget.FindLogicalParent<Window>() ?? PlacementTarget.FindVisualParent<Window>();
            if (parentWindow != null)
            {
                parentWindow.Deactivated += OnWindowChanged;
                parentWindow.LocationChanged += OnWindowChanged;
                parentWindow.SizeChanged += OnWindowChanged;
            }
        }

        private void UnsubscribeWindowEvents()
        {
            if (parentWindow != null)
            {
                parentWindow.Deactivated -= OnWindowChanged;
                parentWindow.LocationChanged -= OnWindowChanged;
                parentWindow.SizeChanged -= OnWindowChanged;

                // Clearing the field makes a repeated call do nothing.
                parentWindow = null;
            }
        }
        #endregion

        #region PlacementTarget MouseEvents

        /// <summary>
        /// Starts the show delay when the pointer enters the target.
        /// </summary>
        private void OnPlacementTargetMouseEnter(object sender, MouseEventArgs e)
        {
            // Cancels a pending close started when the pointer left, so returning to the target
            // within CloseDelay keeps the tool tip open.
            ResetSustainTimer();

            // No delay starts if this tool tip is already open or is still recorded as the last
            // shown one.
            if (PlacementTarget != null && !IsOpen && this != lastShownPopup)
            {
                // Tool tips appear only for the active window, or when no window was found.
                if (parentWindow == null || parentWindow.IsActive)
                {
                    // The delay timer is shared, so a delay already running for any tool tip is
                    // neither replaced nor extended here.
                    if (!delayTimer.IsEnabled)
                    {
                        // For example, with InitialShowDelay at 400, the tick fires 400 ms after
                        // the last mouse move over the target, and OnDelayTimerTick then calls
                        // Show.
                        delayTimer.Interval = TimeSpan.FromMilliseconds(InitialShowDelay);
                        delayTimer.Tick += OnDelayTimerTick;
                        PlacementTarget.MouseMove += OnPlacementTargetMouseMove;
                        delayTimer.Start();
                    }
                }
            }
        }

        /// <summary>
        /// While a show delay is pending, each move stops and restarts the timer, so the full
        /// interval counts again from the latest move. With no pending delay, moves are ignored.
        /// </summary>
        private void OnPlacementTargetMouseMove(object sender, MouseEventArgs e)
        {
            if (delayTimer.IsEnabled)
            {
                //“Reset” the timer by restarting it
                delayTimer.Stop();
                delayTimer.Start();
            }
        }

        /// <summary>
        /// Cancels a pending show and a pending close, then starts a fresh close countdown if the
        /// tool tip is open.
        /// </summary>
        private void OnPlacementTargetMouseLeave(object sender, MouseEventArgs e)
        {
            ResetDelayTimer();
            ResetSustainTimer();

            if (PlacementTarget != null)
            {
                // Stops move-driven delay restarts until the pointer enters the target again.
                PlacementTarget.MouseMove -= OnPlacementTargetMouseMove;

                // After CloseDelay milliseconds the close timer's tick hides whichever tool tip
                // was last shown. If the pointer reaches the tool tip first, OnPopupMouseEnter
                // stops the timer.
                if (IsOpen)
                {
                    closeTimer.Interval = TimeSpan.FromMilliseconds(CloseDelay);
                    closeTimer.Tick += OnTimeoutTimerTick;
                    closeTimer.Start();
                }
            }
        }
        #endregion

        /// <summary>
        /// Called when the parent window is moved, deactivated or resized
        /// </summary>
        private void OnWindowChanged(object sender, EventArgs e)
        {
            // Any watched window change hides the last shown tool tip immediately, not only this
            // instance, unless the Popup is being created.
            if (IsOpen && !ignoreWindowEvents)
            {
                HideLastShown();
            }
        }

        private void OnPopupMouseDown(object sender, MouseButtonEventArgs e)
        {
            //Pin the tooltip into position to ensure the user can copy the contents to the clipboard
            isPinned = true;
        }

        /// <summary>
        /// Stopping leaves the Tick handlers attached, so when OnPopupMouseLeave restarts the
        /// timers, the duration timer's handler from Show still hides the tool tip.
        /// </summary>
        private void OnPopupMouseEnter(object sender, MouseEventArgs e)
        {
            //Stop the timers if the cursor hovers over the tooltip (to give the user the chance to read/copy the contents).
            durationTimer.Stop();
            closeTimer.Stop();
        }

        private void OnPopupMouseLeave(object sender, MouseEventArgs e)
        {
            // Once this event has been fired once, the user may navigate away and then back onto
            // the tooltip again. If the PlacementTarget is present, the popup should close after the close delay
            if (PlacementTarget != null && !isPinned)
            {
                // With the defaults, the close timer fires first (500 ms against 5000 ms). Both
                // timers restart from their full intervals rather than resuming.
                closeTimer.Interval = TimeSpan.FromMilliseconds(CloseDelay);
                closeTimer.Start();

                durationTimer.Interval = TimeSpan.FromMilliseconds(ShowDuration);
                durationTimer.Start();
            }
        }
        #endregion Event Handlers

        #region Private methods

        /// <summary>
        /// Class handler for every UIElement's MouseDown. The IsMouseOver check keeps a press on
        /// the open tool tip itself, which pins it, from closing it.
        /// </summary>
        private static void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            //If the mouse is clicked down (and released) somewhere other than the ClickableToolTip then hide it.
            if (lastShownPopup != null && lastShownPopup.IsOpen && !lastShownPopup.IsMouseOver)
            {
                // Hides at once, without the fade.
                HideLastShown();
            }
        }

        /// <summary>
        /// Stops the delay timer and detaches this instance's tick before showing, so the shared
        /// timer fires once per hover.
        /// </summary>
        private void OnDelayTimerTick(object sender, EventArgs e)
        {
            ResetDelayTimer();
            Show();
        }

        /// <summary>
        /// Shared by the close and duration timers; hides the last shown tool tip with the fade.
        /// </summary>
        private void OnTimeoutTimerTick(object sender, EventArgs e)
        {
            HideLastShown(true);
        }

        /// <summary>
        /// Each Reset method stops one shared timer and detaches only this instance's Tick handler
        /// from it.
        /// </summary>
        private void ResetDelayTimer()
        {
            delayTimer.Stop();
            delayTimer.Tick -= OnDelayTimerTick;
        }

        private void ResetSustainTimer()
        {
            closeTimer.Stop();
            closeTimer.Tick -= OnTimeoutTimerTick;
        }

        private void ResetDurationTimer()
        {
            durationTimer.Stop();
            durationTimer.Tick -= OnTimeoutTimerTick;
        }

        /// <summary>
        /// Makes this the visible tool tip, hiding the previous one without animation first.
        /// </summary>
        private void Show()
        {
            HideLastShown();

            Visibility = Visibility.Visible;
            // The first time, setting IsOpen creates the hosting Popup through OnIsOpenChanged.
            IsOpen = true;
            lastShownPopup = this;

            // With animation, the showing storyboard fades Opacity from 0 to 1 over 150 ms;
            // otherwise Opacity is set straight to fully opaque.
            if (IsAnimationEnabled)
            {
                Animate(true);
            }
            else
            {
                Opacity = 1.0;
            }

            // Without a PlacementTarget no duration timer starts, so the tool tip stays open until
            // something else hides it.
            if (PlacementTarget != null)
            {
                durationTimer.Interval = TimeSpan.FromMilliseconds(ShowDuration);
                durationTimer.Tick += OnTimeoutTimerTick;
                durationTimer.Start();
            }
        }

        /// <summary>
        /// Does nothing when no tool tip is recorded as shown; the animate flag is passed through
        /// to Hide.
        /// </summary>
        private static void HideLastShown(bool animate = false)
        {
            if (lastShownPopup != null)
            {
                lastShownPopup.Hide(animate);
            }
        }

        /// <summary>
        /// Timers are reset only when this is the last shown instance, so hiding another instance
        /// does not cancel the shown one's timers.
        /// </summary>
        public void Hide(bool animate = false)
        {
            if (lastShownPopup == this)
            {
                ResetDelayTimer();
                ResetDurationTimer();
                ResetSustainTimer();
            }

            // The animated path only starts the fade. IsOpen, Visibility and the pin stay as they
            // are until the hiding storyboard completes and its handler calls HideLastShown
            // without animation.
            if (animate && IsAnimationEnabled)
            {
                Animate(false);
            }
            else
            {
                // Collapsing the control and clearing IsOpen close it. The Popup object is kept
                // for the next Show.
                Visibility = Visibility.Collapsed;
                IsOpen = false;
                isPinned = false;

                // lastShownPopup is cleared only if it still points here.
                if (lastShownPopup == this)
                {
                    lastShownPopup = null;
                }
            }
        }

        #region Animation

        /// <summary>
        /// Called once from the static constructor to fill the shared storyboards.
        /// </summary>
        private static void InitStoryboards()
        {
            var animationDuration = TimeSpan.FromMilliseconds(animationDurationMilliseconds);

            // Animation for showing tooltip
            var showingAnimation = new DoubleAnimation(0, 1, animationDuration, FillBehavior.Stop);
            // FillBehavior.Stop removes the animated value when the animation ends, so Opacity
            // falls back to its own value. No target element is set, so Animate supplies one by
            // beginning the storyboard on an instance.
            Storyboard.SetTargetProperty(showingAnimation, new PropertyPath(UIElement.OpacityProperty));
            showingStoryboard.Children.Add(showingAnimation);

            // Animation for hiding tooltip
            var hidingAnimation = new DoubleAnimation(0, animationDuration, FillBehavior.Stop);
            // With only a To value, it fades from the current Opacity to 0 over 150 ms.
            Storyboard.SetTargetProperty(hidingAnimation, new PropertyPath(UIElement.OpacityProperty));
            hidingStoryboard.Children.Add(hidingAnimation);
            // On completion, HideLastShown without animation applies the hidden state to whichever
            // tool tip is last shown at that moment.
            hidingStoryboard.Completed += (o, i) => HideLastShown();
        }

        /// <summary>
        /// Begins the matching shared storyboard on this control; since the storyboard names no
        /// target, this control is the one animated.
        /// </summary>
        private void Animate(bool show)
        {
            if (show)
            {
                showingStoryboard.Begin(this);
            }
            else
            {
                hidingStoryboard.Begin(this);
            }
        }

        #endregion

        #endregion
    }
}
