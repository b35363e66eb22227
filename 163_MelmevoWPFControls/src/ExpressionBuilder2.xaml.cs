/*
 * A WPF user control for editing a maths expression in a RichTextBox: operators, functions and
 * parameters are typed as plain text, while channels and columns appear as inline drop-down
 * buttons whose Tag holds their ExpressionElement. LoadElements builds the full catalogue
 * (unfilteredElements) from the operator, function and parameter enums and from AvailableChannels
 * and Columns, and Elements holds a filtered, sorted view of it that feeds the list boxes and the
 * suggestion popup. Text round-trips through the document: CreateRichTextContentFromText turns
 * Text into runs and buttons, ExtractTextFromRichTextBox flattens the document back using each
 * button's InsertText, and CheckExpression evaluates the result against placeholder channel values
 * to set Error. txtExpression_KeyUp reads the word typed before a separator and either inserts its
 * single match or opens the popup. The timer, hovered arrow border, copied text and key lock are
 * static, so every instance shares them.
 */
using Melmevo.Core;
using Melmevo.Core.Win;
using Melmevo.DataSource;
using Melmevo.FileRoutines.MelmevoDataFile;
using Melmevo.MathsChannel;
using Melmevo.Utilities;
using Melmevo.WPF.Utilities;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Resources;
using System.Runtime.InteropServices;
using System.Text;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interactivity;
using System.Windows.Media;
using Melmevo.WPF.Controls.Properties;
using DropDownButton = Xceed.Wpf.Toolkit.DropDownButton;

namespace Melmevo.WPF.Controls
{
    /// <summary>
    /// Interaction logic for ExpressionBuilder2.xaml
    /// </summary>
    public partial class ExpressionBuilder2 : UserControl, INotifyPropertyChanged, IExpressionBuilder
    {
        /// <summary>
        /// Built in the constructor with this control and used to find elements in text when the
        /// document is built from Text or from pasted text, and when CheckExpression lists
        /// ElementsUsed.
        /// </summary>
        private TextToExpressionParser textToExpressionParser;
        /// <summary>
        /// Border of the channel-button arrow under the mouse. Set on mouse enter and cleared on
        /// leave; timer_Elapsed sets its Tag to true once the 500 ms hover delay passes. Being
        /// static, only one hovered arrow is tracked across all instances.
        /// </summary>
        private static Border currentArrowControl;
        /// <summary>
        /// A System.Timers.Timer raises Elapsed on a thread-pool thread, which is why timer_Elapsed
        /// goes through the Dispatcher before it touches the border.
        /// </summary>
        private static Timer timer;
        #region Fields

        /// <summary>
        /// Identifies the ExpandedChannelItem dependency property.
        /// </summary>
        public static readonly DependencyProperty ExpandedChannelItemProperty = DependencyProperty.Register("ExpandedChannelItem", typeof(IExpressionBuilderChannelItem), typeof(ExpressionBuilder2), new FrameworkPropertyMetadata(null));

        /// <summary>
        /// Identifies the IsInDegrees dependency property.
        /// </summary>
        public static readonly DependencyProperty IsInDegreesProperty = DependencyProperty.Register("IsInDegrees", typeof(bool), typeof(ExpressionBuilder2), new PropertyMetadata(true));

        /// <summary>
        /// Identifies the AllowLogX_Y dependency property.
        /// </summary>
        public static readonly DependencyProperty AllowLogX_YProperty = DependencyProperty.Register("AllowLogX_Y", typeof(bool), typeof(ExpressionBuilder2), new PropertyMetadata(true));
        /// <summary>
        /// Identifies the AllowExtraSelection dependency property.
        /// </summary>
        public static readonly DependencyProperty AllowExtraSelectionProperty = DependencyProperty.Register("AllowExtraSelection", typeof(bool), typeof(ExpressionBuilder2), new PropertyMetadata(true));

        /// <summary>
        /// Identifies the LockToolBarTray dependency property.
        /// </summary>
        public static readonly DependencyProperty LockToolBarTrayProperty = DependencyProperty.Register("LockToolBarTray", typeof(bool), typeof(ExpressionBuilder2), new PropertyMetadata(false));

        /// <summary>
        /// Identifies the AccumulateVisible dependency property.
        /// </summary>
        public static readonly DependencyProperty AccumulateVisibleProperty = DependencyProperty.Register("AccumulateVisible", typeof(bool), typeof(ExpressionBuilder2), new PropertyMetadata(true));

        /// <summary>
        /// Identifies the IntegrateVisible dependency property.
        /// </summary>
        public static readonly DependencyProperty IntegrateVisibleProperty = DependencyProperty.Register("IntegrateVisible", typeof(bool), typeof(ExpressionBuilder2), new PropertyMetadata(true));

        /// <summary>
        /// Identifies the Accumulate dependency property.
        /// </summary>
        public static readonly DependencyProperty AccumulateProperty = DependencyProperty.Register("Accumulate", typeof(bool), typeof(ExpressionBuilder2), new PropertyMetadata(false, AccumulateChangedCallback));

        /// <summary>
        /// Static lock taken by txtExpression_KeyUp and TxtExpression_OnPreviewKeyDown around their
        /// key handling, shared by every instance of the control.
        /// </summary>
        private static readonly object keylocker = new object();

        /// <summary>
        /// Identifies the Columns dependency property.
        /// </summary>
        public static readonly DependencyProperty ColumnsProperty = DependencyProperty.Register("Columns", typeof(List<ExpressionDataColumn>), typeof(ExpressionBuilder2), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, ColumnsChanged));

        /// <summary>
        /// Identifies the HideChannelsDropDown dependency property.
        /// </summary>
        public static readonly DependencyProperty HideChannelsDropDownProperty = DependencyProperty.Register("HideChannelsDropDown", typeof(bool), typeof(ExpressionBuilder2), new FrameworkPropertyMetadata(false));

        /// <summary>
        /// Identifies the ColumnssCaption dependency property.
        /// </summary>
        public static readonly DependencyProperty ColumnssCaptionProperty = DependencyProperty.Register("ColumnssCaption", typeof(string), typeof(ExpressionBuilder2), new FrameworkPropertyMetadata(null));

        /// <summary>
        /// Identifies the ColumnssImage dependency property.
        /// </summary>
        public static readonly DependencyProperty ColumnssImageProperty = DependencyProperty.Register("ColumnssImage", typeof(ImageSource), typeof(ExpressionBuilder2), new FrameworkPropertyMetadata(null));

        /// <summary>
        /// Identifies the ElementsUsed dependency property.
        /// </summary>
        public static readonly DependencyProperty ElementsUsedProperty = DependencyProperty.Register("ElementsUsed", typeof(ReadOnlyCollection<ExpressionElement>), typeof(ExpressionBuilder2), new PropertyMetadata(null));

        /// <summary>
        /// Identifies the DisplayChannelsWithUserUnit dependency property.
        /// </summary>
        public static readonly DependencyProperty DisplayChannelsWithUserUnitProperty = DependencyProperty.Register("DisplayChannelsWithUserUnit", typeof(bool), typeof(ExpressionBuilder2), new PropertyMetadata(false));

        /// <summary>
        /// Identifies the AllowOnlyUKNumberFormat dependency property.
        /// </summary>
        public static readonly DependencyProperty AllowOnlyUKNumberFormatProperty = DependencyProperty.Register("AllowOnlyUKNumberFormat", typeof(bool), typeof(ExpressionBuilder2), new PropertyMetadata(false));

        /// <summary>
        /// Identifies the <see cref="ExpressionBuilder2.ErrorProperty"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ErrorProperty = DependencyProperty.Register("Error", typeof(string), typeof(ExpressionBuilder2), new FrameworkPropertyMetadata(null));

        /// <summary>
        /// Identifies the <see cref="ExpressionBuilder2.ForceCheckForErrorsProperty"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ForceCheckForErrorsProperty = DependencyProperty.Register("ForceCheckForErrors", typeof(bool), typeof(ExpressionBuilder2), new FrameworkPropertyMetadata(false, ForceCheckForErrorsChanged));

        /// <summary>
        /// Identifies the <see cref="ExpressionBuilder2.RefreshCommandProperty"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty RefreshCommandProperty = DependencyProperty.Register("RefreshCommand", typeof(ICommand), typeof(ExpressionBuilder2), new FrameworkPropertyMetadata(null));

        /// <summary>
        /// Identifies the Integrate dependency property.
        /// </summary>
        public static readonly DependencyProperty IntegrateProperty = DependencyProperty.Register("Integrate", typeof(bool), typeof(ExpressionBuilder2), new PropertyMetadata(false, IntegrateChanged));

        /// <summary>
        /// Identifies the <see cref="ExpressionBuilder2.TextProperty"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(ExpressionBuilder2), new FrameworkPropertyMetadata(null, TextChanged));

        /// <summary>
        /// Identifies the <see cref="ExpressionBuilder2.AvailableChannelsProperty"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty AvailableChannelsProperty = DependencyProperty.Register("AvailableChannels", typeof(ObservableCollection<IExpressionBuilderChannelItem>), typeof(ExpressionBuilder2), new FrameworkPropertyMetadata(null, AvailableChannelsChanged));

        /// <summary>
        /// Identifies the DropdownBackground dependency property.
        /// </summary>
        public static readonly DependencyProperty DropdownBackgroundProperty = DependencyProperty.Register("DropdownBackground", typeof(Brush), typeof(ExpressionBuilder2), new PropertyMetadata(Brushes.White, OnDropdownBrushChanged));

        /// <summary>
        /// Identifies the DropdownBorderBrush dependency property.
        /// </summary>
        public static readonly DependencyProperty DropdownBorderBrushProperty = DependencyProperty.Register("DropdownBorderBrush", typeof(Brush), typeof(ExpressionBuilder2), new PropertyMetadata(Brushes.Black, OnDropdownBrushChanged));

        /// <summary>
        /// Identifies the DropdownForeground dependency property.
        /// </summary>
        public static readonly DependencyProperty DropdownForegroundProperty = DependencyProperty.Register("DropdownForeground", typeof(Brush), typeof(ExpressionBuilder2), new PropertyMetadata(Brushes.Black, OnDropdownBrushChanged));

        /// <summary>
        /// Identifies the DropdownHighlight dependency property.
        /// </summary>
        public static readonly DependencyProperty DropdownHighlightProperty = DependencyProperty.Register("DropdownHighlight", typeof(Brush), typeof(ExpressionBuilder2), new PropertyMetadata(new SolidColorBrush(Color.FromRgb(218, 227, 243)), OnDropdownBrushChanged));

        /// <summary>
        /// True only while ShowElementsPopup opens the popup. CheckExpression returns at once while
        /// it is set, so the LostFocus that fires when a popup list takes focus does not start an
        /// evaluation.
        /// </summary>
        private bool suppressCodeCompilation;
        /// <summary>
        /// The complete element catalogue, rebuilt from scratch on every LoadElements call. Callers
        /// reset the filtered view with Elements = unfilteredElements, which passes this same list,
        /// so the Elements setter's Sort also reorders the catalogue in place.
        /// </summary>
        private List<ExpressionElement> unfilteredElements;
        /// <summary>
        /// Caret captured in PreviewKeyDown when Return is pressed. By KeyUp the new paragraph has
        /// already moved the caret, so KeyUp uses this pointer as the end of the word that was just
        /// typed.
        /// </summary>
        private TextPointer pointerBeforeEnterKey;
        /// <summary>
        /// Text form of the last selection copied from any instance. PasteText inserts this string
        /// instead of reading the clipboard, so pasting rebuilds channel buttons from their insert
        /// texts.
        /// </summary>
        private static string copyText = string.Empty;
        private Melmevo.Core.MelmevoCommand expandChannelCommand;
        private Melmevo.Core.MelmevoCommand selectChannelModeCommand;
        /// <summary>
        /// Remembers the last binding found on TextProperty. Once any binding has been seen,
        /// ExtractTextFromRichTextBox writes Text back even at moments when GetBindingExpression
        /// returns null.
        /// </summary>
        private BindingExpression bindingExpression;
        private Melmevo.Core.MelmevoCommand replaceChannelModeCommand;
        /// <summary>
        /// Maps each mode offered in the mode lists to its caption. RefreshElementModes replaces it
        /// whenever Columns changes.
        /// </summary>
        private Dictionary<ElementMode, string> elementModes;
        /// <summary>
        /// The current filtered view of the catalogue. It changes with each typed word or whenever
        /// a drop-down resets it to the full catalogue.
        /// </summary>
        private List<ExpressionElement> elements;
        /// <summary>
        /// Search text handed to the channel organiser once when it loads, then cleared in
        /// popupChannelOrganiser_Loaded.
        /// </summary>
        private string searchTextForChannelsInPopup;

        #endregion

        #region DllImports

