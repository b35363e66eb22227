#region Using directives

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using Melmevo.WPF.Utilities;

#endregion Using directives

namespace Melmevo.WPF.Controls
{
    /// <summary>
    /// Control aiding editing of byte arrays
    /// </summary>
    /// <example>
    /// You can use this control in a regular way by specifying start values and the bounds
    /// <code lang="XAML" source="..\Examples\ByteArrayEditBox.xaml" />
    /// You can also bind the <see cref="ByteArrayProperty"/> to your source. This control will
    /// automatically adjust <see cref="LengthProperty"/> to match the length of your array.
    /// <code lang="XAML" source="..\Examples\ByteArrayEditBox.xaml" />
    /// </example>
    public partial class ByteArrayEditBox : UserControl
    {
        #region Static fields

        /// <summary>
        /// Identifies <see cref="ByteArrayProperty"/> dependency property
        /// </summary>
        public static readonly DependencyProperty ByteArrayProperty = DependencyProperty.Register(
            "ByteArray",
            typeof(IEnumerable<byte>),
            typeof(ByteArrayEditBox),
            new FrameworkPropertyMetadata(
                null,
                FrameworkPropertyMetadataOptions.None,
                OnByteArrayPropertyChanged));

        /// <summary>
        /// Identifies <see cref="MaxValuesProperty"/> dependency property
        /// </summary>
        public static readonly DependencyProperty MaxValuesProperty = DependencyProperty.Register(
            "MaxValues",
            typeof(byte[]),
            typeof(ByteArrayEditBox),
            new FrameworkPropertyMetadata(
                null,
                FrameworkPropertyMetadataOptions.None));

        /// <summary>
        /// Identifies <see cref="LengthProperty"/> dependency property
        /// </summary>
        public static readonly DependencyProperty LengthProperty = DependencyProperty.Register(
            "Length",
            typeof(int),
            typeof(ByteArrayEditBox),
            new FrameworkPropertyMetadata(
                1,
                FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange,
                OnLengthPropertyChanged));

        /// <summary>
        /// Identifies <see cref="BoxWidthProperty"/> dependency property
        /// </summary>
        public static readonly DependencyProperty BoxWidthProperty = DependencyProperty.Register(
            "BoxWidth",
            typeof(double),
            typeof(ByteArrayEditBox),
            new FrameworkPropertyMetadata(
                24.0d,
                FrameworkPropertyMetadataOptions.None));
        #endregion

        #region Fields

        /// <summary>
        /// Collection of numeric spinner controls
        /// </summary>
        protected readonly List<NumericSpinner> numericSpinners = new List<NumericSpinner>();

        /// <summary>
        /// Dictionary of TextBoxes of NumericSpinners. We need to save numeric spinners. The numberick
        /// spinners and the textboxes are destroyed very often (not due to memory leak). We need
        /// them for reference comparison when unsubscribing event handlers.
        /// </summary>
        private readonly Dictionary<NumericSpinner, TextBox> textBoxDictionary = new Dictionary<NumericSpinner, TextBox>();

        /// <summary>
        /// Stores whether mouse has been clicked since the last time that numeric spinner
        /// got keyboard focus.
        /// </summary>
        private bool mouseClickedSinceGotFocus;

        /// <summary>
        /// Indicator of whether the control has been initialized.
        /// </summary>
        private bool initialized;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ByteArrayEditBox"/> class.
        /// </summary>
        public ByteArrayEditBox()
        {
            // The view is loaded from the component resource before Initialize runs, because
            // Initialize clears and fills HexGrid, which exists only once the view is loaded.
            this.LoadViewFromUri("/Melmevo.WPF.Controls;component/bytearrayeditbox/bytearrayeditbox.xaml");
            // Builds the cells for the default Length up front; a change of Length or ByteArray
            // rebuilds the cells to the matching count.
            this.Initialize(this.Length);
        }
        #endregion

        #region Public properties

        /// <summary>
        /// Gets or sets array of bytes which is going to be edited by this control
        /// </summary>
        [Description("Array of bytes which is going to be edited by this control")]
        [Category("Common")]
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public IEnumerable<byte> ByteArray
        {
            get { return (IEnumerable<byte>)GetValue(ByteArrayProperty); }
            set { SetValue(ByteArrayProperty, value); }
        }

