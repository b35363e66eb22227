using System;
using System.Windows;
using System.Windows.Input;
using GalaSoft.MvvmLight.Messaging;
using System.Windows.Interactivity;
using Melmevo.WPF.Utilities;
using System.ComponentModel.Design;
using Melmevo.WPF.Controls.Properties;

namespace Melmevo.WPF.Controls
{
    /// <summary>
    /// Controls the behaviour of a <see cref="SlidingMessage"/> to display a MessageBox.
    /// </summary>
    public class SlidingMessageBoxBehavior : Behavior<SlidingMessage>
    {
        #region Declarations

        /// <summary>
        /// Set the result of a message box to be displayed.
        /// </summary>
        public static readonly RoutedCommand SetMessageBoxResultCommand = new RoutedCommand("SetMessageBoxResult", typeof(SlidingMessageBoxBehavior));

        private IMessenger messenger;
        /// <summary>
        /// Used as the messenger token when the behavior attaches. Changing Id afterwards does not
        /// change which messages arrive.
        /// </summary>
        private string id;
        private MessageBoxButton? buttons;
        private MessageBoxResult? defaultResult;
        private MessageBoxImage? image;
        private MessageBoxOptions? options;
        private string text;
        private string title;
        private readonly CommandBinding setMessageBoxResultCommandBinding;
        /// <summary>
        /// These defaults come from the resource strings. The setters map null back to them, so
        /// these fields never hold null.
        /// </summary>
        private object okButtonContent = Resources.OK;
        private object cancelButtonContent = Resources.Cancel;
        private object yesButtonContent = Resources.Yes;
        private object noButtonContent = Resources.No;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="SlidingMessageBoxBehavior"/> class.
        /// </summary>
        public SlidingMessageBoxBehavior()
        {
            // A single binding instance is kept, so OnDetaching can remove exactly the object that
            // OnAttached added.
            setMessageBoxResultCommandBinding = new CommandBinding(SetMessageBoxResultCommand, SetMessageBoxResult);
        }

        #endregion

        #region Properties

        /// <summary>
        /// The identifier of this <see cref="SlidingMessageBoxBehavior"/>.
        /// </summary>
        public string Id
        {
            get
            {
                return id;
            }
            set
            {
                id = value;
            }
        }

        /// <summary>
        /// Specifies the displayed buttons.
        /// </summary>
        public MessageBoxButton? Buttons
        {
            get
            {
                return buttons;
            }
            set
            {
                buttons = value;
            }
        }

        /// <summary>
        /// Specifies the default dialog box button.
        /// </summary>
        public MessageBoxResult? DefaultResult
        {
            get
            {
                return defaultResult;
            }
            set
            {
                defaultResult = value;
            }
        }

        /// <summary>
        /// Specifies the icon to be displayed.
        /// </summary>
        public MessageBoxImage? Image
        {
            get
            {
                return image;
            }
            set
            {
                image = value;
            }
        }

        /// <summary>
        /// Specifies which message box options that are available to display for an actual message box instance.
        /// </summary>
        /// <remarks>
        /// Hides the System.Windows.MessageBox system menu close button. Displays the message box over the top of the WPF application that calls it. These options are used with the MessageBoxOptions class.
        /// </remarks>
        public MessageBoxOptions? Options
        {
            get
            {
                return options;
            }
            set
            {
                options = value;
            }
        }

        /// <summary>
        /// The message to be displayed.
        /// </summary>
        public string Text
        {
            get
            {
                return text;
            }
            set
            {
                text = value;
            }
        }

        /// <summary>
        /// A message box title.
        /// </summary>
        public string Title
        {
            get
            {
                return title;
            }
            set
            {
                title = value;
            }
        }

        /// <summary>
        /// Gets or sets the custom label for "OK" button.
        /// </summary>
        /// <value>
        /// The content for "OK" button.
        /// </value>
        /// <remarks>Default is strign "OK" but it could also be replaced with an icon or image 
        /// if the resources are defined properly.</remarks>
        public object OKButtonContent
        {
            get { return okButtonContent; }
            // Passing null restores the resource default instead of clearing the label.
            set { okButtonContent = value == null ? Resources.OK : value; }
        }

        /// <summary>
        /// Gets or sets the custom label for "Cancel" button.
        /// </summary>
        /// <value>
        /// The content for "Cancel" button.
        /// </value>
        /// <remarks>Default is strign "Cancel" but it could also be replaced with an icon or image 
        /// if the resources are defined properly.</remarks>
        public object CancelButtonContent
        {
            get { return cancelButtonContent; }
            set { cancelButtonContent = value == null ? Resources.Cancel : value; }
        }

        /// <summary>
        /// Gets or sets the custom label for "Yes" button.
        /// </summary>
        /// <value>
        /// The content for "Yes" button.
        /// </value>
        /// <remarks>Default is strign "Yes" but it could also be replaced with an icon or image 
        /// if the resources are defined properly.</remarks>
        public object YesButtonContent
        {
            get { return yesButtonContent; }
            set { yesButtonContent = value == null ? Resources.Yes : value; }
        }

        /// <summary>
        /// Gets or sets the custom label for "No" button.
        /// </summary>
        /// <value>
        /// The content for "No" button.
        /// </value>
        /// <remarks>Default is strign "No" but it could also be replaced with an icon or image if 
        /// the resources are defined properly.</remarks>
        public object NoButtonContent
        {
            get { return noButtonContent; }
            set { noButtonContent = value == null ? Resources.No : value; }
        }

