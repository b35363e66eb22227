namespace Melmevo.WPF.Controls
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.IO;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;

    /// <summary>
    /// This class provides context sensitive help and popup help text for UI elements.
    /// </summary>
    public static class HelpProvider
    {
        /// <summary>
        /// Private constat the help file extension.
        /// </summary>
        private const string helpFileExtension = ".chm";

        /// <summary>
        /// Private field holds the resource dictionary containing all the resources for the help provider including styles and templates.
        /// </summary>
        private static readonly ResourceDictionary resources;

        /// <summary>
        /// Identifies the HelpProvider.Namespace attached property. This field is read-only.
        /// </summary>
        public static readonly DependencyProperty NamespaceProperty = DependencyProperty.RegisterAttached(
            "Namespace",
            typeof(string),
            typeof(HelpProvider),
            new FrameworkPropertyMetadata(
                null,
                FrameworkPropertyMetadataOptions.Inherits,
                OnNamespaceChanged));

        /// <summary>
        /// Identifies the HelpProvider.Mode attached property. This field is read-only.
        /// </summary>
        public static readonly DependencyProperty ModeProperty = DependencyProperty.RegisterAttached(
            "Mode",
            typeof(HelpNavigator?),
            typeof(HelpProvider),
            new FrameworkPropertyMetadata(
                null,
                FrameworkPropertyMetadataOptions.Inherits,
                OnParameterChanged));

        /// <summary>
        /// Identifies the HelpProvider.Parameter attached property. This field is read-only.
        /// </summary>
        public static readonly DependencyProperty ParameterProperty = DependencyProperty.RegisterAttached(
            "Parameter",
            typeof(string),
            typeof(HelpProvider),
            new FrameworkPropertyMetadata(
                null,
                FrameworkPropertyMetadataOptions.Inherits,
                OnParameterChanged));

        /// <summary>
        /// Identifies the HelpProvider.FallbackMode attached property. This field is read-only.
        /// </summary>
        public static readonly DependencyProperty FallbackModeProperty = DependencyProperty.RegisterAttached(
            "FallbackMode",
            typeof(HelpNavigator?),
            typeof(HelpProvider),
            new FrameworkPropertyMetadata(
                null,
                FrameworkPropertyMetadataOptions.Inherits));

        /// <summary>
        /// Identifies the HelpProvider.FallbackParameter attached property. This field is read-only.
        /// </summary>
        public static readonly DependencyProperty FallbackParameterProperty = DependencyProperty.RegisterAttached(
            "FallbackParameter",
            typeof(string),
            typeof(HelpProvider),
            new FrameworkPropertyMetadata(
                null,
                FrameworkPropertyMetadataOptions.Inherits));

        /// <summary>
        /// Identifies the HelpProvider.PopupContextNumber attached property. This field is read-only.
        /// </summary>
        public static readonly DependencyProperty PopupContextNumberProperty = DependencyProperty.RegisterAttached(
            "PopupContextNumber",
            typeof(uint),
            typeof(HelpProvider),
            new FrameworkPropertyMetadata(
                (uint)0,
                OnPopupContextNumberChanged));

        /// <summary>
        /// Identifies the HelpProvider.ShowPopupLink attached property. This field is read-only.
        /// </summary>
        public static readonly DependencyProperty ShowPopupLinkProperty = DependencyProperty.RegisterAttached(
            "ShowPopupLink",
            typeof(bool),
            typeof(HelpProvider),
            new FrameworkPropertyMetadata(
                true,
                FrameworkPropertyMetadataOptions.Inherits,
                OnShowPopupLinkChanged));

        /// <summary>
        /// This attached property defines the initial delay interval, in milliseconds, for which <see cref="HelpProvider.Popup"/> is open.
        /// </summary>
        public static readonly DependencyProperty PopupInitialShowDelayProperty =
            ClickableToolTip.PopupInitialShowDelayProperty.AddOwner(typeof(HelpProvider));

        /// <summary>
        /// This attached property defines the duration, in milliseconds, for which <see cref="HelpProvider.Popup"/> is open.
        /// </summary>
        public static readonly DependencyProperty PopupShowDurationProperty =
            ClickableToolTip.PopupShowDurationProperty.AddOwner(typeof(HelpProvider));

        /// <summary>
        /// This attached property defines the delay, in milliseconds, for which <see cref="HelpProvider.Popup"/> takes to close.
        /// </summary>
        public static readonly DependencyProperty PopupCloseDelayProperty =
            ClickableToolTip.PopupCloseDelayProperty.AddOwner(typeof(HelpProvider));

        /// <summary>
        /// Identifies the HelpProvider.PopupPlacement attached property. This field is read-only.
        /// </summary>
        public static readonly DependencyProperty PopupPlacementProperty =
            ClickableToolTip.PopupPlacementProperty.AddOwner(typeof(HelpProvider));

        /// <summary>
        /// Identifies the HelpProvider.PopupPlacementRectangle attached property. This field is read-only.
        /// </summary>
        public static readonly DependencyProperty PopupPlacementRectangleProperty =
            ClickableToolTip.PopupPlacementRectangleProperty.AddOwner(typeof(HelpProvider));

        /// <summary>
        /// This attached property defines X-Axis adjustment to the placement or position of <see cref="HelpProvider.Popup"/>.
        /// </summary>
        public static readonly DependencyProperty PopupHorizontalOffsetProperty =
            ClickableToolTip.PopupHorizontalOffsetProperty.AddOwner(typeof(HelpProvider));

        /// <summary>
        /// This attached property defines Y-Axis adjustment to the placement or position of <see cref="HelpProvider.Popup"/>.
        /// </summary>
        public static readonly DependencyProperty PopupVerticalOffsetProperty =
            ClickableToolTip.PopupVerticalOffsetProperty.AddOwner(typeof(HelpProvider));

        /// <summary>
        /// This attached property specifies placement behavior for the launched <see cref="HelpProvider.Popup"/>.
        /// </summary>
        public static readonly DependencyProperty PopupCustomPlacementCallbackProperty =
            ClickableToolTip.PopupCustomPlacementCallbackProperty.AddOwner(typeof(HelpProvider));

        /// <summary>
        /// Specifies whether the tooltip window should animate the opacity when it shows or hides. <br />
        /// true (default) to animate opacity for the tooltip window; otherwise, false.
        /// </summary>
        public static readonly DependencyProperty IsPopupAnimationEnabledProperty =
            ClickableToolTip.IsPopupAnimationEnabledProperty.AddOwner(typeof(HelpProvider));

        /// <summary>
        /// The dictionaries of all the popup text loaded so far.
        /// </summary>
        private static readonly Dictionary<string, WeakReference> popupDictionaries = new Dictionary<string, WeakReference>();

        /// <summary>
        /// Initializes static members of the <see cref="HelpProvider"/> class.
        /// </summary>
        static HelpProvider()
        {
            // Register the Help command binding for all framework elements.
            CommandManager.RegisterClassCommandBinding(
                typeof(FrameworkElement),
                new CommandBinding(ApplicationCommands.Help, OnHelpExecuted, OnHelpCanExecute));

            // The pack-relative URI uses this type's namespace as the component (assembly) name.
            // The styles load only while the assembly name matches that namespace.
            Type helpProviderType = typeof(HelpProvider);
            Uri selector = new Uri(helpProviderType.Namespace + ";component/HelpProvider/HelpProviderStyles.xaml", UriKind.Relative);
            // The 'as' cast yields null if the XAML root is not a ResourceDictionary. SetToolTip
            // checks for null and then falls back to the default popup template.
            resources = Application.LoadComponent(selector) as ResourceDictionary;
        }

        /// <summary>
        /// Reads and writes the Namespace attached property.
        /// </summary>
        /// <param name="obj">The object that the method will read from.</param>
        /// <returns>The value of the Namespace attached property.</returns>
        [AttachedPropertyBrowsableForChildren]
        public static string GetNamespace(DependencyObject obj)
        {
            return (string)obj.GetValue(NamespaceProperty);
        }

        /// <summary>
        /// Reads and writes the Namespace attached property.
        /// </summary>
        /// <param name="obj">The object that the method will write to.</param>
        /// <param name="value">The value to write.</param>
        public static void SetNamespace(DependencyObject obj, string value)
        {
            obj.SetValue(NamespaceProperty, value);
        }

        /// <summary>
        /// Event handler for when the Namespace property of the help provider changes.
        /// </summary>
        /// <param name="d">Dependency Object.</param>
        /// <param name="e">Whole event args from dependency property changed.</param>
        [SuppressMessage("Microsoft.Usage", "CA2208:InstantiateArgumentExceptionsCorrectly", Justification = "Signature is required by the DependencyProperty.Register() call")]
        private static void OnNamespaceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Namespace inherits, so this also runs for every descendant that picks up the value.
            // Each element uses its own PopupContextNumber, and SetToolTip stops at once when that
            // number is zero.
            FrameworkElement sourceElement = d as FrameworkElement;
            string newHelpNamespace = e.NewValue as string;

            // Need to check and update the popup text tooltip.
            uint popupContextNumber = HelpProvider.GetPopupContextNumber(d);

            // Only the namespace is passed in. The zero and null arguments tell SetToolTip to read
            // the other values from the element.
            HelpProvider.SetToolTip(sourceElement, popupContextNumber, newHelpNamespace);
        }

        /// <summary>
        /// Reads and writes the Mode attached property.
        /// </summary>
        /// <param name="obj">The object that the method will read from.</param>
        /// <returns>The value of the Mode attached property.</returns>
        [AttachedPropertyBrowsableForChildren]
        public static HelpNavigator? GetMode(DependencyObject obj)
        {
            return (HelpNavigator?)obj.GetValue(ModeProperty);
        }

        /// <summary>
        /// Reads and writes the Mode attached property.
        /// </summary>
        /// <param name="obj">The object that the method will write to.</param>
        /// <param name="value">The value to write.</param>
        public static void SetMode(DependencyObject obj, HelpNavigator? value)
        {
            obj.SetValue(ModeProperty, value);
        }

        /// <summary>
        /// Event handler for when the Mode property of the help provider changes.
        /// </summary>
        /// <param name="d">Dependency Object.</param>
        /// <param name="e">Whole event args from dependency property changed.</param>
        private static void OnModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // HelpNavigator? unboxes here, and a cleared value becomes null.
            HelpNavigator? newHelpMode = e.NewValue as HelpNavigator?;

            // Need to check and update the popup text tooltip.
            HelpProvider.SetToolTip(d as FrameworkElement, 0u, null, newHelpMode);
        }

        /// <summary>
        /// Reads and writes the Parameter attached property.
        /// </summary>
        /// <param name="obj">The object that the method will read from.</param>
        /// <returns>The value of the Parameter attached property.</returns>
        [AttachedPropertyBrowsableForChildren]
        public static string GetParameter(DependencyObject obj)
        {
            return (string)obj.GetValue(ParameterProperty);
        }

        /// <summary>
        /// Reads and writes the Parameter attached property.
        /// </summary>
        /// <param name="obj">The object that the method will write to.</param>
        /// <param name="value">The value to write.</param>
        public static void SetParameter(DependencyObject obj, string value)
        {
            obj.SetValue(ParameterProperty, value);
        }

        /// <summary>
        /// Event handler for when the Parameter property of the help provider changes.
        /// </summary>
        /// <param name="d">Dependency Object.</param>
        /// <param name="e">Whole event args from dependency property changed.</param>
        private static void OnParameterChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Only the parameter is passed in, so SetToolTip reads the context number, namespace,
            // mode and link flag from the element.
            string newHelpParameter = e.NewValue as string;

            // Need to check and update the popup text tooltip.
            HelpProvider.SetToolTip(d as FrameworkElement, 0u, null, null, newHelpParameter);
        }

        /// <summary>
        /// Reads and writes the FallbackMode attached property.
        /// </summary>
        /// <param name="obj">The object that the method will read from.</param>
        /// <returns>The value of the FallbackMode attached property.</returns>
        [AttachedPropertyBrowsableForChildren]
        public static HelpNavigator? GetFallbackMode(DependencyObject obj)
        {
            return (HelpNavigator?)obj.GetValue(FallbackModeProperty);
        }

        /// <summary>
        /// Reads and writes the FallbackMode attached property.
        /// </summary>
        /// <param name="obj">The object that the method will write to.</param>
        /// <param name="value">The value to write.</param>
        public static void SetFallbackMode(DependencyObject obj, HelpNavigator? value)
        {
            obj.SetValue(FallbackModeProperty, value);
        }

        /// <summary>
        /// Reads and writes the FallbackParameter attached property.
        /// </summary>
        /// <param name="obj">The object that the method will read from.</param>
        /// <returns>The value of the FallbackParameter attached property.</returns>
        [AttachedPropertyBrowsableForChildren]
        public static string GetFallbackParameter(DependencyObject obj)
        {
            return (string)obj.GetValue(FallbackParameterProperty);
        }

        /// <summary>
        /// Reads and writes the FallbackParameter attached property.
        /// </summary>
        /// <param name="obj">The object that the method will write to.</param>
        /// <param name="value">The value to write.</param>
        public static void SetFallbackParameter(DependencyObject obj, string value)
        {
            obj.SetValue(FallbackParameterProperty, value);
        }

        /// <summary>
        /// Reads and writes the PopupContextNumber attached property.
        /// </summary>
        /// <param name="obj">The object that the method will read from.</param>
        /// <returns>The value of the PopupContextNumber attached property.</returns>
        [AttachedPropertyBrowsableForChildren]
        public static uint GetPopupContextNumber(DependencyObject obj)
        {
            return (uint)obj.GetValue(PopupContextNumberProperty);
        }

        /// <summary>
        /// Reads and writes the Context attached property.
        /// </summary>
        /// <param name="obj">The object that the method will write to.</param>
        /// <param name="value">The value to write.</param>
        public static void SetPopupContextNumber(DependencyObject obj, uint value)
        {
            obj.SetValue(PopupContextNumberProperty, value);
        }

        /// <summary>
        /// Event handler for when the PopupContextNumber property of the help provider changes.
        /// </summary>
        /// <param name="d">Dependency Object.</param>
        /// <param name="e">Whole event args from dependency property changed.</param>
        [SuppressMessage("Microsoft.Usage", "CA2208:InstantiateArgumentExceptionsCorrectly", Justification = "Signature is required by the DependencyProperty.Register() call")]
        private static void OnPopupContextNumberChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Registration fixes the type as uint, so the zero branch is only a guard. Zero means
            // no popup text, and SetToolTip then leaves the tooltip alone.
            uint popupContextNumber = e.NewValue is uint ? (uint)e.NewValue : 0;
            uint newContexNumber = popupContextNumber;

            HelpProvider.SetToolTip(d as FrameworkElement, newContexNumber);
        }

        /// <summary>
        /// Reads and writes the ShowPopupLink attached property.
        /// </summary>
        /// <param name="obj">The object that the method will read from.</param>
        /// <returns>The value of the ShowPopupLink attached property.</returns>
        [AttachedPropertyBrowsableForChildren]
        public static bool GetShowPopupLink(DependencyObject obj)
        {
            return (bool)obj.GetValue(ShowPopupLinkProperty);
        }

        /// <summary>
        /// Reads and writes the ShowPopupLink attached property.
        /// </summary>
        /// <param name="obj">The object that the method will write to.</param>
        /// <param name="value">The value to write.</param>
        public static void SetShowPopupLink(DependencyObject obj, bool value)
        {
            obj.SetValue(ShowPopupLinkProperty, value);
        }

        /// <summary>
        /// Event handler for when the ShowPopupLink property of the help provider changes.
        /// </summary>
        /// <param name="d">Dependency Object.</param>
        /// <param name="e">Whole event args from dependency property changed.</param>
        private static void OnShowPopupLinkChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The value is wrapped as a nullable so that SetToolTip treats it as supplied. A null
            // would make it read the flag back from the element.
            bool? newShowPopupLink = new bool?((bool)e.NewValue);

            // Need to check and update the popup text tooltip.
            HelpProvider.SetToolTip(d as FrameworkElement, 0u, null, null, null, newShowPopupLink);
        }

        /// <summary>
        /// Gets the current value of the <see cref="PopupInitialShowDelayProperty"/>.
        /// </summary>
        /// <param name="obj">Obj.</param>
        [AttachedPropertyBrowsableForChildren]
        public static int GetPopupInitialShowDelay(DependencyObject obj)
        {
            return (int)obj.GetValue(PopupInitialShowDelayProperty);
        }

        /// <summary>
        /// Sets the value of the <see cref="PopupInitialShowDelayProperty"/>.
        /// </summary>
        /// <param name="obj">Obj.</param>
        /// <param name="value">Value.</param>
        public static void SetPopupInitialShowDelay(DependencyObject obj, int value)
        {
            obj.SetValue(PopupInitialShowDelayProperty, value);
        }

        /// <summary>
        /// Gets the current value of the <see cref="PopupShowDurationProperty"/>.
        /// </summary>
        /// <param name="obj">Obj.</param>
        [AttachedPropertyBrowsableForChildren]
        public static int GetPopupShowDuration(DependencyObject obj)
        {
            return (int)obj.GetValue(PopupShowDurationProperty);
        }

        /// <summary>
        /// Sets the value of the <see cref="PopupShowDurationProperty"/>.
        /// </summary>
        /// <param name="obj">Obj.</param>
        /// <param name="value">Value.</param>
        public static void SetPopupShowDuration(DependencyObject obj, int value)
        {
            obj.SetValue(PopupShowDurationProperty, value);
        }

        /// <summary>
        /// Gets the current value of the <see cref="PopupCloseDelayProperty"/>.
        /// </summary>
        /// <param name="obj">Obj.</param>
        [AttachedPropertyBrowsableForChildren]
        public static int GetPopupCloseDelay(DependencyObject obj)
        {
            return (int)obj.GetValue(PopupCloseDelayProperty);
        }

        /// <summary>
        /// Sets the value of the <see cref="PopupCloseDelayProperty"/>.
        /// </summary>
        /// <param name="obj">Obj.</param>
        /// <param name="value">Value.</param>
        public static void SetPopupCloseDelay(DependencyObject obj, int value)
        {
            obj.SetValue(PopupCloseDelayProperty, value);
        }

        /// <summary>
        /// Gets the current value of the <see cref="PopupPlacementProperty"/>.
        /// </summary>
        /// <param name="obj">Obj.</param>
        [AttachedPropertyBrowsableForChildren]
        public static PlacementMode GetPopupPlacement(DependencyObject obj)
        {
            return (PlacementMode)obj.GetValue(PopupPlacementProperty);
        }

        /// <summary>
        /// Sets the value of the <see cref="PopupPlacementProperty"/>.
        /// </summary>
        /// <param name="obj">Obj.</param>
        /// <param name="value">Value.</param>
        public static void SetPopupPlacement(DependencyObject obj, PlacementMode value)
        {
            obj.SetValue(PopupPlacementProperty, value);
        }

        /// <summary>
        /// Gets the current value of the <see cref="PopupPlacementRectangleProperty"/>.
        /// </summary>
        /// <param name="obj">Obj.</param>
        [AttachedPropertyBrowsableForChildren]
        public static Rect GetPopupPlacementRectangle(DependencyObject obj)
        {
            return (Rect)obj.GetValue(PopupPlacementRectangleProperty);
        }

        /// <summary>
        /// Sets the value of the <see cref="PopupPlacementRectangleProperty"/>.
        /// </summary>
        /// <param name="obj">Obj.</param>
        /// <param name="value">Value.</param>
        public static void SetPopupPlacementRectangle(DependencyObject obj, Rect value)
        {
            obj.SetValue(PopupPlacementRectangleProperty, value);
        }

        /// <summary>
        /// Gets the current value of the <see cref="PopupHorizontalOffsetProperty"/>.
        /// </summary>
        /// <param name="obj">Obj.</param>
        [AttachedPropertyBrowsableForChildren]
        public static double GetPopupHorizontalOffset(DependencyObject obj)
        {
            return (double)obj.GetValue(PopupHorizontalOffsetProperty);
        }

        /// <summary>
        /// Sets the value of the <see cref="PopupHorizontalOffsetProperty"/>.
        /// </summary>
        /// <param name="obj">Obj.</param>
        /// <param name="value">Value.</param>
        public static void SetPopupHorizontalOffset(DependencyObject obj, double value)
        {
            obj.SetValue(PopupHorizontalOffsetProperty, value);
        }

        /// <summary>
        /// Gets the current value of the <see cref="PopupVerticalOffsetProperty"/>.
        /// </summary>
        /// <param name="obj">Obj.</param>
        [AttachedPropertyBrowsableForChildren]
        public static double GetPopupVerticalOffset(DependencyObject obj)
        {
            return (double)obj.GetValue(PopupVerticalOffsetProperty);
        }

        /// <summary>
        /// Sets the value of the <see cref="PopupVerticalOffsetProperty"/>.
        /// </summary>
        /// <param name="obj">Obj.</param>
        /// <param name="value">Value.</param>
        public static void SetPopupVerticalOffset(DependencyObject obj, double value)
        {
            obj.SetValue(PopupVerticalOffsetProperty, value);
        }

        /// <summary>
        /// Gets the current value of the <see cref="PopupCustomPlacementCallbackProperty"/>.
        /// </summary>
        /// <param name="obj">Obj.</param>
        [AttachedPropertyBrowsableForChildren]
        public static CustomPopupPlacementCallback GetPopupCustomPlacementCallback(DependencyObject obj)
        {
            return (CustomPopupPlacementCallback)obj.GetValue(PopupCustomPlacementCallbackProperty);
        }

        /// <summary>
        /// Sets the value of the <see cref="PopupCustomPlacementCallbackProperty"/>.
        /// </summary>
        /// <param name="obj">Obj.</param>
        /// <param name="value">Value.</param>
        public static void SetPopupCustomPlacementCallback(DependencyObject obj, CustomPopupPlacementCallback value)
        {
            obj.SetValue(PopupCustomPlacementCallbackProperty, value);
        }

        /// <summary>
        /// Gets the current value of the <see cref="IsPopupAnimationEnabledProperty"/>.
        /// </summary>
        /// <param name="obj">The tool tip service.</param>
        [AttachedPropertyBrowsableForChildren]
        public static bool GetIsPopupAnimationEnabled(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsPopupAnimationEnabledProperty);
        }

        /// <summary>
        /// Sets the value of the <see cref="IsPopupAnimationEnabledProperty"/>.
        /// </summary>
        /// <param name="obj">The tool tip service.</param>
        /// <param name="value">Value.</param>
        public static void SetIsPopupAnimationEnabled(DependencyObject obj, bool value)
        {
            obj.SetValue(IsPopupAnimationEnabledProperty, value);
        }

        /// <summary>
        /// Event handler for running the Help command to determine whether it is available.
        /// </summary>
        /// <param name="sender">Event source.</param>
        /// <param name="e">Event arguments.</param>
        private static void OnHelpCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // For a sender that is not a DependencyObject, CanExecute stays false, so F1 is not
            // offered.
            DependencyObject dependencyObject = sender as DependencyObject;
            if (dependencyObject == null)
            {
                return;
            }

            string helpNamespace = HelpProvider.GetNamespace(dependencyObject);
            // Namespace inherits, so setting it on a container enables Help for every element
            // inside it. A blank namespace leaves the command disabled.
            e.CanExecute = !string.IsNullOrWhiteSpace(helpNamespace);
        }

        /// <summary>
        /// Event handler for running the Help command.
        /// </summary>
        /// <param name="sender">Event source.</param>
        /// <param name="e">Event arguments.</param>
        private static void OnHelpExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            HelpProvider.ShowHelp(sender as UIElement);
            // Marking the command handled stops it bubbling to ancestors, which share the same
            // class binding. Without this, one F1 press could open several help windows.
            e.Handled = true;
        }

        /// <summary>
        /// Method that launches help for the focused UI element.
        /// </summary>
        /// <param name="element">The focused UI element the user is requesting help on.</param>
        private static void ShowHelp(UIElement element)
        {
            // Don't bother if we don't have anything to work with.
            if (element == null)
            {
                // A sender that is not a UIElement arrives here as null.
                return;
            }

            // Find the namespace and bail if we don't have one to work with.
            string helpNamespace = HelpProvider.GetNamespace(element);

            // No help if we don't have a namespace.
            if (string.IsNullOrWhiteSpace(helpNamespace))
            {
                return;
            }

            // Ok, now find the help mode and parameter.
            HelpNavigator helpMode = HelpProvider.GetMode(element) ?? HelpNavigator.TableOfContents;
            // The explicit parameter is read first. The fallback values replace it below only when
            // it is blank.
            string helpParameter = HelpProvider.GetParameter(element);

            // Do we need to do a fall back, then swap in the fall back.
            if (string.IsNullOrWhiteSpace(helpParameter) && helpMode != HelpNavigator.Find &&
                helpMode != HelpNavigator.Index)
            {
                helpMode = HelpProvider.GetFallbackMode(element) ?? HelpNavigator.TableOfContents;
                helpParameter = HelpProvider.GetFallbackParameter(element);
            }

            // Now that we have a namespace, we can get the current culture and
            // load the corresponding file name and  go search for the help file.
            CultureInfo previousCultureInfo = null;
            // This starting value is always overwritten, because the loop below runs at least
            // once.
            string helpFile = helpNamespace;

            // Remove an existing extension, we'll put it back in during the next operation.
            string baseHelpFile = helpNamespace.EndsWith(helpFileExtension) ?
                helpNamespace.Substring(0, helpNamespace.LastIndexOf(helpFileExtension)) :
                helpNamespace;

            // Now check the help system based on the UI culture.
            // Thi uses the same mechanism that .NET uses for loading satellite assemblies.
            for (CultureInfo currentCultureInfo = Thread.CurrentThread.CurrentUICulture;
                currentCultureInfo != previousCultureInfo;
                previousCultureInfo = currentCultureInfo, currentCultureInfo = currentCultureInfo.Parent)
            {
                // The invariant culture has an empty name, so it maps to the file name with no
                // culture part.
                helpFile = string.IsNullOrWhiteSpace(currentCultureInfo.Name) ? baseHelpFile : baseHelpFile + "." + currentCultureInfo.Name;
                helpFile = helpFile + helpFileExtension;

                // If the file exists, stop looking.
                if (File.Exists(helpFile))
                {
                    // If no candidate exists, helpFile is left as the last name tried, the one
                    // with no culture part, and is passed on anyway.
                    break;
                }
            }

            // Call the actual help file to be shown.
            System.Windows.Forms.Help.ShowHelp(null, helpFile, (System.Windows.Forms.HelpNavigator)helpMode, helpParameter);
        }

        /// <summary>
        /// Method that sets the tool tip based on the other HelpProvider property information.
        /// </summary>
        /// <param name="element">The framework element to set the tool tip on.</param>
        /// <param name="popupContextNumber">Help topic context id for retrieving popup text.</param>
        /// <param name="helpNamespace">Help file to use.</param>
        /// <param name="helpMode">The help mode to use.</param>
        /// <param name="helpParameter">Specific location within help topic.</param>
        /// <param name="showPopupLink">Flag to determine if we want the Popup text link to be shown or not.</param>
        private static void SetToolTip(FrameworkElement element, uint popupContextNumber = 0, string helpNamespace = null, HelpNavigator? helpMode = null, string helpParameter = null, bool? showPopupLink = null)
        {
            // Zero or null arguments mean "not supplied". Each of them is then read from the
            // element's attached properties.
            if (element == null) 
            {
                return;
            }

            // Need a valid context number to be able to show the popup text.
            if (popupContextNumber == 0)
            {
                // We sometimes only get a part update, find the missing information.
                popupContextNumber = HelpProvider.GetPopupContextNumber(element);
                // Zero is the "no popup" value, so an element with no context number never gets
                // popup text.
                if (popupContextNumber == 0)
                {
                    return;
                }
            }

            // Need a valid help namespace, anme for help file to show information from.
            if (string.IsNullOrWhiteSpace(helpNamespace))
            {
                // We sometimes only get a part update, find the missing information.
                helpNamespace = HelpProvider.GetNamespace(element);
                if (string.IsNullOrWhiteSpace(helpNamespace))
                {
                    // With no help file there is nothing to read popup text from. Any tooltip set
                    // earlier stays in place.
                    return;
                }
            }

            // Need to get the current help mode in use, this dictates how the help solution works.
            if (helpMode == null)
            {
                // We sometimes only get a part update, find the missing information.
                helpMode = HelpProvider.GetMode(element);
            }

            // The same default as in ShowHelp, so the popup link and F1 agree when no mode is set.
            HelpNavigator mode = helpMode ?? HelpNavigator.TableOfContents;

            // We need a parameter to be able to create a link but we can't use a fall back parameter.
            if (string.IsNullOrWhiteSpace(helpParameter))
            {
                // We sometimes only get a part update, find the missing information.
                helpParameter = HelpProvider.GetParameter(element);
            }

            if (showPopupLink == null)
            {
                // We sometimes only get a part update, find the missing information.
                showPopupLink = HelpProvider.GetShowPopupLink(element);
            }

            // We need to determine if we want to create a link or just show the popup text.
            bool showLink = showPopupLink == true && !string.IsNullOrWhiteSpace(helpParameter) && (mode == HelpNavigator.Topic || mode == HelpNavigator.TopicId);

            // Need to try to load the popup text dictionary.
            Dictionary<uint, string> popupDictionary = HelpProvider.GetPopupDictionary(helpNamespace);
            // A null dictionary means the help file could not be opened or parsed. In that case,
            // and for a missing key or blank text, the element's earlier tooltip values are kept.
            if (popupDictionary != null)
            {
                // Now we've got a valid dictionary, find the right topic context information.
                if (!popupDictionary.ContainsKey(popupContextNumber))
                {
                    return;
                }

                string popupText = popupDictionary[popupContextNumber];
                if (string.IsNullOrWhiteSpace(popupText))
                {
                    return;
                }

                // Working out what template to use for the ClickableAware tool tip.
                DataTemplate template = null;
                // The link template is used only when the style dictionary loaded and contains it.
                // Otherwise the template is set to null and the default content presentation
                // applies.
                if (showLink && resources != null && resources.Contains("LinkDataTemplate"))
                {
                    template = resources["LinkDataTemplate"] as DataTemplate;
                }

                // Both values are always written together, so a switch from link to plain text
                // clears the old template.
                element.SetValue(ClickableToolTip.PopupContentTemplateProperty, template);
                element.SetValue(ClickableToolTip.PopupContentProperty, popupText);
            }
        }

        /// <summary>
        /// Method to look up the popup text dictionary or load it if not already loaded.
        /// </summary>
        /// <param name="helpNamespace">Name space for the help file to find the dictionary.</param>
        private static Dictionary<uint, string> GetPopupDictionary(string helpNamespace)
        {
            // Look up the dictionary, load if it is not already loaded or reload if it has been
            // unloaded due to garbage collection.
            Dictionary<uint, string> popupDictionary;
            // The cache key is the exact namespace string, so "App.chm" and "app.chm" are cached
            // separately. Failed loads are not cached and are retried on every call.
            if (popupDictionaries.ContainsKey(helpNamespace))
            {
                // The WeakReference lets the garbage collector drop an unused dictionary. A null
                // target means it was collected and must be reloaded.
                popupDictionary = popupDictionaries[helpNamespace].Target as Dictionary<uint, string>;
                if (popupDictionary == null)
                {
                    popupDictionary = HelpProvider.LoadPopupDictionary(helpNamespace);
                    if (popupDictionary != null)
                    {
                        // The collected entry is replaced with a reference to the freshly loaded
                        // dictionary.
                        popupDictionaries[helpNamespace] = new WeakReference(popupDictionary);
                    }
                }
            }
            else
            {
                popupDictionary = HelpProvider.LoadPopupDictionary(helpNamespace);
                if (popupDictionary != null)
                {
                    popupDictionaries.Add(helpNamespace, new WeakReference(popupDictionary));
                }
            }

            return popupDictionary;
        }

        /// <summary>
        /// Loads the popup dictionary for the given help file.
        /// </summary>
        /// <param name="helpNamespace">Name space for the help file to find the dictionary loaded.</param>
        /// <param name="pageName">The name of the page that contains the baked in popup text.</param>
        private static Dictionary<uint, string> LoadPopupDictionary(string helpNamespace, string pageName = "CSHelp.txt")
        {
            // Page format: a line ".topic 42" starts topic 42, and the following lines up to the
            // next ".topic" line form its text. Example: ".topic 5", "Hello", "World" gives 5 ->
            // "Hello\nWorld".
            Dictionary<uint, string> popupDictionary = new Dictionary<uint, string>();

            StreamReader reader = null;
            try
            {
                // This now uses the storage\stream access from VS.
                Storage storageFile = StorageDocFile.Open(helpNamespace);
                if (storageFile != null)
                {
                    // A missing page yields null here, and the method then returns an empty
                    // dictionary rather than null.
                    StorageStream storageStream = storageFile.OpenStream(pageName);
                    if (storageStream != null)
                    {
                        // Use a stream reader for opening the text file.
                        reader = new StreamReader(storageStream);

                        // Now we've opened the file, read all the topics and store them in the dictionary.
                        uint currentTopicId = 0;
                        string currentContent = String.Empty;
                        string currentLine = String.Empty;
                        char[] breakStrings = new char[] { ' ', '\t' };

                        // Read the file one line at a time.
                        while (!reader.EndOfStream)
                        {
                            currentLine = reader.ReadLine();

                            // Break the line up to see if we've got a topic breaker or not.
                            string[] currentTopicLine = currentLine.Split(breakStrings, StringSplitOptions.RemoveEmptyEntries);
                            // Only an exact two-token ".topic N" line starts a topic. A line such
                            // as ".topic 5 x" is kept as content.
                            if (currentTopicLine.Length == 2 && currentTopicLine[0] == ".topic")
                            {
                                // Store the topic in the dictionary and start a new one.
                                if (currentTopicId != 0)
                                {
                                    // Lines are joined with "\n" and leading and trailing newlines
                                    // are trimmed. A repeated topic id overwrites the earlier
                                    // text.
                                    popupDictionary[currentTopicId] = currentContent.Trim(new char[] { '\n' });
                                }

                                // Create a new topic.
                                currentTopicId = Convert.ToUInt32(currentTopicLine[1]);
                                currentContent = string.Empty;
                            }
                            else
                            {
                                // Add the line to the overall topic content.
                                currentContent += ("\n" + currentLine);
                            }
                        }

                        // Store the last topic.
                        if (currentTopicId != 0)
                        {
                            popupDictionary[currentTopicId] = currentContent.Trim(new char[] { '\n' });
                        }

                        // The reader owns the storage stream, so closing it releases both.
                        reader.Close();
                    }
                }
            }
            catch
            {
                // Close the file.
                if (reader != null)
                {
                    reader.Close();
                }

                // Any failure yields null instead of a partial dictionary, so no cache entry is
                // made.
                return null;
            }

            return popupDictionary;
        }
    }
}