        /// <summary>
        /// Gets or sets array of maximum values of individual bytes
        /// </summary>
        [Description("Array of maximum values of individual bytes")]
        [Category("Common")]
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public byte[] MaxValues
        {
            get { return (byte[])GetValue(MaxValuesProperty); }
            set { SetValue(MaxValuesProperty, value); }
        }

        /// <summary>
        /// Gets or sets number of bytes to be displayed and edited by this control
        /// </summary>
        [Description("Number of bytes to be displayed and edited by this control")]
        [Category("Common")]
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public int Length
        {
            get { return (int)GetValue(LengthProperty); }
            set { SetValue(LengthProperty, value); }
        }

        /// <summary>
        /// Gets or sets width of a single byte edit box
        /// </summary>
        [Description("Width of a single byte edit box")]
        [Category("Common")]
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [TypeConverter(typeof(LengthConverter))]
        public double BoxWidth
        {
            get { return (double)GetValue(BoxWidthProperty); }
            set { SetValue(BoxWidthProperty, value); }
        }
        #endregion

        #region Property changed callbacks

        private static void OnByteArrayPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            ByteArrayEditBox byteArrayEditBox = dependencyObject as ByteArrayEditBox;
            // This tests the incoming object, not the cast result, so a sender that is not a
            // ByteArrayEditBox passes the check and fails at the Length assignment below.
            if (dependencyObject == null)
            {
                return;
            }

            // A null or non-byte sequence leaves Length unchanged, so the existing cells stay and
            // their bindings fail to resolve.
            IEnumerable<byte> newArray = e.NewValue as IEnumerable<byte>;
            if (newArray != null)
            {
                // Count enumerates the whole sequence; setting Length to a new value triggers
                // OnLengthPropertyChanged, which rebuilds every cell. An array of the same length
                // does not rebuild, and the existing index bindings pick up the new source.
                byteArrayEditBox.Length = newArray.Count();
            }
        }

        private static void OnLengthPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            ByteArrayEditBox byteArrayEditBox = dependencyObject as ByteArrayEditBox;
            if (byteArrayEditBox == null)
            {
                return;
            }