        /// <summary>
        /// Win32 ToUnicode, used by GetCharFromKey to turn a virtual key plus the full keyboard
        /// state into the character it types.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern int ToUnicode(
            uint wVirtKey,
            uint wScanCode,
            byte[] lpKeyState,
            [Out] [MarshalAs(UnmanagedType.LPWStr)] StringBuilder pwszBuff,
            int cchBuff,
            uint wFlags);

        /// <summary>
        /// Fills a 256-byte array with the state of every virtual key, which ToUnicode needs to
        /// account for Shift, Caps Lock and similar keys.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern bool GetKeyboardState(byte[] lpKeyState);

        /// <summary>
        /// Translates between virtual-key codes, scan codes and characters, depending on the
        /// MapType passed.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern uint MapVirtualKey(uint uCode, MapType uMapType);

        /// <summary>
        /// The translation types used by MapVirtualKey.
        /// </summary>
        public enum MapType : uint
        {
            /// <summary>
            /// MAPVK_VK_TO_VSC is the only value used in this control: GetCharFromKey uses it to
            /// get the scan code that ToUnicode takes.
            /// </summary>
            MAPVK_VK_TO_VSC = 0,
            MAPVK_VSC_TO_VK = 1,
            MAPVK_VK_TO_CHAR = 2,
            MAPVK_VSC_TO_VK_EX = 3,
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Fires when the dependency property is changed.
        /// </summary>
        /// <param name="d">A reference to the dependency object.</param>
        /// <param name="e">Holds information about the dependency property identifier.</param>
        private static void AvailableChannelsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Moves the CollectionChanged subscription from the old channel collection to the new
            // one. Adding or removing a channel then rebuilds the catalogue, and a replaced
            // collection no longer triggers reloads of this editor.
            var editor = (ExpressionBuilder2)d;
            var newElements = e.NewValue as ObservableCollection<IExpressionBuilderChannelItem>;
            var oldElements = e.OldValue as ObservableCollection<IExpressionBuilderChannelItem>;
            if (newElements != null)
            {
                newElements.CollectionChanged += editor.NewElements_CollectionChanged;
            }
            if (oldElements != null)
            {
                oldElements.CollectionChanged -= editor.NewElements_CollectionChanged;
            }
            // Rebuilds even when the new value is null; the catalogue then holds only operators,
            // functions, parameters and any columns.
            editor.LoadElements();
        }

        private void NewElements_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Any add, remove, replace or reset of the channel collection rebuilds the whole
            // catalogue, re-checks every button and re-evaluates the expression.
            LoadElements();
        }

        /// <summary>
        /// Notifies when dropdown brush changes.
        /// </summary>
        /// <param name="d">Dependency object</param>
        /// <param name="e">Event arguments</param>
        private static void OnDropdownBrushChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Copies the new brush into this control's resources under the property name, for
            // example "DropdownBackground", the same keys the constructor seeds. It also copies
            // the brush into the application resources, which are shared, so the instance changed
            // last sets them for everyone.
            var control = (ExpressionBuilder2)d;
            control.Resources[e.Property.Name] = e.NewValue;
            if (Application.Current != null)
            {
                Application.Current.Resources[e.Property.Name] = e.NewValue;
            }
        }

        public ExpressionBuilder2()
        {
            // The view has to be loaded before anything touches named parts such as txtExpression,
            // which the lines below use.
            this.LoadViewFromUri("/Melmevo.WPF.Controls;component/expressionbuilder/expressionbuilder2.xaml");
            // Each DataContext change creates a new RefreshCommand, so a binding to RefreshCommand
            // receives a fresh instance.
            DataContextChanged += ExpressionBuilder_DataContextChanged;
            // Reads the design-mode flag from the property's default metadata. Outside the
            // designer it builds the catalogue and mode list and hooks copy and paste, so the
            // designer never runs that work.
            if (!(bool)DesignerProperties.IsInDesignModeProperty.GetMetadata(typeof(DependencyObject)).DefaultValue)
            {
                // LoadElements reaches CheckExpression, which returns early here because
                // AvailableChannels and Columns are still null, so the parser is not needed until
                // it is created a few lines below.
                LoadElements();
                RefreshElementModes();
                DataObject.AddCopyingHandler(txtExpression, CopyText);
                DataObject.AddPastingHandler(txtExpression, PasteText);
            }
            textToExpressionParser = new TextToExpressionParser(this);
            // OnDropdownBrushChanged runs only when a value changes, so the default brushes are
            // written into both resource dictionaries here by hand.
            Resources["DropdownBackground"] = DropdownBackground;
            Resources["DropdownBorderBrush"] = DropdownBorderBrush;
            Resources["DropdownForeground"] = DropdownForeground;
            Resources["DropdownHighlight"] = DropdownHighlight;
            if (Application.Current != null)
            {
                Application.Current.Resources["DropdownBackground"] = DropdownBackground;
                Application.Current.Resources["DropdownBorderBrush"] = DropdownBorderBrush;
                Application.Current.Resources["DropdownForeground"] = DropdownForeground;
                Application.Current.Resources["DropdownHighlight"] = DropdownHighlight;
            }
        }

        /// <summary>
        /// Offers one of two disjoint mode sets. With no columns it lists the per-sample channel
        /// modes from Current to Accumulative; with columns it lists the statistics modes from
        /// Average to AtEnd, and Current is not among them. Raises ElementModes so bound lists
        /// reload.
        /// </summary>
        private void RefreshElementModes()
        {
            elementModes = new Dictionary<ElementMode, string>();
            if (Columns == null || Columns.Count == 0)
            {
                elementModes.Add(ElementMode.Current, Properties.Resources.Current);
                elementModes.Add(ElementMode.Previous, Properties.Resources.PreviousChannelTitle);
                elementModes.Add(ElementMode.RateOfChange, Properties.Resources.RateOfChangeChannelTitle);
                elementModes.Add(ElementMode.Integration, Properties.Resources.IntegrationChannelTitle);
                elementModes.Add(ElementMode.Accumulative, Properties.Resources.AccumulativeChannelTitle);
            }
            else
            {
                elementModes.Add(ElementMode.Average, Properties.Resources.Avg);
                elementModes.Add(ElementMode.Maximum, Properties.Resources.Max);
                elementModes.Add(ElementMode.Minimum, Properties.Resources.Min);
                elementModes.Add(ElementMode.StdDev, Properties.Resources.StdDev);
                elementModes.Add(ElementMode.Delta, Properties.Resources.Delta);
                elementModes.Add(ElementMode.AtStart, Properties.Resources.AtStart);
                elementModes.Add(ElementMode.AtEnd, Properties.Resources.AtEnd);
            }
            PropertyChanged.Raise(this, "ElementModes");
        }

        private void ExpressionBuilder_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // A new command object is created on every DataContext change; CanRefresh always
            // allows it.
            RefreshCommand = new Melmevo.Core.Win.MelmevoCommand(OnRefresh, CanRefresh);
        }

        /// <summary>
        /// Rebuilds the document from Text. Text is saved first because clearing the blocks can
        /// cause the document to be flattened back into Text. Reassigning it lets the TextChanged
        /// callback recreate runs and buttons, because that callback only rebuilds an empty
        /// document. Afterwards the buttons are re-validated against the catalogue and the
        /// expression is evaluated.
        /// </summary>
        private void OnRefresh(object parameter)
        {
            string text = Text;
            txtExpression.Document.Blocks.Clear();
            Text = text;
            RefreshChannelsInRichTextBox();
            CheckExpression();
        }

        private bool CanRefresh(object parameter)
        { return true; }

        #endregion

        #region INotifyPropertyChanged Members

        /// <summary>
        /// Fires when a property is changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region IExpressionBuilder Members

        /// <summary>
        /// Gets or sets the background colour of the control's toolbar and popups.
        /// </summary>
        public Brush DropdownBackground
        {
            // Setting any of the four dropdown brushes goes through OnDropdownBrushChanged, which
            // copies it into the control and application resources.
            get => (Brush)GetValue(DropdownBackgroundProperty);

            set => SetValue(DropdownBackgroundProperty, value);
        }

        /// <summary>
        /// Gets or sets the border colour of the control's toolbar and popups.
        /// </summary>
        public Brush DropdownBorderBrush
        {
            get => (Brush)GetValue(DropdownBorderBrushProperty);

            set => SetValue(DropdownBorderBrushProperty, value);
        }

        /// <summary>
        /// Gets or sets the foreground colour of the control's toolbar and popups.
        /// </summary>
        public Brush DropdownForeground
        {
            get => (Brush)GetValue(DropdownForegroundProperty);

            set => SetValue(DropdownForegroundProperty, value);
        }

        /// <summary>
        /// Gets or sets the highlighted colour of the control's toolbar and popups.
        /// </summary>
        public Brush DropdownHighlight
        {
            get => (Brush)GetValue(DropdownHighlightProperty);

            set => SetValue(DropdownHighlightProperty, value);
        }

        /// <summary>
        /// Gets or sets whether the toolbar can be dragged around.
        /// </summary>
        public bool LockToolBarTray
        {
            get => (bool)GetValue(LockToolBarTrayProperty);

            set => SetValue(LockToolBarTrayProperty, value);
        }

        /// <summary>
        /// Gets or sets whether the mathematical functions is in degress.
        /// </summary>
        public bool IsInDegrees
        {
            get => (bool)GetValue(IsInDegreesProperty);

            set => SetValue(IsInDegreesProperty, value);
        }

        /// <summary>
        /// Gets or sets whether the menu used for logarithmic calculations is visible.
        /// </summary>
        public bool AllowLogX_Y
        {
            get => (bool)GetValue(AllowLogX_YProperty);

            set => SetValue(AllowLogX_YProperty, value);
        }

        /// <summary>
        /// Gets or sets whether the extra selection menu options is visible.
        /// </summary>
        public bool AllowExtraSelection
        {
            get => (bool)GetValue(AllowExtraSelectionProperty);

            set => SetValue(AllowExtraSelectionProperty, value);
        }

        /// <summary>
        /// Gets or sets whether the accumulate menu option is visible.
        /// </summary>
        public bool AccumulateVisible
        {
            get => (bool)GetValue(AccumulateVisibleProperty);

            set => SetValue(AccumulateVisibleProperty, value);
        }

        /// <summary>
        /// Gets or sets whether the accumulate is currently enabled.
        /// </summary>
        public bool Accumulate
        {
            get => (bool)GetValue(AccumulateProperty);

            set => SetValue(AccumulateProperty, value);
        }

        /// <summary>
        /// Gets a collection of the additional channels currently available.
        /// </summary>
        public List<ExpressionElement> AdditionalChannelElements
        {
            // Each read filters the current Elements view into a new list and returns null while
            // elements is null, so results reflect the latest filter rather than the whole
            // catalogue.
            get => elements?.Where(c => c.Type == ExpressionElementType.AdditionalChannel).ToList();
        }

        /// <summary>
        /// Gets a collection of the columns that are currently available.
        /// </summary>
        public List<ExpressionElement> ColumnElements
        {
            get => elements?.Where(c => c.Type == ExpressionElementType.Column).ToList();
        }

        /// <summary>
        /// Gets or sets a collection of the columns to display.
        /// </summary>
        public List<ExpressionDataColumn> Columns
        {
            // Assigning a new list raises ColumnsChanged, which switches the mode set and reloads
            // the catalogue. Changing the contents of the existing list does neither.
            get => (List<ExpressionDataColumn>)GetValue(ColumnsProperty);

            set => SetValue(ColumnsProperty, value);
        }

        /// <summary>
        /// Gets or sets whether the channel lists in the channel drop downs are hidden.
        /// </summary>
        [Category(@"Common")]
        [Browsable(false)]
        [Description("HideChannelsDropDown")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public bool HideChannelsDropDown
        {
            get => (bool)GetValue(HideChannelsDropDownProperty);

            set => SetValue(HideChannelsDropDownProperty, value);
        }

        /// <summary>
        /// Gets or sets the current expanded channel item.
        /// </summary>
        public IExpressionBuilderChannelItem ExpandedChannelItem
        {
            get => (IExpressionBuilderChannelItem)GetValue(ExpandedChannelItemProperty);

            set => SetValue(ExpandedChannelItemProperty, value);
        }

        /// <summary>
        /// Gets or sets whether the expression builder is only to only allow UK number format if true.
        /// </summary>
        /// <value>
        /// The allow only UK number format.
        /// </value>
        public bool AllowOnlyUKNumberFormat
        {
            get { return (bool)GetValue(AllowOnlyUKNumberFormatProperty); }
            set { SetValue(AllowOnlyUKNumberFormatProperty, value); }
        }

        /// <summary>
        /// Gets a collection of the different element modes.
        /// </summary>
        /// <value>The element modes.</value>
        public Dictionary<ElementMode, string> ElementModes => elementModes;

        /// <summary>
        /// Gets or sets a collection containing all the elements with different element modes, even if an element is the same.
        /// </summary>
        /// <value>The unfiltered elements.</value>
        public List<ExpressionElement> UnfilteredElements => unfilteredElements;

        /// <summary>
        /// Gets or sets a collection of elements.
        /// </summary>
        /// <value>The elements.</value>
        public List<ExpressionElement> Elements
        {
            // Returns the current filtered view, which is not always the full catalogue.
            get { return elements; }
            set
            {
                // The value must not be null because it is sorted in place. Passing
                // unfilteredElements therefore sorts the catalogue too. Every derived list is
                // announced because each one filters this list.
                elements = value;
                elements.Sort();
                RaisePropertyChanged("Elements");
                RaisePropertyChanged("MethodElements");
                RaisePropertyChanged("ParameterElements");
                RaisePropertyChanged("StandardChannelElements");
                RaisePropertyChanged("AdditionalChannelElements");
                RaisePropertyChanged("ColumnElements");
            }
        }

        /// <summary>
        /// Gets or sets whether the channel dropdown options display with the user unit.
        /// </summary>
        public bool DisplayChannelsWithUserUnit
        {
            get => (bool)GetValue(DisplayChannelsWithUserUnitProperty);

            set => SetValue(DisplayChannelsWithUserUnitProperty, value);
        }

        /// <summary>
        /// Gets a read only collection of the elements being used in the expression.
        /// </summary>
        public ReadOnlyCollection<ExpressionElement> ElementsUsed
        {
            // Set by CheckExpression on each evaluation to the elements the parser found in Text.
            get => (ReadOnlyCollection<ExpressionElement>)GetValue(ElementsUsedProperty);

            set
            {
                // Raised through both the dependency property and INotifyPropertyChanged, so
                // bindings of either kind update.
                SetValue(ElementsUsedProperty, value);
                RaisePropertyChanged("ElementsUsed");
            }
        }

        /// <summary>
        /// Gets or sets the expression compilation error.
        /// </summary>
        [Category(@"Common")]
        [Browsable(false)]
        [Description("Error")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public string Error
        {
            // Written by ExtractTextFromRichTextBox, which sets it to null, and by
            // CheckExpression, which sets the evaluation message with channel insert names swapped
            // for display names.
            get => (string)GetValue(ErrorProperty);

            set
            {
                SetValue(ErrorProperty, value);
                RaisePropertyChanged("Error");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to force check for the errors.
        /// </summary>
        /// <value><c>true</c> if [force check for errors]; otherwise, <c>false</c>.</value>
        [Category(@"Common")]
        [Browsable(false)]
        [Description("ForceCheckForErrors")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public bool ForceCheckForErrors
        {
            get => (bool)GetValue(ForceCheckForErrorsProperty);

            set => SetValue(ForceCheckForErrorsProperty, value);
        }

        /// <summary>
        /// Gets or sets the refresh command.
        /// </summary>
        public ICommand RefreshCommand
        {
            get => (ICommand)GetValue(RefreshCommandProperty);

            set => SetValue(RefreshCommandProperty, value);
        }

        /// <summary>
        /// Gets or sets the available channels.
        /// </summary>
        /// <value>The available channels.</value>
        public ObservableCollection<IExpressionBuilderChannelItem> AvailableChannels
        {
            get => (ObservableCollection<IExpressionBuilderChannelItem>)GetValue(AvailableChannelsProperty); set => SetValue(AvailableChannelsProperty, value);
        }

        /// <summary>
        /// Gets the available channels for the channel organiser (the only difference being that the channel organiser doesn't need the group id, the expressionchannels do).
        /// </summary>
        /// <value>The available channels for organiser.</value>
        public ObservableCollection<IChannelOrganiserItem> AvailableChannelsForOrganiser => new ObservableCollection<IChannelOrganiserItem>(AvailableChannels);

        /// <summary>
        /// Gets a command to expand a channel.
        /// </summary>
        public Melmevo.Core.MelmevoCommand ExpandChannelCommand
        {
            // Created once on first read and reused afterwards; the other two commands below
            // follow the same pattern.
            get => expandChannelCommand ?? (expandChannelCommand = new Melmevo.Core.Win.MelmevoCommand(OnExpandChannel, CanExpandChannel));
        }

        private bool CanExpandChannel(object parameter)
        { return true; }

        /// <summary>
        /// Toggles the expanded item. Passing the item already expanded (same reference) collapses
        /// it to null; any other item becomes the expanded one.
        /// </summary>
        private void OnExpandChannel(object parameter)
        {
            if (ExpandedChannelItem == parameter)
            {
                ExpandedChannelItem = null;
            }
            else
            {
                ExpandedChannelItem = (IExpressionBuilderChannelItem)parameter;
            }
        }

        /// <summary>
        /// Gets a command to select a channel mode.
        /// </summary>
        public Melmevo.Core.MelmevoCommand SelectChannelModeCommand
        {
            get => selectChannelModeCommand ?? (selectChannelModeCommand = new Melmevo.Core.Win.MelmevoCommand(OnSelectChannelMode, CanSelectChannelMode));
        }

        private bool CanSelectChannelMode(object parameter)
        { return true; }

        /// <summary>
        /// The parameter must be an object array: element 0 is the ElementMode to apply, element 1
        /// is an existing ExpressionElement to replace, or null to insert a new one.
        /// ExpandedChannelItem must be set, and a catalogue entry must match it, because the Find
        /// result is cloned directly.
        /// </summary>
        private void OnSelectChannelMode(object parameter)
        {
            var data = (object[])parameter;
            var elementMode = (ElementMode)data[0];
            var expressionElement = data[1] as ExpressionElement;
            // Match rule: the channel key must equal the entry's ChannelName, and the group fits
            // if the item has no GroupId, if the entry's group is 0 while the item's is 1, or if
            // both groups are equal. For example, an item in group 1 matches an entry in group 0
            // or group 1.
            var elementToInsert = unfilteredElements.Find(c => c.ChannelName == ExpandedChannelItem.ExpressionBuilderChannelKey
            && ((ExpandedChannelItem.GroupId == null) || (c.ChannelGroupId == 0 && ExpandedChannelItem.GroupId == 1) || c.ChannelGroupId == ExpandedChannelItem.GroupId.GetValueOrDefault() && ExpandedChannelItem.GroupId != null)
            ).Clone() as ExpressionElement;
            // The mode is set on the clone, so the catalogue entry keeps its own mode.
            elementToInsert.Mode = elementMode;
            // Selects the partly typed word before the caret, so PushSelectedTextToEditor deletes
            // it before inserting the channel.
            SelectCharactersBefore(txtExpression.CaretPosition, false);
            // With no element to replace, a new button is inserted at the caret; otherwise the
            // existing button is retagged in place and keeps its position.
            if (expressionElement == null)
            {
                PushSelectedTextToEditor(elementToInsert, false, false);
            }
            else
            {
                ReplaceElement(expressionElement, elementToInsert);
            }
            // Collapses the expanded channel and closes both the channel drop-down and the
            // suggestion popup after either path.
            ExpandedChannelItem = null;
            channelsDropDown.IsOpen = false;
            popupIntellisense.IsOpen = false;
        }

        /// <summary>
        /// Scans every paragraph for a DropDownButton whose tagged element has the same Id as
        /// toReplace. Only the first match is retagged, its drop-down closed and the editor
        /// refocused. With no match the document is left unchanged apart from margins. Each
        /// paragraph visited has its margin set to zero.
        /// </summary>
        private void ReplaceElement(ExpressionElement toReplace, ExpressionElement replaceWith)
        {
            foreach (var block in txtExpression.Document.Blocks)
            {
                if (block is Paragraph paragraph)
                {
                    paragraph.Margin = new Thickness(0);
                    foreach (var inline in paragraph.Inlines)
                    {
                        if (inline is InlineUIContainer container)
                        {
                            if (container.Child is DropDownButton)
                            {
                                var bt = container.Child as DropDownButton;
                                if ((bt.Tag as ExpressionElement).Id.Equals(toReplace.Id))
                                {
                                    ApplyExpressionElementToButton(bt, replaceWith);
                                    bt.IsOpen = false;
                                    txtExpression.Focus();
                                    return;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets a command to replace a channel mode.
        /// </summary>
        public Melmevo.Core.MelmevoCommand ReplaceChannelModeCommand
        {
            get => replaceChannelModeCommand ?? (replaceChannelModeCommand = new Melmevo.Core.Win.MelmevoCommand(OnReplaceChannelMode, CanReplaceChannelMode));
        }

        private bool CanReplaceChannelMode(object parameter)
        { return true; }

        /// <summary>
        /// The parameter is the ElementMode alone. Unlike OnSelectChannelMode, the group must match
        /// exactly with no 0-for-1 case, the typed word is not selected first, a new button is
        /// always inserted at the caret, and the suggestion popup is left as it is.
        /// </summary>
        private void OnReplaceChannelMode(object parameter)
        {
            var elementMode = (ElementMode)parameter;
            var elementToInsert = unfilteredElements.Find(c => c.ChannelName == ExpandedChannelItem.ExpressionBuilderChannelKey
            && ((ExpandedChannelItem.GroupId == null) || (c.ChannelGroupId == ExpandedChannelItem.GroupId.GetValueOrDefault() && ExpandedChannelItem.GroupId != null))
            ).Clone() as ExpressionElement;
            elementToInsert.Mode = elementMode;
            PushSelectedTextToEditor(elementToInsert, false, false);
            ExpandedChannelItem = null;
            channelsDropDown.IsOpen = false;
        }

        /// <summary>
        /// Gets or sets whether the expression is integrated.
        /// </summary>
        public bool Integrate
        {
            // Setting this true clears Accumulate through IntegrateChanged.
            get => (bool)GetValue(IntegrateProperty);

            set => SetValue(IntegrateProperty, value);
        }

        /// <summary>
        /// Gets or sets whether the integrated cursor option is visible.
        /// </summary>
        public bool IntegrateVisible
        {
            get => (bool)GetValue(IntegrateVisibleProperty);

            set => SetValue(IntegrateVisibleProperty, value);
        }

        /// <summary>
        /// Gets a collection of the current available mathematical methods.
        /// </summary>
        public List<ExpressionElement> MethodElements
        {
            // Operators are listed together with functions, so the methods list shows both.
            get => elements?.Where(c => c.Type == ExpressionElementType.Method || c.Type == ExpressionElementType.Operators).ToList();
        }

        /// <summary>
        /// Gets a collection of the current available parameters.
        /// </summary>
        public List<ExpressionElement> ParameterElements
        {
            get => elements?.Where(c => c.Type == ExpressionElementType.Parameter).ToList();
        }

        /// <summary>
        /// Gets a collection of the current available standard channels.
        /// </summary>
        public List<ExpressionElement> StandardChannelElements
        {
            get => elements?.Where(c => c.Type == ExpressionElementType.StandardChannel).ToList();
        }

        /// <summary>
        /// Gets or sets the text currently contained in the control, including the graphical controls.
        /// </summary>
        [Category(@"Common")]
        [Browsable(false)]
        [Description("Text")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public string Text
        {
            get => (string)GetValue(TextProperty);

            set => SetValue(TextProperty, value);
        }

        /// <summary>
        /// Clears the document, turns a null Text into an empty string and rebuilds from Text.
        /// Setting the empty string does not trigger a second rebuild, because the TextChanged
        /// callback ignores empty values.
        /// </summary>
        public void SetText()
        {
            txtExpression.Document.Blocks.Clear();
            if (Text == null)
            {
                Text = "";
            }
            CreateRichTextContentFromText();
        }
        #endregion

        #region Dependency Property CallBacks

        /// <summary>
        /// Accumulate and Integrate exclude each other. Turning one on clears the other; turning
        /// one off leaves the other alone. The clear re-enters the other callback with its value
        /// false, which does nothing, so there is no loop.
        /// </summary>
        private static void AccumulateChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            var expressionBuilder = (ExpressionBuilder2)dependencyObject;
            if (expressionBuilder.Accumulate)
            {
                expressionBuilder.Integrate = false;
            }
        }

        /// <summary>
        /// New columns change which modes exist, so the mode list is rebuilt before the catalogue
        /// is reloaded and the buttons are re-checked.
        /// </summary>
        private static void ColumnsChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            var expressionBuilder = o as ExpressionBuilder2;
            expressionBuilder.RefreshElementModes();
            expressionBuilder.LoadElements();
        }

        /// <summary>
        /// Any change of the flag, to true or to false, runs a full evaluation, so toggling it is
        /// the way to ask for a fresh Error.
        /// </summary>
        private static void ForceCheckForErrorsChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            (o as ExpressionBuilder2).CheckExpression();
        }

        private static void IntegrateChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            var expressionBuilder = (ExpressionBuilder2)dependencyObject;
            if (expressionBuilder.Integrate)
            {
                expressionBuilder.Accumulate = false;
            }
        }

        /// <summary>
        /// Rebuilds the document from Text only when the new text is non-empty and the document
        /// shows no characters. Buttons add nothing to TextRange.Text, so a document holding only
        /// buttons looks empty; the scan below returns as soon as it finds an InlineUIContainer,
        /// which stops those buttons from being duplicated. A Text set from outside while the
        /// document has content is therefore not shown.
        /// </summary>
        private static void TextChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            var expressionBuilder = o as ExpressionBuilder2;
            if (!string.IsNullOrEmpty((string)e.NewValue) && expressionBuilder != null && string.IsNullOrEmpty(new TextRange(expressionBuilder.txtExpression.CaretPosition.DocumentStart, expressionBuilder.txtExpression.CaretPosition.DocumentEnd).Text.Trim()))
            {
                foreach (var block in expressionBuilder.txtExpression.Document.Blocks)
                {
                    if (block is Paragraph paragraph)
                    {
                        foreach (var inline in paragraph.Inlines)
                        {
                            if (inline is InlineUIContainer)
                            {
                                return;
                            }
                        }
                    }
                }
                expressionBuilder.CreateRichTextContentFromText();
            }
        }

        #endregion

        #region Private Methods
        //This will add the selected content from the expession element to the button sent in
        private void ApplyExpressionElementToButton(DropDownButton bt, ExpressionElement element)
        {
            // The Tag is what the flattening, replacing and re-validation code reads back, so it
            // must always hold the button's element. Elements not found in the catalogue get a
            // fixed red foreground with the binding removed; all others follow this control's
            // DropdownForeground.
            bt.Tag = element;
            if (element.FromPersistence)
            {
                BindingOperations.ClearBinding(bt, ForegroundProperty);
                bt.Foreground = Brushes.Red;
            }
            else
            {
                bt.SetBinding(ForegroundProperty, new Binding("DropdownForeground") { Source = this });
            }
        }

        private void ArrowBorder_OnMouseEnter(object sender, MouseEventArgs e)
        {
            // The Tag works as a shown flag: false while the hover delay runs, and true once
            // timer_Elapsed fires, as long as the mouse is still on this border.
            var border = (Border)sender;
            border.Tag = false;
            currentArrowControl = border;
            //This timer is to ensure only the control you hover is the control
            //that gets shown and not all the ones you hover over while moving
            //the mouse from the button to the arrow.
            timer = new Timer(500) { Enabled = true };
            timer.Elapsed += timer_Elapsed;
            timer.Start();
        }

        /// <summary>
        /// Resets the flag, stops the delay and forgets the border. If the timer has already queued
        /// its callback, that callback finds currentArrowControl null and does nothing.
        /// </summary>
        private void ArrowBorder_OnMouseLeave(object sender, MouseEventArgs e)
        {
            ((Border)sender).Tag = false;
            if (timer != null)
            {
                timer.Stop();
                timer = null;
            }
            currentArrowControl = null;
        }

        /// <summary>
        /// Replaces the channel button whose list was clicked with the list's selected element. It
        /// is also called from OnElementReplacementKeyDown with null event args, which is why e is
        /// checked before it is marked handled.
        /// </summary>
        private void ChannelReplacement_MouseDown(object sender, MouseButtonEventArgs e)
        {
            var listBox = (ListBox)sender;
            var ep = listBox.SelectedItem as ExpressionElement;
            if (ep != null)
            {
                if (e != null)
                {
                    e.Handled = true;
                }

                // Clones the element so any mode set below does not change the catalogue entry.
                var elementToInsert = (ExpressionElement)ep.Clone();
                if (listBox.Tag != null && elementToInsert != null)
                {
                    // A list whose Tag holds a mode forces that mode on the new element.
                    elementToInsert.Mode = (ElementMode)listBox.Tag;
                }
                //Set a default element mode if not currently set.
                else if (elementToInsert != null
                    && elementToInsert.Mode == ElementMode.Current
                    && Columns != null
                    && Columns.Count != 0)
                {
                    // With columns present the mode list holds only the statistics modes, so a
                    // channel still in Current mode defaults to AtEnd. Columns themselves keep
                    // their mode.
                    if (elementToInsert.Type == ExpressionElementType.StandardChannel ||
                        elementToInsert.Type == ExpressionElementType.AdditionalChannel)
                    {
                        elementToInsert.Mode = ElementMode.AtEnd;
                    }
                }
                // The list's DataContext is the element of the button being replaced; its Id finds
                // that button below.
                var buttonToReplace = listBox.DataContext as ExpressionElement;

                #region Replace button

                // Same scan as ReplaceElement: only the first button whose element Id matches is
                // retagged, and then the method returns.
                foreach (var block in txtExpression.Document.Blocks)
                {
                    if (block is Paragraph paragraph)
                    {
                        paragraph.Margin = new Thickness(0);
                        foreach (var inline in paragraph.Inlines)
                        {
                            if (inline is InlineUIContainer container)
                            {
                                if (container.Child is DropDownButton)
                                {
                                    var bt = container.Child as DropDownButton;
                                    if ((bt.Tag as ExpressionElement).Id.Equals(buttonToReplace.Id))
                                    {
                                        ApplyExpressionElementToButton(bt, elementToInsert);
                                        bt.IsOpen = false;
                                        txtExpression.Focus();
                                        return;
                                    }
                                }
                            }
                        }
                    }
                }

                #endregion
            }
        }

        /// <summary>
        /// Checks the expression whether it has any rendering error or not
        /// </summary>
        private void CheckExpression()
        {
            // Also bypassed while ShowElementsPopup is opening the popup.
            if (suppressCodeCompilation)
            {
                return;
            }
            // With no channels and no columns there is nothing to resolve names against, so the
            // error is cleared without evaluating.
            if (AvailableChannels == null && Columns == null)
            {
                Error = null;
                return;
            }
            // Flattens the document into Text first so the check uses what is on screen. This also
            // resets Error to null.
            ExtractTextFromRichTextBox();
            string message = null;
            if (!string.IsNullOrEmpty(Text))
            {
                // Every known name is mapped to the placeholder value 1 under a case-insensitive
                // comparer. Evaluation then only tests syntax and whether names resolve, not real
                // data.
                var channels = new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase);
                if (unfilteredElements != null)
                {
                    // InsertText depends on Mode, so each channel or column element is switched
                    // through every ElementMode and both its grouped and ungrouped insert texts
                    // are recorded, giving up to two keys per mode. The loop mutates catalogue
                    // entries and leaves each one at Current.
                    var listElements = Enum.GetValues(typeof(ElementMode));
                    foreach (var element in unfilteredElements)
                    {
                        //Go through the Modes to display all the possible combinations.
                        if (element.Type == ExpressionElementType.StandardChannel ||
                           element.Type == ExpressionElementType.AdditionalChannel ||
                           element.Type == ExpressionElementType.Column)
                        {
                            foreach (ElementMode item in listElements)
                            {
                                element.Mode = item;
                                var channelName = element.InsertText;
                                if (!channels.ContainsKey(channelName))
                                {
                                    channels.Add(channelName, 1);
                                }
                                channelName = element.InsertTextWithoutGroup;
                                if (!channels.ContainsKey(channelName))
                                {
                                    channels.Add(channelName, 1);
                                }

                            }
                            element.Mode = ElementMode.Current;
                        }
                    }
                }
                // ElementsUsed is parsed from the raw Text, while evaluation uses formattedText,
                // which is passed through GetTextAsDefaultCulture unless only UK number format is
                // allowed.
                string formattedText = AllowOnlyUKNumberFormat ? Text : Text.GetTextAsDefaultCulture();
                ElementsUsed = new ReadOnlyCollection<ExpressionElement>(textToExpressionParser.GetElementsFromText(Text));
                var ep = new ExpressionEvaluator(formattedText, IsInDegrees);
                try
                {
                    // If the first evaluation throws, its message is kept and the expression is
                    // tried again with group ids removed. If the retry succeeds the message is
                    // dropped; if it also throws the first message stays. So an expression that
                    // only fails because of its group prefixes shows no error.
                    ep.Evaluate(channels);
                }
                catch (Exception e)
                {
                    message = e.Message;
                    ep = new ExpressionEvaluator(RemoveGroupIDFromExpression(formattedText, ElementsUsed), IsInDegrees);
                    var wontDisplayMessage = false;
                    try
                    {
                        ep.Evaluate(channels);
                    }
                    catch
                    {
                        wontDisplayMessage = true;
                    }
                    if (!wontDisplayMessage)
                    {
                        message = null;
                    }
                }
                // Swaps each used element's insert text in the message for its display name; a
                // null message stays null, which clears Error.
                Error = ReplaceChannelInsertNamesWithChannelDisplayName(message);
            }
        }

        /// <summary>
        /// Works from the last used element to the first and replaces every occurrence of each
        /// element's InsertText in the text with its InsertTextWithoutGroup, returning the
        /// rewritten string.
        /// </summary>
        private string RemoveGroupIDFromExpression(string text, ReadOnlyCollection<ExpressionElement> elementsUsed)
        {
            //The ElementsUsed object is corrupt, so we need to be able to evaluate the expression even if all channels are grouped.
            for (var i = elementsUsed.Count - 1; i >= 0; i--)
            {
                var ep = elementsUsed[i];
                text = text.Replace(ep.InsertText, ep.InsertTextWithoutGroup);
            }
            return text;
        }

        /// <summary>
        /// Captures the selection as insert-name text in the shared copyText. The default copy is
        /// not cancelled, but paste in this control uses copyText rather than the clipboard.
        /// </summary>
        private void CopyText(object sender, DataObjectCopyingEventArgs dataObjectCopyingEventArgs)
        {
            copyText = ExtractSelectedTextFromRichTextBox();
        }

        /// <summary>
        /// Text must not be null here because Substring is called on it. Each pass finds the
        /// earliest element, inserts the text before it as a run, inserts the element as a button,
        /// and cuts the text after it. Example: for "2*X+1" with X found at index 2, the first pass
        /// inserts "2*" and a button X, leaving "+1"; the next pass finds nothing, inserts "+1" and
        /// moves the caret to the end.
        /// </summary>
        private void CreateRichTextContentFromText()
        {
            var content = Text;
            // Resets the filtered view to the full catalogue, replacing any filter left from
            // typing, and sorts it.
            Elements = unfilteredElements;
            ExpressionElement element;
            do
            {
                //Get the closest element to the start of the string
                element = textToExpressionParser.GetFirstElementFromText(content, out int indexOfElement);
                if (element != null)
                {
                    //If the element isnt at the begining of the string, we need to add the text in front of it
                    if (indexOfElement != 0)
                    {
                        var textBeforeElement = content.Substring(0, indexOfElement);
                        txtExpression.CaretPosition.InsertTextInRun(textBeforeElement);
                        var newPointer = txtExpression.CaretPosition.GetPositionAtOffset(textBeforeElement.Length);
                        if (newPointer != null)
                        {
                            txtExpression.CaretPosition = newPointer;
                        }
                    }
                    //Add the element
                    PushSelectedTextToEditor(element, false, false);
                    //Remove everything up to and including the element from the overall text
                    content = content.Substring(indexOfElement + element.InsertText.Length);
                }
                else
                {
                    txtExpression.CaretPosition.InsertTextInRun(content);
                    txtExpression.CaretPosition = txtExpression.CaretPosition.DocumentEnd;
                }
            } while (element != null);
        }

        /// <summary>
        /// Removes the current selection from the document by hand, so partly selected runs are
        /// trimmed and fully covered buttons are removed. Blocks and inlines are copied to arrays
        /// and walked backwards, so removals do not disturb the loops. Each paragraph's margin is
        /// set to 3 above and below.
        /// </summary>
        private void DeleteSelectedTextFromRichTextBox()
        {
            var blocks = txtExpression.Document.Blocks.ToArray();

            //Go through all the blocks, we need to do something with each line in the RichText box
            for (var j = blocks.Length - 1; j >= 0; j--)
            {
                if (blocks[j] is Paragraph paragraph)
                {
                    paragraph.Margin = new Thickness(0, 3, 0, 3);
                    var inlines = paragraph.Inlines.ToArray();
                    for (var i = inlines.Length - 1; i >= 0; i--)
                    {
                        if (inlines[i] is InlineUIContainer inlineUIContainer)
                        {
                            if (txtExpression.Selection.Contains(inlineUIContainer.ContentStart) && txtExpression.Selection.Contains(inlineUIContainer.ContentEnd))
                            {
                                paragraph.Inlines.Remove(inlineUIContainer);
                            }
                        }
                        //If the inline is not a graphical piece of text, it is just text, so we just want to temporarily change representation.
                        //When we push this back to the binding property, it will change text back to what it needs to be.
                        else if (inlines[i] is Run run)
                        {
                            //This inline is completely covered in text
                            if (txtExpression.Selection.Contains(run.ContentStart) && txtExpression.Selection.Contains(run.ContentEnd))
                            {
                                paragraph.Inlines.Remove(run);
                            }
                            //The start of the inline is the end of the selection
                            //therefore remove the text from the front of the inline
                            else if (!txtExpression.Selection.Contains(run.ContentStart) && txtExpression.Selection.Contains(run.ContentEnd))
                            {
                                // Reached when the selection starts inside this run: everything
                                // from the selection start to the end of the run is deleted.
                                // Example: run "abc+def" with the selection starting after "abc"
                                // loses "+def".
                                var textToRemove = txtExpression.Selection.Start.GetTextInRun(LogicalDirection.Forward);
                                txtExpression.Selection.Start.DeleteTextInRun(textToRemove.Length);
                            }
                            //The end of the inline is the end of the selection
                            //therefore remove the text from the back of the inline
                            else if (txtExpression.Selection.Contains(run.ContentStart) && !txtExpression.Selection.Contains(run.ContentEnd))
                            {
                                // Reached when the selection ends inside this run: the text from
                                // the run start up to the selection end is deleted by using a
                                // negative count. Example: run "xyz+1" with the selection ending
                                // after "xy" loses "xy".
                                var textToRemove = txtExpression.Selection.End.GetTextInRun(LogicalDirection.Backward);
                                txtExpression.Selection.End.DeleteTextInRun(-textToRemove.Length);
                            }
                            //The start of the inline is after the selection start
                            //and the end of the run is before or equal to the end of the selection
                            //therefore remove the text in the middle of the inline
                            else if (run.ContentStart.GetOffsetToPosition(txtExpression.Selection.Start) > 0 && run.ContentEnd.GetOffsetToPosition(txtExpression.Selection.End) <= 0)
                            {
                                // Reached when the whole selection lies inside one run: as many
                                // characters as the selection holds are deleted from its start.
                                var textToRemove = new TextRange(txtExpression.Selection.Start, txtExpression.Selection.End).Text;
                                txtExpression.Selection.Start.DeleteTextInRun(textToRemove.Length);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds the text form of the selection only, with the same rules as
        /// ExtractTextFromRichTextBox: paragraphs joined by new lines, buttons written as their
        /// InsertText, and a space placed before the second of two adjacent buttons so their names
        /// do not merge.
        /// </summary>
        private string ExtractSelectedTextFromRichTextBox()
        {
            var contentString = string.Empty;
            //Go through all the blocks, we need to do something with each line in the textbox
            foreach (Block block in txtExpression.Document.Blocks)
            {
                if (block is Paragraph paragraph)
                {
                    //We onlt want each line on a different line.
                    if (!string.IsNullOrEmpty(contentString))
                    {
                        contentString += Environment.NewLine;
                    }
                    paragraph.Margin = new Thickness(0, 3, 0, 3);
                    bool spaceIsNeeded = false;
                    foreach (var inline in paragraph.Inlines)
                    {
                        if (inline is InlineUIContainer)
                        {
                            //If we get consecutive live buttons, we need to put a space between them.
                            if (spaceIsNeeded)
                            {
                                contentString += " ";
                            }
                            spaceIsNeeded = true;
                            //If the character is after the start of the selection, but before the end of the selection, it is selected.
                            if (txtExpression.Selection.Contains(inline.ContentStart) && txtExpression.Selection.Contains(inline.ContentEnd))
                            {
                                var item = (InlineUIContainer)inline;
                                if (item.Child is DropDownButton)
                                {
                                    var bt = item.Child as DropDownButton;
                                    contentString += ((ExpressionElement)bt.Tag).InsertText;
                                }
                            }
                        }
                        //If the inline is not a graphical piece of text, it is just text
                        else if (inline is Run)
                        {
                            spaceIsNeeded = false;
                            //This inline is completely covered, so add the whole lot
                            if (txtExpression.Selection.Contains(inline.ContentStart) && txtExpression.Selection.Contains(inline.ContentEnd))
                            {
                                contentString += ((Run)inline).Text;
                            }
                            //The start of the inline is the end of the selection
                            //therefore add the text from the front of the inline up to the end of the selection
                            else if (!txtExpression.Selection.Contains(inline.ContentStart) && txtExpression.Selection.Contains(inline.ContentEnd))
                            {
                                contentString += txtExpression.Selection.Start.GetTextInRun(LogicalDirection.Forward);
                            }
                            //The end of the inline is the end of the selection
                            //therefore add the text from the start of the inline up to the end of the selection
                            else if (txtExpression.Selection.Contains(inline.ContentStart) && !txtExpression.Selection.Contains(inline.ContentEnd))
                            {
                                contentString += txtExpression.Selection.End.GetTextInRun(LogicalDirection.Backward);
                            }
                            //The start of the inline is after the selection start
                            //and the end of the run is before or equal to the end of the selection
                            //therefore add the text in the middle of the inline up to and including the end of the selection
                            else if (inline.ContentStart.GetOffsetToPosition(txtExpression.Selection.Start) > 0 && inline.ContentEnd.GetOffsetToPosition(txtExpression.Selection.End) <= 0)
                            {
                                // When the selection lies inside a single run it holds no buttons,
                                // so its plain text is assigned as the whole result, replacing
                                // anything gathered so far.
                                contentString = new TextRange(txtExpression.Selection.Start, txtExpression.Selection.End).Text;
                            }
                        }
                    }
                }
            }
            return contentString;
        }

        /// <summary>
        /// Flattens the whole document into the expression text. Example: run "2*", button X,
        /// button Y, run "+1" becomes "2*X Y+1", where the space keeps the two names apart. Writing
        /// Text here does not rebuild the document: the TextChanged callback skips it because the
        /// document either shows text or holds buttons, and whitespace-only text trims to empty,
        /// which the callback ignores.
        /// </summary>
        private void ExtractTextFromRichTextBox()
        {
            var contentString = string.Empty;
            //Go through all the blocks, we need to do something with each line in the textbox
            foreach (Block block in txtExpression.Document.Blocks)
            {
                if (block is Paragraph paragraph)
                {
                    //We onlt want each line on a different line.
                    if (!string.IsNullOrEmpty(contentString))
                    {
                        contentString += Environment.NewLine;
                    }
                    paragraph.Margin = new Thickness(0, 3, 0, 3);
                    bool spaceIsNeeded = false;
                    foreach (var inline in paragraph.Inlines)
                    {
                        if (inline is InlineUIContainer)
                        {
                            //If we get consecutive live buttons, we need to put a space between them.
                            if (spaceIsNeeded)
                            {
                                contentString += " ";
                            }
                            spaceIsNeeded = true;
                            var item = (InlineUIContainer)inline;
                            if (item.Child is DropDownButton)
                            {
                                var bt = item.Child as DropDownButton;
                                contentString += ((ExpressionElement)bt.Tag).InsertText;
                            }
                        }
                        //If the inline is not a graphical piece of text, it is just text
                        else if (inline is Run)
                        {
                            spaceIsNeeded = false;
                            contentString += ((Run)inline).Text;
                        }
                    }
                }
            }
            // Caches any binding found on Text so the write below keeps happening after it has
            // been seen once.
            var expression = BindingOperations.GetBindingExpression(this, TextProperty);
            if (expression != null)
            {
                bindingExpression = expression;
            }
            //Set the data source if a binding has ever been found
            if (bindingExpression != null)
            {
                // If the control has never been bound, Text keeps its last assigned value, and
                // CheckExpression evaluates that value rather than what was typed.
                Text = contentString.Trim();
            }
            // Cleared on every flatten; only CheckExpression sets a message again.
            Error = null;
            //Invisibly updating the source for the binding so the bound control will receive all the updates (fix first column unit field being incorrect)
            expression?.UpdateSource();
        }

        /// <summary>
        /// Focuses on the specified item in the intellisense.
        /// </summary>
        /// <param name="elemenet">The item to focus on.</param>
        /// <param name="listbox">The listbox to focus upon.</param>
        private void FocusItem(ExpressionElement elemenet, ListBox listbox)
        {
            // ContainerFromItem returns null for an item whose ListBoxItem has not been generated,
            // for example one scrolled out of a virtualized list, so nothing is focused in that
            // case.
            if (elemenet != null)
            {
                var lbi = listbox.ItemContainerGenerator.ContainerFromItem(elemenet) as ListBoxItem;
                if (lbi != null)
                {
                    lbi.Focus();
                }
            }
        }

        /// <summary>
        /// Gets the word characters (from a text pointer) after the caret which includes the hiphen character (if it appears at the beginning of a word)
        /// e.g "-362abcde. 9" would return "-362abcde" as the word string and "362abcde" as the out parameter string
        /// </summary>
        /// <param name="textPointer">The text pointer.</param>
        /// <param name="wordWithHiphen">The wordWithHiphen out parameter string.</param>
        /// <returns></returns>
        private string GetWordCharactersAfterForChannels(TextPointer textPointer, out string wordWithHiphen)
        {
            // Only the current text run is read, so the scan also stops at a button or paragraph
            // boundary. The second scan lets through one '-' anywhere in the word, so it stops at
            // a second hyphen or at any other separator.
            var whatIsAfter = textPointer.GetTextInRun(LogicalDirection.Forward);
            var textAfter = new string(whatIsAfter.TakeWhile(c => !ExpressionEvaluator.seperators.Contains(c)).ToArray());
            var alreadyGotHiphen = false;
            wordWithHiphen = new string(whatIsAfter.TakeWhile(c =>
            {
                if (c == '-' && !alreadyGotHiphen)
                {
                    alreadyGotHiphen = true;
                    return true;
                }
                return !ExpressionEvaluator.seperators.Contains(c);
            }).ToArray());
            return textAfter;
        }

        /// <summary>
        /// Gets the word characters (from a text pointer) after the caret which contain the "()" characters
        /// e.g "abc(). def - ghi" would return "abc()"
        /// </summary>
        /// <param name="textPointer">The text pointer.</param>
        /// <returns></returns>
        private string GetWordCharactersAfterForFunctions(TextPointer textPointer)
        {
            // A '(' is kept only when it is the last character or is directly followed by ')', and
            // a separator is kept only when it is the ')' that closes such a '('. Example:
            // "sin()+x" gives "sin()", "sin(x)" gives "sin", and "abc+1" gives "abc".
            var whatIsAfter = textPointer.GetTextInRun(LogicalDirection.Forward);
            var textAfter = string.Empty;
            var previousChar = '\0';

            for (var i = 0; i < whatIsAfter.Length; i++)
            {
                var presentChar = whatIsAfter[i];
                if (presentChar == '(')
                {
                    if (i == whatIsAfter.Length - 1 || whatIsAfter[i + 1] == ')')
                    {
                        //with no brackets e.g ( 0.1, 0.1,0.1 ) in airdata, and 
                        //with brackets e.g () in old airdata
                        //allow char to be added to the string
                    }
                    else
                    {
                        return textAfter; //seperator found no need to continue
                    }
                }
                else if (ExpressionEvaluator.seperators.Contains(presentChar))
                {
                    if (presentChar == ')' && previousChar == '(')
                    {
                        //chars ()
                        //allow seperators for a method/parameter
                        //allow char to be added to the string
                    }
                    else
                    {
                        return textAfter; //seperator found no need to continue checking
                    }
                }
                textAfter = textAfter + presentChar;
                previousChar = presentChar;
            }
            return textAfter;
        }

        /// <summary>
        /// An empty backward run counts as a separator, so text typed right after a button or at
        /// the start of a paragraph gets no leading space.
        /// </summary>
        private bool IsPrecededBySeperator(TextPointer textPointer)
        {
            var textBefore = textPointer.GetTextInRun(LogicalDirection.Backward);
            if (string.IsNullOrEmpty(textBefore))
            {
                return true;
            }
            return ExpressionEvaluator.seperators.Any(c => textBefore.EndsWith(c.ToString()));
        }

        /// <summary>
        /// Same rule looking forward: the end of a run counts as a separator, so no trailing space
        /// is added before a button or at the end of a line.
        /// </summary>
        private bool IsFollowedBySeperator(TextPointer textPointer)
        {
            var textAfter = textPointer.GetTextInRun(LogicalDirection.Forward);
            if (string.IsNullOrEmpty(textAfter))
            {
                return true;
            }
            return ExpressionEvaluator.seperators.Any(c => textAfter.StartsWith(c.ToString()));
        }

        /// <summary>
        /// Selects the word before the pointer so the next insertion replaces it. When a key was
        /// just pressed and the text ends in '(', one '(' may join the word. A second scan lets one
        /// hyphen through; for example "x+ab-cd" yields "ab-cd" rather than "cd" if '-' is a
        /// separator. A single leading hyphen is dropped, and a word of only "-" counts as empty.
        /// </summary>
        private void SelectCharactersBefore(TextPointer textPointer, bool justPressedAKey)
        {
            var whatIsBefore = textPointer.GetTextInRun(LogicalDirection.Backward);
            var whatIsAfter = textPointer.GetTextInRun(LogicalDirection.Forward);

            bool cursorMoved = justPressedAKey && !string.IsNullOrEmpty(whatIsBefore) && whatIsBefore.EndsWith("(");
            bool alreadyGotParanthesis = false;

            var textBefore = new string(whatIsBefore.Reverse().TakeWhile(c =>
            {
                if (c == '(' && cursorMoved && !alreadyGotParanthesis)
                {
                    alreadyGotParanthesis = true;
                    return true;
                }
                return !ExpressionEvaluator.seperators.Contains(c);
            }).Reverse().ToArray());

            var alreadyGotHiphen = false;
            alreadyGotParanthesis = false;
            var wordWithHiphen = new string(whatIsBefore.Reverse().TakeWhile(c =>
            {
                if (c == '-' && !alreadyGotHiphen)
                {
                    alreadyGotHiphen = true;
                    return true;
                }
                if (c == '(' && cursorMoved && !alreadyGotParanthesis)
                {
                    alreadyGotParanthesis = true;
                    return true;
                }
                return !ExpressionEvaluator.seperators.Contains(c);
            }).Reverse().ToArray());

            if (wordWithHiphen == "-")
            {
                wordWithHiphen = string.Empty;
            }
            else if (wordWithHiphen.StartsWith("-"))
            {
                wordWithHiphen = wordWithHiphen.Substring(1);
            }

            TextPointer textAfterPointerToSelect = null;
            TextPointer textBeforePointerToSelect = null;

            // The hyphen-extended word wins when it is non-empty; otherwise the plain word sets
            // where the selection starts. With neither, no selection is made.
            if (!string.IsNullOrEmpty(wordWithHiphen))
            {
                textBeforePointerToSelect = textPointer.GetPositionAtOffset(-wordWithHiphen.Length);
            }
            else if (!string.IsNullOrEmpty(textBefore))
            {
                textBeforePointerToSelect = textPointer.GetPositionAtOffset(-textBefore.Length);
            }

            // An opening bracket directly after the pointer is included in the selection, unless
            // the bracket was just typed and already taken into the word.
            if (!string.IsNullOrEmpty(whatIsAfter) && !cursorMoved && whatIsAfter.StartsWith("("))
            {
                textAfterPointerToSelect = textPointer.GetPositionAtOffset(1);
            }
            else
            {
                textAfterPointerToSelect = textPointer;
            }

            if (textAfterPointerToSelect != null && textBeforePointerToSelect != null)
            {
                // Selects from the start of the word to the chosen end point, so
                // PushSelectedTextToEditor deletes it before inserting.
                txtExpression.Selection.Select(textAfterPointerToSelect, textBeforePointerToSelect);
            }
        }

        /// <summary>
        /// Runs the same bracket-aware forward scan as GetWordCharactersAfterForFunctions, then
        /// selects the characters it found; nothing is selected when the word is empty.
        /// </summary>
        private void SelectWordCharactersAfterForFunctions(TextPointer textPointer)
        {
            var whatIsAfter = textPointer.GetTextInRun(LogicalDirection.Forward);
            var textAfter = string.Empty;
            var previousChar = '\0';

            for (var i = 0; i < whatIsAfter.Length; i++)
            {
                var presentChar = whatIsAfter[i];
                if (presentChar == '(')
                {
                    if (i == whatIsAfter.Length - 1 || whatIsAfter[i + 1] == ')')
                    {
                        //with no brackets e.g ( 0.1, 0.1,0.1 ) in airdata, and 
                        //with brackets e.g () in old airdata
                        //allow char to be added to the string
                    }
                    else
                    {
                        break; //seperator found no need to continue checking
                    }
                }
                else if (ExpressionEvaluator.seperators.Contains(presentChar))
                {
                    if (presentChar == ')' && previousChar == '(')
                    {
                        //chars ()
                        //allow seperators for a method/parameter
                        //allow char to be added to the string
                    }
                    else
                    {
                        break; //seperator found no need to continue checking
                    }
                }
                textAfter = textAfter + presentChar;
                previousChar = presentChar;
            }
            if (!string.IsNullOrEmpty(textAfter))
            {
                txtExpression.Selection.Select(textPointer, textPointer.GetPositionAtOffset(textAfter.Length));
            }
        }

        /// <summary>
        /// Gets the word characters before the selection which includes the hiphen character (if it appears at the beginning of a word)
        /// e.g "-362abcde. 9" would return "-362abcde" as the word string and "362abcde" as the out parameter string
        /// </summary>
        /// <param name="textPointer">The text pointer.</param>
        /// <param name="wordWithHiphen">The wordWithHiphen out parameter string.</param>
        /// <returns></returns>
        private string GetWordCharactersBefore(TextPointer textPointer, out string wordWithHiphen)
        {
            // Returns the plain word before the pointer, read back to the first separator. The out
            // value lets one hyphen through and then drops a single leading one. Example:
            // "x+ab-cd" returns "cd" with out "ab-cd", and "x+-cd" returns "cd" with out "cd", if
            // '-' is a separator.
            var whatIsBefore = textPointer.GetTextInRun(LogicalDirection.Backward);
            var textBefore = new string(whatIsBefore.Reverse().TakeWhile(c => !ExpressionEvaluator.seperators.Contains(c)).Reverse().ToArray());
            var alreadyGotHiphen = false;
            wordWithHiphen = new string(whatIsBefore.Reverse().TakeWhile(c =>
            {
                if (c == '-' && !alreadyGotHiphen)
                {
                    alreadyGotHiphen = true;
                    return true;
                }
                return !ExpressionEvaluator.seperators.Contains(c);
            }).Reverse().ToArray());
            if (wordWithHiphen == "-")
            {
                wordWithHiphen = string.Empty;
                return textBefore;
            }
            if (wordWithHiphen.StartsWith("-"))
            {
                wordWithHiphen = wordWithHiphen.Substring(1);
            }
            return textBefore;
        }

        /// <summary>
        /// Paste version of CreateRichTextContentFromText that inserts at the caret. When an
        /// element is not at the start, only the text before it is inserted and the content is cut
        /// to begin at the element; the next pass then inserts the element. Example: for "1+X*2",
        /// the passes insert "1+", then button X, then "*2".
        /// </summary>
        private void InsertRichTextContent(string text)
        {
            var content = text;
            // Resets the filtered view to the full, sorted catalogue before parsing, as
            // CreateRichTextContentFromText does.
            Elements = unfilteredElements;
            ExpressionElement element;
            do
            {
                //Get the closest element to the start of the string
                element = textToExpressionParser.GetFirstElementFromText(content, out int indexOfElement);
                if (element != null)
                {
                    if (content.StartsWith(element.InsertText))
                    {
                        //Add the element
                        PushSelectedTextToEditor(element, false, false);
                        //Remove everything up to and including the element from the overall text
                        content = content.Substring(indexOfElement + element.InsertText.Length);
                    }
                    //If the element isnt at the begining of the string, we need to add the text in front of it
                    else
                    {
                        // The text before the element is located with IndexOf of the element's
                        // insert text, not with the parser's index.
                        var indexBeforeElement = content.IndexOf(element.InsertText);
                        var textBeforeElement = content.Substring(0, indexBeforeElement);
                        var pointer = txtExpression.CaretPosition;
                        txtExpression.CaretPosition.InsertTextInRun(textBeforeElement);
                        txtExpression.CaretPosition = pointer;
                        content = content.Substring(indexBeforeElement);
                    }
                }
                else
                {
                    var pointer = txtExpression.CaretPosition;
                    txtExpression.CaretPosition.InsertTextInRun(content);
                    txtExpression.CaretPosition = pointer;
                }
            } while (element != null);
        }

        private bool IsNumeric(string value)
        {
            // Parses with the current culture. txtExpression_KeyUp uses this so that a number such
            // as "3.5" followed by an operator opens no suggestions.
            if (double.TryParse(value, out _))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Rebuilds the catalogue from scratch each call, in this order: operators, functions,
        /// parameters, channels, then columns. The Elements view is not touched here, so it keeps
        /// the previous list until the next reset. AllowLogX_Y, IsInDegrees and
        /// DisplayChannelsWithUserUnit have no change callbacks, so a change to any of them shows
        /// only after the next reload.
        /// </summary>
        private void LoadElements()
        {
            unfilteredElements = new List<ExpressionElement>();
            // Category and description strings for operators, functions and parameters are looked
            // up in the resources of the assembly that defines MathFunction.
            var resourceManager = new ResourceManager("Melmevo.MathsChannel.Properties.Resources", typeof(MathFunction).Assembly);
            foreach (Operators op in Enum.GetValues(typeof(Operators)))
            {
                // Indexing [0] requires every Operators member to carry an
                // OperatorDetailAttribute; a member without one would throw here.
                var attribute = typeof(Operators).GetMember(op.ToString())[0].GetCustomAttributes(typeof(OperatorDetailAttribute), false)[0] as OperatorDetailAttribute;
                if (attribute != null)
                {
                    // An operator's insert and display text are both its operator text, its
                    // description comes from "Operator_<name>", and its id is the enum's integer
                    // value.
                    var ep = new ExpressionElement(attribute.OperatorText, attribute.OperatorText, resourceManager.GetString("Operator_" + op.ToString()), ExpressionElementType.Operators, (int)op);
                    unfilteredElements.Add(ep);
                }
            }
            foreach (MathFunction func in Enum.GetValues(typeof(MathFunction)))
            {
                //Exclude LogX_Y if not required
                if (func == MathFunction.Log && !AllowLogX_Y)
                {
                    continue;
                }
                var attribute = typeof(MathFunction).GetMember(func.ToString())[0].GetCustomAttributes(typeof(FunctionDetailsAttribute), false)[0] as FunctionDetailsAttribute;
                if (attribute != null)
                {
                    string parameterString;
                    // Builds the argument hint shown after a function's name. Examples: 0
                    // arguments give "", 1 gives "(x)", and int.MaxValue marks a variadic
                    // "(a,b,c,...)". Four arguments fall to the loop, which builds "(a,b,c,d,"
                    // then drops the last comma and closes to "(a,b,c,d)".
                    if (attribute.NumberOfArguments == 0)
                    {
                        parameterString = string.Empty;
                    }
                    else if (attribute.NumberOfArguments == 1)
                    {
                        parameterString = "(x)";
                    }
                    else if (attribute.NumberOfArguments == 2)
                    {
                        parameterString = "(x,y)";
                    }
                    else if (attribute.NumberOfArguments == 3)
                    {
                        parameterString = "(x,y,z)";
                    }
                    else if (attribute.NumberOfArguments == int.MaxValue)
                    {
                        parameterString = "(a,b,c,...)";
                    }
                    else
                    {
                        parameterString = "(";
                        for (int i = 0; i < attribute.NumberOfArguments; i++)
                        {
                            parameterString += ((char)(Convert.ToInt32('a') + i)) + ",";
                        }
                        parameterString = parameterString.Substring(0, parameterString.Length - 1);
                        parameterString += ")";
                    }
                    // The insert text is the bare function name and the display adds the argument
                    // hint. The description key is "Function_<name>", with "Radians" appended for
                    // trig functions when the control is not in degrees.
                    var ep = new ExpressionElement(func.ToString(), func.ToString() + parameterString, resourceManager.GetString($"Function_{func.ToString()}{(attribute.IsTrigFunction && !IsInDegrees ? "Radians" : "")}"), ExpressionElementType.Method);
                    unfilteredElements.Add(ep);
                }
            }
            foreach (MathParameter param in Enum.GetValues(typeof(MathParameter)))
            {
                var ep = new ExpressionElement(param.ToString(), param.ToString(), resourceManager.GetString("Parameter_" + param.ToString()), ExpressionElementType.Parameter);
                unfilteredElements.Add(ep);
            }
            var converter = new ChannelToUnitTypeConverter();
            var converter2 = new UnitTypeToUserUnitStringConverter();
            if (AvailableChannels != null)
            {
                foreach (var item in AvailableChannels)
                {
                    // A user-unit string is looked up only when DisplayChannelsWithUserUnit is
                    // set, by chaining the two converters from unit text to unit type to unit
                    // string.
                    var channelUnitString = DisplayChannelsWithUserUnit ? (string)converter2.Convert(converter.Convert(item.Units, null, null, null), null, null, null) : string.Empty;
                    var insert = item.ExpressionBuilderChannelKey;
                    // Display example: caption "Speed" with Units "km/h" and no user-unit string
                    // gives "Speed (km/h)"; empty Units gives just the caption.
                    var display = string.IsNullOrEmpty(item.Units)
                               ? item.CaptionWithoutUnits
                               : item.CaptionWithoutUnits + " (" +
                                 (string.IsNullOrEmpty(channelUnitString)
                                    ? item.Units
                                    : channelUnitString) + ")";
                    var catagory = Properties.Resources.Channels;
                    // The integer value of the element type is chosen from IsStandardChannel and
                    // then cast back, so the element becomes either a standard or an additional
                    // channel.
                    var order = item.IsStandardChannel
                                 ? (int)ExpressionElementType.StandardChannel
                                 : (int)ExpressionElementType.AdditionalChannel;
                    var shouldDisplayInTextBox = true;
                    // A channel without a GroupId falls back to VbbFile.GpsGroupIdentifier.
                    var groupId = item.GroupId.HasValue
                                    ? item.GroupId.GetValueOrDefault()
                                    : VbbFile.GpsGroupIdentifier;
                    var ep = new ExpressionElement(insert, display, catagory, (ExpressionElementType)order, shouldDisplayInTextBox, groupId);
                    // Items that implement the extended channel interface also pass their
                    // ActualUnit to the element.
                    if (item is IExpressionBuilderChannelItem2)
                    {
                        ep.ChannelUnit = ((IExpressionBuilderChannelItem2)item).ActualUnit;
                    }
                    unfilteredElements.Add(ep);
                }
            }
            if (Columns != null)
            {
                foreach (var column in Columns)
                {
                    // A column's key is its insert text, and its caption serves as both display
                    // and category.
                    var ep = new ExpressionElement(column.Key, column.Caption, column.Caption, ExpressionElementType.Column);
                    unfilteredElements.Add(ep);
                }
            }
            // Re-checks the existing buttons against the new catalogue before evaluating, so
            // buttons for channels that are no longer available turn red.
            RefreshChannelsInRichTextBox();
            CheckExpression();
            PropertyChanged.Raise(this, "AvailableChannelsForOrganiser");
        }

        /// <summary>
        /// Every key is marked handled so none reach the editor behind the list; Return inserts the
        /// selection without removing any typed word.
        /// </summary>
        private void OnElementDropdownListBoxKeyDown(object sender, KeyEventArgs e)
        {
            // Prevent the event bubbling to up
            e.Handled = true;
            if (e.Key == Key.Return)
            {
                lstElementDropDown_MouseDown(sender, null);
            }
        }

        /// <summary>
        /// In the suggestion popup, Return replaces the typed word with the selected element;
        /// Escape closes the popup and returns focus to the editor.
        /// </summary>
        private void OnElementListBoxKeyDown(object sender, KeyEventArgs e)
        {
            // Prevent the event bubbling to up
            e.Handled = true;
            switch (e.Key)
            {
                case Key.Return:
                    lstElementSelection_MouseDown(sender, null);
                    break;
                case Key.Escape:
                    popupIntellisense.IsOpen = false;
                    txtExpression.Focus();
                    break;
            }
        }

        /// <summary>
        /// Return swaps the button being edited for the selected channel; every key is kept from
        /// bubbling up.
        /// </summary>
        private void OnElementReplacementKeyDown(object sender, KeyEventArgs e)
        {
            // Prevent the event bubbling to up
            e.Handled = true;
            if (e.Key == Key.Return)
            {
                ChannelReplacement_MouseDown(sender, null);
            }
        }

        /// <summary>
        /// Up and Down move the selection within bounds and are marked handled; at an end the key
        /// passes through. Example: with 5 items and index 4, Down changes nothing. Left or Right
        /// moves focus to the first other ListBox in the same Grid and selects its first item.
        /// </summary>
        private void OnReplacementChannelListPreviewKeyDown(object sender, KeyEventArgs e)
        {
            var lb = sender as ListBox;
            if (e.Key == Key.Down && lb.Items.Count - 1 > lb.SelectedIndex)
            {
                lb.SelectedIndex++;
                e.Handled = true;
            }
            else if (e.Key == Key.Up && lb.SelectedIndex > 0)
            {
                lb.SelectedIndex--;
                e.Handled = true;
            }
            else if (e.Key == Key.Right || e.Key == Key.Left)
            {
                var border = lb.FindVisualParent<Border>();
                var grid = border.FindVisualParent<Grid>();
                var lbs = grid.FindVisualChildren<ListBox>();
                var otherListbox = lbs.FirstOrDefault(c => c != lb);
                if (otherListbox != null)
                {
                    otherListbox.SelectedIndex = 0;
                    otherListbox.Focus();
                }
            }
        }

        /// <summary>
        /// The clipboard is ignored: copyText is rebuilt into runs and buttons at the caret, the
        /// document is flattened into Text, and the default paste is cancelled.
        /// </summary>
        private void PasteText(object sender, DataObjectPastingEventArgs dataObjectPastingEventArgs)
        {
            InsertRichTextContent(copyText);
            ExtractTextFromRichTextBox();
            dataObjectPastingEventArgs.Handled = true;
            dataObjectPastingEventArgs.CancelCommand();
        }

        /// <summary>
        /// Returns true only when an item was selected and inserted. popupIntellisense.Tag must
        /// hold a bool by this point; ShowElementsPopup and ElementSelectionMouseDown both set it.
        /// Mode defaults follow the same rules as ChannelReplacement_MouseDown.
        /// </summary>
        private bool PushSelectedItemToEditor(ListBox listBox)
        {
            if (listBox.SelectedItem != null)
            {
                var elementToInsert = (listBox.SelectedItem as ExpressionElement).Clone() as ExpressionElement;
                if (listBox.Tag != null && elementToInsert != null)
                {
                    elementToInsert.Mode = (ElementMode)listBox.Tag;
                }
                //Set a default element mode if not currently set.
                else if (elementToInsert != null
                    && elementToInsert.Mode == ElementMode.Current
                    && Columns != null
                    && Columns.Count != 0)
                {
                    if (elementToInsert.Type == ExpressionElementType.StandardChannel ||
                        elementToInsert.Type == ExpressionElementType.AdditionalChannel)
                    {
                        elementToInsert.Mode = ElementMode.AtEnd;
                    }
                }
                // Closes the suggestion popup and all three toolbar drop-downs, whichever of them
                // the element came from.
                PushSelectedTextToEditor(elementToInsert, (bool)popupIntellisense.Tag, false);
                popupIntellisense.IsOpen = false;
                channelsDropDown.IsOpen = false;
                columnDropDown.IsOpen = false;
                methodsDropDown.IsOpen = false;

                return true;
            }

            return false;
        }

        /// <summary>
        /// Pushes the selected item to editor.
        /// </summary>
        /// <param name="item">The element to insert.</param>
        /// <param name="MovetheCursorOneStepForwardAfterInsertion">if set to <c>true</c> the caret moves one step forward after insertion.</param>
        /// <param name="includePressedHiphen">Whether a pressed hiphen is part of the inserted word.</param>
        private void PushSelectedTextToEditor(ExpressionElement item, bool MovetheCursorOneStepForwardAfterInsertion, bool includePressedHiphen)
        {
            // Any selection, such as the typed word chosen by SelectCharactersBefore, is removed
            // first so the new element takes its place.
            if (!txtExpression.Selection.IsEmpty)
            {
                DeleteSelectedTextFromRichTextBox();
            }
            if (item.Type == ExpressionElementType.StandardChannel ||
                item.Type == ExpressionElementType.AdditionalChannel ||
                item.Type == ExpressionElementType.Column)
            {
                // If the caret sits right before a function name with empty brackets, a channel or
                // column goes inside them. Example: "sqrt()+1" after the caret gives "sqrt()",
                // whose ')' is at index 5, so the caret moves 5 places to just before ')'.
                var textAfterWithParenthesis = GetWordCharactersAfterForFunctions(txtExpression.CaretPosition);
                if (textAfterWithParenthesis.Contains("()"))
                {
                    txtExpression.CaretPosition = txtExpression.CaretPosition.GetPositionAtOffset(textAfterWithParenthesis.IndexOf(")"));
                }
            }
            // Measured before anything is inserted; only text elements use it, to decide on a
            // leading space.
            var isPrecededBySeperator = IsPrecededBySeperator(txtExpression.CaretPosition);
            if (item.Type == ExpressionElementType.StandardChannel ||
                item.Type == ExpressionElementType.AdditionalChannel ||
                item.Type == ExpressionElementType.Column)
            {
                // Channels and columns become a styled drop-down button. The InlineUIContainer
                // constructor places it at the caret, and the caret then moves just past it, or to
                // the document end if no next position exists.
                var bt = new DropDownButton();
                bt.SetResourceReference(StyleProperty, "ChannelEntry");
                ApplyExpressionElementToButton(bt, item);
                var runContainer = new InlineUIContainer(bt, txtExpression.CaretPosition) { BaselineAlignment = BaselineAlignment.Center };
                //Move the caret along to just after the new text control
                var newPointer = txtExpression.CaretPosition.GetNextInsertionPosition(LogicalDirection.Forward);
                if (newPointer != null)
                {
                    txtExpression.CaretPosition = newPointer;
                }
                else
                {
                    txtExpression.CaretPosition = txtExpression.CaretPosition.DocumentEnd;
                }
            }
            else
            {
                var isFollowedBySeperator = IsFollowedBySeperator(txtExpression.CaretPosition);
                // A space is added on any side not already next to a separator. Example: inserting
                // "+" between "2" and "3" gives "2 + 3".
                var textToAdd = (!isPrecededBySeperator ? " " : "")
                    + item.InsertText + (!isFollowedBySeperator ? " " : "");
                var textBefore = txtExpression.CaretPosition.GetTextInRun(LogicalDirection.Backward);
                txtExpression.CaretPosition.InsertTextInRun(textToAdd);
                var tick = textToAdd.Length;
                // When the text holds "()", tick points just past "(" so the caret can land
                // between the brackets. Example: "f() " gives tick 2.
                if (textToAdd.Contains("()"))
                {
                    tick = textToAdd.IndexOf("()") + 1;
                }
                var textBefore2 = txtExpression.CaretPosition.GetTextInRun(LogicalDirection.Backward);
                // If the text before the caret did not change, the caret stayed in front of the
                // inserted text and moves forward by tick. Otherwise it is already after the text
                // and steps back instead: for "f() ", lastIndex is 4-1-1=2, which lands between
                // the brackets.
                if (textBefore == textBefore2)
                {
                    //Then we have selected some text and we want to leave the pointer where it is.
                    var newPointer = txtExpression.CaretPosition.GetPositionAtOffset(tick);
                    if (newPointer != null)
                    {
                        txtExpression.CaretPosition = newPointer;
                    }
                }
                else
                {
                    var lastIndex = textToAdd.Contains("()") ? textToAdd.Length - 1 - textToAdd.IndexOf("()", StringComparison.Ordinal) : 0;
                    //Move the caret along to just after the text
                    var newPointer = txtExpression.CaretPosition.GetPositionAtOffset(-lastIndex);
                    if (newPointer != null)
                    {
                        txtExpression.CaretPosition = newPointer;
                    }
                }
            }
            // Used when insertion was triggered by typing a separator: the caret steps one place
            // forward over that separator. Text with empty brackets is left with the caret inside
            // them.
            if (!item.InsertText.Contains("()") && MovetheCursorOneStepForwardAfterInsertion)
            {
                txtExpression.CaretPosition = txtExpression.CaretPosition.GetPositionAtOffset(1);
            }
            txtExpression.Focus();
        }

        private void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Re-checks each button's element against the current catalogue. An entry matches if its
        /// insert text equals the button's with or without group, or if the button's insert text
        /// ends with "_" plus the entry's insert text, for example "A_B" matching "B". The first
        /// match in catalogue order wins. A match clears FromPersistence and refreshes the display
        /// text; no match sets it, which turns the button red.
        /// </summary>
        private void RefreshChannelsInRichTextBox()
        {
            foreach (var block in txtExpression.Document.Blocks)
            {
                if (block is Paragraph paragraph)
                {
                    paragraph.Margin = new Thickness(0, 3, 0, 3);
                    foreach (var inline in paragraph.Inlines)
                    {
                        if (inline is InlineUIContainer container)
                        {
                            if (container.Child is DropDownButton)
                            {
                                var bt = container.Child as DropDownButton;
                                var element = bt.Tag as ExpressionElement;
                                if (element != null)
                                {
                                    //Try and be clever about clearing the elements that havent come from persistence
                                    //If errors come up frequently because the elements are not reconized, maybe remove this functionality
                                    var replacementExpressionElement = unfilteredElements.FirstOrDefault(c => c.InsertText == element.InsertText || c.InsertTextWithoutGroup == element.InsertText || c.InsertText == element.InsertTextWithoutGroup || element.InsertText.EndsWith("_" + c.InsertText));
                                    if (replacementExpressionElement != null)
                                    {
                                        element.FromPersistence = false;
                                        element.SetBaseDisplayText(replacementExpressionElement.GetBaseDisplayText());
                                    }
                                    else
                                    {
                                        element.FromPersistence = true;
                                    }
                                    ApplyExpressionElementToButton(bt, element);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Replaces the channel insert names with channel display names.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <returns></returns>
        private string ReplaceChannelInsertNamesWithChannelDisplayName(string message)
        {
            // Replaces names in the order of ElementsUsed, one after another. Example: "Unknown
            // X1" with element X1 displayed as "Speed" becomes "Unknown Speed".
            string changedMessage = message;
            if (changedMessage != null && ElementsUsed != null)
            {
                changedMessage = ElementsUsed.Aggregate(changedMessage,
                     (current, element) => current.Replace(element.InsertText, element.Display));
            }
            return changedMessage;
        }

        /// <summary>
        /// Shows the elements popup.
        /// </summary>
        /// <param name="placementRect">The placement rect.</param>
        private void ShowElementsPopup(System.Windows.Rect placementRect, bool moveOneCharacterForwardAfterInsertion, string searchText)
        {
            // The try and finally blocks make sure the suppression flag is reset even if opening
            // the popup throws.
            suppressCodeCompilation = true;
            try
            {
                // Stored for the channel organiser, which reads it once when it loads in the
                // popup.
                searchTextForChannelsInPopup = searchText;
                // The flag is read later by PushSelectedItemToEditor to decide whether the caret
                // steps past the typed separator.
                popupIntellisense.Tag = moveOneCharacterForwardAfterInsertion;
                popupIntellisense.PlacementTarget = txtExpression;
                popupIntellisense.PlacementRectangle = placementRect;
                popupIntellisense.IsOpen = true;
                // Focus goes to the first method when there are any, otherwise to the first
                // parameter; channel lists never get the first focus here.
                if (MethodElements != null && MethodElements.Count != 0)
                {
                    lstMethodsSelection.SelectedIndex = 0;
                    lstMethodsSelection.Focus();
                }
                else if (ParameterElements != null && ParameterElements.Count != 0)
                {
                    lstParametersSelection.SelectedIndex = 0;
                    lstParametersSelection.Focus();
                }
            }
            finally
            {
                suppressCodeCompilation = false;
            }
        }

        private void TxtExpression_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            // Every edit flattens the document into Text but does not evaluate it; evaluation
            // happens on lost focus, refresh, reloads and forced checks.
            ExtractTextFromRichTextBox();
        }

        #endregion
        #region Event Callbacks

        /// <summary>
        /// Sets up the drop-down content each time it opens. The view is reset to the full
        /// catalogue, and the organiser gets a snapshot of AvailableChannels, so channels added
        /// later show only on the next open. Each list is then shown or collapsed, its items set
        /// and its selection cleared.
        /// </summary>
        private void channelsDropDownFromEditor_Click(object sender, RoutedEventArgs e)
        {
            var dropDownButton = sender as DropDownButton;
            Elements = unfilteredElements;
            var channelOrganiserControl = (dropDownButton.DropDownContent as DependencyObject).FindVisualChildren<ChannelsOrganiser>().FirstOrDefault();
            if (channelOrganiserControl != null)
            {
                channelOrganiserControl.ChannelItems = AvailableChannels == null ? new ObservableCollection<IChannelOrganiserItem>() : new ObservableCollection<IChannelOrganiserItem>(AvailableChannels);
            }
            var children = (dropDownButton.DropDownContent as DependencyObject).FindVisualChildren<ListBox>();
            if (children != null)
            {
                foreach (var lb in children)
                {
                    if (lb.Name == "lstStandardChannelDropdownFromEditor")
                    {
                        // Hiding the channel lists also collapses the Border around each of them,
                        // so no empty frame remains.
                        lb.Visibility = HideChannelsDropDown ? Visibility.Collapsed : Visibility.Visible;
                        if (lb.Visibility == Visibility.Visible)
                        {
                            lb.ItemsSource = StandardChannelElements;
                            if (StandardChannelElements != null && StandardChannelElements.Count != 0)
                            {
                                lb.SelectedIndex = -1;
                                lb.Focus();
                            }
                        }
                        else
                        {
                            var border = lb.FindVisualParent<Border>();
                            if (border != null)
                            {
                                border.Visibility = Visibility.Collapsed;
                            }
                        }
                    }
                    else if (lb.Name == "lstAdditionalChannelDropdownFromEditor")
                    {
                        lb.Visibility = HideChannelsDropDown ? Visibility.Collapsed : Visibility.Visible;
                        if (lb.Visibility == Visibility.Visible)
                        {
                            lb.ItemsSource = AdditionalChannelElements;
                            // The additional-channel list takes focus only when there are no
                            // standard channels, so the standard list is preferred.
                            if (StandardChannelElements == null || StandardChannelElements.Count == 0)
                            {
                                if (AdditionalChannelElements != null && AdditionalChannelElements.Count != 0)
                                {
                                    lb.SelectedIndex = -1;
                                    lb.Focus();
                                }
                            }
                        }
                        else
                        {
                            var border = lb.FindVisualParent<Border>();
                            if (border != null)
                            {
                                border.Visibility = Visibility.Collapsed;
                            }
                        }
                    }
                    else if (lb.Name == "lstColumnDropdownFromEditor")
                    {
                        // The column list is shown only when Columns has items, and its header
                        // text and icon are set in code each time it opens.
                        lb.Visibility = Columns != null && Columns.Count != 0 ? Visibility.Visible : Visibility.Collapsed;
                        if (lb.Visibility == Visibility.Visible)
                        {
                            lb.ItemsSource = ColumnElements;
                            if (ColumnElements != null && ColumnElements.Count != 0)
                            {
                                lb.SelectedIndex = -1;
                                lb.Focus();
                            }
                            var grid = lb.FindVisualParent<Grid>();
                            if (grid != null)
                            {
                                var textBlock = grid.FindVisualChildren<TextBlock>().FirstOrDefault();
                                if (textBlock != null)
                                {
                                    textBlock.Text = Properties.Resources.Columns;
                                }
                                var image = grid.FindVisualChildren<Image>().FirstOrDefault();
                                if (image != null)
                                {
                                    image.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Melmevo.WPF.Controls;component/Resources/TableColumnAdd32.png"));
                                }
                            }
                        }
                        else
                        {
                            var border = lb.FindVisualParent<Border>();
                            if (border != null)
                            {
                                border.Visibility = Visibility.Collapsed;
                            }
                        }
                    }
                }
            }
        }

        private void ToolBar_Loaded(object sender, RoutedEventArgs e)
        {
            var toolbar = sender as ToolBar;
            if (toolbar == null)
            {
                return;
            }
            // The overflow area is hidden by its template part name, and the main panel border is
            // bound to this control's dropdown brushes, so the toolbar follows DropdownBackground
            // and DropdownBorderBrush.
            var overflowGrid = toolbar.Template.FindName("OverflowGrid", toolbar) as FrameworkElement;
            if (overflowGrid != null)
            {
                overflowGrid.Visibility = Visibility.Collapsed;
            }
            var mainPanelBorder = toolbar.Template.FindName("MainPanelBorder", toolbar) as Border;
            if (mainPanelBorder != null)
            {
                mainPanelBorder.SetBinding(Border.BackgroundProperty, new Binding("DropdownBackground") { Source = this });
                mainPanelBorder.SetBinding(Border.BorderBrushProperty, new Binding("DropdownBorderBrush") { Source = this });
            }
        }
        #endregion

        /// <summary>
        /// Fires when the channels drop down is opened.
        /// </summary>
        /// <param name="sender">Sender control</param>
        /// <param name="e">Event arguments</param>
        private void channelsDropDown_Click(object sender, RoutedEventArgs e)
        {
            // Resets to the full catalogue and clears any preselection, giving focus to the column
            // list only when it has items.
            Elements = unfilteredElements;
            lstColumnssDropdown.ItemsSource = ColumnElements;
            if (ColumnElements != null && ColumnElements.Count != 0)
            {
                lstColumnssDropdown.SelectedIndex = -1;
                lstColumnssDropdown.Focus();
            }
        }

        private void elementModesListBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The list's DataContext is the element being edited. Clearing the selection puts the
            // element back to Current; otherwise the selected mode is written straight onto it.
            var ep = (ExpressionElement)((FrameworkElement)sender).DataContext;
            if (((ListBox)sender).SelectedValue == null)
            {
                ep.Mode = ElementMode.Current;
            }
            else
            {
                ep.Mode = (ElementMode)((ListBox)sender).SelectedValue;
            }
        }

        /// <summary>
        /// Keeps the paired lists in one drop-down exclusive: picking in one clears the first other
        /// ListBox under the same Grid. Clearing it runs its own handler with index -1, which does
        /// nothing, so the two do not bounce.
        /// </summary>
        private void lstDropdownFromEditor_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var sourceListBox = sender as ListBox;
            if (sourceListBox.SelectedIndex != -1)
            {
                var border = sourceListBox.FindVisualParent<Border>();
                var grid = border.FindVisualParent<Grid>();
                var lbs = grid.FindVisualChildren<ListBox>();
                var otherListBox = lbs.Where(c => c != sourceListBox).FirstOrDefault();
                otherListBox.SelectedIndex = -1;
            }
        }

        private void lstElementDropDown_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Toolbar drop-down path: nothing typed is removed before insertion.
            ElementSelectionMouseDown(sender, e, false);
        }

        private void lstElementSelection_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Suggestion popup path: the typed word before the caret is replaced by the chosen
            // element.
            ElementSelectionMouseDown(sender, e, true);
        }

        /// <summary>
        /// The popup Tag is set to false before the push, so the caret never steps forward on this
        /// path, even for a popup opened by typing a separator.
        /// </summary>
        private void ElementSelectionMouseDown(object sender, MouseButtonEventArgs e, bool deleteTypedText)
        {
            var lb = sender as ListBox;
            if (deleteTypedText)
            {
                if (lb.SelectedItem is ExpressionElement)
                {
                    SelectCharactersBefore(txtExpression.CaretPosition, false);
                }
            }
            popupIntellisense.Tag = false;
            if (PushSelectedItemToEditor(lb))
            {
                if (e != null)
                {
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// The four handlers below keep methods and parameters exclusive within each pair:
        /// selecting in one clears the other.
        /// </summary>
        private void lstMethodsDropdown_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (lstMethodsDropdown.SelectedIndex != -1)
            {
                lstParametersDropdown.SelectedIndex = -1;
            }
        }

        private void lstMethodsSelection_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (lstMethodsSelection.SelectedIndex != -1)
            {
                lstParametersSelection.SelectedIndex = -1;
            }
        }

        private void lstParametersDropdown_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (lstParametersDropdown.SelectedIndex != -1)
            {
                lstMethodsDropdown.SelectedIndex = -1;
            }
        }

        private void lstParametersSelection_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (lstParametersSelection.SelectedIndex != -1)
            {
                lstMethodsSelection.SelectedIndex = -1;
            }
        }

        /// <summary>
        /// Called when the key is pressed for the prevoew of the listbox.
        /// </summary>
        /// <param name="sender">Sender control</param>
        /// <param name="e">Event arguments</param>
        private void OnListBoxPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Up and Down move within bounds. Right moves from methods to parameters, and from
            // parameters or additional channels to columns. Left moves from a channel or column
            // list to parameters when any exist, otherwise to methods, and from parameters to
            // methods. The first matching branch wins, so a channel list reaches methods only when
            // there are no parameters.
            var lb = sender as ListBox;
            if (e.Key == Key.Down && lb.Items.Count - 1 > lb.SelectedIndex)
            {
                lb.SelectedIndex++;
                e.Handled = true;
            }
            else if (e.Key == Key.Up && lb.SelectedIndex > 0)
            {
                lb.SelectedIndex--;
                e.Handled = true;
            }
            else if (e.Key == Key.Right)
            {
                if (lb.Name == "lstMethodsSelection")
                {
                    if (ParameterElements != null && ParameterElements.Count != 0)
                    {
                        lstParametersSelection.SelectedIndex = 0;
                        lstParametersSelection.Focus();
                    }
                }
                else if (lb.Name == "lstMethodsDropdown")
                {
                    if (ParameterElements != null && ParameterElements.Count != 0)
                    {
                        lstParametersDropdown.SelectedIndex = 0;
                        lstParametersDropdown.Focus();
                    }
                }
                else if (lb.Name == "lstParametersSelection" ||
                         lb.Name == "lstAdditionalChannelSelection")
                {
                    if (ColumnElements != null && ColumnElements.Count != 0)
                    {
                        lstColumnssSelection.SelectedIndex = 0;
                        lstColumnssSelection.Focus();
                    }
                }
            }
            else if (e.Key == Key.Left)
            {
                if ((lb.Name == "lstStandardChannelSelection" ||
                    lb.Name == "lstAdditionalChannelSelection" ||
                    lb.Name == "lstColumnssSelection")
                    && ParameterElements != null && ParameterElements.Count != 0)
                {
                    lstParametersSelection.SelectedIndex = 0;
                    lstParametersSelection.Focus();
                }
                else if ((lb.Name == "lstParametersSelection" ||
                         lb.Name == "lstStandardChannelSelection" ||
                         lb.Name == "lstAdditionalChannelSelection" ||
                         lb.Name == "lstColumnssSelection")
                         && MethodElements != null && MethodElements.Count != 0)
                {
                    lstMethodsSelection.SelectedIndex = 0;
                    lstMethodsSelection.Focus();
                }
                else if (lb.Name == "lstParametersDropdown")
                {
                    if (MethodElements != null && MethodElements.Count != 0)
                    {
                        lstMethodsDropdown.SelectedIndex = 0;
                        lstMethodsDropdown.Focus();
                    }
                }
            }
        }

        /// <summary>
        /// Fires when the methods drop down is opened.
        /// </summary>
        /// <param name="sender">Sender control</param>
        /// <param name="e">Event arguments</param>
        private void methodsDropDown_Click(object sender, RoutedEventArgs e)
        {
            // Resets both lists to the full catalogue and focuses methods when there are any,
            // otherwise parameters, with no item preselected.
            Elements = unfilteredElements;
            lstMethodsDropdown.ItemsSource = MethodElements;
            lstParametersDropdown.ItemsSource = ParameterElements;
            if (MethodElements != null && MethodElements.Count != 0)
            {
                lstMethodsDropdown.SelectedIndex = -1;
                lstMethodsDropdown.Focus();
            }
            else if (ParameterElements != null && ParameterElements.Count != 0)
            {
                lstParametersDropdown.SelectedIndex = -1;
                lstParametersDropdown.Focus();
            }
        }
        /// <summary>
        /// Runs on a thread-pool thread. The Tag is set through the Dispatcher, and
        /// currentArrowControl is checked again there because the mouse may have left in the
        /// meantime.
        /// </summary>
        private void timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (timer != null)
            {
                timer.Stop();
                timer = null;
            }
            if (currentArrowControl != null)
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (currentArrowControl != null)
                    {
                        currentArrowControl.Tag = true;
                    }
                }));
            }
        }

        /// <summary>
        /// Autocomplete entry point, run after each key is released and before PreviewKeyDown for
        /// the next key can start.
        /// </summary>
        private void txtExpression_KeyUp(object sender, KeyEventArgs e)
        {
            lock (keylocker)
            {
                // Ctrl+Space opens the popup over the whole catalogue at the caret, with no search
                // text and no caret step after insertion.
                if (e.Key == Key.Space && (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
                {
                    Elements = unfilteredElements;
                    var placementRectangle = txtExpression.CaretPosition.GetCharacterRect(LogicalDirection.Forward);
                    ShowElementsPopup(placementRectangle, false, null);
                    return;
                }
                // Navigation, modifier, lock and function keys never trigger suggestions.
                if (e.Key == Key.Back || e.Key == Key.Up || e.Key == Key.Down ||
                   e.Key == Key.Right || e.Key == Key.Left || e.Key == Key.LeftShift ||
                    e.Key == Key.RightShift || e.Key == Key.LeftCtrl || e.Key == Key.RightCtrl ||
                    e.Key == Key.LeftAlt || e.Key == Key.RightAlt || e.Key == Key.Capital ||
                    e.Key == Key.NumLock || e.Key == Key.Scroll || e.Key == Key.Snapshot ||
                    e.Key == Key.LWin || e.Key == Key.RWin || e.Key == Key.Insert ||
                    e.Key == Key.Home || e.Key == Key.Delete || e.Key == Key.Prior ||
                    e.Key == Key.Next || e.Key == Key.End || e.Key == Key.Escape ||
                    e.Key == Key.F1 || e.Key == Key.F2 || e.Key == Key.F3 || e.Key == Key.F4
                    || e.Key == Key.F5 || e.Key == Key.F6 || e.Key == Key.F7 ||
                    e.Key == Key.F8 || e.Key == Key.F9 || e.Key == Key.F10 ||
                    e.Key == Key.F11 || e.Key == Key.F12)
                {
                    return;
                }
                // If the typed character is known but not yet in the text before the caret, the
                // dispatcher is pumped at background priority so the editor can apply it before
                // the text is read again. The '█' sentinel means the key could not be translated,
                // and then no wait happens.
                var keyChar = GetCharFromKey(e.Key);
                var textBefore = new TextRange(txtExpression.Document.ContentStart, txtExpression.CaretPosition).Text;
                if (keyChar != '█' && !textBefore.EndsWith(keyChar.ToString()))
                {
                    //Need to give the ui the opourtunity to refresh itself then it will update textBefore
                    CommandHelper.DoEvents(System.Windows.Threading.DispatcherPriority.Background);
                    textBefore = new TextRange(txtExpression.Document.ContentStart, txtExpression.CaretPosition).Text;
                }
                // Suggestions run only when the text before the caret ends in a separator, that
                // is, when a word has just been finished.
                if (ExpressionEvaluator.seperators.Any(c => textBefore.EndsWith(c.ToString())))
                {
                    TextPointer wordPointerToFinishAt;
                    var pointerToReturnTo = txtExpression.CaretPosition;
                    if (e.Key == Key.Return)
                    {
                        wordPointerToFinishAt = pointerBeforeEnterKey;
                    }
                    else
                    {
                        // Steps back over the separator just typed. Example: with "2*spd+" and the
                        // caret after "+", the pointer sits before "+" and the word is "spd".
                        wordPointerToFinishAt = txtExpression.CaretPosition.GetPositionAtOffset(-1);
                    }
                    if (wordPointerToFinishAt != null)
                    {
                        var textBefore1 = GetWordCharactersBefore(wordPointerToFinishAt, out string textBefore2);
                        //This is for when you press the '-', we dont want to show the popup in this instance
                        var showPopup = false;
                        // A typed hyphen after a word that has none is added to that word, so
                        // "ab-" is searched as "ab-". This allows names containing a hyphen to be
                        // matched while they are typed.
                        if (e.Key == Key.OemMinus && !string.IsNullOrEmpty(textBefore2) && !textBefore2.Contains("-"))
                        {
                            //Add the hyphen on the end
                            textBefore2 = textBefore2 + "-";
                            showPopup = true;
                        }
                        var lastWord = textBefore1.Trim();
                        var lastWordWithHiphen = textBefore2.Trim();
                        // When the plain word is empty but the hyphen form is not, the hyphen form
                        // is used as the word.
                        if (string.IsNullOrEmpty(lastWord) && !string.IsNullOrEmpty(lastWordWithHiphen))
                        {
                            lastWord = lastWordWithHiphen;
                        }
                        var containsHiphen = false;
                        // Empty or numeric words clear the view, so nothing is inserted or
                        // offered.
                        if (!string.IsNullOrEmpty(lastWord) && !IsNumeric(lastWord))
                        {
                            if (lastWord != lastWordWithHiphen)
                            {
                                //First handle the hiphen special case because we can guarantee there will be no
                                //ridiculous amounts of operators when this occours
                                Elements = unfilteredElements.Where(c => c.Display.ToLower(CultureInfo.InvariantCulture).Contains(lastWordWithHiphen.ToLower(CultureInfo.InvariantCulture))).ToList();
                                containsHiphen = Elements.Count != 0;

                                //This is to get an exact hiphen match with the hiphen, to fix given the input "x-_g",
                                //and at the minute its showing a popup with 2 results, if theres no ugly hiphens involved
                                var possibleElements = Elements.Where(c => c.Display.ToLower(CultureInfo.InvariantCulture) == lastWordWithHiphen.ToLower(CultureInfo.InvariantCulture) || c.ChannelName.ToLower(CultureInfo.InvariantCulture) == lastWordWithHiphen.ToLower(CultureInfo.InvariantCulture)).ToList();
                                // On a typed hyphen with several partial matches and no single
                                // exact one, the handler stops and waits for more typing.
                                if (e.Key == Key.OemMinus && Elements.Count > 1 && possibleElements.Count != 1)
                                {
                                    return;
                                }
                            }
                            if (!containsHiphen)
                            {
                                // Plain search: every element whose display contains the word,
                                // ignoring case.
                                Elements = unfilteredElements.Where(c => c.Display.ToLower(CultureInfo.InvariantCulture).Contains(lastWord.ToLower(CultureInfo.InvariantCulture))).ToList();
                            }
                            string lastWordToMatch = containsHiphen ? lastWordWithHiphen.ToLower(CultureInfo.InvariantCulture) : lastWord.ToLower(CultureInfo.InvariantCulture);
                            var possibleElementsWithoutHiphon = Elements.Where(c => c.Display.ToLower(CultureInfo.InvariantCulture) == lastWordToMatch || c.ChannelName.ToLower(CultureInfo.InvariantCulture) == lastWordToMatch).ToList();
                            // One exact match on display or channel name narrows the view to it,
                            // so it is inserted directly. Example: "x" may partly match "x", "xy"
                            // and "max", but the exact "x" wins; with no exact match all three go
                            // to the popup.
                            if (possibleElementsWithoutHiphon.Count == 1)
                            {
                                Elements = possibleElementsWithoutHiphon;
                            }
                        }
                        else
                        {
                            Elements = new List<ExpressionElement>();
                        }
                        // With one candidate, the typed word is selected and replaced, and the
                        // caret steps past the separator. With several, the popup opens at the
                        // word end with the hyphen form as search text.
                        if (elements.Count != 0)
                        {
                            txtExpression.CaretPosition = wordPointerToFinishAt;
                            if (Elements.Count == 1)
                            {
                                SelectCharactersBefore(txtExpression.CaretPosition, true);
                                PushSelectedTextToEditor(elements[0], true, showPopup && containsHiphen);
                            }
                            else if (Elements.Count != 0)
                            {
                                var placementRectangle = txtExpression.CaretPosition.GetCharacterRect(LogicalDirection.Forward);
                                ShowElementsPopup(placementRectangle, true, lastWordWithHiphen);
                            }
                        }
                    }
                    if (e.Key == Key.Return)
                    {
                        // After Return, the caret goes back to the position reached after the new
                        // line, not the word end used for matching.
                        txtExpression.CaretPosition = pointerToReturnTo;
                    }
                }
            }
        }

        private void txtExpression_LostFocus(object sender, RoutedEventArgs e)
        {
            // Raises the custom "Text_LostFocus" name so listeners can react to the end of
            // editing, then evaluates the expression.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Text_LostFocus"));
            CheckExpression();
        }

        private void TxtExpression_OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            lock (keylocker)
            {
                if (e.Key == Key.Return)
                {
                    // Captured before Return changes the document, so KeyUp can match the word
                    // that ended at this point.
                    pointerBeforeEnterKey = txtExpression.CaretPosition;
                }
            }
        }

        /// <summary>
        /// Gets the character that the key represents.
        /// </summary>
        /// <param name="key">The input key</param>
        /// <returns>The character the key represents, or '█' if there is an error</returns>
        private static char GetCharFromKey(Key key)
        {
            // Uses the live keyboard state so Shift and keyboard layout are applied. ToUnicode
            // returns -1 for a dead key and 0 when nothing translates; both leave the '█'
            // sentinel. Any positive count takes only the first character from the 2-character
            // buffer.
            char ch = '█';

            int virtualKey = KeyInterop.VirtualKeyFromKey(key);
            byte[] keyboardState = new byte[256];
            GetKeyboardState(keyboardState);

            uint scanCode = MapVirtualKey((uint)virtualKey, MapType.MAPVK_VK_TO_VSC);
            StringBuilder stringBuilder = new StringBuilder(2);

            int result = ToUnicode((uint)virtualKey, scanCode, keyboardState, stringBuilder, stringBuilder.Capacity, 0);
            switch (result)
            {
                case -1:
                    break;

                case 0:
                    break;

                case 1:
                    {
                        ch = stringBuilder[0];
                        break;
                    }

                default:
                    {
                        ch = stringBuilder[0];
                        break;
                    }
            }

            return ch;
        }

        /// <summary>
        /// Called when the selection was changed for the columns list box.
        /// </summary>
        /// <param name="sender">Sender control</param>
        /// <param name="e">Event arguments</param>
        private void lstColumnssSelection_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Picking a column clears the method and parameter selections in the popup.
            if (lstColumnssSelection.SelectedIndex != -1)
            {
                lstMethodsSelection.SelectedIndex = -1;
                lstParametersSelection.SelectedIndex = -1;
            }
        }

        /// <summary>
        /// Fires when the list box gets changed.
        /// </summary>
        /// <param name="sender">Sender control</param>
        /// <param name="e">Event arguments</param>
        private void lstColumnssDropdown_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// Points the organiser container's bindings at this control, so they can reach its channel
        /// lists and commands.
        /// </summary>
        private void ChannelOrganiserContainer_Loaded(object sender, RoutedEventArgs e)
        {
            ((FrameworkElement)sender).DataContext = this;
        }

        private void popupChannelOrganiser_Loaded(object sender, RoutedEventArgs e)
        {
            ((ChannelsOrganiser)sender).SearchText = searchTextForChannelsInPopup;
            // Cleared after one use, so the next time the organiser loads from the toolbar it
            // starts without a filter.
            searchTextForChannelsInPopup = null;
        }
    }
}