        #endregion

        #region Overridden Methods

        /// <summary>
        /// Called after the behavior is attached to an AssociatedObject.
        /// </summary>
        /// <remarks>
        /// Override this to hook up functionality to the AssociatedObject.
        /// </remarks>
        protected override void OnAttached()
        {
            // Only MessageBoxMessage instances sent with a token equal to Id at this moment reach
            // ShowMessage.
            base.OnAttached();

            // Create a command to set the dialog result.
            AssociatedObject.CommandBindings.Add(setMessageBoxResultCommandBinding);

            // Copy the singleton from MVVMLight.
            messenger = Messenger.Default;

            // Register for the messages sent with this behavior's identifier
            messenger.Register<MessageBoxMessage>(this, id, ShowMessage);
        }

        /// <summary>
        /// Called when the behavior is being detached from its AssociatedObject, but before it has actually occurred.
        /// </summary>
        /// <remarks>
        /// Override this to unhook functionality from the AssociatedObject.
        /// </remarks>
        protected override void OnDetaching()
        {
            // Release the reference for receiving the messages
            messenger.Unregister<MessageBoxMessage>(this);

            // Remove the reference.
            AssociatedObject.CommandBindings.Remove(setMessageBoxResultCommandBinding);
            // Unregister removes every MessageBoxMessage registration of this behavior, whatever
            // its token.
            base.OnDetaching();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Displays a <see cref="MessageBox"/>.
        /// </summary>
        /// <param name="message">The <see cref="MessageBoxMessage"/>.</param>
        private void ShowMessage(MessageBoxMessage message)
        {
            // Check if any values of the message are null (use the values from the assigned behavior properties) if not, the ones from the message
            MessageBoxButton? buttonsToShow = message.Buttons ?? buttons;
            // Field by field, a non-null value in the message wins. A null falls back to this
            // behavior's property.
            MessageBoxImage? imageToShow = message.Image ?? image;
            string textToShow = message.Text ?? text;
            string titleToShow = message.Title ?? title;
            object okButtonContentToShow = message.OKButtonContent ?? okButtonContent;
            object cancelButtonContentToShow = message.CancelButtonContent ?? cancelButtonContent;
            object yesButtonContentToShow = message.YesButtonContent ?? yesButtonContent;
            object noButtonContentToShow = message.NoButtonContent ?? noButtonContent;

            // Check if the callback parameter of the message was set if not, do not show the message (if there's a specific button required).
            if (message.Callback == null && buttonsToShow.HasValue && buttonsToShow.Value != MessageBoxButton.OK)
            {
                // Without a callback the user's choice could not be reported. So only an OK-only
                // box, or one with no buttons set, is shown without a callback.
                return;
            }

            // Get a reference to the AssociatedObject for displaying the messages
            SlidingMessage associatedObject = AssociatedObject;

            // Without an associated object the message cannot be displayed.
            if (associatedObject == null)
            {
                // AssociatedObject is null once the behavior is detached.
                return;
            }

            // Prepare a message for displaying and fill in its properties according to either custom or default values
            var mb = new MessageBoxMessage(message.Callback);
            // A fresh message carries the original callback, so SetMessageBoxResult answers the
            // sender of the received message.
            mb.Buttons = buttonsToShow;
            mb.Image = imageToShow;
            mb.Text = textToShow;
            mb.Title = titleToShow;
            mb.OKButtonContent = okButtonContentToShow;
            mb.CancelButtonContent = cancelButtonContentToShow;
            mb.YesButtonContent = yesButtonContentToShow;
            mb.NoButtonContent = noButtonContentToShow;

            // Hack: Reload the control
            associatedObject.IsDisplayed = false;
            // The new message is set while hidden. A message already on display is replaced, and
            // its callback is never invoked.
            associatedObject.Message = mb;
            // Because of the preceding false, this assignment always switches the panel from
            // hidden to shown, even when a message was already displayed.
            associatedObject.IsDisplayed = true;
        }

        /// <summary>
        /// Defines the method to be called when the command is invoked.
        /// </summary>
        /// <param name="sender">Object from which the command was invoked.</param>
        /// <param name="e">The event data for the <see cref="ExecutedRoutedEventArgs"/> event.</param>
        public void SetMessageBoxResult(object sender, ExecutedRoutedEventArgs e)
        {
            // Get a reference to the AssociatedObject for displaying the messages
            SlidingMessage associatedObject = AssociatedObject;

            // Must be assigned
            if (associatedObject == null)
            {
                // The command does nothing once the behavior is detached.
                return;
            }

            // We need a MessageBoxMessage to do something
            MessageBoxMessage mb = associatedObject.Message as MessageBoxMessage;

            // We only need to set the dialog result if we were given a callback to invoke
            if (mb != null)
            {
                // The callback runs only when the command parameter is a MessageBoxResult. Any
                // other parameter just hides the panel.
                if (mb.Callback != null && e.Parameter is MessageBoxResult)
                {
                    mb.Callback((MessageBoxResult)e.Parameter);
                }

                // Hide the notification
                associatedObject.IsDisplayed = false;
            }
        }

        #endregion
    }
}