            // Every Length change discards all cells and creates new ones, so focus and selection
            // inside the control are lost.
            byteArrayEditBox.Initialize(byteArrayEditBox.Length);
        }
        #endregion

        /// <summary>
        /// Rebuilds the row of hexadecimal cells, one per byte. Each cell binds its value to
        /// ByteArray[i], its maximum to MaxValues[i] and its width to BoxWidth. A maskLength of
        /// zero or less leaves the grid empty.
        /// </summary>
        private void Initialize(int maskLength)
        {
            // Bindings and handlers are detached from the old cells first, so discarded cells stop
            // writing into ByteArray and stop raising events on this control.
            if (numericSpinners.Any())
            {
                foreach (NumericSpinner numericSpinner in numericSpinners)
                {
                    BindingOperations.ClearBinding(numericSpinner, RangeBase.ValueProperty);
                    BindingOperations.ClearBinding(numericSpinner, RangeBase.MaximumProperty);
                    BindingOperations.ClearBinding(numericSpinner, FrameworkElement.WidthProperty);
                    numericSpinner.GotKeyboardFocus -= OnNumericSpinnerGotKeyboardFocus;
                    numericSpinner.PropertyChanged -= OnNumericSpinnerPropertyChanged;
                    numericSpinner.PreviewMouseUp -= OnNumericSpinnerPreviewMouseUp;
                    if (numericSpinner.TextBox != null)
                    {
                        // This unsubscribes from the TextBox the cell holds now; a TextBox that
                        // was replaced was already unsubscribed in
                        // OnNumericSpinnerPropertyChanged.
                        numericSpinner.TextBox.TextChanged -= OnNumericSpinnerTextChanged;
                    }
                }
            }

            numericSpinners.Clear();
            textBoxDictionary.Clear();
            HexGrid.Children.Clear();
            for (int i = 0; i < maskLength; i++)
            {
                var numericSpinner = new NumericSpinner
                                         {
                                             IsUpDownDisplayed = false,
                                             Precision = 2,
                                             Minimum = 0,
                                             NumeralSystem = NumeralSystem.Hexadecimal
                                         };
                numericSpinner.SetValue(TextBlock.TextAlignmentProperty, TextAlignment.Center);
                numericSpinners.Add(numericSpinner);
                // The current TextBox is recorded so a later replacement can be unsubscribed by
                // reference, even though the cell no longer points to it.
                textBoxDictionary.Add(numericSpinner, numericSpinner.TextBox);
                HexGrid.Children.Add(numericSpinner);

                Binding valueBinding = new Binding(string.Format("ByteArray[{0}]", i));
                valueBinding.Source = this;
                numericSpinner.SetBinding(RangeBase.ValueProperty, valueBinding);

                Binding maximumBinding = new Binding(string.Format("MaxValues[{0}]", i));
                maximumBinding.Source = this;
                // When MaxValues is null or shorter than the cell index, the cell falls back to
                // the full byte range of 0 to 255.
                maximumBinding.FallbackValue = 255d;
                numericSpinner.SetBinding(RangeBase.MaximumProperty, maximumBinding);

                Binding boxWidthBinding = new Binding("BoxWidth");
                boxWidthBinding.Source = this;
                numericSpinner.SetBinding(FrameworkElement.WidthProperty, boxWidthBinding);
                numericSpinner.GotKeyboardFocus += OnNumericSpinnerGotKeyboardFocus;
                numericSpinner.PropertyChanged += OnNumericSpinnerPropertyChanged;
                numericSpinner.PreviewMouseUp += OnNumericSpinnerPreviewMouseUp;
                if (numericSpinner.TextBox != null)
                {
                    numericSpinner.TextBox.Padding = new Thickness();
                    numericSpinner.TextBox.TextChanged += OnNumericSpinnerTextChanged;
                }
            }

            // The preview key handler is attached to the control itself, so it survives rebuilds.
            // The guard keeps it from being added a second time. Passing true means it also
            // receives keys that the inner TextBox already handled.
            if (!initialized)
            {
                // We can hook up here, because everything new has been created bindings have been added etc.
                AddHandler(PreviewKeyDownEvent, new RoutedEventHandler(OnNumericSpinnerPreviewKeyDown), true);
            }

            initialized = true;
        }

        private void OnNumericSpinnerPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // The cell can swap its inner TextBox, for example on template application, so the
            // TextChanged subscription and the padding are moved to the new box.
            if (string.Equals(e.PropertyName, "TextBox"))
            {
                NumericSpinner ns = (NumericSpinner)sender;
                TextBox oldTextBox = textBoxDictionary[ns];
                if (oldTextBox != null)
                {
                    oldTextBox.TextChanged -= OnNumericSpinnerTextChanged;
                }

                if (ns.TextBox != null)
                {
                    ns.TextBox.Padding = new Thickness();
                    ns.TextBox.TextChanged += OnNumericSpinnerTextChanged;
                }

                textBoxDictionary[ns] = ns.TextBox;
            }
        }

        private void OnNumericSpinnerPreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            NumericSpinner ns = sender as NumericSpinner;
            if (ns == null || ns.TextBox == null)
            {
                return;
            }

            // SelectAll has to be called after the textbox gets focus.
            // Posting message to the triggeredEvent queue, because when numeric spinner gets focus, it
            // sets its own focus on its internal textbox and we want to do it after that has completed.
            if (!mouseClickedSinceGotFocus)
            {
                this.Dispatcher.BeginInvoke(
                    new Action(() => ns.TextBox.SelectAll()),
                    DispatcherPriority.Input);
            }

            mouseClickedSinceGotFocus = true;
        }

        private void OnNumericSpinnerPreviewKeyDown(object sender, RoutedEventArgs e)
        {
            KeyEventArgs keyEventArgs = e as KeyEventArgs;
            DependencyObject source = e.OriginalSource as DependencyObject;

            if (source == null || keyEventArgs == null)
            {
                return;
            }

            NumericSpinner parentNumericSpinner = source.FindVisualParent<NumericSpinner>();
            if (parentNumericSpinner == null)
            {
                return;
            }

            TextBox textBox = parentNumericSpinner.TextBox;
            if (textBox == null)
            {
                return;
            }

            if (keyEventArgs.Key == Key.Left)
            {
                // A SelectionLength of 2 means the whole two-digit byte is selected, so Left moves
                // straight to the previous cell instead of only collapsing the selection.
                if (textBox.SelectionLength == 2 || (textBox.SelectionLength == 0 && textBox.CaretIndex == 0))
                {
                    MoveToPrevious(parentNumericSpinner);
                    e.Handled = true;
                }
            }
            else if (keyEventArgs.Key == Key.Back)
            {
                // The caret and selection are read before the text is reset below, so the move
                // decision uses the state the key was pressed in.
                int selectionStart = textBox.CaretIndex;
                int selectionLength = textBox.SelectionLength;

                // If the text is empty, we we cann't get to the previous box, so we cann't delete the 
                // which should be right there. Fools the user. Set the text of current box to 00 and fool the
                // box to think this is text it has written itself.
                if (textBox.Text.Length == 0)
                {
                    parentNumericSpinner.Value = 0;
                    textBox.Text = "00";
                    // Focus moves away and back, so the cell commits the value and the "00" text
                    // as if the user had typed it.
                    ToggleFocus(parentNumericSpinner);
                }

                // Backspace at the start of a cell moves to the previous cell, and the key is
                // marked handled so it deletes nothing there.
                if (selectionStart == 0 && selectionLength == 0)
                {
                    MoveToPrevious(parentNumericSpinner);
                    e.Handled = true;
                }
            }
            else if (keyEventArgs.Key == Key.Right)
            {
                // Right moves to the next cell when the whole byte is selected or the caret is
                // after the last digit.
                if (textBox.SelectionLength == 2 || (textBox.SelectionLength == 0 && textBox.CaretIndex == textBox.Text.Length))
                {
                    MoveToNext(parentNumericSpinner);
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Moves focus to a neighbour and back, so the cell loses and regains focus. The last cell
        /// uses its previous neighbour; with a single cell nothing happens.
        /// </summary>
        private void ToggleFocus(NumericSpinner numericSpinner)
        {
            var next = MoveToNext(numericSpinner);
            if (next != null)
            {
                MoveToPrevious(next);
                return;
            }

            var previous = MoveToPrevious(numericSpinner);
            if (previous != null)
            {
                MoveToNext(previous);
            }
        }

        private void OnNumericSpinnerTextChanged(object sender, TextChangedEventArgs e)
        {
            DependencyObject source = e.OriginalSource as DependencyObject;
            if (source == null)
            {
                return;
            }

            NumericSpinner numericSpinner = source.FindVisualParent<NumericSpinner>();
            if (numericSpinner == null)
            {
                return;
            }

            TextBox textBox = numericSpinner.TextBox;
            if (textBox == null)
            {
                return;
            }

            if (textBox.IsKeyboardFocused)
            {
                int textLength = textBox.Text.Length;
                int caretIndex = textBox.CaretIndex;

                // Two typed digits fill the byte: the focus round trip commits the value, then
                // focus advances to the next cell.
                if (textLength == 2 && caretIndex == 2)
                {
                    ToggleFocus(numericSpinner);
                }

                // Advances once the caret reaches position 2. Together with the check above this
                // also covers pasted or selected text, but in the last cell it only reselects the
                // text.
                if (caretIndex == 2)
                {
                    MoveToNext(numericSpinner);
                }
            }
        }

        private void OnNumericSpinnerGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            NumericSpinner numericSpinner = sender as NumericSpinner;
            if (numericSpinner == null)
            {
                return;
            }

            // The flag is reset so the next mouse-up performs the one deferred SelectAll.
            mouseClickedSinceGotFocus = false;
            numericSpinner.SelectAll();
        }

        private NumericSpinner MoveToPrevious(NumericSpinner numericSpinner)
        {
            int index = numericSpinners.IndexOf(numericSpinner);
            if (index > 0)
            {
                NumericSpinner previous = numericSpinners[index - 1];
                previous.Focus();
                previous.SelectAll();
                return previous;
            }

            // In the first cell the text is only reselected; an index of -1 means the cell is not
            // in this control and nothing happens.
            if (index == 0)
            {
                numericSpinner.SelectAll();
            }

            return null;
        }

        private NumericSpinner MoveToNext(NumericSpinner numericSpinner)
        {
            int index = numericSpinners.IndexOf(numericSpinner);

            if (index >= 0 && index < numericSpinners.Count - 1)
            {
                NumericSpinner next = numericSpinners[index + 1];
                next.Focus();
                next.SelectAll();
                return next;
            }

            // For a cell not in the list, index is -1, so this test is false whenever the list is
            // non-empty.
            if (index == numericSpinners.Count - 1)
            {
                numericSpinner.SelectAll();
            }

            return null;
        }
    }
}
