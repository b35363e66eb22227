using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.ComponentModel;
using System.Windows.Threading;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Media;
using System.Windows.Input;

namespace Melmevo.WPF.Controls
{
    /// <summary>
    /// Interaction logic for SlidingMessage.xaml
    /// </summary>
    public partial class SlidingMessage : UserControl
    {
        /// <summary>
        /// Standard initialisation
        /// </summary>
        public SlidingMessage()
        {
            // Runs before the dictionary merge so SlidingPanel and the storyboards declared in the
            // XAML already exist when the rest of the constructor and the property callbacks use
            // them.
            InitializeComponent();
            
            // add data templates to the module path
            // why this hack is needed, see: http://social.msdn.microsoft.com/Forums/en/wpf/thread/1c6572cd-5a32-463a-a51f-9e9618ab428f
            var type = this.GetType();
            // The path is built from the type's namespace and name, so it resolves only while the
            // assembly name equals the namespace and the templates file sits in a folder named
            // after the class. Renaming the class, namespace or folder breaks this load.
            var resourseFileUri = new Uri(type.Namespace + ";component/" + type.Name + "/SlidingMessageDataTemplates.xaml", UriKind.Relative);
            // The loaded templates are merged into this control's own resources, so they apply to
            // the Message content without the application having to reference them.
            var resourceDictionary = Application.LoadComponent(resourseFileUri) as ResourceDictionary;
            Resources.MergedDictionaries.Add(resourceDictionary);

            // convert Timeout property from seconds to milliseconds
            double interval = 1000.0 * this.Timeout;
            // At this point Timeout still holds its default of 15 seconds, giving 15000 ms. Zero
            // or negative is mapped to int.MaxValue ms (about 24.8 days), the largest interval
            // DispatcherTimer accepts, so the panel in effect never hides on its own.
            if (interval <= 0.0)
            {
                // if Timeout is less or equal to zero, make interval max possible
                interval = int.MaxValue;
            }

            // initialise the interval for timer
            this.timer.Interval = TimeSpan.FromMilliseconds(interval);

            // subscribe to the timer Tick event
            this.timer.Tick += OnTimerTick;
        }

        /// <summary>
        /// Indicates whether the panel is displayed. Setting it to true slides the panel up from the bottom, setting it to false slides the panel down.
        /// </summary>
        [Description("Indicates whether the panel is displayed. Setting it to true slides the panel up from the bottom, setting it to false slides the panel down.")]
        [Category("Common")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Browsable(true)]
        public bool IsDisplayed
        {
            get
            {
                return (bool)GetValue(IsDisplayedProperty);
            }
            set
            {
                SetValue(IsDisplayedProperty, value);
            }
        }

        /// <summary>
        /// Property changed event handler
        /// </summary>
        /// <param name="dependencyObject">object on which event is fired</param>
        /// <param name="e">event arguments</param>
        private static void OnIsDisplayedPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            // The callback is static and shared, so the instance has to be recovered from the
            // sender; anything that is not a SlidingMessage is ignored.
            SlidingMessage slidingMessage = dependencyObject as SlidingMessage;
            if (slidingMessage == null)
            {
                return;
            }

            if ((bool)e.NewValue)
            {
                // new value is true - display the panel

                // load the slide-in storyboard and start it
                var storyboard = slidingMessage.FindResource("SlideInStoryboard") as Storyboard;
                if (storyboard != null)
                {
                    // The animation runs from the current ScaleY to 1 over 0.3 s, so showing
                    // during a slide-out reverses it from wherever it has got to.
                    slidingMessage.SlidingPanel.BeginStoryboard(storyboard);
                }

                // if timeout is non-zero, start timer
                if (slidingMessage.timer.Interval.TotalMilliseconds > 0.0)
                {
                    // A non-positive Timeout is always mapped to int.MaxValue ms, so this check
                    // always passes and the timer always starts. Showing again while already
                    // displayed does not reach here, because setting the same value raises no
                    // change.
                    slidingMessage.timer.Start();
                } 
            }
            else
            {
                // new value is false - hide the panel

                // stop the timer anyway (in case it is still running)
                slidingMessage.timer.Stop();

                // reset IsTimedOut flag
                slidingMessage.isTimedOut = false;

                // load the slide-out storyboard and start it
                var storyboard = slidingMessage.FindResource("SlideOutStoryboard") as Storyboard;
                if (storyboard != null)
                {
                    // The slide-out starts only after the timer is stopped and the flag is
                    // cleared, so no deferred hide is left pending when the panel is shown again.
                    slidingMessage.SlidingPanel.BeginStoryboard(storyboard);
                }
            }
        }

