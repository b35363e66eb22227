/*
 * Implements a text label that switches into an edit mode and tracks how editing was started and
 * committed. Edit mode is entered on focus, on a single click, or on two clicks within 500 ms when
 * EditByDoubleClick is set. A drag with the left button pressed suppresses it. Key presses mark a
 * typing session, and when Text then changes, CheckForWarnings sets WarningMessage for over-long
 * channel names and ends the session. Committing with Return or losing focus can first strip
 * characters that are invalid in file names, and Return also pushes the TextBox binding to its
 * source.
 */
using System;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Melmevo.WPF.Controls.Properties;

namespace Melmevo.WPF.Controls
{
    /// <summary>
    /// Interaction logic for EditableTextBlock.xaml
    /// </summary>
    public partial class EditableTextBlock : UserControl
    {
        /// <summary>
        /// The change callback re-evaluates the warning, since the length rule applies only to
        /// channel names.
        /// </summary>
        public static readonly DependencyProperty IsChannelNameProperty =
        DependencyProperty.Register("IsChannelName", typeof(bool), typeof(EditableTextBlock), new PropertyMetadata(false, IsChannelNameChanged));

        /// <summary>
        /// Defaults to true. Changes re-evaluate the warning and the tooltip, but the default value
        /// itself raises no callback.
        /// </summary>
        public static readonly DependencyProperty IsEditableProperty =
            DependencyProperty.Register("IsEditable", typeof(bool), typeof(EditableTextBlock), new PropertyMetadata(true, IsEditableChanged));

        /// <summary>
        /// Chooses between the single-click and the timed double-click path in penButton_MouseUp,
        /// and between the two tooltip texts.
        /// </summary>
        public static readonly DependencyProperty EditByDoubleClickProperty =
            DependencyProperty.Register("EditByDoubleClick", typeof(bool), typeof(EditableTextBlock), new PropertyMetadata(false, EditByDoubleClickChanged));

        public static readonly DependencyProperty HideEditIconProperty =
            DependencyProperty.Register("HideEditIcon", typeof(bool), typeof(EditableTextBlock), new PropertyMetadata(false));

        /// <summary>
        /// When true, FilterInvalidFileNameCharsIfApplicable strips the characters returned by
        /// Path.GetInvalidFileNameChars before edit mode ends.
        /// </summary>
        public static readonly DependencyProperty DontAllowInvalidFileNameCharactersProperty =
            DependencyProperty.Register("DontAllowInvalidFileNameCharacters", typeof(bool), typeof(EditableTextBlock), new PropertyMetadata(false));

        /// <summary>
        /// Set true by the focus and click handlers and false by commit or lost focus; no callback
        /// runs when it changes.
        /// </summary>
        public static readonly DependencyProperty IsInEditModeProperty =
            DependencyProperty.Register("IsInEditMode", typeof(bool), typeof(EditableTextBlock), new PropertyMetadata(false));

        public static readonly DependencyProperty ShowAsModifiedProperty =
            DependencyProperty.Register("ShowAsModified", typeof(bool), typeof(EditableTextBlock), new PropertyMetadata(false));

        /// <summary>
        /// Optional cursor shown while the left button is held on the pressed element; null leaves
        /// the cursor unchanged.
        /// </summary>
        public static readonly DependencyProperty LeftMouseDownCursorProperty =
            DependencyProperty.Register("LeftMouseDownCursor", typeof(Cursor), typeof(EditableTextBlock), new PropertyMetadata((Cursor)null));

        public static readonly DependencyProperty ShowLabelTextAsNoneWhenEmptyProperty =
            DependencyProperty.Register("ShowLabelTextAsNoneWhenEmpty", typeof(bool), typeof(EditableTextBlock), new PropertyMetadata(true));

        /// <summary>
        /// Two-way by default and updated on every change; each change runs CheckForWarnings, which
        /// also ends a typing session.
        /// </summary>
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(EditableTextBlock), new FrameworkPropertyMetadata(string.Empty, TextPropertyChanged) { BindsTwoWayByDefault = true, DefaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });

