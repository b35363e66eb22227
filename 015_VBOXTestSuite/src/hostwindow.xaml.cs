/*
 * Serves as the code-behind of the main ribbon window, and nearly every handler casts DataContext
 * to HostWindowViewModel, so that view model must be set before events fire. When the view model
 * arrives, the home tab's test menus are built from plugin categories and saved plugin settings,
 * and the plugin-specific tabs are rebuilt each time the selected plugin changes, with the
 * selected tab bound two-way to the plugin's CurrentContext. The layout button holds a small
 * clickable preview of the plugin layout: clicking an element toggles it, dragging one onto
 * another swaps them, and size changes are debounced by a one-second timer. Window placement is
 * restored through user32 before the window shows and read again on closing, and a message hook
 * opens a data file whose path another process leaves in a shared file. Window-level mouse and key
 * handlers work out where input landed and pass it to the view model.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Ribbon;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Interop;
using System.IO;

using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using CommunityToolkit.Mvvm.Messaging;
using Melmevo.Core.Win;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.WPF.Controls;
using Melmevo.WPF.Utilities;
using PluginBase = Melmevo.VBOXTestSuite.PluginBase;

namespace VBOXTestSuite
{
    /// <summary>
    /// Interaction logic for HostWindow.xaml
    /// </summary>
    public partial class HostWindow : Window
    {
        /// <summary>
        /// One-shot debounce timer for redrawing the layout preview. Container_LayoutSizeChanged
        /// creates it or pushes it back, and LayOutRefreshDue disposes it and sets it to null.
        /// Every access holds layoutRefreshLocker because the callback runs on a thread-pool
        /// thread.
        /// </summary>
        private Timer layoutRefreshTimer;
        /// <summary>
        /// Chains a CompareObjectsConverter into a BoolToVisibilityConverter and is assembled once
        /// in the constructor.
        /// </summary>
        private ValueConverterGroup contextToVisibilityConverter;
        /// <summary>
        /// One converter instance shared by the HeaderStyle bindings of every plugin tab. Each tab
        /// binds the plugin's SuggestedContext and passes its own LayoutContext as the
        /// ConverterParameter.
        /// </summary>
        private ContextToHeaderStyleConverter contextToHeaderStyleConverter;
        /// <summary>
        /// Holds the one-shot timer for the touch render workaround, which keeps a reference so the
        /// timer is not garbage collected before its callback runs.
        /// </summary>
        private Timer tm;

        /// <summary>
        /// Gradient used as the hover background of every selectable row in the test menus. It is
        /// frozen in the constructor so one instance can be shared by all those bindings.
        /// </summary>
        private LinearGradientBrush mouseOverBackgroundBrushSameAsMSRibbon = new LinearGradientBrush();
        /// <summary>
        /// Hover border brush for the same rows. The constructor replaces this initial instance
        /// with a frozen one.
        /// </summary>
        private SolidColorBrush mouseOverBorderBrushSameAsMSRibbon = new SolidColorBrush();

        /// <summary>
        /// Serialises creating, restarting and disposing layoutRefreshTimer between the UI thread
        /// and the timer's thread-pool callback.
        /// </summary>
        private object layoutRefreshLocker = new object();
        /// <summary>
        /// Static, so it is shared by every preview grid and every window instance.
        /// PreviewMouseDown sets it to the element pressed on, and mouse-up or leaving the grid
        /// clears it.
        /// </summary>
        static LayoutElement elementDragged = null;

        /// <summary>
        /// Win32 call that applies a full placement record: normal bounds, minimized and maximized
        /// positions, and show state. OnSourceInitialized uses it to restore the last session's
        /// window.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        static extern bool SetWindowPlacement(System.IntPtr hWnd, ref WindowPlacement lpwndpl);

        /// <summary>
        /// Win32 call that reads the window's current placement record, so the closing handler can
        /// hand it to the view model.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        static extern bool GetWindowPlacement(System.IntPtr hWnd, out WindowPlacement lpwndpl);
        /// <summary>
        /// Reset on every press and set by any mouse move while an element is held. Mouse-up uses
        /// it to tell a click, which toggles visibility, from a drag, which swaps elements.
        /// </summary>
        static bool elementDraggedAndMoved = false;
        /// <summary>
        /// Win32 showCmd values for a placement record: SW_SHOWNORMAL (1) and SW_SHOWMINIMIZED (2).
        /// </summary>
        private const int SwShownormal = 1;
        private const int SwShowminimized = 2;

        public HostWindow()
        {
            this.InitializeComponent();
            // Both handlers are hooked before any DataContext exists, so the test menus are built
            // as soon as a view model is assigned, and the message and hook setup waits until the
            // window has loaded.
            this.DataContextChanged += new DependencyPropertyChangedEventHandler(HostWindow_DataContextChanged);
            this.Loaded += new RoutedEventHandler(HostWindow_Loaded);
            this.contextToHeaderStyleConverter = new ContextToHeaderStyleConverter();
            this.contextToVisibilityConverter = new ValueConverterGroup();
            this.contextToVisibilityConverter.Converters.Add(new CompareObjectsConverter());
            this.contextToVisibilityConverter.Converters.Add(new BoolToVisibilityConverter());

            // The six stops form a vertical gradient. Two stops share offset 0.39, which gives a
            // hard colour edge at that point instead of a blend.
            this.mouseOverBackgroundBrushSameAsMSRibbon.GradientStops.Add(new GradientStop() { Color = (Color)ColorConverter.ConvertFromString("#FFFEFBF4"), Offset = 0.0 });   //From MS_Windows_and_Office_Themes_and_Accent_Colors_for_Windows_10 - "Selected but not Focused" (section 3.1a, excluding using 100% opacity for both stops).
            this.mouseOverBackgroundBrushSameAsMSRibbon.GradientStops.Add(new GradientStop() { Color = (Color)ColorConverter.ConvertFromString("#FFFDE7CE"), Offset = 0.19 });  //From MS_Windows_and_Office_Themes_and_Accent_Colors_for_Windows_10 - "Selected but not Focused" (section 3.1a, excluding using 100% opacity for both stops).
            this.mouseOverBackgroundBrushSameAsMSRibbon.GradientStops.Add(new GradientStop() { Color = (Color)ColorConverter.ConvertFromString("#FFFDDEB8"), Offset = 0.39 });  //From MS_Windows_and_Office_Themes_and_Accent_Colors_for_Windows_10 - "Selected but not Focused" (section 3.1b, excluding using 100% opacity for both stops).
            this.mouseOverBackgroundBrushSameAsMSRibbon.GradientStops.Add(new GradientStop() { Color = (Color)ColorConverter.ConvertFromString("#FFFFCE6B"), Offset = 0.39 });  //From MS_Windows_and_Office_Themes_and_Accent_Colors_for_Windows_10 - "Selected and Focused" (section 3.1b, excluding using 100% opacity for both stops).
            this.mouseOverBackgroundBrushSameAsMSRibbon.GradientStops.Add(new GradientStop() { Color = (Color)ColorConverter.ConvertFromString("#FFFFDE9A"), Offset = 0.79 });  //From MS_Windows_and_Office_Themes_and_Accent_Colors_for_Windows_10 - "Selected and Focused" (section 3.1c, excluding using 100% opacity for both stops).
            this.mouseOverBackgroundBrushSameAsMSRibbon.GradientStops.Add(new GradientStop() { Color = (Color)ColorConverter.ConvertFromString("#FFFFEBAA"), Offset = 1.0 });   //From MS_Windows_and_Office_Themes_and_Accent_Colors_for_Windows_10 - "Selected and Focused" (section 3.1c, excluding using 100% opacity for both stops).
            // StartPoint (0,0) to EndPoint (0,1) in relative brush coordinates runs the gradient
            // from top to bottom, whatever the row's size.
            this.mouseOverBackgroundBrushSameAsMSRibbon.StartPoint = new Point(0, 0);
            this.mouseOverBackgroundBrushSameAsMSRibbon.EndPoint = new Point(0, 1);
            // Freezing makes the brush read-only, so many bindings can share it without change
            // tracking. It cannot be modified after this line.
            this.mouseOverBackgroundBrushSameAsMSRibbon.Freeze();
            // Replaces the instance created by the field initializer, so the frozen brush is the
            // one passed to the border bindings.
            this.mouseOverBorderBrushSameAsMSRibbon = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFFFB700"));  //To complete the Look of the SelectedButNotFocused MS Ribbon Styling - see page 154 in MS_Windows_and_Office_Themes_and_Accent_Colors_for_Windows_10 - "Selected and Focused" (section 4.1a).
            this.mouseOverBorderBrushSameAsMSRibbon.Freeze();
        }

        /// <summary>
        /// Installs an implicit Style for the toolkit MessageBox so its Yes, No, OK and Cancel
        /// captions come from the current resource strings. It runs on load and again on every
        /// UICultureChangedMessage, each time replacing the dictionary added by the previous run.
        /// </summary>
        private void RefreshLanguageSpecificStyles()
        {
            // Only the last merged dictionary is checked; this method always appends its
            // dictionary last, so that is where the previous one sits. Removing it first stops
            // dictionaries piling up across culture changes. The code expects at least one merged
            // dictionary, because Count - 1 is used as an index.
            if (Application.Current.Resources.MergedDictionaries[Application.Current.Resources.MergedDictionaries.Count - 1].Keys.Cast<object>().Any(c => c.Equals(typeof(Xceed.Wpf.Toolkit.MessageBox))))
            {
                Application.Current.Resources.MergedDictionaries.RemoveAt(Application.Current.Resources.MergedDictionaries.Count - 1);
            }
            // Keyed by the type alone, the style acts as the implicit style for every MessageBox
            // that has no explicit style.
            Style MessageBoxStyle = new Style() { TargetType = typeof(Xceed.Wpf.Toolkit.MessageBox) };
            Setter YesButtonContentSetter = new Setter() { Property = Xceed.Wpf.Toolkit.MessageBox.YesButtonContentProperty, Value = Properties.Resources.MessageBoxWordYes };
            Setter NoButtonContentSetter = new Setter() { Property = Xceed.Wpf.Toolkit.MessageBox.NoButtonContentProperty, Value = Properties.Resources.MessageBoxWordNo };
            Setter OkButtonContentSetter = new Setter() { Property = Xceed.Wpf.Toolkit.MessageBox.OkButtonContentProperty, Value = Properties.Resources.MessageBoxWordOK };
            Setter CancelButtonContentSetter = new Setter() { Property = Xceed.Wpf.Toolkit.MessageBox.CancelButtonContentProperty, Value = Properties.Resources.MessageBoxWordCancel };

            MessageBoxStyle.Setters.Add(YesButtonContentSetter);
            MessageBoxStyle.Setters.Add(NoButtonContentSetter);
            MessageBoxStyle.Setters.Add(OkButtonContentSetter);
            MessageBoxStyle.Setters.Add(CancelButtonContentSetter);

            ResourceDictionary MessageBoxResources = new ResourceDictionary();
            MessageBoxResources.Add(typeof(Xceed.Wpf.Toolkit.MessageBox), MessageBoxStyle);

            // Added last so that WPF, which gives later merged dictionaries precedence for the
            // same key, uses these captions, and the check above finds this dictionary on the next
            // call.
            Application.Current.Resources.MergedDictionaries.Add(MessageBoxResources);
        }

        /// <summary>
        /// Finishes setup that needs a live window: captions, the culture subscription, the view
        /// model's load notification, the optional touch timer and the message hook.
        /// </summary>
        private void HostWindow_Loaded(object sender, RoutedEventArgs e)
        {
            this.RefreshLanguageSpecificStyles();
            // WeakReferenceMessenger keeps recipients by weak reference, so this subscription does
            // not keep the window alive. Each culture change reruns the caption refresh.
            WeakReferenceMessenger.Default.Register<Melmevo.VBOXTestSuite.PluginBase.Messages.UICultureChangedMessage>(this, (r, o) => { this.RefreshLanguageSpecificStyles(); });
            ((HostWindowViewModel)this.DataContext).WindowLoaded(this);
            // Helper.IsTouchDevice selects touch machines. Only there does a one-shot timer
            // schedule the window redraw.
            if (Helper.IsTouchDevice) //Workaround for render bug for Slate PC's when running touch only
            {
                // Due time 5000 ms and period -1 (Timeout.Infinite), so the callback runs exactly
                // once on a thread-pool thread about five seconds after load.
                this.tm = new Timer(this.RenderBugWorkAroundForTouchDevice, null, 5000, -1);
            }
            // Any failure to get the HwndSource or add the hook is swallowed. The window then
            // still works but ignores file-open messages.
            try
            {
                //Handle messages from external processes
                //Currently only passing open file messages, sent from the second instance of the application
                var hwndsource = HwndSource.FromHwnd(new WindowInteropHelper(this).Handle);
                // WndProc now sees every message sent to this window's HWND before WPF handles it.
                hwndsource.AddHook(WndProc);
            }
            catch
            {
            }
        }

        /// <summary>
        /// SourceInitialized fires once the HWND exists but before the window is first shown, so a
        /// placement applied here takes effect without a visible jump.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            try
            {
                // Null when no placement has been stored. That case falls through to a maximized
                // window.
                var placement = Properties.Settings.Default.PlacementSetting;
                if (placement != null)
                {
                    // Bounds
                    WindowPlacement wp = new WindowPlacement();
                    wp.length = placement.length;
                    wp.flags = placement.flags;
                    // A saved minimized state is turned into a normal one so the application never
                    // starts minimized. Other show states, such as maximized, pass through
                    // unchanged.
                    wp.showCmd = (placement.showCmd == SwShowminimized) ? SwShownormal : placement.showCmd; //Only show the window as a restored window in case we were minimised when we were last used (Defect 37223).
                    wp.maxPosition = placement.maxPosition;
                    wp.minPosition = placement.minPosition;
                    wp.normalPosition = placement.normalPosition;

                    IntPtr hwnd = new WindowInteropHelper(this).Handle;
                    // A NaN Y value in the minimized position is replaced by 0 before the record
                    // is handed to Win32.
                    if (double.IsNaN(wp.minPosition.Y))
                    {
                        wp.minPosition.Y = 0;
                    }

                    // The return value is not checked. If the call fails, the window keeps the
                    // default placement from its XAML.
                    SetWindowPlacement(hwnd, ref wp);
                }
                else
                {
                    // With nothing stored, the window opens maximized.
                    this.WindowState = WindowState.Maximized;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Reacts only to App.WM_OPENVBOFILE, and every other message passes through with handled
        /// left false. The message carries no path: the file to open is read from the file at
        /// App.InterProcessCommunicationVboFileToOpenPath.
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // App.WM_OPENVBOFILE is the only message id this hook acts on.
            if (msg == App.WM_OPENVBOFILE)
            {
                // Acts only while the view model is offline and no session is loading. Otherwise
                // the message is still marked handled and dropped, and the handoff file stays
                // where it is.
                if (((HostWindowViewModel)this.DataContext).IsOffline && !((HostWindowViewModel)this.DataContext).SessionLoading)
                {
                    // WaitOne(0) tries the mutex without blocking. If another holder has it, the
                    // request is dropped rather than queued.
                    if (App.VBTS_Mutex.WaitOne(0))
                    {
                        //Ensure the file to open (if passed in via the file) exists and is the only instance of the application running
                        if (File.Exists(App.InterProcessCommunicationVboFileToOpenPath))
                        {
                            // The handoff file's whole text is taken as the path of the data file
                            // to open.
                            string vboFileToOpen = File.ReadAllText(App.InterProcessCommunicationVboFileToOpenPath);
                            try
                            {
                                // Deleting the handoff file stops a later message from replaying
                                // the same request. A failed delete is ignored.
                                File.Delete(App.InterProcessCommunicationVboFileToOpenPath);
                            }
                            catch
                            {
                            }
                            // Empty text or a path that no longer exists opens nothing, but the
                            // mutex is still released below.
                            if (!string.IsNullOrEmpty(vboFileToOpen) && File.Exists(vboFileToOpen))
                            {
                                //Only attempt to open the file (remotely, we're assuming we're in offline mode) if its not already open/the file itself being viewed
                                if (!((HostWindowViewModel)this.DataContext).SessionsInMenu.Any(c => c.SessionKey == vboFileToOpen))
                                {
                                    ((HostWindowViewModel)this.DataContext).OpenDataFile(new HostWindowViewModel.FileView(vboFileToOpen));
                                }
                                // The window is restored and activated even when the file was
                                // already open, meaning a session in SessionsInMenu already had
                                // that SessionKey, so the request always brings the window
                                // forward.
                                if (this.WindowState == WindowState.Minimized)
                                {
                                    this.WindowState = WindowState.Maximized;
                                }
                                this.Activate();
                            }
                        }
                        // Pairs with the successful WaitOne above. Every path that took the mutex
                        // reaches this line.
                        App.VBTS_Mutex.ReleaseMutex();
                    }
                }
                // Set for this message id in every branch, whether or not a file was opened, so
                // WPF does no further processing of it.
                handled = true;
            }
            // The return value is ignored for unhandled messages, and zero is the value returned
            // for the handled one.
            return IntPtr.Zero;
        }


        /// <summary>
        /// Runs on a thread-pool thread from the one-shot timer, so the work is marshalled to the
        /// UI dispatcher. It moves the window to (-7,-7), pins Width and Height to the rendered
        /// size, cycles Normal to Maximized so WPF lays out and renders the window again, and then
        /// puts back the requested sizes.
        /// </summary>
        private void RenderBugWorkAroundForTouchDevice(object state)  //Addressing rendering problem for some touch PCs (e.g. Fujitsu)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                // These are the requested Width and Height, possibly NaN when unset, not
                // ActualWidth and ActualHeight. They are restored at the end so the pinned values
                // do not persist.
                var width = this.Width;
                var height = this.Height;
                this.Left = -7;
                this.Top = -7;
                this.Width = this.ActualWidth;
                this.Height = this.ActualHeight;
                this.WindowState = WindowState.Normal;
                this.WindowState = WindowState.Maximized;
                this.Width = width;
                this.Height = height;
            }
            );
        }

        /// <summary>
        /// Expects the new DataContext to be a HostWindowViewModel; any other value, null included,
        /// fails on the cast or the first member access. It wires the tab-rebuild callback, builds
        /// the test menus and hands the window to the model, so a new view model gets a fresh menu.
        /// </summary>
        private void HostWindow_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var model = ((HostWindowViewModel)this.DataContext);

            // Assigning the delegate replaces any earlier one. The view model calls it to have the
            // ribbon tabs rebuilt when its selected plugin changes.
            model.SelectedPluginChanged = this.SelectedPluginChanged;

            // Builds the home tab's test menus from the model's category list and its available
            // plugins.
            this.AddTests(model.GetCategoryList(false), model.AvailablePlugins);

            // Gives the view model a reference to this window.
            model.MainWindow = this;
        }

        /// <summary>
        /// Rebuilds the test-adding drop-downs in homeTab.testGroup. It removes the old menu
        /// buttons, adds one button per uncategorized plugin and then one per category that has
        /// pinned plugins, and saves the pinned-plugin list if it changed. Items in the group that
        /// are not RibbonMenuButtons are left in place.
        /// </summary>
        internal void AddTests(List<CategoryInfo> categoryList, ObservableCollection<Dockable> availableDockables)
        {
            // Removes one button at a time and queries again after each removal, because removing
            // items while enumerating the ItemCollection would invalidate the enumeration.
            var thing = this.homeTab.testGroup.Items.Cast<object>().FirstOrDefault(c => c is RibbonMenuButton);
            while (thing != null)
            {
                this.homeTab.testGroup.Items.Remove(thing);
                thing = this.homeTab.testGroup.Items.Cast<object>().FirstOrDefault(c => c is RibbonMenuButton);
            }
            // Collects comma-terminated PluginIDs of pinned plugins, for example "A,B,". Only the
            // category path adds to it, because the single-plugin overload used for uncategorized
            // plugins never touches this string.
            string plugInsPinnedCommaSep = string.Empty;


            // Keeps plugins whose licence says IsAvailable, that have Category.None and that are
            // not the default plugin. Every ViewModel must be a LicensedPlugin for this cast to
            // succeed.
            List<Dockable> noCategoryPluginsList = availableDockables.Where(c => ((Melmevo.Licensing.LicensedPlugin)c.ViewModel).IsAvailable && c.PluginCategory == PluginViewModelBase.Category.None && !c.ViewModel.IsDefaultPlugin).ToList();
            // List.Sort with no comparer uses Dockable's default ordering, so Dockable must be
            // comparable.
            noCategoryPluginsList.Sort();

            foreach (Dockable dockable in noCategoryPluginsList)
            {
                // Each uncategorized plugin gets its own top-level button, with the same
                // relative-URI icon used at both sizes.
                var menuButton = new RibbonMenuButton()
                {
                    LargeImageSource = new BitmapImage(new Uri(dockable.IconSource, UriKind.Relative))
                    ,
                    SmallImageSource = new BitmapImage(new Uri(dockable.IconSource, UriKind.Relative))
                };
                // The label is bound to the plugin's Title, so a changed title updates the button
                // without a rebuild.
                menuButton.SetBinding(RibbonMenuButton.LabelProperty, new Binding("Title") { Source = dockable });
                var testPanelGrid = new Grid();
                this.BuildTestAddingPanel(dockable, testPanelGrid);
                // The single Grid built above is the drop-down's only item. It holds the New test
                // row and the plugin's saved settings.
                menuButton.ItemsSource = new List<Grid> { testPanelGrid };
                // This style gives each MenuItem a bare ContentControl bound to the item as its
                // template. The Grid then renders as it is, without menu-item chrome or
                // highlighting.
                Style style = new Style(typeof(MenuItem));
                ControlTemplate template = new ControlTemplate();
                FrameworkElementFactory presenter = new FrameworkElementFactory(typeof(System.Windows.Controls.ContentControl));
                presenter.SetBinding(ContentControl.ContentProperty, new Binding());
                template.VisualTree = presenter;
                Setter setter = new Setter(Control.TemplateProperty, template);
                style.Setters.Add(setter);
                menuButton.ItemContainerStyle = style;
                this.homeTab.testGroup.Items.Add(menuButton);
            }

            // Each category becomes one button whose drop-down lists its pinned plugins, each with
            // its selectable rows.
            foreach (CategoryInfo category in categoryList)
            {
                // Category.None is skipped here because those plugins already got individual
                // buttons above.
                if (category.Category != PluginViewModelBase.Category.None)
                {
                    var largeMenuButton = new RibbonMenuButton()
                    {
                        LargeImageSource = new BitmapImage(new Uri(category.LargeImage, UriKind.Relative))
                    };
                    largeMenuButton.SetBinding(RibbonMenuButton.LabelProperty, new Binding("Text") { Source = category });
                    // The small image is optional. Without one, only the large image is set.
                    if (!string.IsNullOrEmpty(category.SmallImage))
                    {
                        largeMenuButton.SmallImageSource = new BitmapImage(new Uri(category.SmallImage, UriKind.Relative));
                    }
                    // Unlike the uncategorized filter, default plugins are not excluded here; the
                    // list overload of BuildTestAddingPanel skips them itself.
                    var dockablesInCategory = availableDockables.Where(c => ((Melmevo.Licensing.LicensedPlugin)c.ViewModel).IsAvailable && c.PluginCategory == category.Category).ToList();
                    dockablesInCategory.Sort();
                    var pluginCategoryPanels = new List<Grid>();
                    // Only pinned non-default plugins produce rows, and their IDs are appended to
                    // plugInsPinnedCommaSep through the ref parameter.
                    var subButtonCategoryPanel = this.BuildTestAddingPanel(dockablesInCategory, ref plugInsPinnedCommaSep);
                    pluginCategoryPanels.Add(subButtonCategoryPanel);
                    Style style = new Style(typeof(MenuItem));
                    ControlTemplate template = new ControlTemplate();
                    FrameworkElementFactory presenter = new FrameworkElementFactory(typeof(System.Windows.Controls.ContentControl));
                    presenter.SetBinding(ContentControl.ContentProperty, new Binding());
                    template.VisualTree = presenter;
                    Setter setter = new Setter(Control.TemplateProperty, template);
                    style.Setters.Add(setter);
                    largeMenuButton.ItemContainerStyle = style;
                    largeMenuButton.ItemsSource = pluginCategoryPanels;
                    // A category button is added only when at least one plugin produced rows, so a
                    // category with nothing pinned does not appear.
                    if (subButtonCategoryPanel.Children.Count > 0)
                    {
                        this.homeTab.testGroup.Items.Add(largeMenuButton);
                    }
                }
            }
            // The setting is written only when the string differs, so a rebuild with the same pins
            // does not save. The string follows category order and then sorted plugin order, so
            // reordering alone also counts as a change.
            if (Properties.Settings.Default.PluginsPinned != plugInsPinnedCommaSep)
            {
                Properties.Settings.Default.PluginsPinned = plugInsPinnedCommaSep;
                Properties.Settings.Default.Save();
            }
        }

        /// <summary>
        /// Stacks, in one grid, a header row (16 px icon and bold title) for each pinned
        /// non-default plugin, followed by that plugin's selectable rows. For example, pinned
        /// plugins A with one saved setting and B with two give seven rows: A, New test, setting,
        /// B, New test, setting, setting.
        /// </summary>
        private Grid BuildTestAddingPanel(IEnumerable<Dockable> dockables, ref string pinnedPlugins)
        {
            Grid parentGrid = new Grid();
            foreach (Dockable dockable in dockables)
            {
                // Runs for every plugin, pinned or not, and before Pinned is read below.
                dockable.ViewModel.PinChangeApplied();
                if (!dockable.ViewModel.IsDefaultPlugin && dockable.ViewModel.Pinned)
                {
                    // Records the pinned plugin's PluginID followed by a comma, so the caller can
                    // compare the result with the saved setting.
                    pinnedPlugins += ((Melmevo.Licensing.LicensedPlugin)dockable.ViewModel).PluginID + ",";

                    // Each row has Auto height, and every child is put in row Count - 1, so rows
                    // stack in the order they are created.
                    parentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                    Border pnlMain = new Border();

                    Grid pnlInner = new Grid() { Margin = new Thickness(5, 5, 0, 5) };
                    pnlInner.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
                    pnlInner.ColumnDefinitions.Add(new ColumnDefinition());
                    // The icon comes from a relative URI and is fixed at 16 by 16.
                    Image image = new Image() { Source = new BitmapImage(new Uri(dockable.ViewModel.IconSource, UriKind.Relative)), Width = 16, Height = 16, VerticalAlignment = VerticalAlignment.Center };
                    TextBlock txtText = new TextBlock() { FontWeight = System.Windows.FontWeights.Bold, Margin = new Thickness(5, 0, 5, 0), VerticalAlignment = VerticalAlignment.Center };
                    txtText.SetBinding(System.Windows.Controls.TextBlock.TextProperty, new Binding("Title") { Source = dockable.ViewModel });
                    // Header rows get no MouseDown handler and no hover binding, so only the rows
                    // added below react to clicks.
                    pnlMain.Background = SystemColors.ActiveCaptionBrush;
                    Grid.SetColumn(image, 0);
                    Grid.SetColumn(txtText, 1);
                    pnlInner.Children.Add(image);
                    pnlInner.Children.Add(txtText);

                    pnlMain.Child = pnlInner;
                    Grid.SetRow(pnlMain, parentGrid.RowDefinitions.Count - 1);
                    parentGrid.Children.Add(pnlMain);

                    // Appends this plugin's selectable rows directly beneath its header, in the
                    // same parent grid.
                    this.BuildTestAddingPanel(dockable, parentGrid);
                }
            }
            return parentGrid;
        }
        /// <summary>
        /// Adds one clickable row per entry: first a fixed "NewTest" entry, then saved settings
        /// whose PluginType equals the full type name of the plugin's view model, ordered by
        /// OrderBy and then Name. Each row's Tag tells the click handler what to build.
        /// </summary>
        private void BuildTestAddingPanel(Dockable dockable, Grid parentGrid)
        {
            PluginSettingPersistenceCollection persistenceCollection = Properties.Settings.Default.PluginSettings;
            Dictionary<string, PluginSettingPersistence> defaultPluginSettings = new Dictionary<string, PluginSettingPersistence>();
            // "NewTest" acts as a sentinel key for the empty-test row. Its displayed text is the
            // localized resource, not the key.
            defaultPluginSettings.Add("NewTest", new PluginSettingPersistence() { Name = PluginBase.Properties.Resources.NewTest });
            // With no saved settings collection, the menu holds only the New test row.
            if(persistenceCollection != null)
            {
                foreach (PluginSettingPersistence defaultPluginSetting in persistenceCollection.Where(c => c.PluginType == dockable.ViewModel.GetType().FullName).OrderBy(d => d.OrderBy).ThenBy(d=>d.Name))
                {
                    // Names are the dictionary keys, so Dictionary.Add throws ArgumentException if
                    // two saved settings share a Name or one is named "NewTest".
                    defaultPluginSettings.Add(defaultPluginSetting.Name, defaultPluginSetting);
                }
            }

            foreach (string defaultPluginSettingKey in defaultPluginSettings.Keys)
            {
                parentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                Border pnlMain = new Border();

                Grid pnlInner = new Grid() { Margin = new Thickness(10, 5, 5, 5) };
                pnlInner.ColumnDefinitions.Add(new ColumnDefinition());
                TextBlock txtText2 = new TextBlock() { Text = defaultPluginSettingKey, HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Center };
                // The sentinel row shows the localized text and re-registers for culture changes,
                // using the TextBlock itself as the weakly held recipient.
                if (defaultPluginSettingKey == "NewTest")
                {
                    txtText2.Text = PluginBase.Properties.Resources.NewTest;
                    WeakReferenceMessenger.Default.Register<Melmevo.VBOXTestSuite.PluginBase.Messages.UICultureChangedMessage>(txtText2, (r, o) => txtText2.Text = PluginBase.Properties.Resources.NewTest);
                }
                else
                {
                    txtText2.Text = defaultPluginSettingKey;
                }
                pnlMain.Background = Brushes.White;
                // A saved setting's row carries that PluginSettingPersistence as its Tag. The New
                // test row, or an entry whose value is null, carries the plugin's Dockable, which
                // the click handler clones.
                if ((defaultPluginSettingKey != "NewTest") && (defaultPluginSettings[defaultPluginSettingKey] != null))
                {
                    pnlMain.Tag = defaultPluginSettings[defaultPluginSettingKey];
                }
                else
                {
                    pnlMain.Tag = dockable;
                }
                // A click on the row goes to PluginReplace_MouseDown, which reads the Tag set just
                // above.
                pnlMain.MouseDown += new MouseButtonEventHandler(this.PluginReplace_MouseDown);
                Grid.SetColumn(txtText2, 0);
                pnlInner.Children.Add(txtText2);
                pnlMain.Child = pnlInner;
                Grid.SetRow(pnlMain, parentGrid.RowDefinitions.Count - 1);
                parentGrid.Children.Add(pnlMain);

                // The binding replaces the White background set above. The border's own
                // IsMouseOver drives BoolToBrushConverter, with the hover gradient and White
                // passed as the parameter.
                pnlMain.SetBinding(Border.BackgroundProperty, new Binding() { RelativeSource = new RelativeSource(RelativeSourceMode.Self), Converter = new BoolToBrushConverter(), ConverterParameter = new object[] {this.mouseOverBackgroundBrushSameAsMSRibbon, Brushes.White }, Path = new PropertyPath("IsMouseOver") });
                // The border brush follows the same IsMouseOver source, with the frozen hover
                // border brush as the parameter.
                pnlMain.SetBinding(Border.BorderBrushProperty, new Binding() { RelativeSource = new RelativeSource(RelativeSourceMode.Self), Converter = new BoolToBrushConverter(), ConverterParameter = this.mouseOverBorderBrushSameAsMSRibbon, Path = new PropertyPath("IsMouseOver") });
            }
        }

        /// <summary>
        /// Builds a fresh Dockable from the clicked row and asks the model to make it the active
        /// one. The ribbon tabs are rebuilt only when ReplaceActiveDockable reports success.
        /// </summary>
        private void PluginReplace_MouseDown(object sender, MouseButtonEventArgs e)
        {
            var panel = (Border)sender;
            var model = ((HostWindowViewModel)this.DataContext);
            Dockable dockable = null;

            var pluginSettings = panel.Tag as PluginSettingPersistence;
            if (pluginSettings != null)
            {
                // For a saved setting, the serialised PluginContents goes through
                // RemoveHardCodedPath and is then deserialised by the model.
                dockable = model.GetDockableFromSerialisation(Persistence.PersistenceObject.RemoveHardCodedPath(pluginSettings.PluginContents));
            }
            else
            {
                var defaultDockable = panel.Tag as Dockable;
                if (defaultDockable != null)
                {
                    // For the New test row, a clone is handed over instead of the Dockable the
                    // menu holds. If Clone returns something that is not a Dockable, nothing
                    // happens.
                    dockable = defaultDockable.Clone() as Dockable;
                }
            }
            if (dockable != null)
            {
                if (model.ReplaceActiveDockable(dockable))
                {
                    // Passing added = false lets SelectedPluginChanged keep the context the
                    // previous plugin was showing, when the new plugin has it visible.
                    this.SelectedPluginChanged(dockable.ViewModel, false);
                }
            }
        }

        /// <summary>
        /// Rebuilds the plugin-specific ribbon tabs, with three cases. Null removes the tabs and
        /// empties the layout button. A loaded plugin gets new tabs and a two-way binding from the
        /// selected tab to its CurrentContext. A plugin not yet loaded is deferred until
        /// PluginLoadedCompletlyMessage arrives. DropDownClosed is detached first and reattached
        /// last so each button keeps exactly one subscription.
        /// </summary>
        internal void SelectedPluginChanged(PluginViewModelBase plugin, bool added)
        {
            // Every ribbon item must be a RibbonTab, and every tab item a RibbonGroup, for these
            // foreach casts to succeed.
            foreach (RibbonTab tab in this.mainRibbon.Items)
            {
                foreach (RibbonGroup group in tab.Items)
                {
                    foreach (object item in group.Items)
                    {
                        RibbonMenuButton menuButton = item as RibbonMenuButton;
                        if (menuButton != null)
                        {
                            menuButton.DropDownClosed -= this.menuButton_DropDownClosed;
                        }
                    }
                }
            }
            // Finds the old plugin tabs by the LayoutContext in their Tag, clears their
            // DataContext so their bindings let go of the old plugin, and removes them. The static
            // screen-capture view model is disposed even when no Video tab was found.
            Action ClearPluginSpecificTabs = () =>
            {
                ItemCollection mainRibbonItems = this.mainRibbon.Items;
                RibbonTab TestSetupTab = mainRibbonItems.Cast<RibbonTab>().FirstOrDefault(c => c.Tag != null && (LayoutContext)c.Tag == LayoutContext.TestSetup);
                if (TestSetupTab != null)
                {
                    TestSetupTab.DataContext = null;
                    mainRibbonItems.Remove(TestSetupTab);
                }
                RibbonTab dashboardTab = mainRibbonItems.Cast<RibbonTab>().FirstOrDefault(c => c.Tag != null && (LayoutContext)c.Tag == LayoutContext.Dashboard);
                if (dashboardTab != null)
                {
                    dashboardTab.DataContext = null;
                    mainRibbonItems.Remove(dashboardTab);
                }
                RibbonTab graphTab = mainRibbonItems.Cast<RibbonTab>().FirstOrDefault(c => c.Tag != null && (LayoutContext)c.Tag == LayoutContext.Graph);
                if (graphTab != null)
                {
                    graphTab.DataContext = null;
                    mainRibbonItems.Remove(graphTab);
                }
                RibbonTab MapTab = mainRibbonItems.Cast<RibbonTab>().FirstOrDefault(c => c.Tag != null && (LayoutContext)c.Tag == LayoutContext.Map);
                if (MapTab != null)
                {
                    MapTab.DataContext = null;
                    mainRibbonItems.Remove(MapTab);
                }
                RibbonTab VideoTab = mainRibbonItems.Cast<RibbonTab>().FirstOrDefault(c => c.Tag != null && (LayoutContext)c.Tag == LayoutContext.Video);
                if (VideoTab != null)
                {
                    // The screen-capture group sets its own DataContext, so clearing the tab's
                    // DataContext does not reach it and it must be cleared separately.
                    ScreenCaptureExtension.ScreenCaptureRibbonGroup screenCaptureRibbonGroup = VideoTab.Items.Cast<Object>().FirstOrDefault(c => c is ScreenCaptureExtension.ScreenCaptureRibbonGroup) as ScreenCaptureExtension.ScreenCaptureRibbonGroup;
                    if (screenCaptureRibbonGroup != null)
                        screenCaptureRibbonGroup.DataContext = null;
                    VideoTab.DataContext = null;
                    mainRibbonItems.Remove(VideoTab);
                }
                ScreenCaptureExtension.ScreenCaptureViewModel.Dispose();
            };
            if (plugin == null)
            {
                ClearPluginSpecificTabs();
                // With no plugin selected, the layout button is emptied.
                this.RefreshLayoutButton(null);
            }
            else if (plugin.IsPluginLoaded)
            {
                // Clearing the binding before tabs are removed and re-added stops those changes
                // writing a selection back into a plugin's CurrentContext through the two-way
                // binding set below.
                BindingOperations.ClearBinding(this.mainRibbon, System.Windows.Controls.Primitives.Selector.SelectedItemProperty);
                var layoutContextObjects = new Dictionary<LayoutContext, RibbonTab>();
                // Layout maps to the first ribbon item, which is expected to be the home tab.
                layoutContextObjects.Add(LayoutContext.Layout, (RibbonTab)this.mainRibbon.Items[0]);
                ItemCollection mainRibbonItems = this.mainRibbon.Items;
                RibbonTab TestSetupTab = mainRibbonItems.Cast<RibbonTab>().FirstOrDefault(c => c.Tag != null && (LayoutContext)c.Tag == LayoutContext.TestSetup);
                // The default starting context is TestSetup for a MultipleRunsTestViewModel and
                // Layout for any other plugin.
                LayoutContext contextToSwitchTo = plugin is PluginBase.MultipleRunsTest.MultipleRunsTestViewModel ? LayoutContext.TestSetup : LayoutContext.Layout;
                // When switching plugins rather than adding one, the context the old plugin was
                // showing is read from the old TestSetup tab before that tab is cleared. For
                // example, leaving a plugin on Graph opens the new one on Graph if its Graph
                // layout is visible.
                if (!added && (TestSetupTab != null) && (TestSetupTab.DataContext is PluginViewModelBase)) //if a plugin was already open, stay on the same context. e.g. MRT load actually likes TestSetup, when switching from Layout in another plugin.
                {
                    contextToSwitchTo = ((PluginViewModelBase)(TestSetupTab.DataContext)).CurrentContext;
                }
                ClearPluginSpecificTabs();
                this.RefreshLayoutButton(plugin);

                // TestSetup and Video tabs are always created. Dashboard, Graph and Map return
                // null when the plugin lacks them. The order of the Add calls sets the tab order.
                TestSetupTab = this.CreateTestSetupTab(plugin);
                mainRibbonItems.Add(TestSetupTab);
                layoutContextObjects.Add(LayoutContext.TestSetup, TestSetupTab);

                RibbonTab dashboardTab = this.CreateDashboardTab(plugin);
                if (dashboardTab != null)
                {
                    mainRibbonItems.Add(dashboardTab);
                    layoutContextObjects.Add(LayoutContext.Dashboard, dashboardTab);
                }

                RibbonTab graphTab = this.CreateGraphTab(plugin);
                if (graphTab != null)
                {
                    mainRibbonItems.Add(graphTab);
                    layoutContextObjects.Add(LayoutContext.Graph, graphTab);
                }

                RibbonTab MapTab = this.CreateMapTab(plugin);
                if (MapTab != null)
                {
                    mainRibbonItems.Add(MapTab);
                    layoutContextObjects.Add(LayoutContext.Map, MapTab);
                }

                RibbonTab VideoTab = this.CreateVideoTab(plugin);
                if (VideoTab != null)
                {
                    mainRibbonItems.Add(VideoTab);
                    layoutContextObjects.Add(LayoutContext.Video, VideoTab);
                }

                // The converter maps between LayoutContext values and the tabs in the dictionary.
                // TwoWay means clicking a tab sets CurrentContext, and setting CurrentContext
                // selects the tab.
                this.mainRibbon.SetBinding(System.Windows.Controls.Primitives.Selector.SelectedItemProperty, new Binding("CurrentContext")
                {
                    Mode = BindingMode.TwoWay,
                    Source = plugin,
                    Converter = new ContextToSelectedTabConverter(layoutContextObjects)
                });

                // The chosen context is applied only if LayoutVisibilityStatus lists it as true. A
                // missing key counts as not visible.
                if ((plugin.LayoutVisibilityStatus.ContainsKey(contextToSwitchTo)) && (plugin.LayoutVisibilityStatus[contextToSwitchTo]))
                {
                    plugin.CurrentContext = contextToSwitchTo;
                }
                else //The tab we are trying to go to isn't visible (such as ScreenCapture or the last used tab for a running MRT).
                {
                    // Falls back to the plugin type's default context, under the same visibility
                    // check.
                    contextToSwitchTo = (plugin is PluginBase.MultipleRunsTest.MultipleRunsTestViewModel) ? LayoutContext.TestSetup : LayoutContext.Layout;
                    if ((plugin.LayoutVisibilityStatus.ContainsKey(contextToSwitchTo)) && (plugin.LayoutVisibilityStatus[contextToSwitchTo]))
                    {
                        plugin.CurrentContext = contextToSwitchTo;
                    }
                    else //If neither TestSetup, ScreenCapture, or the last a running MRT were pointing to the TestSetup tab.
                    {
                        // The last resort is the first context marked visible. If none is,
                        // FirstOrDefault yields a default pair and CurrentContext becomes
                        // default(LayoutContext).
                        var firstContext = plugin.LayoutVisibilityStatus.FirstOrDefault(c => c.Value);
                        plugin.CurrentContext = firstContext.Key;
                    }
                }

                // Once the tabs are built, any deferred registration from an earlier call is
                // dropped, so a late load message does not rebuild them again.
                WeakReferenceMessenger.Default.Unregister<Melmevo.VBOXTestSuite.PluginBase.Messages.PluginLoadedCompletlyMessage>(this);
            }
            else
            {
                // Unregistering first keeps a single pending callback, since
                // WeakReferenceMessenger throws if the same recipient registers twice for one
                // message type.
                WeakReferenceMessenger.Default.Unregister<Melmevo.VBOXTestSuite.PluginBase.Messages.PluginLoadedCompletlyMessage>(this);
                // The lambda captures this plugin. When the load message arrives, the tabs are
                // rebuilt with added = true, which means the default starting context.
                WeakReferenceMessenger.Default.Register<Melmevo.VBOXTestSuite.PluginBase.Messages.PluginLoadedCompletlyMessage>(this, (r, e) => { this.SelectedPluginChanged(plugin, true); });
            }
            // Reattaches DropDownClosed to every menu button now in the ribbon, including those on
            // the newly created tabs.
            foreach (RibbonTab tab in this.mainRibbon.Items)
            {
                foreach (RibbonGroup group in tab.Items)
                {
                    foreach (object item in group.Items)
                    {
                        RibbonMenuButton menuButton = item as RibbonMenuButton;
                        if (menuButton != null)
                        {
                            menuButton.DropDownClosed += this.menuButton_DropDownClosed;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Takes one UtcNow value and stamps it on the view model and on the view model of each
        /// active plugin, so all of them record the same instant for the last drop-down close.
        /// </summary>
        private void menuButton_DropDownClosed(object sender, EventArgs e)
        {
            DateTime ribbonMenuLastClosedTime = DateTime.UtcNow;
            ((HostWindowViewModel)this.DataContext).RibbonMenuLastClosedTime = ribbonMenuLastClosedTime;
            // A null ActivePlugins list is skipped, and so are dockables with a null ViewModel.
            if (((HostWindowViewModel)this.DataContext).ActivePlugins != null)
            {
                foreach (Dockable dockable in ((HostWindowViewModel)this.DataContext).ActivePlugins)
                {
                    if (dockable.ViewModel != null)
                    {
                        dockable.ViewModel.RibbonMenuLastClosedTime = ribbonMenuLastClosedTime;
                    }
                }
            }
        }

        /// <summary>
        /// Empties the layout button, then adds a gallery only when a plugin with a layout is
        /// given. The gallery holds the 200 by 200 preview plus a Reset button in an extra Auto row
        /// spanning every column. This runs on tab rebuild, after reset, after a swap and after
        /// debounced size changes.
        /// </summary>
        private void RefreshLayoutButton(PluginViewModelBase plugin)
        {
            this.homeTab.layoutButton.Items.Clear();

            if (plugin != null && plugin.HasLayout)
            {
                RibbonGallery layoutGallery = new RibbonGallery();
                // Lets the gallery scroll vertically when its content is taller than the space it
                // gets.
                ScrollViewer.SetVerticalScrollBarVisibility(layoutGallery, ScrollBarVisibility.Auto);

                // Passing true makes this the top-level preview: it gets a fixed size and the
                // click and drag handlers.
                Grid layoutGrid = this.LayoutDrawing(plugin.Layout, true);

                layoutGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                Button resetButton = new Button { Content = PluginBase.Properties.Resources.Reset, FontStyle = FontStyles.Italic };
                // The button is the weak recipient of its own culture subscription and resets its
                // caption on each change.
                WeakReferenceMessenger.Default.Register<Melmevo.VBOXTestSuite.PluginBase.Messages.UICultureChangedMessage>(resetButton, (r, o) => { resetButton.Content = PluginBase.Properties.Resources.Reset; });
                Grid.SetRow(resetButton, layoutGrid.RowDefinitions.Count - 1);
                // Spans every column of the preview so the button runs the full width under the
                // layout.
                Grid.SetColumnSpan(resetButton, layoutGrid.ColumnDefinitions.Count);
                layoutGrid.Children.Add(resetButton);

                // Reset goes through the view model, with ResetCallBack passed so the preview is
                // redrawn once the reset completes.
                resetButton.Click += (o, e) => { ((HostWindowViewModel)this.DataContext).ResetLayout(plugin, this.ResetCallBack); };
                // IsOffline has no explicit Source, so it resolves against the DataContext the
                // button inherits.
                resetButton.SetBinding(Button.IsEnabledProperty, new Binding("IsOffline"));

                layoutGallery.Items.Add(layoutGrid);
                this.homeTab.layoutButton.Items.Add(layoutGallery);
            }
        }

        /// <summary>
        /// May be called off the UI thread, so the redraw is marshalled through the dispatcher. A
        /// SelectedPlugin must exist at that point.
        /// </summary>
        private void ResetCallBack()
        {
            Helper.ApplicationCurrentDispatcher.Invoke(() => this.RefreshLayoutButton(((HostWindowViewModel)this.DataContext).SelectedPlugin.ViewModel));
        }

        /// <summary>
        /// Recursively turns a LayoutContainer into a Grid. Each row and column gets a matching
        /// definition, each child container becomes a nested grid, and each leaf becomes a bordered
        /// caption, placed by its GridRow, GridColumn and spans. Only the top-level call gets a
        /// fixed size and the mouse handlers.
        /// </summary>
        private Grid LayoutDrawing(LayoutContainer container, bool mainGrid)
        {
            ((HostWindowViewModel)this.DataContext).LayoutSizeChanged = this.Container_LayoutSizeChanged;
            container.LayoutSizeChanged += ((HostWindowViewModel)this.DataContext).LayoutSizeChanged;

            Grid layoutGrid = new Grid();

            if (mainGrid)
            {
                // The top-level preview is always 200 by 200 device-independent pixels, and star
                // rows and columns divide that space.
                layoutGrid.Height = 200;
                layoutGrid.Width = 200;
            }

            foreach (LayoutRowOrColumn layoutRow in container.Rows)
            {
                RowDefinition layoutRowDefinition = new RowDefinition();
                // An Auto row sizes to its content. Otherwise Value is in star or pixel units:
                // Value 2 with IsStar gives 2*, twice the share of a 1* row, while Value 120
                // without IsStar gives 120 px.
                if (layoutRow.IsAuto)
                {
                    layoutRowDefinition.Height = GridLength.Auto;
                }
                else
                {
                    layoutRowDefinition.Height = new GridLength(layoutRow.Value, layoutRow.IsStar ? GridUnitType.Star : GridUnitType.Pixel);
                }
                layoutGrid.RowDefinitions.Add(layoutRowDefinition);
            }

            foreach (LayoutRowOrColumn layoutColumn in container.Columns)
            {
                ColumnDefinition layoutColumnDefinition = new ColumnDefinition();
                if (layoutColumn.IsAuto)
                {
                    layoutColumnDefinition.Width = GridLength.Auto;
                }
                else
                {
                    // Columns follow the same Auto, star or pixel rule as rows.
                    layoutColumnDefinition.Width = new GridLength(layoutColumn.Value, layoutColumn.IsStar ? GridUnitType.Star : GridUnitType.Pixel);
                }
                layoutGrid.ColumnDefinitions.Add(layoutColumnDefinition);
            }

            foreach (LayoutElement layoutElement in container.LayoutElements)
            {
                FrameworkElement layoutItem;
                if (layoutElement is LayoutContainer)
                {
                    // A child container is drawn by a recursive call with mainGrid false, so
                    // nested grids get no handlers of their own.
                    layoutItem = this.LayoutDrawing((LayoutContainer)layoutElement, false);
                    // The click and drag handlers go on the top-level grid only, and only when
                    // that grid has a nested container among its elements.
                    if (mainGrid)
                    {
                        // This tunnelling handler runs before any child sees the press. The
                        // pressed element is found through the source's DataContext, which each
                        // leaf border sets to its LayoutElement. Chart toolbar, map toolbar and
                        // video button elements cannot be picked, and a valid pick marks the event
                        // handled.
                        layoutGrid.PreviewMouseDown += (o, e) =>
                        {
                            // Cleared on every press, so only a move after this press counts as a
                            // drag.
                            elementDraggedAndMoved = false;
                            if (e.OriginalSource is FrameworkElement)
                            {
                                var element = ((FrameworkElement)e.OriginalSource).DataContext as LayoutElement;
                                //Don't allow the chart toolbar or map tools to be dragged around.
                                if ((element != null) && (element.Context != LayoutContext.ChartToolbar) && (element.Context != LayoutContext.MapToolbar) && (element.Context != LayoutContext.VideoButtons))
                                {
                                    elementDragged = element;
                                    e.Handled = true;
                                }
                            }
                        };

                        // Shows the SizeAll cursor while a visible element is held over a visible,
                        // swappable target. It shows No over an invalid target and Hand when the
                        // held element is hidden or nothing is held. Any move while holding counts
                        // as a drag.
                        layoutGrid.PreviewMouseMove += (o, e) =>
                        {
                            if (elementDragged != null)
                            {
                                elementDraggedAndMoved = true;
                                if (elementDragged.Visible)
                                {
                                    var element = ((FrameworkElement)e.OriginalSource).DataContext as LayoutElement;
                                    if ((element != null) && (element.Visible) && (element.Context != LayoutContext.ChartToolbar) && (element.Context != LayoutContext.MapToolbar) && (element.Context != LayoutContext.VideoButtons))
                                    {
                                        layoutGrid.Cursor = Cursors.SizeAll;
                                    }
                                    else
                                    {
                                        layoutGrid.Cursor = Cursors.No;
                                    }
                                }
                                else
                                {
                                    layoutGrid.Cursor = Cursors.Hand;
                                }
                            }
                            else
                            {
                                layoutGrid.Cursor = Cursors.Hand;
                            }
                        };

                        // Leaving the preview drops the held element, but only when the event
                        // source has a non-null DataContext.
                        layoutGrid.MouseLeave += (o, e) =>
                        {
                            var frameworkElement = e.OriginalSource as FrameworkElement;
                            if ((frameworkElement != null) && (frameworkElement.DataContext != null))
                            {
                                if (elementDragged != null)
                                {
                                    elementDragged = null;
                                }
                            }
                        };

                        // Resolves the gesture on release. Press and release on the same element
                        // without moving toggles its Visible flag. Release on another valid
                        // element, with both visible, swaps them and redraws the preview. The held
                        // element is always cleared, and the event is handled unless it came from
                        // a Button, so the Reset button still gets its click.
                        layoutGrid.PreviewMouseUp += (o, e) =>
                        {
                            layoutGrid.Cursor = Cursors.Hand;
                            if (elementDragged != null)
                            {
                                // Dragged, which drives the caption's grey foreground binding, is
                                // reset before anything else.
                                elementDragged.Dragged = false;
                                if (e.OriginalSource is FrameworkElement)
                                {
                                    var element = ((FrameworkElement)e.OriginalSource).DataContext as LayoutElement;
                                    if ((element != null) && (element.Context != LayoutContext.ChartToolbar) && (element.Context != LayoutContext.MapToolbar) && (element.Context != LayoutContext.VideoButtons))
                                    {
                                        if (element == elementDragged)
                                        {
                                            if (!elementDraggedAndMoved)
                                            {
                                                // For example, clicking a visible element hides it
                                                // and clicking it again shows it. Either way its
                                                // bold-or-normal caption and its tooltip follow
                                                // through the bindings.
                                                element.Visible = !element.Visible;
                                            }
                                        }
                                        else
                                        {
                                            if ((element.Visible) && (elementDragged.Visible))
                                            {
                                                // The drop target's ElementDraggedOver link is
                                                // cleared before the swap.
                                                element.ElementDraggedOver = null;
                                                LayoutManager.SwapElements(elementDragged, element);
                                                // The preview is redrawn from the updated layout
                                                // after the swap.
                                                this.RefreshLayoutButton(((HostWindowViewModel)this.DataContext).SelectedPlugin.ViewModel);
                                            }
                                        }
                                    }
                                }
                                elementDragged = null;
                            }
                            if (!(e.OriginalSource is Button))
                            {
                                e.Handled = true;
                            }
                        };
                    }
                }
                else
                {
                    // Each leaf is a Border whose DataContext is its LayoutElement. The caption
                    // bindings and the grid's mouse handlers both rely on this to find the
                    // element.
                    var border = new Border();
                    border.DataContext = layoutElement;
                    Grid layoutDetails = new Grid();
                    layoutDetails.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                    layoutDetails.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                    layoutDetails.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                    layoutDetails.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                    layoutDetails.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                    layoutDetails.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                    TextBlock captionText = new TextBlock() { HorizontalAlignment = System.Windows.HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center, TextWrapping = System.Windows.TextWrapping.Wrap };
                    border.AllowDrop = true;
                    Grid.SetColumn(captionText, 1);
                    Grid.SetRow(captionText, 1);

                    border.Child = captionText;
                    // The tooltip follows Visible through BoolToObjectConverter, with the Hide and
                    // Show strings as the parameter.
                    border.SetBinding(Border.ToolTipProperty, new Binding() { Path = new PropertyPath("Visible"), Converter = new BoolToObjectConverter(), ConverterParameter = new string[] { Properties.Resources.Hide, Properties.Resources.Show } });
                    captionText.SetBinding(TextBlock.TextProperty, new Binding() { Path = new PropertyPath("Caption") });
                    // Font weight follows Visible, with Bold and Normal as the parameter.
                    captionText.SetBinding(TextBlock.FontWeightProperty, new Binding() { Path = new PropertyPath("Visible"), Converter = new BoolToObjectConverter(), ConverterParameter = new FontWeight[] { FontWeights.Bold, FontWeights.Normal } });
                    // Foreground follows Dragged, with LightGray and Black as the parameter.
                    captionText.SetBinding(TextBlock.ForegroundProperty, new Binding() { Path = new PropertyPath("Dragged"), Converter = new BoolToObjectConverter(), ConverterParameter = new Brush[] { Brushes.LightGray, Brushes.Black } });
                    // The background combines the border's own IsMouseOver and the element's
                    // Visible through BoolsToObjectConverter, choosing among the three brushes
                    // passed in.
                    MultiBinding mouseOverMultiBinding = new MultiBinding() { Converter = new BoolsToObjectConverter(), ConverterParameter = new Brush[] { System.Windows.SystemColors.InfoBrush, Brushes.White, Brushes.Transparent } };
                    mouseOverMultiBinding.Bindings.Add(new Binding("IsMouseOver") { RelativeSource = new RelativeSource(RelativeSourceMode.Self) });
                    mouseOverMultiBinding.Bindings.Add(new Binding("Visible"));
                    border.SetBinding(Border.BackgroundProperty, mouseOverMultiBinding);
                    // Map toolbar and video button elements get no hover handlers. A chart toolbar
                    // element gets the font growth but is excluded from the drop marker by the
                    // check inside.
                    if (layoutElement.Context != LayoutContext.MapToolbar && layoutElement.Context != LayoutContext.VideoButtons)
                    {
                        border.MouseEnter += (o, e) =>
                        {
                            var element = border.DataContext as LayoutElement;
                            // The font grows by 2 on enter and shrinks by 2 on leave, so the pair
                            // leaves the size unchanged.
                            captionText.FontSize += 2;
                            // A drop marker is shown only while a different element is held, both
                            // are visible and the target is swappable.
                            if ((element != null) && (elementDragged != null) && (element != elementDragged) && (element.Visible) && (elementDragged.Visible) && (element.Context != LayoutContext.ChartToolbar) && (element.Context != LayoutContext.MapToolbar) && (element.Context != LayoutContext.VideoButtons))
                            {
                                AdornerLayer layer = AdornerLayer.GetAdornerLayer(border);
                                if (layer != null)
                                {
                                    // FindResource throws if "LayOutDropTemplate" cannot be found
                                    // from this window.
                                    var template = FindResource("LayOutDropTemplate") as DataTemplate;
                                    element.ElementDraggedOver = elementDragged;
                                    // The adorner is kept in the border's Tag so MouseLeave can
                                    // detach it.
                                    border.Tag = new Melmevo.WPF.Utilities.CustomInsertionAdorner(template, border, layer, Brushes.Green);
                                }
                            }
                        };

                        // Clears the drag-over link, detaches and forgets any adorner, and undoes
                        // the font growth.
                        border.MouseLeave += (o, e) =>
                        {
                            var element = border.DataContext as LayoutElement;
                            if (element != null)
                            {
                                element.ElementDraggedOver = null;
                            }
                            CustomInsertionAdorner adorner = border.Tag as CustomInsertionAdorner;
                            if (adorner != null)
                            {
                                adorner.Detach();
                                border.Tag = null;
                            }
                            captionText.FontSize -= 2;

                        };
                    }
                    // Every leaf gets a one-pixel border in the system active border colour.
                    border.BorderThickness = new Thickness(1);
                    border.BorderBrush = SystemColors.ActiveBorderBrush;
                    layoutItem = border;
                }
                // Places the item by the element's own row, column and spans, so the grid matches
                // the layout model.
                Grid.SetRow(layoutItem, layoutElement.GridRow);
                Grid.SetRowSpan(layoutItem, layoutElement.RowSpan);
                Grid.SetColumn(layoutItem, layoutElement.GridColumn);
                Grid.SetColumnSpan(layoutItem, layoutElement.ColumnSpan);
                layoutGrid.Children.Add(layoutItem);
            }

            return layoutGrid;
        }

        /// <summary>
        /// A timer callback on a thread-pool thread, so the work is marshalled to the UI
        /// dispatcher. It redraws the preview when a plugin with a view model is selected, then
        /// disposes the timer under the lock so the next size change starts a fresh countdown.
        /// </summary>
        private void LayOutRefreshDue(object state)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (((HostWindowViewModel)this.DataContext).SelectedPlugin != null && ((HostWindowViewModel)this.DataContext).SelectedPlugin.ViewModel != null)
                {
                    this.RefreshLayoutButton(((HostWindowViewModel)this.DataContext).SelectedPlugin.ViewModel);
                }
                lock (this.layoutRefreshLocker)
                {
                    if (this.layoutRefreshTimer != null)
                    {
                        this.layoutRefreshTimer.Dispose();
                        this.layoutRefreshTimer = null;
                    }
                }
            }
            );
        }


        /// <summary>
        /// Debounces size changes. The first change starts a 1000 ms one-shot timer, and each later
        /// change restarts the countdown through Change. For example, changes at 0, 400 and 900 ms
        /// give a single redraw at about 1900 ms.
        /// </summary>
        private void Container_LayoutSizeChanged(object sender, EventArgs e)
        {
            lock (this.layoutRefreshLocker)
            {
                if (this.layoutRefreshTimer == null)
                {
                    // Period -1 (Timeout.Infinite) makes the timer fire once. LayOutRefreshDue
                    // disposes it afterwards.
                    this.layoutRefreshTimer = new Timer(this.LayOutRefreshDue, null, 1000, -1);
                }
                else
                {
                    this.layoutRefreshTimer.Change(1000, -1);
                }
            }
        }

        /// <summary>
        /// Returns null for a plugin without a dashboard, so the caller adds no tab. The Tag is
        /// what ClearPluginSpecificTabs and the selected-tab map use to find this tab later.
        /// </summary>
        private RibbonTab CreateDashboardTab(PluginViewModelBase plugin)
        {
            if (plugin.HasDashboard)
            {
                PluginBase.DashBoard.DashboardRibbonTab dashboardRibbonTab = new PluginBase.DashBoard.DashboardRibbonTab() { DataContext = plugin, Tag = LayoutContext.Dashboard };
                // Visibility follows IsDashboardLayoutVisible through
                // BooleanToVisibilityConverter, as a one-way binding to the plugin.
                dashboardRibbonTab.SetBinding(RibbonTab.VisibilityProperty, new Binding() { Path = new PropertyPath("IsDashboardLayoutVisible"), Mode = BindingMode.OneWay, Source = plugin, Converter = new BooleanToVisibilityConverter() }); //Both will be needed, Dashboard tab Visibility is used to show it as active when the plugin first opens prior to CurrentContext being set.
                // The header style comes from the plugin's SuggestedContext compared against
                // Dashboard by the shared converter.
                dashboardRibbonTab.SetBinding(RibbonTab.HeaderStyleProperty, new Binding() { Path = new PropertyPath("SuggestedContext"), Mode = BindingMode.OneWay, Source = plugin, Converter = this.contextToHeaderStyleConverter, ConverterParameter = PluginBase.LayoutContext.Dashboard });
                return dashboardRibbonTab;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Same pattern as the Dashboard tab, driven by HasGraph and IsGraphLayoutVisible, and
        /// tagged Graph.
        /// </summary>
        private RibbonTab CreateGraphTab(PluginViewModelBase plugin)
        {
            if (plugin.HasGraph)
            {
                PluginBase.Graph.GraphAreaRibbonTab graphAreaRibbonTab = new PluginBase.Graph.GraphAreaRibbonTab() { DataContext = plugin, Tag = LayoutContext.Graph };
                graphAreaRibbonTab.SetBinding(RibbonTab.VisibilityProperty, new Binding() { Path = new PropertyPath("IsGraphLayoutVisible"), Mode = BindingMode.OneWay, Source = plugin, Converter = new BooleanToVisibilityConverter() }); //Both will be needed, Graph tab Visibility is used to show it as active when the plugin first opens prior to CurrentContext being set.
                graphAreaRibbonTab.SetBinding(RibbonTab.HeaderStyleProperty, new Binding() { Path = new PropertyPath("SuggestedContext"), Mode = BindingMode.OneWay, Source = plugin, Converter = this.contextToHeaderStyleConverter, ConverterParameter = PluginBase.LayoutContext.Graph });
                return graphAreaRibbonTab;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Same pattern, driven by HasMap and IsMapLayoutVisible, and tagged Map.
        /// </summary>
        private RibbonTab CreateMapTab(PluginViewModelBase plugin)
        {
            if (plugin.HasMap)
            {
                PluginBase.Map.MapAreaRibbonTab mapAreaRibbonTab = new PluginBase.Map.MapAreaRibbonTab() { DataContext = plugin, Tag = LayoutContext.Map };
                mapAreaRibbonTab.SetBinding(RibbonTab.VisibilityProperty, new Binding() { Path = new PropertyPath("IsMapLayoutVisible"), Mode = BindingMode.OneWay, Source = plugin, Converter = new BooleanToVisibilityConverter() }); //Both will be needed, Map tab Visibility is used to show it as active when the plugin first opens prior to CurrentContext being set.
                mapAreaRibbonTab.SetBinding(RibbonTab.HeaderStyleProperty, new Binding() { Path = new PropertyPath("SuggestedContext"), Mode = BindingMode.OneWay, Source = plugin, Converter = this.contextToHeaderStyleConverter, ConverterParameter = PluginBase.LayoutContext.Map });
                return mapAreaRibbonTab;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Always creates a tab, with no capability check. The screen-capture group is inserted at
        /// index 1, so the VideoAreaRibbonTab must already hold at least one item. The view model
        /// keeps a reference back to the tab.
        /// </summary>
        private RibbonTab CreateVideoTab(PluginViewModelBase plugin)
        {
            PluginBase.Video.VideoAreaRibbonTab videoAreaRibbonTab = new PluginBase.Video.VideoAreaRibbonTab() { DataContext = plugin, Tag = LayoutContext.Video };
            // Obtains the screen-capture view model from the window view model's
            // ScreenCaptureProvider and this window. ClearPluginSpecificTabs disposes it on the
            // next rebuild.
            ScreenCaptureExtension.ScreenCaptureViewModel screenCaptureViewModel = ScreenCaptureExtension.ScreenCaptureViewModel.GetInstance(((HostWindowViewModel)this.DataContext).ScreenCaptureProvider, this);
            videoAreaRibbonTab.Items.Insert(1, new ScreenCaptureExtension.ScreenCaptureRibbonGroup() { DataContext = screenCaptureViewModel });
            screenCaptureViewModel.ribbonTab = videoAreaRibbonTab;
            videoAreaRibbonTab.Visibility = Visibility.Visible; //Must visible for the Content Control in the RibbonGroup to be visible, (it will be able to draw into the space)
            videoAreaRibbonTab.SetBinding(RibbonTab.HeaderStyleProperty, new Binding() { Path = new PropertyPath("SuggestedContext"), Mode = BindingMode.OneWay, Source = plugin, Converter = this.contextToHeaderStyleConverter, ConverterParameter = PluginBase.LayoutContext.Video });
            return videoAreaRibbonTab;
        }

        /// <summary>
        /// Builds the TestSetup tab. Its groups come in this order: test; gates if present and not
        /// hidden; the plugin's Home commands if any; the dynamic-column, run and
        /// frequency-distribution groups for a MultipleRunsTestViewModel only; then session and
        /// help.
        /// </summary>
        private RibbonTab CreateTestSetupTab(PluginViewModelBase plugin)
        {
            RibbonTab testSetuptab = new RibbonTab() { Header = Properties.Resources.TestSetup };
            // The tab header re-localizes on culture change, with the tab as the weak recipient.
            WeakReferenceMessenger.Default.Register<Melmevo.VBOXTestSuite.PluginBase.Messages.UICultureChangedMessage>(testSetuptab, (r, o) => { testSetuptab.Header = Properties.Resources.TestSetup; });
            testSetuptab.Tag = LayoutContext.TestSetup;
            testSetuptab.DataContext = plugin;

            testSetuptab.Items.Add(new Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest.TestSetupRibbonGroups.TestRibbonGroup());

            PluginBase.MultipleRunsTest.TestSetupRibbonGroups.GateRibbonGroup gateRibbonGroup = plugin.GatesRibbonGroup;
            // The gates group is added only when the plugin supplies one and HideGatesFromRibbon
            // is false.
            if (gateRibbonGroup != null && !plugin.HideGatesFromRibbon)
            {
                testSetuptab.Items.Add(gateRibbonGroup);
            }

            if (plugin.PluginSpecificCommandInfos != null)
            {
                PluginBase.MultipleRunsTest.TestSetupRibbonGroups.PluginSpecificRibbonGroup ribbonGroup = plugin.PluginSpecificRibbonGroup(PluginBase.ePluginCommandTab.Home);
                // A plugin-specific group with no items is left out, so no empty group appears.
                if (ribbonGroup != null && ribbonGroup.Items.Count > 0)
                {
                    testSetuptab.Items.Add(ribbonGroup);
                }
            }

            if (plugin is PluginBase.MultipleRunsTest.MultipleRunsTestViewModel)
            {
                var dynamicColumnGroup = new Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest.TestSetupRibbonGroups.DynamicColumnRibbonGroup();
                testSetuptab.Items.Add(dynamicColumnGroup);

                var runGroup = new Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest.TestSetupRibbonGroups.RunRibbonGroup();
                testSetuptab.Items.Add(runGroup);

                var freqGroup = new Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest.TestSetupRibbonGroups.FreqDistRibbonGroup();
                testSetuptab.Items.Add(freqGroup);
            }

            var sessionGroup = new Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest.TestSetupRibbonGroups.SessionRibbonGroup();
            testSetuptab.Items.Add(sessionGroup);

            var helpGroup = new Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest.TestSetupRibbonGroups.HelpRibbonGroup();
            testSetuptab.Items.Add(helpGroup);

            testSetuptab.SetBinding(RibbonTab.HeaderStyleProperty, new Binding() { Path = new PropertyPath("SuggestedContext"), Mode = BindingMode.OneWay, Source = plugin, Converter = this.contextToHeaderStyleConverter, ConverterParameter = PluginBase.LayoutContext.TestSetup });
            return testSetuptab;
        }

        /// <summary>
        /// The sender's DataContext must be a Dockable. Pressing the header switches that plugin to
        /// its TestSetup context.
        /// </summary>
        private void PluginsTabHeader_MouseDown(object sender, MouseButtonEventArgs e)
        {
            var innerDockable = (sender as FrameworkElement).DataContext as Dockable;
            if (innerDockable.ViewModel != null)
            {
                innerDockable.ViewModel.CurrentContext = LayoutContext.TestSetup;
            }
        }

        /// <summary>
        /// Activates, un-minimizes and raises the window to topmost before the view model handles
        /// closing. Placement is read after un-minimizing, so the stored show state is never
        /// minimized. ApplicationClosing may set e.Cancel.
        /// </summary>
        private void mainWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (!this.IsActive)
            {
                this.Activate();
            }
            if (this.WindowState == WindowState.Minimized)
            {
                this.WindowState = WindowState.Maximized;
            }

            this.Topmost = true;

            WindowPlacement placement;
            GetWindowPlacement(new WindowInteropHelper(this).Handle, out placement);

            ((HostWindowViewModel)this.DataContext).ApplicationClosing(e, new WindowPlacementSetting(placement));

            // If closing is cancelled, Topmost is dropped. Otherwise the window stays topmost
            // until it closes.
            if (e.Cancel)
            {
                this.Topmost = false;
            }
        }

        /// <summary>
        /// Commits an edit in progress when the press falls outside its EditableTextBlock, then
        /// classifies the press. It can land on the ribbon or a ribbon gallery or menu item, on a
        /// chart, on a DrawingBoard, or inside the popup named "MapTooltipPopupWindow". Each test
        /// runs only if the earlier ones failed, and the results go to the view model.
        /// </summary>
        private void mainWindow_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Looks up focus in the focus scope of the window that raised the event.
            var focusedElement = FocusManager.GetFocusedElement(sender as DependencyObject);
            if (focusedElement is TextBox)
            {
                var editableTextBlock = ((FrameworkElement)focusedElement).FindVisualParent<EditableTextBlock>();
                // The edit is committed only when EditableTextBlock.HitTest reports that the press
                // is not on the block being edited.
                if ((editableTextBlock != null) && !editableTextBlock.HitTest(e))
                {
                    editableTextBlock.CommitTextChange();
                }
            }
            var element = e.OriginalSource as FrameworkElement;
            var mouseOnRibbonGallery = element.FindVisualParent<RibbonGallery>() != null;
            if (!mouseOnRibbonGallery)
            {
                mouseOnRibbonGallery = element.FindVisualParent<RibbonMenuItem>() != null;
            }
            if (!mouseOnRibbonGallery)
            {
                mouseOnRibbonGallery = this.mainRibbon.HitTest(e);
            }
            bool mouseOverAChart = false;
            bool mouseOverAGraph = false;
            // Stays Guid.Empty unless the chart under the mouse belongs to a GraphAreaViewModel.
            Guid chartGraphUniqueID = Guid.Empty;
            if (!mouseOnRibbonGallery)
            {
                var chart = element.FindVisualParent<Melmevo.Charts.Chart>();
                mouseOverAChart = chart != null;
                if (mouseOverAChart)
                {
                    if (chart.DataContext is PluginBase.Graph.GraphAreaViewModel)
                    {
                        chartGraphUniqueID = ((PluginBase.Graph.GraphAreaViewModel)chart.DataContext).UniqueChartID;
                    }
                }
            }
            bool mouseOverHeader = false;
            bool mouseOutsideMap = false;
            if (!mouseOnRibbonGallery && !mouseOverAChart)
            {
                mouseOverHeader = element.FindVisualParent<DrawingBoard>() != null;
                if (!mouseOverHeader)
                {
                    // Takes the nearest CheckBox ancestor, else the nearest Button, else the
                    // element itself, then that element's nearest Border ancestor.
                    FrameworkElement button = ((DependencyObject)element).FindVisualParent<CheckBox>();
                    if (button == null)
                    {
                        button = ((DependencyObject)element).FindVisualParent<Button>();
                    }
                    if (button == null)
                    {
                        button = element;
                    }
                    Border mapOverlay = ((DependencyObject)button).FindVisualParent<Border>();
                    // True only when that Border is the direct child of the Popup named
                    // "MapTooltipPopupWindow". It is passed OR-ed with mouseOverHeader as one
                    // argument.
                    mouseOutsideMap = (mapOverlay != null) && mapOverlay.Parent is System.Windows.Controls.Primitives.Popup && ((System.Windows.Controls.Primitives.Popup)mapOverlay.Parent).Name == "MapTooltipPopupWindow";
                }
            }

            // When both buttons are down, the left-button path wins.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                ((HostWindowViewModel)this.DataContext).LeftMouseDownOnMainWindowMain(e, mouseOnRibbonGallery, mouseOverAChart, mouseOverHeader || mouseOutsideMap, chartGraphUniqueID);
            }
            else if (e.RightButton == MouseButtonState.Pressed)
            {
                ((HostWindowViewModel)this.DataContext).RightMouseDownOnMainWindowMain(e, mouseOnRibbonGallery, mouseOverAChart, mouseOverHeader || mouseOutsideMap, chartGraphUniqueID);
            }
        }

        /// <summary>
        /// Acts only when HostWindowViewModel.USEFILEINONLINEMODE is true. Up adds 2 to the play
        /// speed, Down subtracts 2 while it is above 1, and Backspace resets it to 1. From 1: Up
        /// gives 3, Up gives 5, Down gives 3, Down gives 1, and a further Down leaves 1.
        /// </summary>
        private void mainWindow_KeyUp(object sender, KeyEventArgs e)
        {
            if (HostWindowViewModel.USEFILEINONLINEMODE)
            {
                if (e.Key == Key.Up)
                {
                    ((HostWindowViewModel)this.DataContext).FilePlaySpeedFactor += 2;
                }
                else if (e.Key == Key.Down)
                {
                    if (((HostWindowViewModel)this.DataContext).FilePlaySpeedFactor > 1)
                    {
                        ((HostWindowViewModel)this.DataContext).FilePlaySpeedFactor -= 2;
                    }
                }
                else if (e.Key == Key.Back)
                {
                    ((HostWindowViewModel)this.DataContext).FilePlaySpeedFactor = 1;
                }
            }
        }

        /// <summary>
        /// Handles Alt, then Escape, Return and Tab inside text boxes. Every key, handled or not,
        /// then goes to ManageShortCutKeyCommands together with the home tab's layout button.
        /// </summary>
        private void mainWindow_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (((Keyboard.Modifiers & ModifierKeys.Alt) == ModifierKeys.Alt) && e.Key == Key.System && e.SystemKey == Key.LeftAlt)
            {
                // Marks a lone left Alt press handled, so the ribbon's key tips are not shown.
                e.Handled = true;   //Used for Keyboard Shortcuts in native Ribbon Controls via the Alt Key (See keytips), We supress the visual for now, as it distracts user (defect 33327).
            }

            //Implement some key handling across the application, making sure for certain keys we are not in "text editing mode"
            if (e.OriginalSource.GetType() == typeof(System.Windows.Controls.TextBox) ||
                e.OriginalSource.GetType().IsSubclassOf(typeof(System.Windows.Controls.TextBox)))
            {
                // Reached for a TextBox or any subclass of it, RibbonTextBox included.
                System.Windows.Controls.TextBox tb = (System.Windows.Controls.TextBox)e.OriginalSource;

                if (e.Key == Key.Escape)
                {
                    // Escape first reloads the text from its source, discarding the edit, then
                    // clears focus, then pushes the restored text back. If the source holds "10"
                    // and the user typed "12", the box shows "10" and the source keeps "10".
                    tb.GetBindingExpression(TextBox.TextProperty)?.UpdateTarget();
                    Keyboard.ClearFocus();
                    tb.GetBindingExpression(System.Windows.Controls.TextBox.TextProperty)?.UpdateSource();
                    e.Handled = true;
                }
                else if (e.Key == Key.Return || e.Key == Key.Tab)
                {
                    // Return and Tab commit the text now. Marking them handled also stops Tab from
                    // moving focus and keeps Return from reaching other handlers.
                    tb.GetBindingExpression(System.Windows.Controls.TextBox.TextProperty)?.UpdateSource();
                    e.Handled = true;
                }
            }

            ((HostWindowViewModel)this.DataContext).ManageShortCutKeyCommands(e, this.homeTab.layoutButton);
        }

        private void mainWindow_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            // The type must be exactly RibbonTextBox. Marking its key-up handled stops the
            // bubbling KeyUp from reaching handlers that ignore handled events, so keys typed
            // there do not change the play speed.
            if(e.OriginalSource.GetType() == typeof(System.Windows.Controls.Ribbon.RibbonTextBox))
            {
                e.Handled = true;
                return;
            }          
        }

        private void mainWindow_GotFocus(object sender, RoutedEventArgs e)
        {
            // Sets KeyPressedOnTextBox to true while a TextBox inside the window holds focus. The
            // LostFocus handler below clears it again.
            if (e.OriginalSource is System.Windows.Controls.TextBox)
                (this.DataContext as HostWindowViewModel).KeyPressedOnTextBox = true;
        }

        private void mainWindow_LostFocus(object sender, RoutedEventArgs e)
        {
            // Clears the flag when a TextBox loses focus.
            if (e.OriginalSource is System.Windows.Controls.TextBox)
                (this.DataContext as HostWindowViewModel).KeyPressedOnTextBox = false;
        }
    }
}
