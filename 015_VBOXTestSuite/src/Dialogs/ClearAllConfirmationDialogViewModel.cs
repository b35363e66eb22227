using Melmevo.Core;
using VBOXTestSuite.Properties;
using Melmevo.WPF.Utilities;

namespace VBOXTestSuite.Dialogs
{
	///  <summary>
	///  Dialog to confirm clearing of data when closing down the application.
	///  Includes the option to never ask again, and simply clear data 
	/// </summary>
	[DialogView(typeof(ClearAllConfirmationDialog))]
	public class ClearAllConfirmationDialogViewModel
	{
		/// <summary>
		/// When showDontAskAgain is false, OK ignores DontAskAgain.
		/// </summary>
		public ClearAllConfirmationDialogViewModel(bool showDontAskAgain)
		{
			ShowDontAskAgain = showDontAskAgain;
		}

		public bool ShowDontAskAgain { get; set; }
		public bool DontAskAgain { get; set; }

		#region Public commands

		private MelmevoCommand cancelCommand;
		/// <summary>
		/// Gets the command which cancels. the dialog in progress.
		/// </summary>
		public MelmevoCommand CancelCommand
		{
			get
			{
				if (cancelCommand == null)
				{
					cancelCommand = new Melmevo.Core.Win.MelmevoCommand(Cancel, CanCancel);
				}
				return cancelCommand;
			}
		}

		/// <summary>
		/// Determines if the the command can execute or not
		/// </summary>
		/// <param name="parameter">The parameter to accommodate the command canExecute method.</param>
		private bool CanCancel(object parameter)
		{
			return true;
		}

		/// <summary>
		/// Closes the dialog in action.
		/// </summary>
		/// <param name="parameter">The parameter to accommodate the command execute method.</param>
		private void Cancel(object parameter)
		{
			DialogService.MyInstance.CloseDialog(this, false);
		}

		#endregion

		#region Public commands
		private MelmevoCommand okCommand;

		/// <summary>
		/// Gets the command which closes the dialog.
		/// </summary>
		public MelmevoCommand OKCommand
		{
			get
			{
				if (okCommand == null)
				{
					okCommand = new Melmevo.Core.Win.MelmevoCommand(OK, CanOK);
				}
				return okCommand;
			}
		}

		/// <summary>
		/// Determines if the command can excute or not.
		/// </summary>
		/// <param name="parameter">The parameter to accommodate the command canExecute method.</param>
		private bool CanOK(object parameter)
		{
			return true;
		}

		/// <summary>
		/// Closes the dialog in action.
		/// </summary>
		/// <param name="parameter">The parameter to accommodate the command execute method.</param>
		private void OK(object parameter)
		{
			// The preference is stored only when the option was shown and ticked, and it is saved
			// at once so it lasts beyond this run. Nothing here sets it back to false, so leaving
			// the box unticked keeps an earlier true value.
			if (ShowDontAskAgain && DontAskAgain)
			{
				Settings.Default.ClearAllDontAskAgain = true;
				Settings.Default.Save();
			}

			// True means the user agreed to clear; Cancel closes with false.
			DialogService.MyInstance.CloseDialog(this, true);
		}
		#endregion
	}
}