        /// <summary>
        /// Written only by CheckForWarnings: the formatted length warning, or null when there is
        /// nothing to report.
        /// </summary>
        public static readonly DependencyProperty WarningMessageProperty =
            DependencyProperty.Register("WarningMessage", typeof(string), typeof(EditableTextBlock), new PropertyMetadata(null, null));

        /// <summary>
        /// Registered under the name ToolTip with this control as owner, so it is a separate
        /// property from the inherited FrameworkElement.ToolTipProperty; RefreshToolTip writes it.
        /// </summary>
        public static readonly DependencyProperty ToolTipProperty =
            DependencyProperty.Register("ToolTip", typeof(string), typeof(EditableTextBlock), new PropertyMetadata(null, null));

        /// <summary>
        /// Channel names longer than this trigger the warning, for example 11 characters. The value
        /// is also passed into the warning format string.
        /// </summary>
        private const int MaximumChannelNameLength = 10;

        /// <summary>
        /// Cleared on mouse down and set by a move with the left button pressed, so the following
        /// mouse up does not open edit mode after a drag.
        /// </summary>
        private bool mousePressedWhenMoving;
        /// <summary>
        /// Time of the last mouse up that did not complete a double click; null when none is
        /// pending.
        /// </summary>
        private DateTime? lastMouseDownTime;
        /// <summary>
        /// Cursor to restore after LeftMouseDownCursor was applied; it is non-null only while that
        /// swap is in effect.
        /// </summary>
        private Cursor previousCursor;
        /// <summary>
        /// True during a typing session started by a key press. It gates the length warning and is
        /// cleared once CheckForWarnings runs.
        /// </summary>
        private bool typedIn;
        /// <summary>
        /// TextBox text captured at the first key press of a session, used to detect when the user
        /// has typed back to the original text.
        /// </summary>
        private string textBeforeTypingIn;
        /// <summary>
        /// Captured when the TextBox raises Loaded; CommitTextChange does nothing while it is null.
        /// </summary>
        private TextBox mainTxtBox;

        public EditableTextBlock()
        {
            InitializeComponent();
            this.Loaded += EditableTextBlock_Loaded;
        }

        /// <summary>
        /// Sets the initial tooltip, because the default IsEditable and EditByDoubleClick values
        /// never raise their change callbacks.
        /// </summary>
        private void EditableTextBlock_Loaded(object sender, RoutedEventArgs e)
        {
            RefreshToolTip();
        }

        public bool IsChannelName
        {
            get { return (bool)GetValue(IsChannelNameProperty); }
            set { SetValue(IsChannelNameProperty, value); }
        }

        public bool IsEditable
        {
            get { return (bool)GetValue(IsEditableProperty); }
            set { SetValue(IsEditableProperty, value); }
        }

        /// <summary>
        /// Hides the inherited ToolTip member with a string-typed property backed by this class's
        /// ToolTipProperty.
        /// </summary>
        public string ToolTip
        {
            get { return (string)GetValue(ToolTipProperty); }
            set { SetValue(ToolTipProperty, value); }
        }

        public bool EditByDoubleClick
        {
            get { return (bool)GetValue(EditByDoubleClickProperty); }
            set { SetValue(EditByDoubleClickProperty, value); }
        }

        public bool HideEditIcon
        {
            get { return (bool)GetValue(HideEditIconProperty); }
            set { SetValue(HideEditIconProperty, value); }
        }

        public bool DontAllowInvalidFileNameCharacters
        {
            get { return (bool)GetValue(DontAllowInvalidFileNameCharactersProperty); }
            set { SetValue(DontAllowInvalidFileNameCharactersProperty, value); }
        }

        public bool IsInEditMode
        {
            get { return (bool)GetValue(IsInEditModeProperty); }
            set { SetValue(IsInEditModeProperty, value); }
        }

