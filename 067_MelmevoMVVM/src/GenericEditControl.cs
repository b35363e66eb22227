/*
 * A WPF content control that hosts a paged editor around an IEditableObject, with navigation radio
 * buttons and Apply, OK and Cancel buttons taken from its template. A navigation button's Checked
 * event or the Loaded handler calls DisplayPage, which swaps Content to the chosen page's control
 * and keeps the matching radio button checked. Apply ends the edit and begins a new one, and OK
 * ends it and sets DialogResult to true. Cancel evaluates the closing command on a worker task;
 * its CanClose predicate may prompt the user, cancel the edit, and wait for a ModuleSetup data
 * context to allow exit before disconnecting. The private dialogResult field mirrors the
 * DialogResult property and is the ref slot through which CanClose reports the result to close
 * with.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using System.Xml.Serialization;
using GalaSoft.MvvmLight.CommandWpf;

namespace Melmevo.MVVM
{
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Threading;
    using System.Windows;
    using System.Windows.Input;
    using Melmevo.WPF.Utilities;

    /// <summary>
    /// The template is expected to supply these four named parts; any of them may be missing, and
    /// each handler hookup below is skipped for a part that is absent.
    /// </summary>
    [TemplatePart(Name = "ButtonGrid", Type = typeof(ItemsControl))]
    [TemplatePart(Name = "ApplyButton", Type = typeof(Button))]
    [TemplatePart(Name = "OkButton", Type = typeof(Button))]
    [TemplatePart(Name = "CancelButton", Type = typeof(Button))]
    public class GenericEditControl : ContentControl
    {
        #region Instance members

        #region Fields

        /// <summary>
        /// Template parts fetched in OnApplyTemplate, kept so their handlers can be detached when
        /// the template is applied again.
        /// </summary>
        private ItemsControl navigationButtonGrid;
        private Button applyButton;
        private Button okButton;
        private Button cancelButton;

        /// <summary>
        /// Copy of the DialogResult property, kept in sync by OnDialogResultPropertyChanged; it is
        /// passed by ref into CanClose, which may overwrite it before the closing command executes
        /// with it.
        /// </summary>
        private bool? dialogResult;
        /// <summary>
        /// Gates the automatic close that OnApplyChangesSuccessPropertyChanged starts when
        /// ApplyChangesSuccess turns true.
        /// </summary>
        private bool closeWhenFinishedApplyingChanges;

        /// <summary>
        /// Built once in the constructor and exposed through ClosingCommand; its can-execute
        /// predicate is CanClose, so evaluating it can show a message box and cancel the edit.
        /// </summary>
        private readonly ICommand closingCommand;

        #endregion

        public GenericEditControl()
        {
            // The relative pack URI uses the namespace as the assembly name, so it resolves only
            // while the assembly's short name equals that namespace.
            var genericEditorStyles = Application.LoadComponent(new Uri(typeof(GenericEditControl).Namespace + ";component/GenericEditor/GenericEditorStyles.xaml", UriKind.Relative)) as ResourceDictionary;
            Resources.MergedDictionaries.Add(genericEditorStyles);
            // Must follow the merge above, because the style is looked up in that newly merged
            // dictionary.
            Style = TryFindResource("GenericEditControlStyle") as Style;

            Loaded += this.OnLoaded;
            Unloaded += this.OnUnloaded;
            // Both delegates ignore the command parameter: CanClose writes its decision into the
            // dialogResult field by ref, and Execute then closes with whatever value that field
            // holds.
            this.closingCommand = new WPF.Utilities.RelayCommand(p => this.ExecuteClose(this.dialogResult), p => this.CanClose(ref this.dialogResult));
        }


        #region Overrides of FrameworkElement

        /// <summary>
        /// Detaches handlers from the previous template parts before fetching new ones, so
        /// re-templating never leaves a part subscribed twice or an old part still driving this
        /// control.
        /// </summary>
        public override void OnApplyTemplate()
        {
            if (navigationButtonGrid != null)
            {
                // A fresh delegate on the same method and target compares equal, so this removes
                // the handler added earlier.
                navigationButtonGrid.RemoveHandler(ToggleButton.CheckedEvent, new RoutedEventHandler(OnNavigationButtonChecked));
            }

            if (this.applyButton != null)
            {
                this.applyButton.Click -= new RoutedEventHandler(this.OnApplyButtonClick);
            }

            if (this.okButton != null)
            {
                this.okButton.Click -= new RoutedEventHandler(this.OnOkButtonClick);
            }

            if (this.cancelButton != null)
            {
                this.cancelButton.Click -= new RoutedEventHandler(this.OnCancelButtonClick);
            }


            base.OnApplyTemplate();

            
            navigationButtonGrid = GetTemplateChild("ButtonGrid") as ItemsControl;
            applyButton = GetTemplateChild("ApplyButton") as Button;
            okButton = GetTemplateChild("OkButton") as Button;
            cancelButton = GetTemplateChild("CancelButton") as Button;

            if (navigationButtonGrid != null)
            {
                // Checked is a routed event that bubbles from the radio buttons generated inside
                // the grid, so one handler on the ItemsControl covers every navigation button.
                navigationButtonGrid.AddHandler(ToggleButton.CheckedEvent, new RoutedEventHandler(OnNavigationButtonChecked));
            }

            if (this.applyButton != null)
            {
                this.applyButton.Click += new RoutedEventHandler(this.OnApplyButtonClick);
            }
            
            if (this.okButton != null)
            {
                this.okButton.Click += new RoutedEventHandler(this.OnOkButtonClick);
            }
            
            if (this.cancelButton != null)
            {
                this.cancelButton.Click += new RoutedEventHandler(this.OnCancelButtonClick);
            }
        }

        #endregion

        #endregion


        #region Dependency properties

        /// <summary>
        /// The change callback keeps the page collection registered as a logical child of this
        /// control.
        /// </summary>
        public static readonly DependencyProperty PagesProperty =
            DependencyProperty.Register("Pages", typeof(PageDefinitions), typeof(GenericEditControl),
                                        new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, OnPagesPropertyChanged));

        /// <summary>
        /// Setting this has no side effect; within this class BeginEdit, EndEdit and CancelEdit are
        /// called only from the button handlers, CanClose and Unloaded.
        /// </summary>
        public static readonly DependencyProperty EditedObjectProperty =
            DependencyProperty.Register("EditedObject", typeof(IEditableObject), typeof(GenericEditControl),
                                        new FrameworkPropertyMetadata(null));

        public static readonly DependencyProperty IsApplyButtonEnabledProperty =
            DependencyProperty.Register("IsApplyButtonEnabled", typeof(bool), typeof(GenericEditControl),
                                        new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.None));

        public static readonly DependencyProperty ApplyButtonVisibilityProperty =
            DependencyProperty.Register("ApplyButtonVisibility", typeof(Visibility), typeof(GenericEditControl),
                                        new FrameworkPropertyMetadata(Visibility.Visible, FrameworkPropertyMetadataOptions.None));

        public static readonly DependencyProperty IsOkButtonEnabledProperty =
            DependencyProperty.Register("IsOkButtonEnabled", typeof(bool), typeof(GenericEditControl),
                                        new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.None));

        public static readonly DependencyProperty IsCancelButtonEnabledProperty =
            DependencyProperty.Register("IsCancelButtonEnabled", typeof(bool), typeof(GenericEditControl),
                                        new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.None));

        public static readonly DependencyProperty ApplyButtonCommandProperty =
            DependencyProperty.Register("ApplyButtonCommand", typeof(ICommand), typeof(GenericEditControl), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None));
                                        
        public static readonly DependencyProperty OkButtonCommandProperty =
            DependencyProperty.Register("OkButtonCommand", typeof(ICommand), typeof(GenericEditControl), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None));

        public static readonly DependencyProperty ApplyButtonToolTipProperty =
            DependencyProperty.Register("ApplyButtonToolTip", typeof(string), typeof(GenericEditControl), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None));
                                        
        public static readonly DependencyProperty OkButtonToolTipProperty =
            DependencyProperty.Register("OkButtonToolTip", typeof(string), typeof(GenericEditControl), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None));
                                        
        public static readonly DependencyProperty ApplyButtonHelpParameterProperty =
            DependencyProperty.Register("ApplyButtonHelpParameter", typeof(string), typeof(GenericEditControl), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None));

        /// <summary>
        /// The default is cast to uint because WPF rejects a metadata default whose type differs
        /// from the property type, and a plain 0 would box as int.
        /// </summary>
        public static readonly DependencyProperty ApplyButtonHelpContextNumberProperty =
            DependencyProperty.Register("ApplyButtonHelpContextNumber", typeof(uint), typeof(GenericEditControl), new FrameworkPropertyMetadata((uint)0, FrameworkPropertyMetadataOptions.None));
                                        
        public static readonly DependencyProperty OkButtonHelpParameterProperty =
            DependencyProperty.Register("OkButtonHelpParameter", typeof(string), typeof(GenericEditControl), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None));

        public static readonly DependencyProperty OkButtonHelpContextNumberProperty =
            DependencyProperty.Register("OkButtonHelpContextNumber", typeof(uint), typeof(GenericEditControl), new FrameworkPropertyMetadata((uint)0, FrameworkPropertyMetadataOptions.None));
                                        
        public static readonly DependencyProperty CancelButtonHelpParameterProperty =
            DependencyProperty.Register("CancelButtonHelpParameter", typeof(string), typeof(GenericEditControl), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None));

        public static readonly DependencyProperty CancelButtonHelpContextNumberProperty =
            DependencyProperty.Register("CancelButtonHelpContextNumber", typeof(uint), typeof(GenericEditControl), new FrameworkPropertyMetadata((uint)0, FrameworkPropertyMetadataOptions.None));
                                        
        /// <summary>
        /// Defaults to true, so CanClose checks for changes and prompts unless this is turned off.
        /// </summary>
        public static readonly DependencyProperty ConfirmCancelButtonProperty =
            DependencyProperty.Register("ConfirmCancelButton", typeof(bool), typeof(GenericEditControl), new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.None));

        public static readonly DependencyProperty CancelButtonConfirmationMessageProperty =
            DependencyProperty.Register("CancelButtonConfirmationMessage", typeof(string), typeof(GenericEditControl), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None));

        /// <summary>
        /// The callback reacts only to a change, so the value must go back to false before another
        /// true can start the automatic close again.
        /// </summary>
        public static readonly DependencyProperty ApplyChangesSuccessProperty =
            DependencyProperty.Register("ApplyChangesSuccess", typeof(bool), typeof(GenericEditControl),
                                        new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None, OnApplyChangesSuccessPropertyChanged));
        /// <summary>
        /// Registered with a callback that copies every new value into the dialogResult field.
        /// </summary>
        public static readonly DependencyProperty DialogResultProperty =
            DependencyProperty.Register("DialogResult", typeof(bool?), typeof(GenericEditControl),
                                        new FrameworkPropertyMetadata(null, OnDialogResultPropertyChanged));

        #region IsBusy Attached Property

        /// <summary>
        /// CanClose reads this from the control itself and refuses to close while it is true,
        /// without prompting or cancelling anything.
        /// </summary>
        public static readonly DependencyProperty IsBusyProperty = DependencyProperty.RegisterAttached("IsBusy", typeof(bool), typeof(GenericEditControl), new FrameworkPropertyMetadata(false));

        public static bool GetIsBusy(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsBusyProperty);
        }

        public static void SetIsBusy(DependencyObject obj, bool value)
        {
            obj.SetValue(IsBusyProperty, value);
        }

        #endregion

        #region IsProgressing Attached Property

        /// <summary>
        /// No callback and not read in this class; only the default and the accessors are defined
        /// here.
        /// </summary>
        public static readonly DependencyProperty IsProgressingProperty = DependencyProperty.RegisterAttached("IsProgressing", typeof(bool), typeof(GenericEditControl), new FrameworkPropertyMetadata(false));

        public static bool GetIsProgressing(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsProgressingProperty);
        }

        public static void SetIsProgressing(DependencyObject obj, bool value)
        {
            obj.SetValue(IsProgressingProperty, value);
        }

        #endregion

        #region ProgressPercentage Attached Property

        /// <summary>
        /// The default is cast to double for the same type-matching rule as the uint defaults
        /// above.
        /// </summary>
        public static readonly DependencyProperty ProgressPercentageProperty = DependencyProperty.RegisterAttached("ProgressPercentage", typeof(double), typeof(GenericEditControl), new FrameworkPropertyMetadata((double)0, FrameworkPropertyMetadataOptions.None));

        public static double GetProgressPercentage(DependencyObject obj)
        {
            return (double)obj.GetValue(ProgressPercentageProperty);
        }

        public static void SetProgressPercentage(DependencyObject obj, double value)
        {
            obj.SetValue(ProgressPercentageProperty, value);
        }
        #endregion

        #region ProgressText Attached Property

        /// <summary>
        /// No callback and not read in this class.
        /// </summary>
        public static readonly DependencyProperty ProgressTextProperty = DependencyProperty.RegisterAttached("ProgressText", typeof(string), typeof(GenericEditControl), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None));

        public static string GetProgressText(DependencyObject obj)
        {
            return (string)obj.GetValue(ProgressTextProperty);
        }

        public static void SetProgressText(DependencyObject obj, string value)
        {
            obj.SetValue(ProgressTextProperty, value);
        }

        #endregion

        /// <summary>
        /// Separate from the CanClose method; this class never reads this attached value.
        /// </summary>
        public static readonly DependencyProperty CanCloseProperty =
            DependencyProperty.RegisterAttached("CanClose", typeof(bool), typeof(GenericEditControl), new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.None));

        public static bool GetCanClose(DependencyObject obj)
        {
            return (bool)obj.GetValue(CanCloseProperty);
        }

        public static void SetCanClose(DependencyObject obj, bool value)
        {
            obj.SetValue(CanCloseProperty, value);
        }

        #endregion

        #region Properties



        [Description("Collection of page definitions describing controls and navigation buttons which are going to be displayed")]
        [Category("Common")]
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public PageDefinitions Pages
        {
            get
            {
                return (PageDefinitions)GetValue(PagesProperty);
            }

            set
            {
                SetValue(PagesProperty, value);
            }
        }

        /// <summary>
        /// Keeps the logical tree consistent with the LogicalChildren override: the old collection
        /// is detached before the new one is attached, and null on either side is skipped.
        /// </summary>
        private static void OnPagesPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            var sender = (GenericEditControl)dependencyObject;

            if (e.OldValue != null)
            {
                sender.RemoveLogicalChild(e.OldValue);
            }

            if (e.NewValue != null)
            {
                sender.AddLogicalChild(e.NewValue);
            }
        }

        [Description("The edited object whose changes we can accept or discard")]
        [Category("Common")]
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public IEditableObject EditedObject
        {
            get
            {
                return (IEditableObject)GetValue(EditedObjectProperty);
            }

            set
            {
                SetValue(EditedObjectProperty, value);
            }
        }

        [Description("True to enable the Apply button, false to disable it.")]
        [Category("Common")]
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public bool IsApplyButtonEnabled
        {
            get
            {
                return (bool)GetValue(IsApplyButtonEnabledProperty);
            }

            set
            {
                SetValue(IsApplyButtonEnabledProperty, value);
            }
        }

        [Category("Common")]
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public Visibility ApplyButtonVisibility
        {
            get
            {
                return (Visibility)GetValue(ApplyButtonVisibilityProperty);
            }

            set
            {
                SetValue(ApplyButtonVisibilityProperty, value);
            }
        }

        [Description("True to enable the Ok button, false to disable it.")]
        [Category("Common")]
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public bool IsOkButtonEnabled
        {
            get
            {
                return (bool)GetValue(IsOkButtonEnabledProperty);
            }

            set
            {
                SetValue(IsOkButtonEnabledProperty, value);
            }
        }

        [Description("True to enable the Cancel button, false to disable it.")]
        [Category("Common")]
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public bool IsCancelButtonEnabled
        {
            get
            {
                return (bool)GetValue(IsCancelButtonEnabledProperty);
            }

            set
            {
                SetValue(IsCancelButtonEnabledProperty, value);
            }
        }

        /// <summary>
        /// Gets or Sets the command which will be called when the Apply button is clicked.
        /// </summary>
        [Description("Command associated with the Apply button")]
        [Category("Common")]
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public ICommand ApplyButtonCommand
        {
            get
            {
                return (ICommand)GetValue(ApplyButtonCommandProperty);
            }

            set
            {
                SetValue(ApplyButtonCommandProperty, value);
            }
        }

        /// <summary>
        /// Gets or Sets the command which will be called when the OK button is clicked.
        /// </summary>
        [Description("Command associated with the OK button")]
        [Category("Common")]
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public ICommand OkButtonCommand
        {
            get
            {
                return (ICommand)GetValue(OkButtonCommandProperty);
            }

            set
            {
                SetValue(OkButtonCommandProperty, value);
            }
        }

        [Description("Text displayed in the Apply Button tooltip.  The tool tip can be displayed even if the button is disabled.")]
        [Category("Common")]
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public string ApplyButtonToolTip
        {
            get
            {
                return (string)GetValue(ApplyButtonToolTipProperty);
            }

            set
            {
                SetValue(ApplyButtonToolTipProperty, value);
            }
        }

        [Description("Text displayed in the OK Button tooltip.  The tool tip can be displayed even if the button is disabled.")]
        [Category("Common")]
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public string OkButtonToolTip
        {
            get
            {
                return (string)GetValue(OkButtonToolTipProperty);
            }

            set
            {
                SetValue(OkButtonToolTipProperty, value);
            }
        }

        [Description("Help parameter (Topic, Topic ID, etc.) for the Apply button")]
        [Category("Common")]
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public string ApplyButtonHelpParameter
        {
            get
            {
                return (string)GetValue(ApplyButtonHelpParameterProperty);
            }

            set
            {
                SetValue(ApplyButtonHelpParameterProperty, value);
            }
        }

        [Description("Help context number (used for displaying help tooltips) for the Apply button")]
        [Category("Common")]
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public uint ApplyButtonHelpContextNumber
        {
            get
            {
                return (uint)GetValue(ApplyButtonHelpContextNumberProperty);
            }

            set
            {
                SetValue(ApplyButtonHelpContextNumberProperty, value);
            }
        }

        [Description("Help parameter (Topic, Topic ID, etc.) for the OK button")]
        [Category("Common")]
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public string OkButtonHelpParameter
        {
            get
            {
                return (string)GetValue(OkButtonHelpParameterProperty);
            }

            set
            {
                SetValue(OkButtonHelpParameterProperty, value);
            }
        }

        [Description("Help context number (used for displaying help tooltips) for the OK button")]
        [Category("Common")]
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public uint OkButtonHelpContextNumber
        {
            get
            {
                return (uint)GetValue(OkButtonHelpContextNumberProperty);
            }

            set
            {
                SetValue(OkButtonHelpContextNumberProperty, value);
            }
        }

        [Description("Help parameter (Topic, Topic ID, etc.) for the Cancel button")]
        [Category("Common")]
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public string CancelButtonHelpParameter
        {
            get
            {
                return (string)GetValue(CancelButtonHelpParameterProperty);
            }

            set
            {
                SetValue(CancelButtonHelpParameterProperty, value);
            }
        }

        [Description("Help context number (used for displaying help tooltips) for the Cancel button")]
        [Category("Common")]
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public uint CancelButtonHelpContextNumber
        {
            get
            {
                return (uint)GetValue(CancelButtonHelpContextNumberProperty);
            }

            set
            {
                SetValue(CancelButtonHelpContextNumberProperty, value);
            }
        }

        [Description("ConfirmCancelButton")]
        [Category("Common")]
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public bool ConfirmCancelButton
        {
            get
            {
                return (bool)GetValue(ConfirmCancelButtonProperty);
            }

            set
            {
                SetValue(ConfirmCancelButtonProperty, value);
            }
        }

        [Description("\"Are you sure?\" - style message displayed when the user clicks the Cancel button.")]
        [Category("Common")]
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public string CancelButtonConfirmationMessage
        {
            get
            {
                return (string)GetValue(CancelButtonConfirmationMessageProperty);
            }

            set
            {
                SetValue(CancelButtonConfirmationMessageProperty, value);
            }
        }

        [Description("ApplyChangesSuccess")]
        [Category("Common")]
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public bool ApplyChangesSuccess
        {
            get
            {
                return (bool)GetValue(ApplyChangesSuccessProperty);
            }

            set
            {
                SetValue(ApplyChangesSuccessProperty, value);
            }
        }

        /// <summary>
        /// When ApplyChangesSuccess turns true and the gate flag is set, polls CanClose off the UI
        /// thread until it yields a result, then sets DialogResult to true.
        /// </summary>
        private static void OnApplyChangesSuccessPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            if (!(dependencyObject is GenericEditControl editor))
            {
                return;
            }

            // Example: with an unchanged edited object, the first CanClose call sets res to false,
            // the loop ends after one 200 ms wait, and DialogResult becomes true; while IsBusy is
            // true, res stays null and polling continues every 200 ms.
            if ((bool)e.NewValue && editor.closeWhenFinishedApplyingChanges)
            {
                Task.Factory.StartNew(() =>
                {
                    bool? res = null;
                    do
                    {
                        System.Threading.Thread.Sleep(200);
                        // CanClose runs on the UI thread here, so its own Dispatcher.Invoke calls
                        // execute inline instead of queueing.
                        editor.Dispatcher.Invoke(new Action(() => editor.CanClose(ref res)), DispatcherPriority.Input);
                    } while (res == null);

                    // ApplicationIdle priority lets pending input and layout finish before the
                    // result is set.
                    editor.Dispatcher.Invoke(new Action(() => editor.DialogResult = true), DispatcherPriority.ApplicationIdle);
                });
            }
        }

        /// <summary>
        /// This property is set either by the user clicking Cancel from CloseCommand
        /// or by an Editable Object changing the value to some non-null value.
        /// </summary>
        /// <remarks>False means the dialog has been cancelled and is safe to close</remarks>
        [Description("Dialog result which should be passed to the parent window.  The result is set to true if the changes have been written to unit and it is set to false if the changes have been abandoned.")]
        [Category("Common")]
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public bool? DialogResult
        {
            get
            {
                return (bool?)GetValue(DialogResultProperty);
            }

            set
            {
                SetValue(DialogResultProperty, value);
            }
        }

        private static void OnDialogResultPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            if (!(dependencyObject is GenericEditControl editor))
            {
                return;
            }

            // A null value stays null here, which is what lets CanClose tell an undecided close
            // from a decided one.
            editor.dialogResult = e.NewValue as bool?;
        }

        #endregion

        #region Logical children management

        /// <summary>
        /// Returns the base children followed by Pages, matching the AddLogicalChild call in
        /// OnPagesPropertyChanged; a null base enumerator or null Pages is skipped.
        /// </summary>
        protected override IEnumerator LogicalChildren
        {
            get
            {
                var logicalChildEnumerator = base.LogicalChildren;
                while (logicalChildEnumerator != null && logicalChildEnumerator.MoveNext())
                {
                    yield return logicalChildEnumerator.Current;
                }

                if (this.Pages != null)
                {
                    yield return this.Pages;
                }
            }
        }

        #endregion

        #region Commands

        /// <summary>
        /// Returns the same instance every time, so bindings and the Cancel handler share one
        /// predicate and one field.
        /// </summary>
        public ICommand ClosingCommand
        {
            get
            {
                return this.closingCommand;
            }
        }

        #endregion

        #region CanClose method which is a bit untypical (including ref parameter, etc.)

        /// <summary>
        /// Returns whether closing may proceed and uses result as both input and output: a non-null
        /// input allows closing at once, false on output means the edit was cancelled, and null
        /// means the user refused. UI state is read through Dispatcher.Invoke so the method can run
        /// on a worker thread.
        /// </summary>
        public bool CanClose(ref bool? result)
        {
            bool? returnValue = null;
            // Local value pushed into DialogResult at the end; only the Yes branch of the prompt
            // sets it.
            bool? dialogResult = null;

            // Busy wins over everything else: returnValue becomes false and result is left as it
            // was, so nothing below prompts or cancels.
            Dispatcher.Invoke(() =>
            {
                if (GetIsBusy(this))
                {
                    returnValue = false;
                }
            });

            // A result is already decided, for example true after OK, so closing is allowed with
            // no prompt and no cancellation.
            if (result != null && returnValue == null)
            {
                returnValue = true;
            }

            // If we haven't already made a decision about whether we should allow the window to be closed
            if (!returnValue.HasValue)
            {
                // Check if we should be warning the user about discarding changes before they can leave the page
                var cancelButtonConfirmed = false;
                // The dependency property is read on the dispatcher because this method may be
                // running on a worker task.
                Dispatcher.Invoke(() => { cancelButtonConfirmed = this.ConfirmCancelButton; });
                if (cancelButtonConfirmed)
                {
                    {
                        var isChanged = false;
                        Dispatcher.Invoke(() =>
                        {
                            // Only an edited object that implements IChangeTracking can count as
                            // changed; any other object, or null, skips the prompt and reaches the
                            // fallback below.
                            var changeTracking = this.EditedObject as IChangeTracking;
                            isChanged = changeTracking != null && changeTracking.IsChanged;
                        });

                        if (isChanged)
                        {
                            MessageBoxResult msgResult = MessageBoxResult.None;

                            Dispatcher.Invoke(() =>
                            {
                                // Without a custom message, the built-in resource text is shown
                                // with a warning caption and icon; with a non-blank custom
                                // message, the caption and icon are informational.
                                msgResult = MessageBox.Show(CancelButtonConfirmationMessage ?? Properties.Resources.ConfigurationHasBeenModifiedChangedProceedAndLoseChanges,
                                   string.IsNullOrWhiteSpace(CancelButtonConfirmationMessage) ? Properties.Resources.Warning : Properties.Resources.Information,
                                    MessageBoxButton.YesNo,
                                    string.IsNullOrWhiteSpace(CancelButtonConfirmationMessage) ? MessageBoxImage.Warning : MessageBoxImage.Information);
                            });

                            switch (msgResult)
                            {
                                case MessageBoxResult.Yes:
                                    // CancelEdit runs on the UI thread, since the edited object
                                    // may be bound to the displayed page.
                                    Dispatcher.Invoke(() => CancelChanges());
                                    // Discarding sets DialogResult to false at the end of this
                                    // method, matching the ref result reported to the caller.
                                    dialogResult = false;
                                    result = false;
                                    returnValue = true;
                                    break;

                                case MessageBoxResult.No:
                                    // Clearing result makes the closing command report nothing to
                                    // close with, and returnValue false stops the command from
                                    // executing.
                                    result = null;
                                    returnValue = false;
                                    break;
                            }
                        }
                    }
                }

                // Closing command wasn't involved in the decision
                if (!returnValue.HasValue)
                {
                    // Reached when nothing is changed or confirmation is off: the dialog closes
                    // with a false result after cancelling the edit.
                    result = false;
                    // Example: with ConfirmCancelButton false, or nothing changed, the edit is
                    // cancelled and the method returns true with result set to false.
                    Dispatcher.Invoke(() => CancelChanges());
                    returnValue = true;
                }
            }

            // Work out whether viewmodel should be notified that it should try to exit the disconnect method
            if (returnValue.HasValue && returnValue.Value == true)
            {
                // The remaining steps run only when closing is allowed and the DataContext is a
                // ModuleSetup whose Disconnect command accepts true.
                Melmevo.VBox.Setup.ModuleSetup moduleSetup = null;
                Dispatcher.Invoke(() => {
                    if(DataContext is Melmevo.VBox.Setup.ModuleSetup)
                    {
                        moduleSetup = (Melmevo.VBox.Setup.ModuleSetup)DataContext;
                    }
                });
                if (moduleSetup != null 
                    && moduleSetup.Disconnect.CanExecute(true))
                {
                    moduleSetup.Module.SetIsClosing();
                    // The deadline is 20 seconds from now, measured in ticks of 100 ns, so
                    // 200,000,000 ticks are added.
                    var timeOutTime = DateTime.Now.Ticks + TimeSpan.FromSeconds(20).Ticks;
                    bool canExit = false;
                    moduleSetup.Port.ProgressText = "Exiting setup." + Environment.NewLine + "Please wait.";
                    // Checks once per second; if the third check succeeds, about two seconds are
                    // spent sleeping, and if none succeeds the loop ends at the deadline.
                    while (!canExit && DateTime.Now.Ticks < timeOutTime)
                    {
                        canExit = moduleSetup.Port.CanVBoxExitSetup();
                        if (!canExit)
                        {
                            System.Threading.Thread.Sleep(1000);
                        }
                    }
                    if(!canExit)
                    {
                        // Shown on the dispatcher because this loop may be running on a worker
                        // task.
                        Dispatcher.Invoke(() => { MessageBox.Show("VBOX is still busy." + Environment.NewLine + "Please check power LED is green, a power-cycle may be required.", Melmevo.MVVM.Properties.Resources.Information, MessageBoxButton.OK, MessageBoxImage.Asterisk); });
                    }
                    // Disconnect is executed whether or not the exit check ever succeeded.
                    moduleSetup.Disconnect.Execute("closing");
                }
            }

            if (dialogResult.HasValue)
            {
                // Only the Yes branch sets the local, so DialogResult is written here only when
                // the user chose to discard changes.
                Dispatcher.Invoke(() => DialogResult = dialogResult.Value);
            }

            // Every path above assigns returnValue, so Value is always present at this point.
            return returnValue.Value;
        }

        #endregion

        /// <summary>
        /// Sets DialogResult only when the value is a bool?; null leaves it untouched and returns
        /// false. The closing command calls this with the field that CanClose has just written.
        /// </summary>
        private bool ExecuteClose(object result)
        {
            var boolResult = result as bool?;

            if (boolResult.HasValue)
            {
                this.DialogResult = boolResult;
                return true;
            }
            else
            {
                return false;
            }
        }

        private void OnNavigationButtonChecked(object sender, RoutedEventArgs e)
        {
            // The original source is the radio button that was checked, and its DataContext is
            // expected to be the PageDefinition it represents; any other context becomes null, and
            // DisplayPage then does nothing.
            var radioButton = e.OriginalSource as Control;
            if (radioButton == null)
            {
                return;
            }

            DisplayPage(radioButton.DataContext as PageDefinition);

            // Marked handled so the Checked event does not bubble further up the tree.
            e.Handled = true;
        }

        protected virtual void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Opens the first page that is non-null, displayed and enabled; if there is none,
            // DisplayPage receives null and nothing changes.
            DisplayPage(Pages.FirstOrDefault(p => p != null && p.IsDisplayed && p.IsEnabled));
        }

        /// <summary>
        /// Can be called from any thread: off the UI thread the call is marshalled through the
        /// application dispatcher and waits for it to finish.
        /// </summary>
        public void DisplayPage(PageDefinition pageInfo)
        {
            if (Application.Current.Dispatcher.CheckAccess())
            {
                DisplayPageInner(pageInfo);
            }
            else
            {
                Application.Current.Dispatcher.Invoke(() => DisplayPageInner(pageInfo));
            }
        }

        protected virtual void OnApplyButtonClick(object sender, RoutedEventArgs e)
        {
            this.ApplyChanges();
            // Starts a new edit session right after ending the previous one, so a later cancel
            // reverts only the changes made since this Apply.
            this.BeginEdit();
        }
        
        protected virtual void OnOkButtonClick(object sender, RoutedEventArgs e)
        {
            this.ApplyChanges();

            // Setting DialogResult also updates the dialogResult field, so a later CanClose sees a
            // decided result and allows closing without a prompt.
            this.DialogResult = true;
        }
        
        protected virtual void OnCancelButtonClick(object sender, RoutedEventArgs e)
        {
            // CanExecute runs on a worker task so that CanClose's exit wait, which sleeps up to 20
            // seconds, does not block the UI; Execute is then marshalled back to the dispatcher.
            Task.Factory.StartNew(() =>
            {
                if (this.closingCommand.CanExecute(null))
                {
                    // By this point CanClose has written the dialogResult field, and Execute
                    // closes with that value.
                    Dispatcher.Invoke(() => { this.closingCommand.Execute(null); });
                }
            });
        }

        /// <summary>Initialises EditedObject for editing</summary>
        protected void BeginEdit()
        {
            // Does nothing when there is no edited object, like ApplyChanges and CancelChanges
            // below.
            if (EditedObject != null)
            {
                EditedObject.BeginEdit();
            }
        }

        /// <summary>Applies changes made to EditedObject</summary>
        protected virtual void ApplyChanges()
        {
            if (EditedObject != null)
            {
                // Commits the pending changes; a later CancelEdit has nothing left to revert.
                EditedObject.EndEdit();
            }
        }

        /// <summary>Discards changes made to EditedObject since the edit began</summary>
        protected virtual void CancelChanges()
        {
            // After OK has ended the edit there is nothing pending, so the cancel on unloading
            // leaves the applied changes in place.
            if (EditedObject != null)
            {
                EditedObject.CancelEdit();
            }
        }

        /// <summary>
        /// Unloading always cancels the edit; after OK has ended it there is nothing left to cancel.
        /// </summary>
        protected virtual void OnUnloaded(object sender, RoutedEventArgs e)
        {
            this.CancelChanges();
        }

        private void DisplayPageInner(PageDefinition pageInfo)
        {
            // Does nothing before the template has supplied the button grid, or when no page is
            // given.
            if (pageInfo == null || this.navigationButtonGrid == null)
            {
                return;
            }

            // Content is compared by type, not instance, so a page whose ControlType matches the
            // current content's type keeps the current content, and no message is sent.
            if (this.Content == null || this.Content.GetType() != pageInfo.ControlType)
            {
                Content = pageInfo.Control;

                // Send message for page created
                GalaSoft.MvvmLight.Messaging.Messenger.Default.Send<PageDefinition>(pageInfo);
            }

            // Finds the navigation button bound to this page, so a page opened from code still
            // shows as selected.
            var radioButton = navigationButtonGrid.FindVisualChildren<RadioButton>(int.MaxValue, false).FirstOrDefault(b => (b.DataContext as PageDefinition) == pageInfo);
            
            if (radioButton != null)
            {
                // A null IsChecked counts as unchecked. Checking the button raises Checked, which
                // calls DisplayPage again; that second pass finds the same content type and a
                // checked button, so it stops there.
                if (!radioButton.IsChecked.HasValue || !radioButton.IsChecked.Value)
                {
                    radioButton.IsChecked = true;
                }
            }
        }
    }
}
