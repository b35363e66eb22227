using System;
using System.Windows;
using System.Windows.Interactivity;
using GalaSoft.MvvmLight.Messaging;
using Melmevo.WPF.Utilities;

namespace Melmevo.WPF.Controls
{
	/// <summary>
	/// Interaction logic for FolderBrowserDialogBehavior.
	/// </summary>
	public class FolderBrowserDialogBehavior : Behavior<FrameworkElement>
	{
		private IMessenger messenger;
		private string id;
		private string initialDirectory;
		private string title;

		/// <summary>
		/// Gets or sets the ID.
		/// </summary>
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
		/// Gets or sets the initial directory.
		/// </summary>
		public string InitialDirectory
		{
			get
			{
				return this.initialDirectory;
			}
			set
			{
				this.initialDirectory = value;
			}
		}

		/// <summary>
		/// Gets or sets the title.
		/// </summary>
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

			this.messenger = Messenger.Default;
			// Only messages sent with the same token as Id reach this behaviour; Id must be set
			// before attaching, as later changes are not re-registered.
			this.messenger.Register<FolderBrowserDialogMessage>(this, this.id, this.ShowDialog);
		}

		/// <summary>
		/// Called when the behavior is being detached from its AssociatedObject, but before it has actually occurred.
		/// </summary>
		/// <remarks>
		/// Override this to unhook functionality from the AssociatedObject.
		/// </remarks>
		protected override void OnDetaching()
		{
			// Unregisters every message of this type for this instance, whatever token was used.
			this.messenger.Unregister<FolderBrowserDialogMessage>(this);
			base.OnDetaching();
		}

		/// <summary>
		/// Shows the dialog.
		/// </summary>
		/// <param name="message">The message.</param>
		private void ShowDialog(FolderBrowserDialogMessage message)
		{
            // Messages may be sent from worker threads, and the dialog must be created on the UI
            // thread; Invoke blocks the sender until the callback has run.
            if (this.Dispatcher.CheckAccess())
            {
                this.ShowDialogUiThread(message);
            }
            else
            {
                this.Dispatcher.Invoke(() => this.ShowDialogUiThread(message));
            }
		}

        private void ShowDialogUiThread(FolderBrowserDialogMessage message)
        {
            // Without a callback no result could be delivered, so no dialog is shown.
            if (message.Callback == null)
            {
                return;
            }

            var folderBrowserDialog = new FolderBrowserDialog();

            this.SetFolderBrowserDialogProperties(folderBrowserDialog, message);

            folderBrowserDialog.ShowDialog();

            // A cancelled or empty selection makes FileName throw; the callback then receives an
            // empty string instead.
            try
            {
                message.Callback(folderBrowserDialog.FileName);
            }
            catch (InvalidOperationException)
            {
                message.Callback(string.Empty);
            }
        }

        /// <summary>
        /// Sets the message box properties.
        /// </summary>
        /// <param name="dialog">The dialog.</param>
        /// <param name="message">The message.</param>
        private void SetFolderBrowserDialogProperties(FolderBrowserDialog dialog, FolderBrowserDialogMessage message)
        {
            // Values in the message override the ones set on the behaviour; null in both leaves
            // the dialog defaults.
            var initialDirectory = message.InitialDirectory ?? this.initialDirectory;
            if (initialDirectory != null)
            {
                dialog.InitialDirectory = initialDirectory;
            }

            var title = message.Title ?? this.title;
            if (title != null)
            {
                dialog.Title = title;
            }
        }
	}
}