        public bool ShowAsModified
        {
            get { return (bool)GetValue(ShowAsModifiedProperty); }
            set { SetValue(ShowAsModifiedProperty, value); }
        }

        public Cursor LeftMouseDownCursor
        {
            get { return (Cursor)GetValue(LeftMouseDownCursorProperty); }
            set { SetValue(LeftMouseDownCursorProperty, value); }
        }

        public bool ShowLabelTextAsNoneWhenEmpty
        {
            get { return (bool)GetValue(ShowLabelTextAsNoneWhenEmptyProperty); }
            set { SetValue(ShowLabelTextAsNoneWhenEmptyProperty, value); }
        }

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

        public string WarningMessage
        {
            get { return (string)GetValue(WarningMessageProperty); }
            set { SetValue(WarningMessageProperty, value); }
        }

        /// <summary>
        /// While the control is editable, picks the click or double-click hint from the resources;
        /// otherwise it clears the tooltip.
        /// </summary>
        public void RefreshToolTip()
        {
            if (IsEditable && !EditByDoubleClick)
            {
                ToolTip = Properties.Resources.ClickToEdit;
            }
            else if (IsEditable && EditByDoubleClick)
            {
                ToolTip = Properties.Resources.DoubleClickToEdit;
            }
            else
            {
                ToolTip = null;
            }
        }