        /// <summary>
        /// Timeout - the amount of time (in seconds) after which the panel will be automatically hidden
        /// </summary>
        [Browsable(true)]
        [Category("Common")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Description("Timeout - the amount of time (in seconds) after which the panel will be automatically hidden.")]
        public double Timeout
        {
            get
            {
                return (double)GetValue(TimeoutProperty);
            }
            set
            {
                SetValue(TimeoutProperty, value);
            }
        }

        /// <summary>
        /// Property changed event handler
        /// </summary>
        /// <param name="dependencyObject">object on which event is fired</param>
        /// <param name="e">event arguments</param>
        private static void OnTimeoutPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            SlidingMessage slidingMessage = dependencyObject as SlidingMessage;
            if (slidingMessage == null)
            {
                return;
            }

            // new value of the Timeout property affects the timer interval
            
            // convert Timeout property from seconds to milliseconds
            double interval = 1000.0 * (double)e.NewValue;
            // Same mapping as in the constructor: for example, 2.5 gives 2500 ms, while 0 or a
            // negative value gives int.MaxValue ms.
            if (interval <= 0.0)
            {
                // if Timeout is less or equal to zero, make interval max possible
                interval = int.MaxValue;
            }

            // update the timer interval
            slidingMessage.timer.Interval = TimeSpan.FromMilliseconds(interval);
        }

        /// <summary>
        /// The message to be displayed in the sliding panel.  It can be anything: objects convertible to strings, images, controls, etc.
        /// MessageTemplate may be used to create the UI for the displayed object.
        /// </summary>
        [Description("The message to be displayed in the sliding panel.  It can be anything: objects convertible to strings, images, controls, etc.  MessageTemplate may be used to create the UI for the displayed object.")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Category("Common")]
        [Browsable(true)]
        public object Message
        {
            get
            {
                return GetValue(MessageProperty);
            }
            set
            {
                SetValue(MessageProperty, value);
            }
        }

        /// <summary>
        /// Data template used to display the object assigned to Message property
        /// </summary>
        [Category("Common")]
        [Description("Data template used to display the object assigned to Message property")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Browsable(true)]
        public DataTemplate MessageTemplate
        {
            get
            {
                return (DataTemplate)GetValue(MessageTemplateProperty);
            }
            set
            {
                SetValue(MessageTemplateProperty, value);
            }
        }

        /// <summary>
        /// Data template selector used to display the object assigned to Message property
        /// </summary>
        [Description("Data template selector used to display the object assigned to Message property")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Category("Common")]
        [Browsable(true)]
        public DataTemplateSelector MessageTemplateSelector
        {
            get
            {
                return (DataTemplateSelector)GetValue(MessageTemplateSelectorProperty);
            }
            set
            {
                SetValue(MessageTemplateSelectorProperty, value);
            }
        }

        /// <summary>
        /// Brush used for painting the background of the sliding message
        /// </summary>
        [Description("Brush used for painting the background of the sliding message")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Category("Brushes")]
        [Browsable(true)]
        public Brush MessageBackground
        {
            get
            {
                return (Brush)GetValue(MessageBackgroundProperty);
            }
            set
            {
                SetValue(MessageBackgroundProperty, value);
            }
        }

        /// <summary>
        /// Brush used for painting the title bar of the sliding message
        /// </summary>
        [Description("Brush used for painting the title bar of the sliding message")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Category("Brushes")]
        [Browsable(true)]
        public Brush MessageTitleBackground
        {
            get
            {
                return (Brush)GetValue(MessageTitleBackgroundProperty);
            }
            set
            {
                SetValue(MessageTitleBackgroundProperty, value);
            }
        }

        /// <summary>
        /// Timer event handler
        /// </summary>
        /// <param name="sender">object on which event is fired</param>
        /// <param name="e">event arguments</param>
        private void OnTimerTick(object sender, EventArgs e)
        {
            // stop the timer
            this.timer.Stop();

            // if mouse is over the sliding panel, only set isTimedOut flag
            if (this.SlidingPanel.IsMouseOver)
            {
                // The hide is deferred while the pointer is over the panel.
                // OnSlidingPanelMouseLeave finishes it once the pointer leaves, so the message
                // never vanishes under the user's cursor.
                this.isTimedOut = true;
            }
            else
            {
                // otherwise hide the panel
                IsDisplayed = false;
            }
        }

        /// <summary>
        /// Mouse left sliding panel event handler
        /// </summary>
        /// <param name="sender">object on which event is fired</param>
        /// <param name="e">event arguments</param>
        private void OnSlidingPanelMouseLeave(object sender, MouseEventArgs e)
        {
            // The panel hides on leave only after the timeout has already passed. Before that, the
            // timer alone decides, and a click on the panel stops the timer so the panel then
            // stays until it is closed.
            if (this.isTimedOut)
            {
                IsDisplayed = false;
            }
        }

        /// <summary>
        /// Close button click event handler
        /// </summary>
        /// <param name="sender">object on which event is fired</param>
        /// <param name="e">event arguments</param>
        private void OnCloseButtonClick(object sender, RoutedEventArgs e)
        {
            // just hide the panel
            IsDisplayed = false;
        }

        /// <summary>
        /// Mouse down on sliding panel event handler
        /// </summary>
        /// <param name="sender">The object that fired the event</param>
        /// <param name="e">Event arguments</param>
        private void OnSlidingPanelMouseDown(object sender, MouseButtonEventArgs e)
        {
            // mouse click stops timer anyway
            this.timer.Stop();
        }

        #region Dependency properties

        /// <summary>
        /// IsDisplayed dependency property
        /// </summary>
        public static readonly DependencyProperty IsDisplayedProperty = DependencyProperty.Register("IsDisplayed", typeof(bool), typeof(SlidingMessage), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None, OnIsDisplayedPropertyChanged));

        /// <summary>
        /// TimeOut dependency property
        /// </summary>
        public static readonly DependencyProperty TimeoutProperty = DependencyProperty.Register("Timeout", typeof(double), typeof(SlidingMessage), new FrameworkPropertyMetadata(15.0, FrameworkPropertyMetadataOptions.None, OnTimeoutPropertyChanged));

        /// <summary>
        /// Message dependency property
        /// </summary>
        public static readonly DependencyProperty MessageProperty = DependencyProperty.Register("Message", typeof(object), typeof(SlidingMessage), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None));

        /// <summary>
        /// MessageTemplate dependency property
        /// </summary>
        public static readonly DependencyProperty MessageTemplateProperty = DependencyProperty.Register("MessageTemplate", typeof(DataTemplate), typeof(SlidingMessage), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None));

        /// <summary>
        /// MessageTemplateSelector dependency property
        /// </summary>
        public static readonly DependencyProperty MessageTemplateSelectorProperty = DependencyProperty.Register("MessageTemplateSelector", typeof(DataTemplateSelector), typeof(SlidingMessage), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None));

        /// <summary>
        /// MessageBackground dependency property
        /// </summary>
        public static readonly DependencyProperty MessageBackgroundProperty = DependencyProperty.Register("MessageBackground", typeof(Brush), typeof(SlidingMessage), new FrameworkPropertyMetadata((Brush)new BrushConverter().ConvertFrom("#FFF9BF"), FrameworkPropertyMetadataOptions.None));

        /// <summary>
        /// MessageTitleBackground dependency property
        /// </summary>
        public static readonly DependencyProperty MessageTitleBackgroundProperty = DependencyProperty.Register("MessageTitleBackground", typeof(Brush), typeof(SlidingMessage), new FrameworkPropertyMetadata((Brush)new BrushConverter().ConvertFrom("#EFD377"), FrameworkPropertyMetadataOptions.None));

        #endregion

        #region Private members

        /// <summary>
        /// Timer object
        /// </summary>
        private readonly DispatcherTimer timer = new DispatcherTimer();

        /// <summary>
        /// Timeout flag
        /// </summary>
        private bool isTimedOut;

        #endregion
    }
}
