/*
 * Declares a user control that exposes IsChannelName, IsEditable, IsInEditMode,
 * ShowLabelTextAsNoneWhenEmpty and Text as dependency properties. None of these properties has a
 * change callback, and the class has no event handlers, so all behaviour beyond storing values
 * sits outside this code-behind. The view is loaded in the constructor through LoadViewFromUri.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Melmevo.WPF.Controls
{
    /// <summary>
    /// Interaction logic for ValidatableEditableTextBlock.xaml
    /// </summary>
    public partial class ValidatableEditableTextBlock : UserControl
    {
        /// <summary>
        /// Uses the same name and default as EditableTextBlock's property, but is registered here
        /// without a change callback, so setting it runs no code in this class.
        /// </summary>
        public static readonly DependencyProperty IsChannelNameProperty =
            DependencyProperty.Register("IsChannelName", typeof(bool), typeof(ValidatableEditableTextBlock), new PropertyMetadata(false));

        /// <summary>
        /// Defaults to true, so the control counts as editable unless this is set otherwise.
        /// </summary>
        public static readonly DependencyProperty IsEditableProperty =
            DependencyProperty.Register("IsEditable", typeof(bool), typeof(ValidatableEditableTextBlock), new PropertyMetadata(true));

        public static readonly DependencyProperty IsInEditModeProperty =
            DependencyProperty.Register("IsInEditMode", typeof(bool), typeof(ValidatableEditableTextBlock), new PropertyMetadata(false));

        /// <summary>
        /// Defaults to true, the same as EditableTextBlock.
        /// </summary>
        public static readonly DependencyProperty ShowLabelTextAsNoneWhenEmptyProperty =
            DependencyProperty.Register("ShowLabelTextAsNoneWhenEmpty", typeof(bool), typeof(ValidatableEditableTextBlock), new PropertyMetadata(true));

        /// <summary>
        /// Two-way by default with PropertyChanged updates, so a bound source receives every change
        /// rather than only changes on lost focus.
        /// </summary>
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(ValidatableEditableTextBlock), new FrameworkPropertyMetadata(string.Empty) { BindsTwoWayByDefault = true, DefaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });

        public ValidatableEditableTextBlock()
        {
            // Loads the view by passing a component path to LoadViewFromUri instead of calling
            // InitializeComponent.
            this.LoadViewFromUri("/Melmevo.WPF.Controls;component/editabletextblock/validatableeditabletextblock.xaml");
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

        public bool IsInEditMode
        {
            get { return (bool)GetValue(IsInEditModeProperty); }
            set { SetValue(IsInEditModeProperty, value); }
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
    }
}
