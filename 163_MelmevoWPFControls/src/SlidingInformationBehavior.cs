using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Interactivity;
using GalaSoft.MvvmLight.Messaging;
using Melmevo.WPF.Utilities;

namespace Melmevo.WPF.Controls
{
    /// <summary>
    /// Represents the behaviour of SlidingMessage control, allowing invocation from ViewModel.
    /// </summary>
    public class SlidingInformationBehavior : Behavior<SlidingMessage>
    {
        /// <summary>
        /// Gets or sets the identifier used to register the message for Sliding Information.
        /// </summary>
        /// <value>
        /// The identifier.
        /// </value>
        public string Id
        {
            get
            {
                return this.id;
            }
            set
            {
                this.id = value;
            }
        }

        /// <summary>
        /// Gets or sets the message text.
        /// </summary>
        /// <value>
        /// The text.
        /// </value>
        public string Text
        {
            get
            {
                return this.text;
            }
            set
            {
                this.text = value;
            }
        }

        /// <summary>
        /// Gets or sets the message title.
        /// </summary>
        /// <value>
        /// The title.
        /// </value>
        public string Title
        {
            get
            {
                return this.title;
            }
            set
            {
                this.title = value;
            }
        }

        /// <summary>
        /// Called after the behavior is attached to an AssociatedObject.
        /// </summary>
        /// <remarks>
        /// Override this to hook up functionality to the AssociatedObject.
        /// </remarks>
        protected override void OnAttached()
        {
            base.OnAttached();

            // Messenger.Default is shared across the whole process. Id is read here as the token,
            // so only messages sent with that same token reach this control, and changing Id after
            // attaching does not re-register.
            this.messenger = Messenger.Default;
            this.messenger.Register<InformationMessage>(this, this.Id, this.ShowMessage);
        }

        /// <summary>
        /// Called when the behavior is being detached from its AssociatedObject, but before it has actually occurred.
        /// </summary>
        /// <remarks>
        /// Override this to unhook functionality from the AssociatedObject.
        /// </remarks>
        protected override void OnDetaching()
        {
            // Unregistering uses the current Id, which must still equal the Id used in OnAttached,
            // or the registration on the shared messenger keeps this behavior alive and keeps
            // receiving messages.
            this.messenger.Unregister<InformationMessage>(this, this.Id);
            base.OnDetaching();
        }

        /// <summary>
        /// Shows the message.
        /// </summary>
        /// <param name="message">The message.</param>
        private void ShowMessage(InformationMessage message)
        {
            SlidingMessage slidingControl = this.AssociatedObject;
            if (slidingControl == null)
            {
                return;
            }

            // A new message object is built so that a null Text or Title in the incoming message
            // falls back to this behavior's defaults, without changing the sender's instance.
            var messageToShow = new InformationMessage
            {
                Text = message.Text ?? this.text,
                Title = message.Title ?? this.title
            };

            // Setting false and then true forces both change callbacks even when the panel is
            // already shown. The timer restarts, isTimedOut clears and the slide-in replays for
            // each new message.
            slidingControl.IsDisplayed = false;
            slidingControl.Message = messageToShow;
            slidingControl.IsDisplayed = true;
        }

        /// <summary>
        /// The messenger.
        /// </summary>
        private IMessenger messenger;

        /// <summary>
        /// The identifier.
        /// </summary>
        private string id;

        /// <summary>
        /// The text.
        /// </summary>
        private string text;

        /// <summary>
        /// The title.
        /// </summary>
        private string title;
    }
}
