/*
 * Hosts a WPF editor where the user builds a maths expression. Channels and columns sit in the
 * RichTextBox as inline drop-down buttons whose Tag holds an ExpressionElement, while operators,
 * functions and parameters stay as plain text. LoadElements builds the full element list from the
 * operator, function and parameter enums and from the StandardChannels, AdditionalChannels and
 * Columns properties, and it runs again whenever one of those three changes. Typing a separator
 * after a word makes txtExpression_KeyUp filter that list, then either insert the single match or
 * open the popup, with PushSelectedTextToEditor placing the element. Each edit turns the editor
 * back into Text through ExtractTextFromRichTextBox, and CheckExpression evaluates that text
 * against a dummy context to fill Error.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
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
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Melmevo.Core;
using Melmevo.Core.Win;
using Melmevo.DataSource;
using Melmevo.MathsChannel;
using Melmevo.Utilities;
using Melmevo.WPF.Utilities;
using Application = System.Windows.Application;
using Cursors = System.Windows.Input.Cursors;
using DataObject = System.Windows.DataObject;
using DataObjectCopyingEventArgs = System.Windows.DataObjectCopyingEventArgs;
using DropDownButton = Xceed.Wpf.Toolkit.DropDownButton;
using Image = System.Windows.Controls.Image;
using ListBox = System.Windows.Controls.ListBox;
using UserControl = System.Windows.Controls.UserControl;

namespace Melmevo.WPF.Controls
{
    /// <summary>
    ///     Interaction logic for ExpressionBuilder.xaml
    /// </summary>
    public partial class ExpressionBuilder : UserControl, INotifyPropertyChanged, IExpressionBuilder, IDisposable
    {
        /// <summary>
        /// Shared by every instance. Both txtExpression_KeyUp and TxtExpression_OnPreviewKeyDown
        /// hold this lock, so the two key handlers never overlap.
        /// </summary>
        private static readonly object keylocker = new object();
        /// <summary>
        /// Text taken from the last copy made in any ExpressionBuilder, since the field is static.
        /// PasteText inserts this value and ignores the clipboard's own content.
        /// </summary>
        private static string copyText = string.Empty;
        /// <summary>
        /// The arrow border under the mouse. It is static, so the last control to raise MouseEnter
        /// in any instance owns it. Leaving the border resets it to null.
        /// </summary>
        private static Border currentArrowControl;
        /// <summary>
        /// Hover timer, also static. A new one is created on each MouseEnter, and it is stopped and
        /// dropped on MouseLeave or when it fires.
        /// </summary>
        private static Timer timer;

        /// <summary>
        /// Splits expression text into known elements for CreateRichTextContentFromText,
        /// InsertRichTextContent and the ElementsUsed list. It is given this control when it is
        /// built.
        /// </summary>
        private TextToExpressionParser textToExpressionParser;
        /// <summary>
        /// Maps each mode offered for a channel or column to its caption. RefreshElementModes
        /// replaces the whole dictionary: one set of modes without columns, another set with them.
        /// </summary>
        private Dictionary<ElementMode, string> elementModes;
        /// <summary>
        /// The list currently offered to the drop-downs and the popup. It is either the full
        /// unfilteredElements list or a subset filtered from the word being typed.
        /// </summary>
        private List<ExpressionElement> elements;
        /// <summary>
        /// Set only while ShowElementsPopup opens the popup and moves focus, so that
        /// CheckExpression returns at once during that window.
        /// </summary>
        private bool suppressCodeCompilation;
        /// <summary>
        /// Every available element, rebuilt from scratch by LoadElements. Typing narrows Elements
        /// but never this list; it is only re-sorted when assigned to Elements.
        /// </summary>
        private List<ExpressionElement> unfilteredElements;
        /// <summary>
        /// Caret position saved in PreviewKeyDown before Enter changes the document. KeyUp needs it
        /// because, after a new paragraph, an offset of -1 from the caret no longer lands before
        /// the typed word.
        /// </summary>
        private TextPointer pointerBeforeEnterKey;
        /// <summary>
        /// Makes DisposeOfThis run its unsubscription once, whether Dispose or the finalizer gets
        /// there first.
        /// </summary>
        private bool disposed;

        /// <summary>
        ///     Creates the control and loads the available elements.
        /// </summary>
        public ExpressionBuilder()
        {
            // Loads the XAML view into this instance, which must happen before any named part such
            // as txtExpression is used below.
            ResourceLoaderExtensions.LoadViewFromUri(this, "/Melmevo.WPF.Controls;component/expressionbuilder/expressionbuilder.xaml");
            DataContextChanged += ExpressionBuilder_DataContextChanged;
            // The default of IsInDesignModeProperty's metadata is true only inside a designer, so
            // element loading and the copy/paste hooks are skipped there.
            if (!(bool)DesignerProperties.IsInDesignModeProperty.GetMetadata(typeof(DependencyObject)).DefaultValue)
            {
                // With the channel sources still at their null defaults, this list holds only
                // operators, functions and parameters, and the CheckExpression at its end returns
                // before it needs the parser.
                LoadElements();
                // At construction Columns is null, so this picks the four channel modes: Previous,
                // rate of change, integration and accumulative.
                RefreshElementModes();
                // Copy is observed, not replaced: CopyText records the selected expression text
                // while the normal copy still goes ahead.
                DataObject.AddCopyingHandler(txtExpression, CopyText);
                DataObject.AddPastingHandler(txtExpression, PasteText);
            }
            // Created last. Nothing reached during construction parses text, because
            // CheckExpression returns early while all three channel sources are null.
            textToExpressionParser = new TextToExpressionParser(this);
        }

        /// <summary>
        /// Runs the same one-time unsubscription as Dispose for instances that are never disposed;
        /// Dispose suppresses this finalizer.
        /// </summary>
        ~ExpressionBuilder()
        {
            DisposeOfThis();
        }

        /// <summary>
        ///     Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        ///     Gets or sets the error message to display if there is an error in the expression specified by the user.
        ///     This will be set to an empty string or null if there is no problem.
        /// </summary>
        [Description("Error")]
        [Category("Common")]
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public string Error
        {
            get
            {
                return (string)GetValue(ErrorProperty);
            }
            set
            {
                SetValue(ErrorProperty, value);
            }
        }

        /// <summary>
        ///     Gets or sets the theme to give to the control. This calls the ApplyTheme method
        /// </summary>
        public Theme CurrentTheme
        {
            get
            {
                return (Theme)GetValue(CurrentThemeProperty);
            }
            set
            {
                SetValue(CurrentThemeProperty, value);
            }
        }

        /// <summary>
        ///     Gets or sets a boolean value which determines if the trig functions use degrees or radians.
        /// </summary>
        public bool IsInDegrees
        {
            get
            {
                return (bool)GetValue(IsInDegreesProperty);
            }
            set
            {
                SetValue(IsInDegreesProperty, value);
            }
        }

        /// <summary>
        ///     Gets or sets a value indicating whether any gesturing alters the size of the ToolBarTray band.
        /// </summary>
        public bool LockToolBarTray
        {
            get
            {
                return (bool)GetValue(LockToolBarTrayProperty);
            }
            set
            {
                SetValue(LockToolBarTrayProperty, value);
            }
        }

        /// <summary>
        ///     Boolean to disable the use of Log base x and Log base y
        /// </summary>
        public bool AllowLogX_Y
        {
            get
            {
                return (bool)GetValue(AllowLogX_YProperty);
            }
            set
            {
                SetValue(AllowLogX_YProperty, value);
            }
        }

        /// <summary>
        ///     Boolean to disable the use of the if statement
        /// </summary>
        public bool AllowIf
        {
            get
            {
                return (bool)GetValue(AllowIfProperty);
            }
            set
            {
                SetValue(AllowIfProperty, value);
            }
        }

        /// <summary>
        ///     Gets or sets a value to stop extra information (selection information) from being set in the expression.
        ///     If this is false it should behave like the older control.
        /// </summary>
        public bool AllowExtraSelection
        {
            get
            {
                return (bool)GetValue(AllowExtraSelectionProperty);
            }
            set
            {
                SetValue(AllowExtraSelectionProperty, value);
            }
        }

        /// <summary>
        ///     Gets or sets a value indicating whether the option to make a parameter an accumulative should be visible.
        /// </summary>
        public bool AccumulateVisible
        {
            get
            {
                return (bool)GetValue(AccumulateVisibleProperty);
            }
            set
            {
                SetValue(AccumulateVisibleProperty, value);
            }
        }

        /// <summary>
        ///     Gets or sets a value indicating whether the option to make a parameter an accumulative. This will take presedence
        ///     over Integration mode.
        /// </summary>
        public bool Accumulate
        {
            get
            {
                return (bool)GetValue(AccumulateProperty);
            }
            set
            {
                SetValue(AccumulateProperty, value);
            }
        }

        /// <summary>
        /// Builds a new filtered list from the current Elements on each read. It returns null
        /// before any Elements are set, and an empty list when nothing of this type is offered.
        /// </summary>
        public List<ExpressionElement> AdditionalChannelElements
        {
            get
            {
                if (elements == null)
                {
                    return null;
                }
                return elements.Where(c => c.Type == ExpressionElementType.AdditionalChannel).ToList();
            }
        }

        /// <summary>
        /// Same pattern as AdditionalChannelElements, keeping only Column elements. These exist
        /// only while Columns holds entries.
        /// </summary>
        public List<ExpressionElement> ColumnElements
        {
            get
            {
                if (elements == null)
                {
                    return null;
                }
                return elements.Where(c => c.Type == ExpressionElementType.Column).ToList();
            }
        }

        /// <summary>
        ///     Gets or sets values indicating whether the additional channels should appear in the elements drop-downs.
        /// </summary>
        [Description("AdditionalChannels")]
        [Category("Common")]
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public ChannelSelections AdditionalChannels
        {
            get
            {
                return (ChannelSelections)GetValue(AdditionalChannelsProperty);
            }
            set
            {
                SetValue(AdditionalChannelsProperty, value);
            }
        }

        /// <summary>
        ///     Gets or sets the columns if the expression is part of a Calculation.
        /// </summary>
        public List<ExpressionDataColumn> Columns
        {
            get
            {
                return (List<ExpressionDataColumn>)GetValue(ColumnsProperty);
            }
            set
            {
                SetValue(ColumnsProperty, value);
            }
        }

        /// <summary>
        ///     Gets or sets a value indicating whether the user should choose between a list of channels, or can select
        ///     expressions, channels and functions in the same way.  Defaults to false.
        /// </summary>
        [Description("HideChannelsDropDown")]
        [Category("Common")]
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public bool HideChannelsDropDown
        {
            get
            {
                return (bool)GetValue(HideChannelsDropDownProperty);
            }
            set
            {
                SetValue(HideChannelsDropDownProperty, value);
            }
        }

        /// <summary>
        ///     Boolean to enable the new UK number format mode, UK number format mode will use '.' (full stop) as the decimal
        ///     seperator and ',' (comma) as the group (thousands) sperator.
        /// </summary>
        public bool AllowOnlyUKNumberFormat
        {
            get
            {
                return (bool)GetValue(AllowOnlyUKNumberFormatProperty);
            }
            set
            {
                SetValue(AllowOnlyUKNumberFormatProperty, value);
            }
        }

        /// <summary>
        ///     Gets the element mode with the display text.
        /// </summary>
        public Dictionary<ElementMode, string> ElementModes
        {
            get
            {
                return elementModes;
            }
        }

        /// <summary>
        /// The full element list from LoadElements; null until it has run.
        /// </summary>
        public List<ExpressionElement> UnfilteredElements
        {
            get
            {
                return unfilteredElements;
            }
        }

        /// <summary>
        ///     Gets or sets the elements available for selection.
        /// </summary>
        public List<ExpressionElement> Elements
        {
            get
            {
                return elements;
            }
            set
            {
                // The list is kept by reference and sorted in place. Callers usually pass
                // unfilteredElements itself, so that list is re-sorted too. The value must not be
                // null, because Sort is called on it directly.
                elements = value;
                elements.Sort();
                // Each type-filtered list is computed from elements, so all six names are raised
                // to make bindings read them again after any change to the offered set.
                RaisePropertyChanged("Elements");
                RaisePropertyChanged("MethodElements");
                RaisePropertyChanged("ParameterElements");
                RaisePropertyChanged("StandardChannelElements");
                RaisePropertyChanged("AdditionalChannelElements");
                RaisePropertyChanged("ColumnElements");
            }
        }
        /// <summary>
        /// Gets or sets the display channels with user unit.
        /// </summary>
        /// <value>
        /// The display channels with user unit.
        /// </value>
        public bool DisplayChannelsWithUserUnit
        {
            get => (bool)GetValue(DisplayChannelsWithUserUnitProperty);
            set => SetValue(DisplayChannelsWithUserUnitProperty, value);
        }

        /// <summary>
        /// The elements the parser found in Text during the last CheckExpression.
        /// ReplaceChannelInsertNamesWithChannelDisplayName reads it to turn insert names in an
        /// error message back into display names.
        /// </summary>
        public ReadOnlyCollection<ExpressionElement> ElementsUsed
        {
            get
            {
                // Stays null until CheckExpression has parsed non-empty text at least once.
                return (ReadOnlyCollection<ExpressionElement>)GetValue(ElementsUsedProperty);
            }
            set
            {
                SetValue(ElementsUsedProperty, value);
                RaisePropertyChanged("ElementsUsed");
            }
        }

        /// <summary>
        ///     Gets or sets a value indicating whether changes to Channels, Columns and IsInDegrees should re-check the expression
        ///     and possibly update the Error property.
        /// </summary>
        [Description("ForceCheckForErrors")]
        [Category("Common")]
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public bool ForceCheckForErrors
        {
            get
            {
                return (bool)GetValue(ForceCheckForErrorsProperty);
            }
            set
            {
                SetValue(ForceCheckForErrorsProperty, value);
            }
        }

        /// <summary>
        ///     Command to refresh all available parameters
        /// </summary>
        public ICommand RefreshCommand
        {
            get
            {
                return (ICommand)GetValue(RefreshCommandProperty);
            }
            set
            {
                SetValue(RefreshCommandProperty, value);
            }
        }

        /// <summary>
        ///     Gets or sets a value indicating whether the channel should be over sampled.
        /// </summary>
        public bool Integrate
        {
            get
            {
                return (bool)GetValue(IntegrateProperty);
            }
            set
            {
                SetValue(IntegrateProperty, value);
            }
        }

        /// <summary>
        ///     Gets or sets a value indicating whether the option to integrate a parameter should be visible.
        /// </summary>
        public bool IntegrateVisible
        {
            get
            {
                return (bool)GetValue(IntegrateVisibleProperty);
            }
            set
            {
                SetValue(IntegrateVisibleProperty, value);
            }
        }

        /// <summary>
        /// Operators are grouped with methods here, so the methods list in the popup and the
        /// drop-down also shows operator symbols.
        /// </summary>
        public List<ExpressionElement> MethodElements
        {
            get
            {
                if (elements == null)
                {
                    return null;
                }
                return elements.Where(c => c.Type == ExpressionElementType.Method || c.Type == ExpressionElementType.Operators).ToList();
            }
        }

        public List<ExpressionElement> ParameterElements
        {
            get
            {
                if (elements == null)
                {
                    return null;
                }
                return elements.Where(c => c.Type == ExpressionElementType.Parameter).ToList();
            }
        }

        public List<ExpressionElement> StandardChannelElements
        {
            get
            {
                if (elements == null)
                {
                    return null;
                }
                return elements.Where(c => c.Type == ExpressionElementType.StandardChannel).ToList();
            }
        }

        /// <summary>
        ///     Gets or sets values indicating whether the standard channels should appear in the elements drop-downs.
        /// </summary>
        [Description("StandardChannels")]
        [Category("Common")]
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public ChannelSelections StandardChannels
        {
            get
            {
                return (ChannelSelections)GetValue(StandardChannelsProperty);
            }
            set
            {
                SetValue(StandardChannelsProperty, value);
            }
        }

        /// <summary>
        ///     Gets or sets the text directly representing the expression.
        /// </summary>
        [Description("Text")]
        [Category("Common")]
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public string Text
        {
            get
            {
                return (string)GetValue(TextProperty);
            }
            set
            {
                SetValue(TextProperty, value);
            }
        }

        /// <summary>
        ///     Sets the text and then check the expression.
        /// </summary>
        public void SetText()
        {
            //Setting the text which indicates which channel should be displayed
            txtExpression.Document.Blocks.Clear();
            if (Text == null)
            {
                // Setting an empty string does not rebuild anything in the TextChanged callback,
                // because that callback only acts on non-empty values.
                Text = "";
            }
            CreateRichTextContentFromText();
        }

        /// <summary>
        /// Rebuilds the mode captions. Without columns the modes are Previous, RateOfChange,
        /// Integration and Accumulative. With one or more columns they are the seven aggregate
        /// modes, from Average through AtEnd. A Columns list with zero entries counts as no
        /// columns.
        /// </summary>
        private void RefreshElementModes()
        {
            elementModes = new Dictionary<ElementMode, string>();
            if (Columns == null || Columns.Count == 0)
            {
                elementModes.Add(ElementMode.Previous, Melmevo.WPF.Controls.Properties.Resources.PreviousChannelTitle);
                elementModes.Add(ElementMode.RateOfChange, Melmevo.WPF.Controls.Properties.Resources.RateOfChangeChannelTitle);
                elementModes.Add(ElementMode.Integration, Melmevo.WPF.Controls.Properties.Resources.IntegrationChannelTitle);
                elementModes.Add(ElementMode.Accumulative, Melmevo.WPF.Controls.Properties.Resources.AccumulativeChannelTitle);
            }
            else
            {
                elementModes.Add(ElementMode.Average, Melmevo.WPF.Controls.Properties.Resources.Avg);
                elementModes.Add(ElementMode.Maximum, Melmevo.WPF.Controls.Properties.Resources.Max);
                elementModes.Add(ElementMode.Minimum, Melmevo.WPF.Controls.Properties.Resources.Min);
                elementModes.Add(ElementMode.StdDev, Melmevo.WPF.Controls.Properties.Resources.StdDev);
                elementModes.Add(ElementMode.Delta, Melmevo.WPF.Controls.Properties.Resources.Delta);
                elementModes.Add(ElementMode.AtStart, Melmevo.WPF.Controls.Properties.Resources.AtStart);
                elementModes.Add(ElementMode.AtEnd, Melmevo.WPF.Controls.Properties.Resources.AtEnd);
            }
            // Bindings on ElementModes get a new dictionary instance, so they must be told to read
            // it again.
            PropertyChanged.Raise(this, "ElementModes", false);
        }

        private void ExpressionBuilder_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // A new command object is created on every DataContext change, so anything holding the
            // old RefreshCommand instance keeps the old one.
            RefreshCommand = new Melmevo.Core.Win.MelmevoCommand(OnRefresh, CanRefresh);
        }

        /// <summary>
        /// Re-renders the editor from the current Text. The text is saved, the document is cleared,
        /// and Text is set back so TextChanged sees an empty editor, the only state in which it
        /// rebuilds content. Then the expression is checked again.
        /// </summary>
        private void OnRefresh(object parameter)
        {
            string text = Text;
            txtExpression.Document.Blocks.Clear();
            Text = text;
            CheckExpression();
        }

        private bool CanRefresh(object parameter)
        {
            return true;
        }

        /// <summary>
        /// Accumulate and Integrate exclude each other. Turning Accumulate on forces Integrate off,
        /// and IntegrateChanged only acts on true, so the pair cannot bounce back and forth.
        /// </summary>
        private static void AccumulateChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            var expressionBuilder = (ExpressionBuilder)dependencyObject;
            if (expressionBuilder.Accumulate)
            {
                expressionBuilder.Integrate = false;
            }
        }


        private static void AdditionalChannelsChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ((ExpressionBuilder)o).LoadElements();
        }

        /// <summary>
        /// Modes are refreshed before the elements are reloaded, because the Columns count decides
        /// which mode set the drop-downs offer.
        /// </summary>
        private static void ColumnsChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            var expressionBuilder = (ExpressionBuilder)o;

            //Refresh the list of element modes
            expressionBuilder.RefreshElementModes();

            expressionBuilder.LoadElements();
        }

        /// <summary>
        /// Only forwards the new theme to ApplyTheme; the property value itself is held by the
        /// dependency property system.
        /// </summary>
        private static void CurrentThemeChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var editor = d as ExpressionBuilder;
            if (editor != null)
            {
                editor.ApplyTheme((Theme)e.NewValue);
            }
        }

        /// <summary>
        /// Any change of the flag, true or false, triggers a new check, so toggling the property
        /// forces re-validation.
        /// </summary>
        private static void ForceCheckForErrorsChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ((ExpressionBuilder)o).CheckExpression();
        }

        /// <summary>
        /// Mirror of AccumulateChangedCallback: switching Integrate on clears Accumulate.
        /// </summary>
        private static void IntegrateChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            var expressionBuilder = (ExpressionBuilder)dependencyObject;
            if (expressionBuilder.Integrate)
            {
                expressionBuilder.Accumulate = false;
            }
        }


        private static void StandardChannelsChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ((ExpressionBuilder)o).LoadElements();
        }

        /// <summary>
        /// Renders externally set text only into an editor that is blank in both text and buttons.
        /// ExtractTextFromRichTextBox sets Text on every edit while the editor already holds that
        /// content, and rebuilding then would duplicate it. Editors that hold plain text are also
        /// left alone.
        /// </summary>
        private static void TextChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            var builder = o as ExpressionBuilder;
            // A null or empty new value never triggers a rebuild.
            if (!string.IsNullOrEmpty((string)e.NewValue))
            {
                if (builder != null
                    && string.IsNullOrEmpty(new TextRange(builder.txtExpression.CaretPosition.DocumentStart, builder.txtExpression.CaretPosition.DocumentEnd).Text.Trim()))
                {
                    // A document made only of channel buttons has blank text, so buttons are
                    // searched for separately. Finding any button means the editor already shows
                    // an expression.
                    foreach (var block in builder.txtExpression.Document.Blocks)
                    {
                        var paragraph = block as Paragraph;
                        if (paragraph != null)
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
                    builder.CreateRichTextContentFromText();
                }
            }
        }

        /// <summary>
        /// Stores the element in the button's Tag, which is where every serialisation and
        /// replacement path reads it back. An element whose FromPersistence flag is set is drawn in
        /// red, and all others in black.
        /// </summary>
        private void ApplyExpressionElementToButton(DropDownButton bt, ExpressionElement element)
        {
            bt.Tag = element;
            if (element.FromPersistence)
            {
                bt.Foreground = Brushes.Red;
            }
            else
            {
                bt.Foreground = Brushes.Black;
            }
        }

        private void ApplyTheme(Theme theme)
        {
            Console.WriteLine("Expression builder them changed : " + theme);

        }

        /// <summary>
        /// Starts a 500 ms hover. The border's Tag is set to false now and becomes true only if the
        /// mouse is still over it when the timer fires.
        /// </summary>
        private void ArrowBorder_OnMouseEnter(object sender, MouseEventArgs e)
        {
            var border = (Border)sender;
            border.Tag = false;
            currentArrowControl = border;
            // Any timer created by an earlier MouseEnter is replaced in the static field here
            // rather than stopped.
            timer = new Timer(500);
            timer.Elapsed += timer_Elapsed;
            timer.Start();
        }

        /// <summary>
        /// Cancels a pending hover. The Tag goes back to false and the static references are
        /// cleared, so a timer that fires late finds nothing to update.
        /// </summary>
        private void ArrowBorder_OnMouseLeave(object sender, MouseEventArgs e)
        {
            var border = (Border)sender;
            border.Tag = false;
            if (timer != null)
            {
                timer.Stop();
                timer = null;
            }
            currentArrowControl = null;
        }

        /// <summary>
        /// Replaces the element behind an existing channel button with the item picked in that
        /// button's list. It is also called with a null event from OnElementReplacementKeyDown when
        /// Enter is pressed.
        /// </summary>
        private void ChannelReplacement_MouseDown(object sender, MouseButtonEventArgs e)
        {
            var listBox = (ListBox)sender;
            var selectedChannel = listBox.SelectedItem as ExpressionElement;
            if (selectedChannel != null)
            {
                if (e != null)
                {
                    e.Handled = true;
                }
                // A clone is used so that the mode change below does not alter the shared instance
                // in the element list.
                var newSelectedElement = (ExpressionElement)selectedChannel.Clone();
                // A list whose Tag holds an ElementMode applies that mode. Otherwise, when one or
                // more columns exist, a standard or additional channel still in Current mode
                // becomes AtEnd. For example, picking a plain channel while two columns are
                // defined gives an AtEnd element.
                if (listBox.Tag != null && newSelectedElement != null)
                {
                    newSelectedElement.Mode = (ElementMode)listBox.Tag;
                }
                else if (newSelectedElement != null && newSelectedElement.Mode == ElementMode.Current && Columns != null && Columns.Count != 0)
                {
                    if (newSelectedElement.Type == ExpressionElementType.StandardChannel
                        || newSelectedElement.Type == ExpressionElementType.AdditionalChannel)
                    {
                        newSelectedElement.Mode = ElementMode.AtEnd;
                    }
                }

                // Find the dropdown being changed
                var dataContext = listBox.DataContext as ExpressionElement;
                foreach (var block in txtExpression.Document.Blocks)
                {
                    var paragraph = block as Paragraph;
                    if (paragraph != null)
                    {
                        paragraph.Margin = new Thickness(0);
                        foreach (var inline in paragraph.Inlines)
                        {
                            var container = inline as InlineUIContainer;
                            if (container != null && container.Child is DropDownButton)
                            {
                                var dropDownButton = container.Child as DropDownButton;
                                // Only the first button whose element Id matches is updated; the
                                // drop-down is closed and focus goes back to the editor.
                                if (((ExpressionElement)dropDownButton.Tag).Id.Equals(dataContext.Id))
                                {
                                    ApplyExpressionElementToButton(dropDownButton, newSelectedElement);
                                    dropDownButton.IsOpen = false;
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
        /// Validates Text and sets Error to the evaluator's exception message, with insert names
        /// turned into display names, or leaves it null when evaluation succeeds or there is no
        /// text.
        /// </summary>
        private void CheckExpression()
        {
            // True while the popup is opening, so focus moving into it does not cause a check.
            if (suppressCodeCompilation)
            {
                return;
            }
            // With no channels or columns at all there is nothing to resolve names against, so
            // errors are suppressed instead of reported.
            if (StandardChannels == null && AdditionalChannels == null && Columns == null)
            {
                //To swallow errors when there is no builder available
                Error = null;
                return;
            }
            // Reads the document into Text first and also clears Error. An empty expression
            // therefore ends with Error null, because the branch that follows is skipped.
            ExtractTextFromRichTextBox();
            string errorMessage = null;
            if (!string.IsNullOrEmpty(Text))
            {
                //Create a dummy context so the expression can be solved
                var dummyContext = new Dictionary<string, double>();

                // so we show errors for unknown methods
                if (unfilteredElements != null)
                {
                    // Every channel and column is added to the dummy context once for each
                    // ElementMode whose InsertText differs, each with the value 1.0, so references
                    // in any mode resolve and only unknown names or bad syntax raise errors.
                    Array elementModeArray = Enum.GetValues(typeof(ElementMode));
                    foreach (ExpressionElement element in unfilteredElements)
                    {
                        if (element.Type == ExpressionElementType.StandardChannel || element.Type == ExpressionElementType.AdditionalChannel
                            || element.Type == ExpressionElementType.Column)
                        {
                            foreach (ElementMode mode in elementModeArray)
                            {
                                // Mode is changed on the shared element in order to read that
                                // mode's InsertText. It is reset to Current afterwards, so
                                // elements in unfilteredElements are left in Current mode.
                                element.Mode = mode;
                                if (!dummyContext.ContainsKey(element.InsertText))
                                {
                                    dummyContext.Add(element.InsertText, 1.0);
                                }
                            }
                            element.Mode = ElementMode.Current;
                        }
                    }
                }
                // In UK-only mode the text is evaluated exactly as typed; otherwise
                // GetTextAsDefaultCulture converts it first. ElementsUsed is still parsed from the
                // unconverted Text.
                var text = AllowOnlyUKNumberFormat ? Text : Text.GetTextAsDefaultCulture();

                ElementsUsed = new ReadOnlyCollection<ExpressionElement>(textToExpressionParser.GetElementsFromText(Text));
                var code = new ExpressionEvaluator(text, IsInDegrees);

                // The result is thrown away; evaluating against the dummy context only shows
                // whether the expression throws.
                try
                {
                    code.Evaluate(dummyContext);
                }
                catch (Exception ex)
                {
                    errorMessage = ex.Message;
                }
                //We replace the Insert names with the display names, so any error shows channel names instead of Insert names.
                Error = ReplaceChannelInsertNamesWithChannelDisplayName(errorMessage);
            }
        }

        /// <summary>
        /// Turns the selection, including any channel buttons, into expression text and keeps it in
        /// the static copyText for PasteText. The normal copy is not cancelled.
        /// </summary>
        private void CopyText(object sender, DataObjectCopyingEventArgs dataObjectCopyingEventArgs)
        {
            copyText = ExtractSelectedTextFromRichTextBox();
        }

        /// <summary>
        /// Rebuilds the document from Text at the caret. Each pass asks the parser for the first
        /// known element and the number of characters before it. Those characters are inserted as
        /// plain text, the element is pushed as a button or text, and both are cut from the front.
        /// When no element is left, the remainder goes in as text.
        /// </summary>
        private void CreateRichTextContentFromText()
        {
            string consumingText = Text;
            // Resets any filtering left over from typing, so the offered list is the full set
            // again.
            Elements = unfilteredElements;
            ExpressionElement firstElement;
            do
            {
                int characterCount;
                firstElement = textToExpressionParser.GetFirstElementFromText(consumingText, out characterCount);
                if (firstElement != null)
                {
                    if (characterCount != 0)
                    {
                        //We don't want to insert dropdown for the invalid texts at the start. We will add that text to Editor and then cut it from the start before adding the LoadElement dropdown
                        string invalidText = consumingText.Substring(0, characterCount);

                        //Inserting invalid text to TextRun
                        txtExpression.CaretPosition.InsertTextInRun(invalidText);
                        //Adjusting the pointer position after the text added in the TextRun
                        var tp = txtExpression.CaretPosition.GetPositionAtOffset(invalidText.Length);
                        if (tp != null)
                        {
                            txtExpression.CaretPosition = tp;
                        }
                    }
                    //We are not passing the focus to the RichTextBox to focus on the  LoadElement method, since while typing in the text it change the focus which confuses the user
                    PushSelectedTextToEditor(firstElement, false, false);

                    //Trimming the string as we processed the characters
                    consumingText = consumingText.Substring(characterCount + firstElement.InsertText.Length);
                }
                else
                {
                    //If invalid there then it should go as it is
                    txtExpression.CaretPosition.InsertTextInRun(consumingText);
                    // The caret is sent to the end so that any later insertion follows the last
                    // text.
                    txtExpression.CaretPosition = txtExpression.CaretPosition.DocumentEnd;
                }
            }
            while (firstElement != null);
        }

        /// <summary>
        /// Win32 functions used only by GetCharFromKey to turn a WPF key into the character it
        /// types under the current keyboard state.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern int ToUnicode(
            uint wVirtKey,
            uint wScanCode,
            byte[] lpKeyState,
            [Out]
            [MarshalAs(UnmanagedType.LPWStr)]
            StringBuilder pwszBuff,
            int cchBuff,
            uint wFlags);

        [DllImport("user32.dll")]
        public static extern bool GetKeyboardState(byte[] lpKeyState);

        [DllImport("user32.dll")]
        public static extern uint MapVirtualKey(uint uCode, MapType uMapType);

        /// <summary>
        /// Removes the current selection from the document. Whole channel buttons go only when the
        /// selection fully covers them, and runs are cut according to how the selection overlaps
        /// them. Blocks and inlines are walked from last to first over array snapshots, so removing
        /// from the live collections does not upset the loop, and edits stay behind inlines not yet
        /// visited.
        /// </summary>
        private void DeleteSelectedTextFromRichTextBox()
        {
            //Take only Inline Container with DropDown and Run Object and remove them completely if it is within selection.
            //For Run Object we will need to split and remove the middle part and create 1 more Run object for the content after the selection removal.

            var selectionBlocks = txtExpression.Document.Blocks.ToArray();
            for (int i = selectionBlocks.Length - 1; i >= 0; i--)
            {
                var selectionParagraph = selectionBlocks[i] as Paragraph;
                if (selectionParagraph != null)
                {
                    selectionParagraph.Margin = new Thickness(0, 3, 0, 3);
                    var selectionInlines = selectionParagraph.Inlines.ToArray();
                    for (int j = selectionInlines.Length - 1; j >= 0; j--)
                    {
                        if (selectionInlines[j] is InlineUIContainer)
                        {
                            var container = selectionInlines[j] as InlineUIContainer;
                            if (txtExpression.Selection.Contains(container.ContentStart) && txtExpression.Selection.Contains(container.ContentEnd))
                            {
                                selectionParagraph.Inlines.Remove(container);
                            }
                        }
                        else if (selectionInlines[j] is Run)
                        {
                            var runDetails = selectionInlines[j] as Run;
                            // Run wholly inside the selection: the run is removed completely.
                            if (txtExpression.Selection.Contains(runDetails.ContentStart) && txtExpression.Selection.Contains(runDetails.ContentEnd))
                            {
                                selectionParagraph.Inlines.Remove(runDetails);
                            }
                            else if (!txtExpression.Selection.Contains(runDetails.ContentStart) && txtExpression.Selection.Contains(runDetails.ContentEnd))
                            {
                                var remainderText = txtExpression.Selection.Start.GetTextInRun(LogicalDirection.Forward);
                                txtExpression.Selection.Start.DeleteTextInRun(remainderText.Length);
                            }
                            else if (txtExpression.Selection.Contains(runDetails.ContentStart) && !txtExpression.Selection.Contains(runDetails.ContentEnd))
                            {
                                var remainderText = txtExpression.Selection.End.GetTextInRun(LogicalDirection.Backward);
                                runDetails.ContentStart.DeleteTextInRun(remainderText.Length);
                            }
                            else if (runDetails.ContentStart.GetOffsetToPosition(txtExpression.Selection.Start) > 0
                              && runDetails.ContentEnd.GetOffsetToPosition(txtExpression.Selection.End) <= 0)
                            {
                                string headerText = new TextRange(txtExpression.Selection.Start, txtExpression.Selection.End).Text;
                                txtExpression.Selection.Start.DeleteTextInRun(headerText.Length);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds expression text for the selection alone, using the same joining rules as
        /// ExtractTextFromRichTextBox. Paragraphs are joined by CRLF, a space goes between buttons
        /// that are next to each other, and buttons contribute their InsertText only when they are
        /// wholly selected.
        /// </summary>
        private string ExtractSelectedTextFromRichTextBox()
        {
            string expressionText = string.Empty;
            foreach (var block in txtExpression.Document.Blocks)
            {
                if (block is Paragraph)
                {
                    if (!string.IsNullOrEmpty(expressionText))
                    {
                        expressionText += "\r\n";
                    }

                    var paragraph = (Paragraph)block;
                    paragraph.Margin = new Thickness(0, 3, 0, 3);
                    bool lastWasElement = false;
                    foreach (var element in paragraph.Inlines)
                    {
                        if (element is InlineUIContainer)
                        {
                            // The space keeps the InsertText of two neighbouring buttons apart.
                            // The flag is set for every button, selected or not.
                            if (lastWasElement)
                            {
                                expressionText += " ";
                            }
                            lastWasElement = true;
                            if (txtExpression.Selection.Contains(element.ContentStart) && txtExpression.Selection.Contains(element.ContentEnd))
                            {
                                var container = (InlineUIContainer)element;
                                if (container.Child is DropDownButton)
                                {
                                    var dropDownButton = container.Child as DropDownButton;
                                    expressionText += ((ExpressionElement)dropDownButton.Tag).InsertText;
                                }
                            }
                        }
                        else if (element is Run)
                        {
                            lastWasElement = false;
                            //Trimming the content which is in the Middle of Selection
                            if (txtExpression.Selection.Contains(element.ContentStart) && txtExpression.Selection.Contains(element.ContentEnd))
                            {
                                expressionText += (element as Run).Text;
                            }
                            else if (!txtExpression.Selection.Contains(element.ContentStart) && txtExpression.Selection.Contains(element.ContentEnd))
                            {
                                expressionText += txtExpression.Selection.Start.GetTextInRun(LogicalDirection.Forward);
                            }
                            else if (txtExpression.Selection.Contains(element.ContentStart) && !txtExpression.Selection.Contains(element.ContentEnd))
                            {
                                expressionText += txtExpression.Selection.End.GetTextInRun(LogicalDirection.Backward);
                            }
                            else if (element.ContentStart.GetOffsetToPosition(txtExpression.Selection.Start) > 0
                                     && element.ContentEnd.GetOffsetToPosition(txtExpression.Selection.End) <= 0)
                            {
                                // A selection wholly inside one run yields the text of the
                                // selection range itself.
                                expressionText = new TextRange(txtExpression.Selection.Start, txtExpression.Selection.End).Text;
                            }
                        }
                    }
                }
            }
            return expressionText;
        }

        /// <summary>
        /// Turns the whole document into Text and clears Error. Each paragraph adds its runs' text
        /// and each button's InsertText, with CRLF between paragraphs. For example, buttons A and B
        /// next to each other give "A B", and A, a run "+", then B give "A+B". It runs on every
        /// TextChanged of the editor and at the start of each CheckExpression.
        /// </summary>
        private void ExtractTextFromRichTextBox()
        {
            string expressionText = string.Empty;
            foreach (var block in txtExpression.Document.Blocks)
            {
                if (block is Paragraph)
                {
                    if (!string.IsNullOrEmpty(expressionText))
                    {
                        expressionText += "\r\n";
                    }

                    var paragraph = (Paragraph)block;
                    paragraph.Margin = new Thickness(0, 3, 0, 3);
                    bool lastWasElement = false;
                    foreach (var element in paragraph.Inlines)
                    {
                        if (element is InlineUIContainer)
                        {
                            if (lastWasElement)
                            {
                                expressionText += " ";
                            }
                            lastWasElement = true;
                            var container = (InlineUIContainer)element;
                            if (container.Child is DropDownButton)
                            {
                                var dropDownButton = container.Child as DropDownButton;
                                expressionText += ((ExpressionElement)dropDownButton.Tag).InsertText;
                            }
                        }
                        else if (element is Run)
                        {
                            lastWasElement = false;
                            expressionText += (element as Run).Text;
                        }
                    }
                }
            }
            // The result is trimmed, so leading and trailing spaces or line breaks never reach
            // Text. Setting Text here also runs the TextChanged callback, which leaves a non-blank
            // editor alone.
            Text = expressionText.Trim();

            Error = null;

            // Pushes the new Text to a bound source straight away, so the source is not left
            // waiting on the binding's own update trigger.
            BindingExpression be = BindingOperations.GetBindingExpression(this, TextProperty);
            if (be != null)
            {
                be.UpdateSource();
            }
        }

        /// <summary>
        /// Focuses the generated ListBoxItem for an element. Nothing happens when the element is
        /// null or its container has not been generated.
        /// </summary>
        private void FocusItem(ExpressionElement elemenet, ListBox listbox)
        {
            if (elemenet != null)
            {
                var container = listbox.ItemContainerGenerator.ContainerFromItem(elemenet) as ListBoxItem;
                if (container != null)
                {
                    container.Focus();
                }
            }
        }

        /// <summary>
        ///     Get the characters just after the textpointer ends
        /// </summary>
        /// <param name="textPointer"></param>
        /// <param name="wordWithHiphen"></param>
        /// <returns></returns>
        private string GetWordCharactersAfterForChannels(TextPointer textPointer, out string wordWithHiphen)
        {
            //We check whether we already have the seperator in order to prevent any subtraction action included in the channel name.
            var textAfter = textPointer.GetTextInRun(LogicalDirection.Forward);
            // Characters up to the first separator after the pointer, within the current run only.
            var word = new string(textAfter.TakeWhile(c => !ExpressionEvaluator.seperators.Contains(c)).ToArray());

            bool alreadyGotHiphen = false;
            // Same scan, except that the first '-' is taken as part of the word. With '-' among
            // the separators, text starting "A-B-C" gives word "A" and wordWithHiphen "A-B".
            wordWithHiphen = new string(textAfter.TakeWhile(c =>
            {
                if (c == '-' && !alreadyGotHiphen)
                {
                    alreadyGotHiphen = true;
                    return true;
                }
                return !ExpressionEvaluator.seperators.Contains(c);
            }).ToArray());

            return word;
        }

        /// <summary>
        ///     Extracting text after for the function
        /// </summary>
        /// <param name="textPointer"></param>
        /// <returns></returns>
        private string GetWordCharactersAfterForFunctions(TextPointer textPointer)
        {
            var textAfter = textPointer.GetTextInRun(LogicalDirection.Forward);

            //We check whether we already have the seperator in order to prevent any subtraction action included in the channel name.
            string word = string.Empty;
            char lastCharacter = '\0';

            //When a function has one or more arguments, i.e. (), (x) or (x,y) etc., the empty brackets are kept as part of the word
            //so that the text in the function is deleted including the braces.

            for (int i = 0; i < textAfter.Length; i++)
            {
                char c = textAfter[i];
                if (c == '(')
                {
                    // An opening bracket followed by anything other than ')' ends the word. An
                    // opening bracket that is the last character of the run is kept.
                    if (i != textAfter.Length - 1 && textAfter[i + 1] != ')')
                    {
                        break;
                    }
                }
                else if (ExpressionEvaluator.seperators.Contains(c))
                {
                    //As it can be a function we keep adding the empty brackets, for instance function()
                    if (c != ')' || lastCharacter != '(')
                    {
                        break;
                    }
                }

                word += c.ToString();
                lastCharacter = c;
            }

            return word;
        }

        /// <summary>
        /// True when the run has no text before the pointer, for example at the start or right
        /// after a button, or when that text ends with a separator. PushSelectedTextToEditor adds a
        /// space when this is false.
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
        /// Forward counterpart of IsPrecededBySeperator, checking the start of the run text after
        /// the pointer.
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
        ///     Find the word before.
        /// </summary>
        /// <param name="textPointer"></param>
        private void SelectCharactersBefore(TextPointer textPointer,
            //To identify whether the user tries to type or user has pressed any command button
          bool justPressedAKey)
        {
            //We check whether we already have the seperator in order to prevent any subtraction action included in the channel name.
            var textBefore = textPointer.GetTextInRun(LogicalDirection.Backward);
            var textAfter = textPointer.GetTextInRun(LogicalDirection.Forward);

            // True when the key just pressed left a '(' before the caret. In that case one '(' is
            // taken as part of the word to replace, not as the separator that ends it.
            bool cursorMoved = !string.IsNullOrEmpty(textBefore) && textBefore.EndsWith("(") && justPressedAKey;

            bool alreadyGotParanthesis = false;
            // Walks backwards from the pointer until a separator, then restores the original
            // order, which gives the word typed just before the caret.
            var wordToDelete = new string(textBefore.Reverse().TakeWhile(c =>
            {
                if (c == '(' && cursorMoved && !alreadyGotParanthesis)
                {
                    alreadyGotParanthesis = true;
                    return true;
                }
                return !ExpressionEvaluator.seperators.Contains(c);
            }).Reverse().ToArray());

            bool alreadyGotHiphen = false;
            alreadyGotParanthesis = false;
            // Same backward scan, but also takes the first '-' met, so a hyphenated name such as
            // Powertrain-Load is selected whole.
            var wordToDeleteWithHiphen = new string(textBefore.Reverse().TakeWhile(c =>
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

            // A leading '-' means the hyphen stood between a separator and the word, so it is a
            // minus sign, not part of a name. For example, with '*' a separator, "2*-Spd" gives
            // "-Spd", which becomes "Spd"; a lone "-" gives nothing.
            if (wordToDeleteWithHiphen == "-")
            {
                wordToDeleteWithHiphen = string.Empty;
            }
            else if (wordToDeleteWithHiphen.StartsWith("-"))
            {
                wordToDeleteWithHiphen = wordToDeleteWithHiphen.Substring(1);
            }

            TextPointer selectFrom = null;
            TextPointer selectTo = null;

            // The hyphenated form wins when it is non-empty. When both forms are empty, selectTo
            // stays null and no selection is made.
            if (!string.IsNullOrEmpty(wordToDeleteWithHiphen))
            {
                selectTo = textPointer.GetPositionAtOffset(-wordToDeleteWithHiphen.Length);
            }
            else if (!string.IsNullOrEmpty(wordToDelete))
            {
                selectTo = textPointer.GetPositionAtOffset(-wordToDelete.Length);
            }

            // An opening bracket just after the caret is pulled into the selection too, unless
            // that bracket was the key just typed.
            if (!(string.IsNullOrEmpty(textAfter)) && !cursorMoved && textAfter.StartsWith("("))
            {
                selectFrom = textPointer.GetPositionAtOffset(1);
            }
            else
            {
                selectFrom = textPointer;
            }

            if (selectFrom != null && selectTo != null)
            {
                txtExpression.Selection.Select(selectFrom, selectTo);
            }
        }

        /// <summary>
        /// Uses the same empty-bracket scan as GetWordCharactersAfterForFunctions and selects the
        /// word after the pointer, so that inserting an element replaces it. An empty word leaves
        /// the selection unchanged.
        /// </summary>
        private void SelectWordCharactersAfterForFunctions(TextPointer textPointer)
        {
            var textAfter = textPointer.GetTextInRun(LogicalDirection.Forward);

            //This logic will delete the text in the function including the braces. 
            string word = string.Empty;
            char lastCharacter = '\0';

            for (int i = 0; i < textAfter.Length; i++)
            {
                char c = textAfter[i];
                if (c == '(')
                {
                    if (i != textAfter.Length - 1 && textAfter[i + 1] != ')')
                    {
                        break;
                    }
                }
                else if (ExpressionEvaluator.seperators.Contains(c))
                {
                    //As it can be a function we keep adding the empty brackets, for instance function()
                    if (c != ')' || lastCharacter != '(')
                    {
                        break;
                    }
                }

                word += c.ToString();
                lastCharacter = c;
            }

            if (!string.IsNullOrEmpty(word))
            {
                txtExpression.Selection.Select(textPointer, textPointer.GetPositionAtOffset(word.Length));
            }
        }

        /// <summary>
        ///     Get the characters just before the text pointer position
        /// </summary>
        /// <param name="textPointer"></param>
        /// <param name="wordWithHiphen"></param>
        /// <returns></returns>
        private string GetWordCharactersBefore(TextPointer textPointer, out string wordWithHiphen)
        {
            //We check whether we already have the seperator in order to prevent any subtraction action included in the channel name.
            var textBefore = textPointer.GetTextInRun(LogicalDirection.Backward);

            // Backward scan to the first separator, giving the plain word just before the pointer.
            var word = new string(textBefore.Reverse().TakeWhile(c => !ExpressionEvaluator.seperators.Contains(c)).Reverse().ToArray());

            bool alreadyGotHiphen = false;
            // The first '-' met is kept. A result that is only "-" is cleared, and a leading "-"
            // is stripped as a minus sign, as in SelectCharactersBefore.
            wordWithHiphen = new string(textBefore.Reverse().TakeWhile(c =>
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
                return word;
            }
            if (wordWithHiphen.StartsWith("-"))
            {
                wordWithHiphen = wordWithHiphen.Substring(1);
            }

            return word;
        }

        /// <summary>
        /// Inserts pasted expression text at the caret, turning known elements into buttons. Unlike
        /// CreateRichTextContentFromText, a leading unknown part is inserted on its own pass, and
        /// the next pass then finds the element at the start. For example, with X a known element,
        /// "ab+X" first inserts "ab+" and then pushes X.
        /// </summary>
        private void InsertRichTextContent(string text)
        {
            string consumingText = text;
            Elements = unfilteredElements;
            ExpressionElement firstElement;
            do
            {
                int characterCount;
                firstElement = textToExpressionParser.GetFirstElementFromText(consumingText, out characterCount);
                if (firstElement != null)
                {
                    // When the element begins the remaining text, it is pushed and cut off
                    // together with any counted prefix.
                    if (consumingText.StartsWith(firstElement.InsertText))
                    {
                        PushSelectedTextToEditor(firstElement, false, false);

                        //Trimming the string as we processed the characters
                        consumingText = consumingText.Substring(characterCount + firstElement.InsertText.Length);
                    }
                    else
                    {
                        // Position of the element's InsertText in the remaining text, used to
                        // split off the plain prefix in front of it.
                        int startIndex = consumingText.IndexOf(firstElement.InsertText);
                        //First Inserting the not available or invalid texts before we have an element which is originally present in to the editor
                        string invalidText = consumingText.Substring(0, startIndex);
                        TextPointer currentPointer = txtExpression.CaretPosition;
                        //Inserting invalid text to TextRun
                        txtExpression.CaretPosition.InsertTextInRun(invalidText);
                        //Switching the position pointer to the older one in order to maintain the same positions for the TextRun
                        txtExpression.CaretPosition = currentPointer;

                        //Trimming the string as we processed the characters
                        consumingText = consumingText.Substring(startIndex);
                    }
                }
                else
                {
                    TextPointer currentPointer = txtExpression.CaretPosition;
                    txtExpression.CaretPosition.InsertTextInRun(consumingText);
                    // The caret is put back to the pointer captured before the insert.
                    txtExpression.CaretPosition = currentPointer;
                }
            }
            while (firstElement != null);
        }

        /// <summary>
        /// Parses with the current culture. KeyUp uses it so that typing a number before a
        /// separator never opens the popup.
        /// </summary>
        private bool IsNumeric(string value)
        {
            double parsedNumber;
            if (double.TryParse(value, out parsedNumber))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Rebuilds unfilteredElements in order: operators, allowed functions, parameters, standard
        /// channels, additional channels, then columns. After that the existing channel buttons are
        /// matched against the new list and the expression is checked again. AllowLogX_Y, AllowIf,
        /// IsInDegrees and DisplayChannelsWithUserUnit are read only here, and they have no change
        /// callbacks, so changing them takes effect on the next reload.
        /// </summary>
        private void LoadElements()
        {
            Func<MathFunction, bool> isFunctionAllowed = f =>
            {
                switch (f)
                {
                    case MathFunction.Log:
                        return AllowLogX_Y;
                    case MathFunction.If:
                        return AllowIf;
                    default:
                        return true;
                }
            };

            //Adding the channels from the Standard list and Computed list
            unfilteredElements = new List<ExpressionElement>();

            // Descriptions for operators, functions and parameters come from the MathsChannel
            // assembly's resources, under keys built from the enum member names.
            var resources = new ResourceManager("Melmevo.MathsChannel.Properties.Resources", typeof(MathFunction).Assembly);

            foreach (Operators currentOperator in Enum.GetValues(typeof(Operators)))
            {
                // Every Operators member must carry an OperatorDetailAttribute; an empty attribute
                // array would throw on the index access.
                var attribs = typeof(Operators).GetMember(currentOperator.ToString())[0].GetCustomAttributes(typeof(OperatorDetailAttribute), false);
                var detail = attribs[0] as OperatorDetailAttribute;
                if (detail != null)
                {
                    // For operators the symbol text is used both as the element's name and as its
                    // inserted text.
                    var element = new ExpressionElement(detail.OperatorText, detail.OperatorText, resources.GetString("Operator_" + currentOperator), ExpressionElementType.Operators, (int)currentOperator);
                    unfilteredElements.Add(element);
                }
            }

            foreach (MathFunction currentFunction in Enum.GetValues(typeof(MathFunction)))
            {
                if (isFunctionAllowed(currentFunction))
                {
                    // As with operators, every MathFunction member must carry a
                    // FunctionDetailsAttribute.
                    var attribs = typeof(MathFunction).GetMember(currentFunction.ToString())[0].GetCustomAttributes(typeof(FunctionDetailsAttribute), false);
                    var details = attribs[0] as FunctionDetailsAttribute;
                    if (details != null)
                    {
                        string numberOfArgumentsString;
                        // The argument suffix shows how many arguments the function takes. 0 gives
                        // none, 1 to 3 give fixed names, Int32.MaxValue means variable arguments,
                        // and any other count uses letters. For example, 4 builds "(a,b,c,d," and
                        // then trims the last comma to give "(a,b,c,d)".
                        if (details.NumberOfArguments == 0)
                        {
                            numberOfArgumentsString = string.Empty;
                        }
                        else if (details.NumberOfArguments == 1)
                        {
                            numberOfArgumentsString = "(x)";
                        }
                        else if (details.NumberOfArguments == 2)
                        {
                            numberOfArgumentsString = "(x,y)";
                        }
                        else if (details.NumberOfArguments == 3)
                        {
                            numberOfArgumentsString = "(x,y,z)";
                        }
                        else if (details.NumberOfArguments == Int32.MaxValue)
                        {
                            numberOfArgumentsString = "(a,b,c,...)";
                        }
                        else
                        {
                            numberOfArgumentsString = "(";
                            for (int x = 0; x < details.NumberOfArguments; x++)
                            {
                                numberOfArgumentsString += (char)(Convert.ToInt32('a') + x) + ",";
                            }

                            //Trim the last comma off the end of the parameter string
                            numberOfArgumentsString = numberOfArgumentsString.Substring(0, numberOfArgumentsString.Length - 1);
                            numberOfArgumentsString += ")";
                        }
                        // Trig functions take their description from a separate "Radians" resource
                        // key when IsInDegrees is false.
                        string resourceName = string.Format("Function_{0}{1}", currentFunction, details.IsTrigFunction && !IsInDegrees ? "Radians" : "");
                        // The function name is used as the element's identifier, and the name plus
                        // the argument suffix as its display text.
                        var element = new ExpressionElement(currentFunction.ToString(), currentFunction + numberOfArgumentsString, resources.GetString(resourceName), ExpressionElementType.Method);
                        unfilteredElements.Add(element);
                    }
                }
            }

            foreach (MathParameter currentParameter in Enum.GetValues(typeof(MathParameter)))
            {
                var element = new ExpressionElement(currentParameter.ToString(), currentParameter.ToString(), resources.GetString("Parameter_" + currentParameter), ExpressionElementType.Parameter);
                unfilteredElements.Add(element);
            }

            ChannelToUnitTypeConverter converter = new ChannelToUnitTypeConverter();
            UnitTypeToUserUnitStringConverter unitConverter = new UnitTypeToUserUnitStringConverter();

            if (StandardChannels != null)
            {
                foreach (ChannelSelection channel in StandardChannels)
                {
                    // With DisplayChannelsWithUserUnit set, the unit string is converted to a unit
                    // type and then to a user unit string; otherwise it stays empty here.
                    var channelUnitName = DisplayChannelsWithUserUnit ? 
                        (string)unitConverter.Convert(converter.Convert(channel.Units, null, null, null), null, null, null) : 
                        string.Empty;
                    // The display is the DisplayName, plus the unit in brackets when Units is
                    // non-empty, preferring the converted user unit when it is non-empty. For
                    // example, DisplayName "X" with Units "m" gives "X (m)".
                    var element = new ExpressionElement(channel.Name, ((string.IsNullOrEmpty(channel.Units)) ? channel.DisplayName :
                        channel.DisplayName + " (" + ((string.IsNullOrEmpty(channelUnitName)) ? channel.Units : channelUnitName) + ")"), "Standard Channel", ExpressionElementType.StandardChannel);
                    unfilteredElements.Add(element);
                }
            }

            if (AdditionalChannels != null)
            {
                foreach (ChannelSelection channel in AdditionalChannels)
                {
                    var channelUnitName = DisplayChannelsWithUserUnit ? 
                        (string)unitConverter.Convert(converter.Convert(channel.Units, null, null, null), null, null, null) : 
                        string.Empty;
                    var element = new ExpressionElement(channel.Name, ((string.IsNullOrEmpty(channel.Units)) ? channel.DisplayName :
                        channel.DisplayName + " (" + ((string.IsNullOrEmpty(channelUnitName)) ? channel.Units : channelUnitName) + ")"), "Additional Channel", ExpressionElementType.AdditionalChannel, true, channel.ChannelGroup);
                    unfilteredElements.Add(element);
                }
            }

            if (Columns != null)
            {
                //Adding the channels assigned in the Calculation and function are added
                foreach (ExpressionDataColumn channel in Columns)
                {
                    // Columns use their Key as the name and their Caption both as display text and
                    // as description.
                    var element = new ExpressionElement(channel.Key, channel.Caption, channel.Caption, ExpressionElementType.Column);
                    unfilteredElements.Add(element);
                }
            }

            // Must follow the rebuild, so existing buttons are checked against the new list and
            // lose or gain their red persisted marking.
            RefreshChannelsInRichTextBox();

            CheckExpression();
        }

        /// <summary>
        /// Marks every key as handled in the drop-down lists. Enter inserts the selected item
        /// without deleting any typed text.
        /// </summary>
        private void OnElementDropdownListBoxKeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = true;
            if (e.Key == Key.Return)
            {
                lstElementDropDown_MouseDown(sender, null);
            }
        }

        /// <summary>
        /// Popup list keys: Enter inserts the selection, replacing the word typed before the caret;
        /// Escape closes the popup and returns focus to the editor. Every key is marked handled.
        /// </summary>
        private void OnElementListBoxKeyDown(object sender, KeyEventArgs e)
        {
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
        /// Enter in a button's replacement list swaps that button's element; a null event is
        /// allowed by ChannelReplacement_MouseDown.
        /// </summary>
        private void OnElementReplacementKeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = true;
            if (e.Key == Key.Return)
            {
                ChannelReplacement_MouseDown(sender, null);
            }
        }

        /// <summary>
        /// Up and Down move within a list and stop at either end. Right and Left jump to the first
        /// item of the next non-empty list in the order methods, parameters, standard channels,
        /// additional channels, columns, with fewer hops in the drop-down lists.
        /// </summary>
        private void OnListBoxPreviewKeyDown(object sender, KeyEventArgs e)
        {
            ListBox listBox = sender as ListBox;
            if (e.Key == Key.Down && listBox.Items.Count - 1 > listBox.SelectedIndex)
            {
                listBox.SelectedIndex = listBox.SelectedIndex + 1;
                e.Handled = true;
                return;
            }
            if (e.Key == Key.Up && listBox.SelectedIndex > 0)
            {
                listBox.SelectedIndex = listBox.SelectedIndex - 1;
                e.Handled = true;
                return;
            }
            if (e.Key == Key.Right)
            {
                // From methods, Right goes to parameters when there are any; otherwise it falls
                // through to standard channels, and then to additional channels.
                if (listBox.Name == "lstMethodsSelection" && ParameterElements != null && ParameterElements.Count != 0)
                {
                    lstParametersSelection.SelectedIndex = 0;
                    lstParametersSelection.Focus();
                    return;
                }
                if (listBox.Name == "lstMethodsDropdown" && ParameterElements != null && ParameterElements.Count != 0)
                {
                    lstParametersDropdown.SelectedIndex = 0;
                    lstParametersDropdown.Focus();
                    return;
                }
                if (listBox.Name == "lstParametersSelection" || listBox.Name == "lstMethodsSelection")
                {
                    if (StandardChannelElements != null && StandardChannelElements.Count != 0)
                    {
                        lstStandardChannelSelection.SelectedIndex = 0;
                        lstStandardChannelSelection.Focus();
                        return;
                    }
                }
                if (listBox.Name == "lstStandardChannelSelection" || listBox.Name == "lstParametersSelection" || listBox.Name == "lstMethodsSelection")
                {
                    if (AdditionalChannelElements != null && AdditionalChannelElements.Count != 0)
                    {
                        lstAdditionalChannelSelection.SelectedIndex = 0;
                        lstAdditionalChannelSelection.Focus();
                        return;
                    }
                }
                if (listBox.Name == "lstStandardChannelDropdown" && AdditionalChannelElements != null && AdditionalChannelElements.Count != 0)
                {
                    lstAdditionalChannelDropdown.SelectedIndex = 0;
                    lstAdditionalChannelDropdown.Focus();
                    return;
                }
                // Columns are reached from parameters only when both channel lists were empty,
                // because the branches before this one return first.
                if (listBox.Name == "lstParametersSelection" || listBox.Name == "lstAdditionalChannelSelection")
                {
                    if (ColumnElements != null && ColumnElements.Count != 0)
                    {
                        lstColumnssSelection.SelectedIndex = 0;
                        lstColumnssSelection.Focus();
                        return;
                    }
                }
            }
            if (e.Key == Key.Left)
            {
                if (listBox.Name == "lstAdditionalChannelSelection" && StandardChannelElements != null && StandardChannelElements.Count != 0)
                {
                    lstStandardChannelSelection.SelectedIndex = 0;
                    lstStandardChannelSelection.Focus();
                    return;
                }
                if (listBox.Name == "lstAdditionalChannelDropdown" && StandardChannelElements != null && StandardChannelElements.Count != 0)
                {
                    lstStandardChannelDropdown.SelectedIndex = 0;
                    lstStandardChannelDropdown.Focus();
                    return;
                }
                // From channels or columns, Left goes to parameters first, then methods;
                // additional channels prefer standard channels when that list is non-empty.
                if (listBox.Name == "lstStandardChannelSelection" || listBox.Name == "lstAdditionalChannelSelection" || listBox.Name == "lstColumnssSelection")
                {
                    if (ParameterElements != null && ParameterElements.Count != 0)
                    {
                        lstParametersSelection.SelectedIndex = 0;
                        lstParametersSelection.Focus();
                        return;
                    }
                }
                if (listBox.Name == "lstParametersSelection" || listBox.Name == "lstStandardChannelSelection" || listBox.Name == "lstAdditionalChannelSelection"
                    || listBox.Name == "lstColumnssSelection")
                {
                    if (MethodElements != null && MethodElements.Count != 0)
                    {
                        lstMethodsSelection.SelectedIndex = 0;
                        lstMethodsSelection.Focus();
                        return;
                    }
                }
                if (listBox.Name == "lstParametersDropdown" && MethodElements != null && MethodElements.Count != 0)
                {
                    lstMethodsDropdown.SelectedIndex = 0;
                    lstMethodsDropdown.Focus();
                }
            }
        }

        /// <summary>
        /// Arrow handling for a button's replacement lists: Up and Down move the selection, and
        /// Left or Right move to the first other ListBox in the same grid, found through the parent
        /// Border.
        /// </summary>
        private void OnReplacementChannelListPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // The listbox that has received the event
            ListBox lb = sender as ListBox;
            if (lb != null)
            {
                if (e.Key == Key.Down && lb.Items.Count - 1 > lb.SelectedIndex)
                {
                    // Move the selection down if the key is down arrow and there are more items
                    lb.SelectedIndex = lb.SelectedIndex + 1;
                    e.Handled = true;
                    return;
                }
                if (e.Key == Key.Up && lb.SelectedIndex > 0)
                {
                    // Move the selection up
                    lb.SelectedIndex = lb.SelectedIndex - 1;
                    e.Handled = true;
                    return;
                }
                if ((e.Key == Key.Right || e.Key == Key.Left))
                {
                    // get the parent border that was being hovered over, then the grid, then search all the child listboxs
                    ListBox toSelect = lb.FindVisualParent<Border>().FindVisualParent<Grid>().FindVisualChildren<ListBox>().FirstOrDefault(c => c != lb);
                    if (toSelect != null)
                    {
                        toSelect.SelectedIndex = 0;
                        toSelect.Focus();
                    }
                }
            }
        }

        /// <summary>
        /// Replaces the normal paste. The text from the last copy in any instance is inserted at
        /// the caret as buttons and text, Text is updated, and the command is cancelled so the
        /// default paste does not also insert content.
        /// </summary>
        private void PasteText(object sender, DataObjectPastingEventArgs dataObjectPastingEventArgs)
        {
            InsertRichTextContent(copyText);
            ExtractTextFromRichTextBox();
            //Cancel the Copy Paste action to not paste the Dropdown again.
            dataObjectPastingEventArgs.Handled = true;
            dataObjectPastingEventArgs.CancelCommand();
        }

        /// <summary>
        /// Inserts a copy of the list's selected element and closes the popup and all toolbar
        /// drop-downs. It returns false when nothing is selected, so callers leave the mouse event
        /// unhandled.
        /// </summary>
        private bool PushSelectedItemToEditor(ListBox listBox)
        {
            if (listBox.SelectedItem != null)
            {
                // Same mode rules as ChannelReplacement_MouseDown: a list Tag sets the mode,
                // otherwise a channel in Current mode becomes AtEnd when columns exist.
                var newSelectedElement = (listBox.SelectedItem as ExpressionElement).Clone() as ExpressionElement;
                if (listBox.Tag != null && newSelectedElement != null)
                {
                    newSelectedElement.Mode = (ElementMode)listBox.Tag;
                }
                else if (newSelectedElement != null && newSelectedElement.Mode == ElementMode.Current && Columns != null && Columns.Count != 0)
                {
                    if (newSelectedElement.Type == ExpressionElementType.StandardChannel
                        || newSelectedElement.Type == ExpressionElementType.AdditionalChannel)
                    {
                        newSelectedElement.Mode = ElementMode.AtEnd;
                    }
                }

                // The popup's Tag must hold a bool, set by ShowElementsPopup or
                // ElementSelectionMouseDown before this runs. It decides whether the caret steps
                // over one character after insertion.
                PushSelectedTextToEditor(newSelectedElement, (bool)popupIntellisense.Tag, false);
                popupIntellisense.IsOpen = false;
                // close any dropdowns
                channelsDropDown.IsOpen = false;
                columnDropDown.IsOpen = false;
                methodsDropDown.IsOpen = false;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Inserts an element at the caret: channels and columns as drop-down buttons, everything
        /// else as text padded with spaces when it touches non-separator text. Any selection is
        /// deleted first, so an element selected by SelectCharactersBefore replaces the typed word.
        /// The caret ends after the insertion or inside its empty brackets.
        /// </summary>
        private void PushSelectedTextToEditor(ExpressionElement item, bool MovetheCursorOneStepForwardAfterInsertion, bool includePressedHiphen)
        {
            //If any text is selecte in the TextRun then it has to be deleted
            if (!txtExpression.Selection.IsEmpty)
            {
                DeleteSelectedTextFromRichTextBox();
            }

            if (item.Type == ExpressionElementType.StandardChannel || item.Type == ExpressionElementType.AdditionalChannel ||
                item.Type == ExpressionElementType.Column)
            {
                string wordAfter = GetWordCharactersAfterForFunctions(txtExpression.CaretPosition);
                // For example, when the caret sits before "Max()", IndexOf(")") is 4 and the caret
                // moves four places, so the button goes between the brackets.
                if (wordAfter.Contains("()"))
                {
                    //If the text after the caret contains empty brackets, e.g. "Function()", the caret is moved inside the brackets
                    txtExpression.CaretPosition = txtExpression.CaretPosition.GetPositionAtOffset(wordAfter.IndexOf(")"));
                }
            }

            //This is a check to see whether we are inserting the Channel / functions and Parameters where there was any Channel Name in the TextRun and if there to add " " between the text in order to properly
            //seperate it from the text around it
            var isPrecededBySeperator = IsPrecededBySeperator(txtExpression.CaretPosition);

            if (item.Type == ExpressionElementType.StandardChannel || item.Type == ExpressionElementType.AdditionalChannel ||
                item.Type == ExpressionElementType.Column)
            {
                var elementButton = new DropDownButton();
                elementButton.SetResourceReference(StyleProperty, "ChannelEntry");
                ApplyExpressionElementToButton(elementButton, item);

                //creating the property with default resource
                //go back a little to "insert" the formated operator
                var inLine = new InlineUIContainer(elementButton, txtExpression.CaretPosition) { BaselineAlignment = BaselineAlignment.Center };

                //Adjust the cursor position after the Container is added to the Rich Textbox
                var caretPosition = txtExpression.CaretPosition.GetNextInsertionPosition(LogicalDirection.Forward);
                if (caretPosition != null)
                {
                    txtExpression.CaretPosition = caretPosition;
                }
                else
                {
                    txtExpression.CaretPosition = txtExpression.CaretPosition.DocumentEnd;
                }

            }
            else
            {
                var isFollowedBySeperator = IsFollowedBySeperator(txtExpression.CaretPosition);
                // Pads with a space on each side that is not already a separator or run edge. For
                // example, with "ab" before the caret and nothing after it, an InsertText of "X"
                // becomes " X".
                string textToInsert = (isPrecededBySeperator == false ? " " : "") + item.InsertText + (isFollowedBySeperator == false ? " " : "");

                //Check the text before the Caret Position to validate whether the Caret Position is updated
                string textBeforeCaretPosition = txtExpression.CaretPosition.GetTextInRun(LogicalDirection.Backward);

                //Insert the selected text just before the Caret Position.
                txtExpression.CaretPosition.InsertTextInRun(textToInsert);

                // By default the caret advances over the whole insertion; for text holding "()",
                // it stops just after the '('. For example, "F()" gives IndexOf 1 and a correction
                // of 2.
                int caretPositionOffCorrection = textToInsert.Length;
                if (textToInsert.Contains("()"))
                {
                    caretPositionOffCorrection = textToInsert.IndexOf("()") + 1;
                }

                string textBeforeCaretPosition2 = txtExpression.CaretPosition.GetTextInRun(LogicalDirection.Backward);
                // If the text before the caret is unchanged, the caret stayed in front of the
                // inserted text and is moved forward. Otherwise it already moved past the text and
                // is stepped back; for "F()" that is (3-1)-1 = 1 place, between the brackets.
                if (textBeforeCaretPosition == textBeforeCaretPosition2)
                {
                    //Adjust the cursor position after the inserted text if cursor is not updated when it reaches the end of the RichTextBox.
                    var caretPosition = txtExpression.CaretPosition.GetPositionAtOffset(caretPositionOffCorrection);
                    if (caretPosition != null)
                    {
                        txtExpression.CaretPosition = caretPosition;
                    }
                }
                else
                {
                    //Adjust the cursor position back into the brackets of the inserted text
                    int index = (textToInsert.Length - 1) - textToInsert.IndexOf("()");

                    var caretPosition = txtExpression.CaretPosition.GetPositionAtOffset(-index);
                    if (caretPosition != null)
                    {
                        txtExpression.CaretPosition = caretPosition;
                    }
                }

            }

            //It needs to added at the end because of a few validations above it and hence it is outside of the else condition
            if (!item.InsertText.Contains("()"))
            {
                // Used after a separator was typed. KeyUp put the caret back before that
                // separator, and this single step moves past it again.
                if (MovetheCursorOneStepForwardAfterInsertion)
                {
                    txtExpression.CaretPosition = txtExpression.CaretPosition.GetPositionAtOffset(1);
                }

            }

            //Send the cursor back to the Focus so that we can read the typed / newly added text in the RichTextBox
            txtExpression.Focus();
        }

        private void RaisePropertyChanged(string PropertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(PropertyName));
        }


        /// <summary>
        /// Re-marks every channel button against the current unfilteredElements. A button matches
        /// an element with the same InsertText, or one whose InsertText ends with "_" plus that
        /// element's InsertText. Matches get the current base display text and black foreground;
        /// buttons with no match are flagged FromPersistence and shown red. unfilteredElements is
        /// always set before LoadElements calls this.
        /// </summary>
        private void RefreshChannelsInRichTextBox()
        {
            foreach (var block in txtExpression.Document.Blocks)
            {
                var paragraph = block as Paragraph;
                if (paragraph != null)
                {
                    paragraph.Margin = new Thickness(0, 3, 0, 3);
                    foreach (var inline in paragraph.Inlines)
                    {
                        var inlineContainer = inline as InlineUIContainer;
                        if (inlineContainer != null && inlineContainer.Child is DropDownButton)
                        {
                            var dropDownButton = inlineContainer.Child as DropDownButton;
                            object element = dropDownButton.Tag;
                            var expressionElement = element as ExpressionElement;
                            if (expressionElement != null)

                            {
                                ExpressionElement existingElement = unfilteredElements.FirstOrDefault(c => c.InsertText == expressionElement.InsertText || expressionElement.InsertText.EndsWith("_" + c.InsertText));
                                if (existingElement != null)
                                {
                                    expressionElement.FromPersistence = false;
                                    expressionElement.SetBaseDisplayText(existingElement.GetBaseDisplayText());
                                }
                                else
                                {
                                    expressionElement.FromPersistence = true;
                                }
                                ApplyExpressionElementToButton(dropDownButton, expressionElement);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Applies each used element's InsertText-to-Display replacement to the message in turn.
        /// For example, "Unknown X_1" with an element whose InsertText is "X_1" and Display is "X
        /// (m)" gives "Unknown X (m)". A null message or a null ElementsUsed returns the message
        /// unchanged.
        /// </summary>
        private string ReplaceChannelInsertNamesWithChannelDisplayName(string message)
        {
            string result = message;
            if (message != null && ElementsUsed != null)
            {
                result = ElementsUsed.Aggregate(result, (current, element) => current.Replace(element.InsertText, element.Display));
            }
            return result;
        }

        /// <summary>
        /// Opens the popup at the given caret rectangle and focuses the first item of the first
        /// non-empty list among methods, parameters, standard channels and additional channels.
        /// Columns are never focused first. Compilation is suppressed until the method returns,
        /// including on the early returns.
        /// </summary>
        private void ShowElementsPopup(Rect placementRect, bool moveOneCharacterForwardAfterInsertion)
        {
            suppressCodeCompilation = true;
            try
            {
                // Remembers whether the insertion chosen from this popup should step the caret
                // forward, read later by PushSelectedItemToEditor.
                popupIntellisense.Tag = moveOneCharacterForwardAfterInsertion;
                popupIntellisense.PlacementTarget = txtExpression;
                popupIntellisense.PlacementRectangle = placementRect;
                popupIntellisense.IsOpen = true;

                if (MethodElements != null && MethodElements.Count != 0)
                {
                    lstMethodsSelection.SelectedIndex = 0;
                    lstMethodsSelection.Focus();
                    return;
                }
                if (ParameterElements != null && ParameterElements.Count != 0)
                {
                    lstParametersSelection.SelectedIndex = 0;
                    lstParametersSelection.Focus();
                    return;
                }
                if (StandardChannelElements != null && StandardChannelElements.Count != 0)
                {
                    lstStandardChannelSelection.SelectedIndex = 0;
                    lstStandardChannelSelection.Focus();
                    return;
                }
                if (AdditionalChannelElements != null && AdditionalChannelElements.Count != 0)
                {
                    lstAdditionalChannelSelection.SelectedIndex = 0;
                    lstAdditionalChannelSelection.Focus();
                }
            }
            finally
            {
                suppressCodeCompilation = false;
            }
        }

        /// <summary>
        /// Every document change rewrites Text and clears Error; the full check happens later, on
        /// LostFocus or property changes.
        /// </summary>
        private void TxtExpression_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            ExtractTextFromRichTextBox();
        }

        /// <summary>
        /// Sets up a channel button's own drop-down each time it opens. The standard and additional
        /// lists show unless HideChannelsDropDown is set, in which case their border collapses. The
        /// column list shows only when columns exist, and then its header text and image are set.
        /// No item is preselected.
        /// </summary>
        private void channelsDropDownFromEditor_Click(object sender, RoutedEventArgs e)
        {
            var dropDown = sender as DropDownButton;
            Elements = unfilteredElements;

            var allChilds = (dropDown.DropDownContent as DependencyObject).FindVisualChildren<ListBox>();
            if (allChilds != null)
            {
                foreach (ListBox listBox in allChilds)
                {
                    if (listBox.Name == "lstStandardChannelDropdownFromEditor")
                    {
                        listBox.Visibility = HideChannelsDropDown ? Visibility.Collapsed : Visibility.Visible;
                        if (listBox.Visibility == Visibility.Visible)
                        {
                            listBox.ItemsSource = StandardChannelElements;
                            if (StandardChannelElements != null && StandardChannelElements.Count != 0)
                            {
                                listBox.SelectedIndex = -1;
                                listBox.Focus();
                            }
                        }
                        else
                        {
                            var controlBorder = listBox.FindVisualParent<Border>();
                            if (controlBorder != null)
                            {
                                controlBorder.Visibility = Visibility.Collapsed;
                            }
                        }
                    }
                    else if (listBox.Name == "lstAdditionalChannelDropdownFromEditor")
                    {
                        listBox.Visibility = HideChannelsDropDown ? Visibility.Collapsed : Visibility.Visible;
                        if (listBox.Visibility == Visibility.Visible)
                        {
                            listBox.ItemsSource = AdditionalChannelElements;
                            // The additional list gets focus only when the standard list is empty,
                            // so that focus lands in the first list that has items.
                            if ((StandardChannelElements == null || StandardChannelElements.Count == 0) && (AdditionalChannelElements != null && AdditionalChannelElements.Count != 0))
                            {
                                listBox.SelectedIndex = -1;
                                listBox.Focus();
                            }
                        }
                        else
                        {
                            //Find the second border and hide it
                            var controlBorder = listBox.FindVisualParent<Border>();
                            if (controlBorder != null)
                            {
                                controlBorder.Visibility = Visibility.Collapsed;
                            }
                        }
                    }
                    else if (listBox.Name == "lstColumnDropdownFromEditor")
                    {
                        listBox.Visibility = (Columns != null) && (Columns.Count != 0) ? Visibility.Visible : Visibility.Collapsed;
                        if (listBox.Visibility == Visibility.Visible)
                        {
                            listBox.ItemsSource = ColumnElements;
                            if (ColumnElements != null && ColumnElements.Count != 0)
                            {
                                listBox.SelectedIndex = -1;
                                listBox.Focus();
                            }

                            // The column list's parent grid holds the caption and image shared
                            // with the channel layout, so its first TextBlock and Image are set
                            // for columns here.
                            var controlBorder = listBox.FindVisualParent<Grid>();
                            if (controlBorder != null)
                            {
                                var textBlock = controlBorder.FindVisualChildren<TextBlock>().FirstOrDefault();
                                if (textBlock != null)
                                {
                                    textBlock.Text = Melmevo.WPF.Controls.Properties.Resources.Columns;
                                }
                                var image = controlBorder.FindVisualChildren<Image>().FirstOrDefault();
                                if (image != null)
                                {
                                    image.Source = new BitmapImage(new Uri("pack://application:,,,/Melmevo.WPF.Controls;component/Resources/TableColumnAdd32.png"));
                                }
                            }
                        }
                        else
                        {
                            //Find the second border and hide it
                            var controlBorder = listBox.FindVisualParent<Border>();
                            if (controlBorder != null)
                            {
                                controlBorder.Visibility = Visibility.Collapsed;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The toolbar channels drop-down receives the full list split by type, and the first
        /// non-empty list gets focus with nothing selected.
        /// </summary>
        private void channelsDropDown_Click(object sender, RoutedEventArgs e)
        {
            Elements = unfilteredElements;
            lstStandardChannelDropdown.ItemsSource = StandardChannelElements;
            lstAdditionalChannelDropdown.ItemsSource = AdditionalChannelElements;
            lstColumnssDropdown.ItemsSource = ColumnElements;
            if (StandardChannelElements != null && StandardChannelElements.Count != 0)
            {
                lstStandardChannelDropdown.SelectedIndex = -1;
                lstStandardChannelDropdown.Focus();
                return;
            }
            if (AdditionalChannelElements != null && AdditionalChannelElements.Count != 0)
            {
                lstAdditionalChannelDropdown.SelectedIndex = -1;
                lstAdditionalChannelDropdown.Focus();
                return;
            }
            if (ColumnElements != null && ColumnElements.Count != 0)
            {
                lstColumnssDropdown.SelectedIndex = -1;
                lstColumnssDropdown.Focus();
            }
        }

        /// <summary>
        /// The mode list sits in a template whose DataContext is the element itself. Clearing the
        /// selection resets the element to Current mode.
        /// </summary>
        private void elementModesListBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var expressionElement = (ExpressionElement)((FrameworkElement)sender).DataContext;
            if (((ListBox)sender).SelectedValue == null)
            {
                expressionElement.Mode = ElementMode.Current;
            }
            else
            {
                expressionElement.Mode = (ElementMode)((ListBox)sender).SelectedValue;
            }
        }

        /// <summary>
        /// The drop-down lists allow only one selected item in total: choosing in one list clears
        /// the sibling lists. Changes back to -1 are ignored, so the clearing does not cascade.
        /// </summary>
        private void lstAdditionalChannelDropdown_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (lstAdditionalChannelDropdown.SelectedIndex != -1)
            {
                lstStandardChannelDropdown.SelectedIndex = -1;
                lstColumnssDropdown.SelectedIndex = -1;
            }
        }

        /// <summary>
        /// Same single-selection rule for the popup lists; selecting an additional channel clears
        /// methods, parameters and standard channels.
        /// </summary>
        private void lstAdditionalChannelSelection_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (lstAdditionalChannelSelection.SelectedIndex != -1)
            {
                lstMethodsSelection.SelectedIndex = -1;
                lstParametersSelection.SelectedIndex = -1;
                lstStandardChannelSelection.SelectedIndex = -1;
            }
        }

        /// <summary>
        /// Clears the other ListBox in the same grid, so a channel button's drop-down has at most
        /// one selected item.
        /// </summary>
        private void lstDropdownFromEditor_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListBox listBoxFromEditor = sender as ListBox;
            if (listBoxFromEditor.SelectedIndex != -1)
            {
                ListBox listBoxAffected = listBoxFromEditor.FindVisualParent<Border>().FindVisualParent<Grid>().FindVisualChildren<ListBox>().Where(c => (c != listBoxFromEditor)).FirstOrDefault();
                listBoxAffected.SelectedIndex = -1;
            }
        }

        private void lstElementDropDown_MouseDown(object sender, MouseButtonEventArgs e)
        {
            ElementSelectionMouseDown(sender, e, false);
        }

        private void lstElementSelection_MouseDown(object sender, MouseButtonEventArgs e)
        {
            ElementSelectionMouseDown(sender, e, true);
        }

        /// <summary>
        /// Popup picks pass deleteTypedText as true: the word typed before the caret is selected
        /// first and then replaced by the insertion. Toolbar drop-down picks leave the text alone.
        /// The popup's Tag is forced to false, so mouse or Enter picks never step the caret.
        /// </summary>
        private void ElementSelectionMouseDown(object sender, MouseButtonEventArgs e, bool deleteTypedText)
        {
            var listBox = sender as ListBox;
            if (deleteTypedText && listBox.SelectedItem is ExpressionElement)
            {
                SelectCharactersBefore(txtExpression.CaretPosition, false);
            }
            popupIntellisense.Tag = false;

            if (PushSelectedItemToEditor(listBox) && e != null)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Methods and parameters in the toolbar drop-down keep a single selection between them.
        /// </summary>
        private void lstMethodsDropdown_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (lstMethodsDropdown.SelectedIndex != -1)
            {
                lstParametersDropdown.SelectedIndex = -1;
            }
        }

        /// <summary>
        /// Choosing a method in the popup clears parameters and both channel lists.
        /// </summary>
        private void lstMethodsSelection_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (lstMethodsSelection.SelectedIndex != -1)
            {
                lstParametersSelection.SelectedIndex = -1;
                lstStandardChannelSelection.SelectedIndex = -1;
                lstAdditionalChannelSelection.SelectedIndex = -1;
            }
        }

        private void lstParametersDropdown_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (lstParametersDropdown.SelectedIndex != -1)
            {
                lstMethodsDropdown.SelectedIndex = -1;
            }
        }

        /// <summary>
        /// Choosing a parameter in the popup clears methods and both channel lists.
        /// </summary>
        private void lstParametersSelection_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (lstParametersSelection.SelectedIndex != -1)
            {
                lstMethodsSelection.SelectedIndex = -1;
                lstStandardChannelSelection.SelectedIndex = -1;
                lstAdditionalChannelSelection.SelectedIndex = -1;
            }
        }

        /// <summary>
        /// Choosing a standard channel in the toolbar drop-down clears the additional and column
        /// lists.
        /// </summary>
        private void lstStandardChannelDropdown_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (lstStandardChannelDropdown.SelectedIndex != -1)
            {
                lstAdditionalChannelDropdown.SelectedIndex = -1;
                lstColumnssDropdown.SelectedIndex = -1;
            }
        }

        /// <summary>
        /// Choosing a standard channel in the popup clears methods, parameters and additional
        /// channels.
        /// </summary>
        private void lstStandardChannelSelection_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (lstStandardChannelSelection.SelectedIndex != -1)
            {
                lstMethodsSelection.SelectedIndex = -1;
                lstParametersSelection.SelectedIndex = -1;
                lstAdditionalChannelSelection.SelectedIndex = -1;
            }
        }

        /// <summary>
        /// Fills the toolbar methods drop-down from the full list and focuses methods, or
        /// parameters if there are no methods, with nothing selected.
        /// </summary>
        private void methodsDropDown_Click(object sender, RoutedEventArgs e)
        {
            Elements = unfilteredElements;
            lstMethodsDropdown.ItemsSource = MethodElements;
            lstParametersDropdown.ItemsSource = ParameterElements;
            if (MethodElements != null && MethodElements.Count != 0)
            {
                lstMethodsDropdown.SelectedIndex = -1;
                lstMethodsDropdown.Focus();
                return;
            }
            if (ParameterElements != null && ParameterElements.Count != 0)
            {
                lstParametersDropdown.SelectedIndex = -1;
                lstParametersDropdown.Focus();
            }
        }

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, so the border's Tag is set
        /// through the Dispatcher. The null check repeats inside the callback because MouseLeave
        /// may clear the border before the queued action runs.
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
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (currentArrowControl != null)
                    {
                        currentArrowControl.Tag = true;
                    }
                }), null);
            }
        }

        /// <summary>
        /// Drives the auto-complete. Ctrl+Space opens the popup with every element, and navigation,
        /// modifier and function keys are ignored. Otherwise, when the text before the caret now
        /// ends with a separator, the word before that separator is looked up: a single match
        /// replaces the word, several matches open the popup, and numbers or no matches do nothing.
        /// </summary>
        private void txtExpression_KeyUp(object sender, KeyEventArgs e)
        {
            lock (keylocker)
            {
                if (e.Key == Key.Space && (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
                {
                    Elements = unfilteredElements;
                    // Ctrl+Space inserts at the caret without selecting typed text or stepping the
                    // caret afterwards.
                    ShowElementsPopup(txtExpression.CaretPosition.GetCharacterRect(LogicalDirection.Forward), false);
                    return;
                }
                if (e.Key == Key.Back || e.Key == Key.Up // If the current key is a navigation, modifier or function key then the Elements are not shown
                  || e.Key == Key.Down || e.Key == Key.Right || e.Key == Key.Left
                  || e.Key == Key.LeftShift || e.Key == Key.RightShift || e.Key == Key.LeftCtrl || e.Key == Key.RightCtrl || e.Key == Key.LeftAlt
                  || e.Key == Key.RightAlt || e.Key == Key.Capital || e.Key == Key.NumLock || e.Key == Key.Scroll || e.Key == Key.Snapshot
                  || e.Key == Key.LWin || e.Key == Key.RWin || e.Key == Key.Insert || e.Key == Key.Home || e.Key == Key.Delete
                  || e.Key == Key.Prior || e.Key == Key.Next || e.Key == Key.End || e.Key == Key.Escape
                  || e.Key == Key.F1 || e.Key == Key.F2 || e.Key == Key.F3 || e.Key == Key.F4 || e.Key == Key.F5 || e.Key == Key.F6 || e.Key == Key.F7
                  || e.Key == Key.F8 || e.Key == Key.F9 || e.Key == Key.F10
                  || e.Key == Key.F11 || e.Key == Key.F12)
                {
                    //If the user pressed the keys that is not required, then the element is not shown. Exception if it is "Backspace" key, then only the Text in the control is deleted and not the element if it is visible
                    return;
                }

                // Translates the key with the live keyboard state, so shifted keys give their
                // shifted character.
                char typedCharacter = GetCharFromKey(e.Key);
                //'█' marks a key that gives no character.
                if (typedCharacter != '█' && (new TextRange(txtExpression.Document.ContentStart, txtExpression.CaretPosition).Text.EndsWith(typedCharacter.ToString()) == false))
                {
                    //when typing very fast, the textrange doesn't get updated, so wait until dispatcher finishes!
                    CommandHelper.DoEvents(DispatcherPriority.Background);
                }
                var temporaryText = (new TextRange(txtExpression.Document.ContentStart, txtExpression.CaretPosition).Text);
                // Lookups start only once a separator has been typed. For example, with '+' a
                // separator, typing "spe+" looks up "spe".
                if (ExpressionEvaluator.seperators.Any(c => temporaryText.EndsWith(c.ToString(CultureInfo.InvariantCulture))))
                {
                    // Overwrites the values that will display on the elements popup.

                    // The current position of the caret.
                    TextPointer originalCaretPosition = txtExpression.CaretPosition;

                    // Position of the caret before the latest alpha numeric character was entered. This
                    // allows us to get the input text just before the caret.
                    TextPointer caretPositionBeforeTheLastCommand;
                    // Enter has already split the paragraph, so the caret saved before the key is
                    // used instead of stepping back one position.
                    if (e.Key == Key.Return)
                    {
                        caretPositionBeforeTheLastCommand = pointerBeforeEnterKey;
                    }
                    else
                    {
                        caretPositionBeforeTheLastCommand = txtExpression.CaretPosition.GetPositionAtOffset(-1);
                    }

                    if (caretPositionBeforeTheLastCommand != null)
                    {
                        // Get the input word before the caret position.
                        // This function removes any characters that flank the word, such as open brackets.
                        var wordBeforeCaret = GetWordCharactersBefore(caretPositionBeforeTheLastCommand, out var wordBeforeCaretWithHiphen);

                        // Detect the minus key
                        bool isMinusKey = false;
                        // A minus typed right after a word may belong to a hyphenated name, so the
                        // hyphenated form is tried with a trailing '-'. For example, "Powertrain"
                        // with '-' typed searches "Powertrain-".
                        if (e.Key == Key.OemMinus && !string.IsNullOrEmpty(wordBeforeCaretWithHiphen) && !wordBeforeCaretWithHiphen.Contains("-"))
                        {
                            wordBeforeCaretWithHiphen += "-";
                            isMinusKey = true;
                        }

                        var lastWord = wordBeforeCaret.Trim();
                        var lastWordWithHiphen = wordBeforeCaretWithHiphen.Trim();

                        // When a hyphen split the word so the plain form is empty, the hyphenated
                        // form is used.
                        if (string.IsNullOrEmpty(lastWord) && !string.IsNullOrEmpty(lastWordWithHiphen))
                        {
                            lastWord = lastWordWithHiphen;
                        }

                        bool containingHiphen = false;
                        if (!string.IsNullOrEmpty(lastWord) && !IsNumeric(lastWord))
                        {
                            // If the text being searched is different from the previous search, then
                            // containingHyphen is false and the minus key was pressed. Otherwise, this is 
                            // a regular hiphenated character such as Powertrain-Load etc
                            if (lastWord != lastWordWithHiphen)
                            {
                                Elements = new List<ExpressionElement>(unfilteredElements.Where(c => c.Display.ToLower(CultureInfo.InvariantCulture).Contains(lastWordWithHiphen.ToLower(CultureInfo.InvariantCulture))));

                                containingHiphen = Elements.Count != 0;

                                var exactlypointed = new List<ExpressionElement>(Elements.Where(c => c.Display.ToLower(CultureInfo.InvariantCulture) == lastWordWithHiphen.ToLower(CultureInfo.InvariantCulture)
                                                                                 || c.ChannelName.ToLower(CultureInfo.InvariantCulture) == lastWordWithHiphen.ToLower(CultureInfo.InvariantCulture)));

                                // After a minus that still matches several names and no single
                                // exact one, the lookup stops, leaving the user free to keep
                                // typing the hyphenated name.
                                if (e.Key == Key.OemMinus && Elements.Count > 1 && exactlypointed.Count != 1)
                                {
                                    return;
                                }
                            }

                            // With no hyphenated matches, the list is filtered by the plain word
                            // instead.
                            if (!containingHiphen)
                            {
                                Elements = new List<ExpressionElement>(unfilteredElements.Where(c => c.Display.ToLower(CultureInfo.InvariantCulture).Contains(lastWord.ToLower(CultureInfo.InvariantCulture))));
                            }

                            string lastWordToMatch = containingHiphen ? lastWordWithHiphen.ToLower(CultureInfo.InvariantCulture) : lastWord.ToLower(CultureInfo.InvariantCulture);

                            // A single exact match on display text or channel name, ignoring case,
                            // narrows the list to that element, even when other elements contain
                            // the word.
                            var exactPointed = new List<ExpressionElement>(Elements.Where(c => c.Display.ToLower(CultureInfo.InvariantCulture) == lastWordToMatch || c.ChannelName.ToLower(CultureInfo.InvariantCulture) == lastWordToMatch));
                            if (exactPointed.Count == 1)
                            {
                                Elements = exactPointed;
                            }
                        }
                        else
                        {
                            // Numbers and blank words offer nothing, so no popup opens.
                            Elements = new List<ExpressionElement>();
                        }
                        // Show the popup only if there is something to show
                        if (elements.Count != 0)
                        {
                            // Since the last relevant text was not the whole text before the caret, you need set the caret to be before that last relevant text.
                            txtExpression.CaretPosition = caretPositionBeforeTheLastCommand;
                            if (Elements.Count == 1)
                            {
                                SelectCharactersBefore(txtExpression.CaretPosition, true);
                                // One match is inserted directly, with no popup, after the typed
                                // word is selected so the insertion replaces it.
                                PushSelectedTextToEditor(elements[0], true, isMinusKey & containingHiphen);
                            }
                            else if (Elements.Count != 0)
                            {
                                ShowElementsPopup(txtExpression.CaretPosition.GetCharacterRect(LogicalDirection.Forward), true);
                            }
                        }

                    }
                    if (e.Key == Key.Return)
                    {
                        // After Enter the caret returns to where the new line put it, instead of
                        // staying at the saved position used for the lookup.
                        txtExpression.CaretPosition = originalCaretPosition;
                    }
                }
            }
        }

        /// <summary>
        /// Leaving the editor is the point where the full check runs for typed edits; it does
        /// nothing while ShowElementsPopup has set the suppression flag.
        /// </summary>
        private void txtExpression_LostFocus(object sender, RoutedEventArgs e)
        {
            CheckExpression();
        }

        /// <summary>
        /// Runs before Enter changes the document, so the caret position before the line break is
        /// available to KeyUp.
        /// </summary>
        private void TxtExpression_OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            lock (keylocker)
            {
                if (e.Key == Key.Return)
                {
                    pointerBeforeEnterKey = txtExpression.CaretPosition;
                }
            }
        }

        /// <summary>
        /// Returns the character a key produces, or the '█' sentinel when none is produced.
        /// ToUnicode returns -1 for a dead key and 0 for no translation; for one or more
        /// characters, only the first one written to the two-character buffer is used.
        /// </summary>
        static private char GetCharFromKey(Key key)
        {
            char ch = '█';

            int virtualKeyCode = KeyInterop.VirtualKeyFromKey(key);
            byte[] keyboardState = new byte[256];
            GetKeyboardState(keyboardState);

            // ToUnicode needs the hardware scan code as well as the virtual key, so the virtual
            // key is mapped to it first.
            uint scanCode = MapVirtualKey((uint)virtualKeyCode, MapType.MAPVK_VK_TO_VSC);
            StringBuilder stringBuilder = new StringBuilder(2);

            switch (ToUnicode((uint)virtualKeyCode, scanCode, keyboardState, stringBuilder, stringBuilder.Capacity, 0))
            {
                case -1:
                    break;
                case 0:
                    break;
                case 1:
                    ch = stringBuilder[0];
                    break;
                case 2:
                    ch = stringBuilder[0];
                    break;
                default:
                    ch = stringBuilder[0];
                    break;
            }
            return ch;
        }

        /// <summary>
        /// Choosing a column in the popup clears the other four popup lists.
        /// </summary>
        private void lstColumnssSelection_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (lstColumnssSelection.SelectedIndex != -1)
            {
                lstMethodsSelection.SelectedIndex = -1;
                lstParametersSelection.SelectedIndex = -1;
                lstStandardChannelSelection.SelectedIndex = -1;
                lstAdditionalChannelSelection.SelectedIndex = -1;
            }
        }

        /// <summary>
        /// Choosing a column in the toolbar drop-down clears both channel lists.
        /// </summary>
        private void lstColumnssDropdown_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (lstColumnssDropdown.SelectedIndex != -1)
            {
                lstAdditionalChannelDropdown.SelectedIndex = -1;
                lstStandardChannelDropdown.SelectedIndex = -1;
            }
        }

        /// <summary>
        ///     Called to dispose of this class explicitely.  Will remove all references to events so that
        ///     we don't leak memory.
        /// </summary>
        public void Dispose()
        {
            DisposeOfThis();
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Runs once per instance. Only the DataContextChanged handler is detached here; the copy
        /// and paste handlers stay attached.
        /// </summary>
        private void DisposeOfThis()
        {
            if (!disposed)
            {
                disposed = true;
                this.DataContextChanged -= ExpressionBuilder_DataContextChanged;
            }
        }

        /// <summary>
        /// Theme changes are forwarded to ApplyTheme through the change callback.
        /// </summary>
        public static readonly DependencyProperty CurrentThemeProperty = DependencyProperty.Register("CurrentTheme", typeof(Theme), typeof(ExpressionBuilder), new PropertyMetadata(default(Theme), CurrentThemeChangedCallback));

        /// <summary>
        /// Defaults to degrees. There is no change callback, so function descriptions follow a new
        /// value only after LoadElements runs again.
        /// </summary>
        public static readonly DependencyProperty IsInDegreesProperty = DependencyProperty.Register("IsInDegrees", typeof(bool), typeof(ExpressionBuilder), new PropertyMetadata(true));

        /// <summary>
        /// Both function filters default to allowed and are read only inside LoadElements.
        /// </summary>
        public static readonly DependencyProperty AllowLogX_YProperty = DependencyProperty.Register("AllowLogX_Y", typeof(bool), typeof(ExpressionBuilder), new PropertyMetadata(true));

        public static readonly DependencyProperty AllowIfProperty = DependencyProperty.Register("AllowIf", typeof(bool), typeof(ExpressionBuilder), new PropertyMetadata(true));

        public static readonly DependencyProperty AllowExtraSelectionProperty = DependencyProperty.Register("AllowExtraSelection", typeof(bool), typeof(ExpressionBuilder), new PropertyMetadata(true));

        public static readonly DependencyProperty LockToolBarTrayProperty = DependencyProperty.Register("LockToolBarTray", typeof(bool), typeof(ExpressionBuilder), new PropertyMetadata(false));

        public static readonly DependencyProperty AccumulateVisibleProperty = DependencyProperty.Register("AccumulateVisible", typeof(bool), typeof(ExpressionBuilder), new PropertyMetadata(true));

        public static readonly DependencyProperty IntegrateVisibleProperty = DependencyProperty.Register("IntegrateVisible", typeof(bool), typeof(ExpressionBuilder), new PropertyMetadata(true));

        /// <summary>
        /// Accumulate and Integrate both default to false; their callbacks keep them from being
        /// true at the same time.
        /// </summary>
        public static readonly DependencyProperty AccumulateProperty = DependencyProperty.Register("Accumulate", typeof(bool), typeof(ExpressionBuilder), new PropertyMetadata(false, AccumulateChangedCallback));

        /// <summary>
        /// Each of the three element sources calls LoadElements when it changes; Columns also
        /// refreshes the mode list first.
        /// </summary>
        public static readonly DependencyProperty AdditionalChannelsProperty = DependencyProperty.Register("AdditionalChannels", typeof(ChannelSelections), typeof(ExpressionBuilder), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, AdditionalChannelsChanged));

        public static readonly DependencyProperty ColumnsProperty = DependencyProperty.Register("Columns", typeof(List<ExpressionDataColumn>), typeof(ExpressionBuilder), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, ColumnsChanged));

        public static readonly DependencyProperty HideChannelsDropDownProperty = DependencyProperty.Register("HideChannelsDropDown", typeof(bool), typeof(ExpressionBuilder), new FrameworkPropertyMetadata(false));

        /// <summary>
        /// Registered without a CLR wrapper in this class, so they are reached only through
        /// GetValue, SetValue or bindings.
        /// </summary>
        public static readonly DependencyProperty ColumnssCaptionProperty = DependencyProperty.Register("ColumnssCaption", typeof(string), typeof(ExpressionBuilder), new FrameworkPropertyMetadata());

        public static readonly DependencyProperty ColumnssImageProperty = DependencyProperty.Register("ColumnssImage", typeof(ImageSource), typeof(ExpressionBuilder), new FrameworkPropertyMetadata());

        public static readonly DependencyProperty ElementsUsedProperty = DependencyProperty.Register("ElementsUsed", typeof(ReadOnlyCollection<ExpressionElement>), typeof(ExpressionBuilder), new PropertyMetadata(null));

        public static readonly DependencyProperty DisplayChannelsWithUserUnitProperty = DependencyProperty.Register("DisplayChannelsWithUserUnit", typeof(bool), typeof(ExpressionBuilder), new PropertyMetadata(false));

        public static readonly DependencyProperty AllowOnlyUKNumberFormatProperty = DependencyProperty.Register("AllowOnlyUKNumberFormat", typeof(bool), typeof(ExpressionBuilder), new PropertyMetadata(false));

        /// <summary>
        /// Null means no error. CheckExpression and ExtractTextFromRichTextBox are the only places
        /// in this class that set it.
        /// </summary>
        public static readonly DependencyProperty ErrorProperty = DependencyProperty.Register("Error", typeof(string), typeof(ExpressionBuilder), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None));

        /// <summary>
        /// The callback rechecks the expression on every change of this value.
        /// </summary>
        public static readonly DependencyProperty ForceCheckForErrorsProperty = DependencyProperty.Register("ForceCheckForErrors", typeof(bool), typeof(ExpressionBuilder), new FrameworkPropertyMetadata(false, ForceCheckForErrorsChanged));

        public static readonly DependencyProperty RefreshCommandProperty = DependencyProperty.Register("RefreshCommand", typeof(ICommand), typeof(ExpressionBuilder), new FrameworkPropertyMetadata());

        public static readonly DependencyProperty IntegrateProperty = DependencyProperty.Register("Integrate", typeof(bool), typeof(ExpressionBuilder), new PropertyMetadata(false, IntegrateChanged));

        public static readonly DependencyProperty StandardChannelsProperty = DependencyProperty.Register("StandardChannels", typeof(ChannelSelections), typeof(ExpressionBuilder), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, StandardChannelsChanged));

        /// <summary>
        /// Default null. The TextChanged callback renders non-empty text only into a blank editor.
        /// </summary>
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(ExpressionBuilder), new FrameworkPropertyMetadata(null, TextChanged));

        /// <summary>
        ///     The translation types for MapVirtualKey.
        /// </summary>
        public enum MapType : uint
        {
            /// <summary>
            /// Only this virtual-key-to-scan-code translation is used, by GetCharFromKey before it
            /// calls ToUnicode.
            /// </summary>
            MAPVK_VK_TO_VSC = 0,
            MAPVK_VSC_TO_VK = 1,
            MAPVK_VK_TO_CHAR = 2,
            MAPVK_VSC_TO_VK_EX = 3,
        }
    }
}
