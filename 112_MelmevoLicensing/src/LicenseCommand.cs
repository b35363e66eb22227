/*
 * Opens the licensing wizard for one product unless it already holds a fully activated licence.
 * The parameter is a list of product code, group code and title; the wizard's view model calls
 * Finish to close the dialog, and then OnFinish receives the product code.
 */
using Melmevo.Licensing.Exceptions;
using Melmevo.Licensing.Properties;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

namespace Melmevo.Licensing
{
	public class LicenseCommand : ICommand
	{
		private WizardView wizard;

		private string productCode;

		private string groupCode;

		private string productTitle;

		private Action<string> onFinish;

		public event EventHandler CanExecuteChanged;

		public Action<string> OnFinish {
			get { return this.onFinish; }
			set { this.onFinish = value; }
		}

		public bool CanExecute(object parameter)
		{
			return true;
		}

		public void Execute(object parameter)
		{
			this.productCode = ((List<string>)parameter)[0];
			this.groupCode = ((List<string>)parameter)[1];
			this.productTitle = ((List<string>)parameter)[2];
			LicenseData licence = LicenseManager.MyLicenseManager.GetLicence(this.productCode);
			// A licence that is active only through the courtesy period still opens the wizard, so
			// that it can be activated.
			if (licence != null && licence.IsActive && !licence.ActiveByInitialCourtesyTime)
			{
				MessageBox.Show(new LicenseAlreadyExistsException(licence).Message, Resources.LicenseDialogTitle, MessageBoxButton.OK, MessageBoxImage.Hand);
			}
			else
			{
				this.wizard = new WizardView();
				this.wizard.DataContext = new WizardViewModel(this.productCode, this.groupCode, this.productTitle, new Action(this.Finish));
				this.wizard.ShowDialog();
				// OnFinish runs whenever ShowDialog returns, however the wizard was closed.
				if (onFinish != null)
				{
					onFinish(productCode);
				}
			}
		}

		/// <summary>
		/// This is the view model's finish callback. It closes the modal wizard so that ShowDialog
		/// in Execute returns, and it clears the reference so that a second call does nothing.
		/// </summary>
		private void Finish()
		{
			if (this.wizard != null)
			{
				this.wizard.Close();
				this.wizard = null;
			}
		}
	}
}