        private static void IsChannelNameChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            EditableTextBlock control = (EditableTextBlock)dependencyObject;
            control.CheckForWarnings();
        }

        private static void IsEditableChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            EditableTextBlock control = (EditableTextBlock)dependencyObject;
            control.CheckForWarnings();
            control.RefreshToolTip();
        }

        private static void EditByDoubleClickChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            EditableTextBlock control = (EditableTextBlock)d;
            control.RefreshToolTip();
        }

        private static void TextPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            EditableTextBlock control = (EditableTextBlock)dependencyObject;
            control.CheckForWarnings();
        }

        /// <summary>
        /// Warns only when every condition holds. For example, with IsChannelName and IsEditable
        /// true and a key pressed, Text changing to 12 characters gives the
        /// LengthyChannelNameWarning text formatted with 10. Any other change clears the message.
        /// </summary>
        private void CheckForWarnings()
        {
            if (IsChannelName && IsEditable && !string.IsNullOrEmpty(Text) && typedIn && Text.Length > MaximumChannelNameLength)
            {
                WarningMessage = string.Format(CultureInfo.CurrentCulture, Properties.Resources.LengthyChannelNameWarning, MaximumChannelNameLength);
            }
            else
            {
                WarningMessage = null;
            }

            // Ends the typing session after one Text change, so a later change without typing,
            // such as a source update, cannot raise the warning.
            if (typedIn)
            {
                typedIn = false;
                textBeforeTypingIn = null;
            }
        }

        private void EditableTextBlock_OnGotFocus(object sender, RoutedEventArgs e)
        {
            // Focusing the control opens edit mode directly when it is editable, regardless of the
            // click rules.
            if (IsEditable)
            {
                IsInEditMode = true;
            }
        }

        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            var textBox = (TextBox)sender;
            // The first key press starts a session and records the current text. A later press
            // that finds the text back at that snapshot ends the session, so reverting an edit
            // cannot trigger the warning.
            if (!typedIn)
            {
                textBeforeTypingIn = textBox.Text;
                typedIn = true;
            }
            else if (textBox.Text == textBeforeTypingIn)
            {
                typedIn = false;
                textBeforeTypingIn = null;
            }

            // Return commits the edit; other keys only update the session state.
            if (e.Key == Key.Return)
            {
                CommitTextChange();
            }
        }

        /// <summary>
        /// Filters first so the source receives the cleaned text, then pushes the binding and
        /// leaves edit mode. Without a captured TextBox, nothing happens.
        /// </summary>
        public void CommitTextChange()
        {
            if (mainTxtBox != null)
            {
                FilterInvalidFileNameCharsIfApplicable();

                // Pressing enter doesn't cause the binding to update, we need to manually fix this
                BindingExpression bindingExpression = mainTxtBox.GetBindingExpression(TextBox.TextProperty);
                // The TextBox.Text binding may be absent, in which case only the edit mode
                // changes.
                if (bindingExpression != null)
                {
                    bindingExpression.UpdateSource();
                }

                IsInEditMode = false;
            }
        }

        /// <summary>
        /// Losing focus filters the text and leaves edit mode, but does not call UpdateSource
        /// itself.
        /// </summary>
        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            FilterInvalidFileNameCharsIfApplicable();

            IsInEditMode = false;
        }

        private void FilterInvalidFileNameCharsIfApplicable()
        {
            if (DontAllowInvalidFileNameCharacters)
            {
                // Each invalid character is removed rather than replaced; with '/' invalid, "a/b"
                // becomes "ab".
                char[] invalidFileNameChars = Path.GetInvalidFileNameChars();
                string text = mainTxtBox.Text;
                if (!string.IsNullOrEmpty(text))
                {
                    foreach (char invalidFileNameChar in invalidFileNameChars)
                    {
                        // Can be used as e.g. channel names so allow removal instead of replacement
                        text = text.Replace(invalidFileNameChar.ToString(), string.Empty);
                    }
                }

                // Writes back even when nothing was removed or the text was empty.
                mainTxtBox.Text = text;
            }
        }

        /// <summary>
        /// Swaps in LeftMouseDownCursor while the button is pressed, and starts a new click by
        /// clearing the drag flag.
        /// </summary>
        private void penButton_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (LeftMouseDownCursor != null)
            {
                FrameworkElement frameworkElement = (FrameworkElement)sender;
                previousCursor = frameworkElement.Cursor;
                frameworkElement.Cursor = LeftMouseDownCursor;
            }

            mousePressedWhenMoving = false;
        }

        /// <summary>
        /// Restores any swapped cursor. It then opens edit mode on a plain click, or in
        /// double-click mode only when this release follows a previous one within 500 ms.
        /// </summary>
        private void penButton_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (previousCursor != null)
            {
                FrameworkElement frameworkElement = (FrameworkElement)sender;
                frameworkElement.Cursor = previousCursor;
                previousCursor = null;
            }

            if (IsEditable && !EditByDoubleClick && !mousePressedWhenMoving)
            {
                IsInEditMode = true;
            }
            else if (IsEditable && EditByDoubleClick && !mousePressedWhenMoving)
            {
                if (lastMouseDownTime != null)
                {
                    // Example: a previous release at 0 ms and this one at 300 ms gives 300, which
                    // opens edit mode and clears the timestamp. At 600 ms the timestamp is only
                    // renewed, so a third release within 500 ms of it would count.
                    DateTime now = DateTime.UtcNow;
                    double total = (now - lastMouseDownTime.Value).TotalMilliseconds;
                    if (total <= 500.0) // 500ms is the default for a double click using the mouse to be classed as a double click
                    {
                        IsInEditMode = true;
                        lastMouseDownTime = null;
                        return;
                    }
                }

                lastMouseDownTime = DateTime.UtcNow;
            }
        }

        private void penButton_OnMouseMove(object sender, MouseEventArgs e)
        {
            // A move with the left button down marks the gesture as a drag and restores the cursor
            // early, so the release opens nothing.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                mousePressedWhenMoving = true;
                if (previousCursor != null)
                {
                    FrameworkElement frameworkElement = (FrameworkElement)sender;
                    frameworkElement.Cursor = previousCursor;
                    previousCursor = null;
                }
            }
        }

        private void TextBox_Loaded(object sender, RoutedEventArgs e)
        {
            // Keeps the inner TextBox so that commit and filtering can read and write its text.
            mainTxtBox = (TextBox)sender;
        }
    }
}
