using System;
using System.ComponentModel;
using System.Configuration;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using Melmevo.Core.Win;
using Melmevo.Licensing.Exceptions;
using Melmevo.Licensing.Properties;
using Melmevo.Utilities;

namespace Melmevo.Licensing
{
    /// <summary>
    /// This lives on the main thread under the control of the GUI.
    /// </summary>
    [CLSCompliant(false)]
    public sealed class WizardViewModel : BasePropertyChanged
    {
        /// <summary>
        /// Static, so every wizard in the process shares one manager; assigning it also changes
        /// which manager later wizards use.
        /// </summary>
        private static ILicenseManager myLicenseManager;
        private readonly Action callbackOnFinish;
        private readonly bool keyAlreadyRegistered;
        private readonly string productCode;
        private readonly string groupCode;
        private readonly string productTitle;
        private MelmevoCommand activateCommand;
        private bool activating;
        private string activationCode;
        private ActivationChallengeData currentData;
        private string daysRemainingTitle;
        private MelmevoCommand finishCommand;
        private string finishTitle;
        private string licenceDialogTitle;
        private string licenseTitle;
        private string licenseValidMessage;
        private LicenseData myLicenseData;
        private WizardStep myStep;
        private MelmevoCommand nextCommand;
        private MelmevoCommand offlineActivateCommand;
        private string offlineActivationTitle;
        private string offlineActivationUrl;
        private MelmevoCommand remindMeCommand;
        private MelmevoCommand urlClickCommand;

        /// <summary>
        /// Initializes a new instance of the <see cref="WizardViewModel"/> class.
        /// </summary>
        /// <param name="productCode">The product code.</param>
        /// <param name="groupCode">The group code.</param>
        /// <param name="productTitle">The product title.</param>
        /// <param name="callbackOnFinish">The callback on finish.</param>
        public WizardViewModel(string productCode, string groupCode, string productTitle, Action callbackOnFinish)
        {
            this.callbackOnFinish = callbackOnFinish;
            this.productCode = productCode;
            this.groupCode = groupCode;
            this.productTitle = productTitle;
            this.LicenceTitle = string.Format(CultureInfo.CurrentCulture, Resources.LicenseKeyHeader, this.productCode);
            this.LicenceDialogTitle = string.Format(CultureInfo.CurrentCulture, Resources.LicenseDialogTitle, this.productTitle);
            this.CurrentData = new ActivationChallengeData();
            // Product codes are matched case-insensitively, and when several licences match only
            // the last one in the sequence is used.
            LicenseData licence = MyLicenseManager.Licences
                .Where(c => c.ProductId.ToUpperInvariant() == productCode.ToUpperInvariant()).LastOrDefault();

            // First, try to check if the current licence key is expired..
            if (licence != null && licence.IsExpired)
            {
                // An expired licence is treated as if none existed, so the wizard opens at key
                // entry instead of resuming it.
                licence = null;
            }

            if (licence != null)
            {
                // Only an inactive licence, or one running on its initial courtesy time, resumes
                // the wizard; an active licence leaves the wizard at its first step.
                if (!licence.IsActive || licence.ActiveByInitialCourtesyTime)
                {
                    // The activation challenge data will have painful details like, "Name" and "Company" in it
                    if (licence.ActivationChallengeData != null)
                    {
                        this.CurrentData = licence.ActivationChallengeData;
                    }

                    // The license
                    this.myLicenseData = licence;

                    // Another one with end date issued
                    if (licence.ActiveByInitialCourtesyTime || licence.InactiveByInitialCourtesyTimeElapsed)
                    {
                        // This flag makes Next call ActivateKey on the stored data instead of
                        // validating and registering the key again.
                        this.keyAlreadyRegistered = true;
                    }

                    // Next is called from the constructor, so with a stored key the wizard can
                    // start activation before the view has been shown.
                    this.Next(null);
                }
            }
        }

        /// <summary>
        /// Gets the activate command.
        /// </summary>
        /// <value>The activate command.</value>
        public MelmevoCommand ActivateCommand
        {
            get
            {
                if (this.activateCommand == null)
                {
                    this.activateCommand = new MelmevoCommand(this.Activate, this.CanActivate);
                }

                return this.activateCommand;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether an activation is in progress.
        /// </summary>
        /// <value><c>true</c> while activating; otherwise, <c>false</c>.</value>
        public bool Activating
        {
            get
            {
                return this.activating;
            }

            set
            {
                if (this.activating != value)
                {
                    this.activating = value;
                    this.OnPropertyChanged("Activating");
                }
            }
        }

        /// <summary>
        /// Gets or sets the activation code.
        /// </summary>
        /// <value>The activation code.</value>
        public string ActivationCode
        {
            get
            {
                return this.activationCode;
            }

            set
            {
                this.activationCode = value;
                this.OnPropertyChanged("ActivationCode");
            }
        }

        /// <summary>
        /// Gets or sets the current activation challenge data.
        /// </summary>
        public ActivationChallengeData CurrentData
        {
            get
            {
                return currentData;
            }

            set
            {
                currentData = value;
                OnPropertyChanged("CurrentData");
            }
        }

        /// <summary>
        /// Gets the days remaining title.
        /// </summary>
        /// <value>The days remaining title.</value>
        /// <remarks>
        /// This is a literal, will be modified when we've been told how long we're moving forward by.
        /// </remarks>
        public string DaysRemainingTitle
        {
            get
            {
                return this.daysRemainingTitle;
            }

            set
            {
                this.daysRemainingTitle = value;
                this.OnPropertyChanged("DaysRemainingTitle");
            }
        }

        /// <summary>
        /// Gets the finish command.
        /// </summary>
        /// <value>The finish command.</value>
        public MelmevoCommand FinishCommand
        {
            get
            {
                if (this.finishCommand == null)
                {
                    this.finishCommand = new MelmevoCommand(this.Finish, this.CanFinish);
                }

                return this.finishCommand;
            }
        }

        /// <summary>
        /// Gets or sets the finish title.
        /// </summary>
        /// <value>The finish title.</value>
        public string FinishTitle
        {
            get
            {
                return this.finishTitle;
            }

            set
            {
                this.finishTitle = value;
                this.OnPropertyChanged("FinishTitle");
            }
        }

        /// <summary>
        /// Gets or sets the licence dialog title.
        /// </summary>
        /// <value>The licence dialog title.</value>
        public string LicenceDialogTitle
        {
            get
            {
                return this.licenceDialogTitle;
            }

            set
            {
                this.licenceDialogTitle = value;
                this.OnPropertyChanged("LicenceDialogTitle");
            }
        }

        /// <summary>
        /// Gets or sets the licensing title.
        /// </summary>
        /// <value>The licensing title.</value>
        public string LicenceTitle
        {
            get
            {
                return this.licenseTitle;
            }

            set
            {
                this.licenseTitle = value;
                this.OnPropertyChanged("LicenceTitle");
            }
        }

        /// <summary>
        /// Gets or sets the license valid message.
        /// </summary>
        /// <value>The license valid message.</value>
        public string LicenseValidMessage
        {
            get
            {
                return this.licenseValidMessage;
            }

            set
            {
                this.licenseValidMessage = value;
                this.OnPropertyChanged("LicenseValidMessage");
            }
        }

        public LicenseData MyLicenseData
        {
            get
            {
                return myLicenseData;
            }

            set
            {
                myLicenseData = value;
                OnPropertyChanged("MyLicenseData");
            }
        }

        /// <summary>
        /// Gets or sets my step.
        /// </summary>
        /// <value>The current wizard step.</value>
        public WizardStep MyStep
        {
            get
            {
                return this.myStep;
            }

            set
            {
                this.myStep = value;
                this.OnPropertyChanged("MyStep");
            }
        }

        /// <summary>
        /// Gets the next command.
        /// </summary>
        /// <value>The next command.</value>
        public MelmevoCommand NextCommand
        {
            get
            {
                if (this.nextCommand == null)
                {
                    this.nextCommand = new MelmevoCommand(this.Next, this.CanNext);
                }

                return this.nextCommand;
            }
        }

        /// <summary>
        /// Gets the offline activate command.
        /// </summary>
        /// <value>The offline activate command.</value>
        public MelmevoCommand OfflineActivateCommand
        {
            get
            {
                if (this.offlineActivateCommand == null)
                {
                    this.offlineActivateCommand = new MelmevoCommand(this.OfflineActivate, this.CanOfflineActivate);
                }

                return this.offlineActivateCommand;
            }
        }

        /// <summary>
        /// Gets or sets the offline activation title.
        /// </summary>
        /// <value>The offline activation title.</value>
        public string OfflineActivationTitle
        {
            get
            {
                return this.offlineActivationTitle;
            }

            set
            {
                this.offlineActivationTitle = value;
                this.OnPropertyChanged("OfflineActivationTitle");
            }
        }

        /// <summary>
        /// Gets or sets the offline activation URL.
        /// </summary>
        /// <value>The offline activation URL.</value>
        public string OfflineActivationUrl
        {
            get
            {
                return this.offlineActivationUrl;
            }

            set
            {
                this.offlineActivationUrl = value;
                this.OnPropertyChanged("OfflineActivationUrl");
            }
        }

        /// <summary>
        /// Gets the remind me command.
        /// </summary>
        /// <value>The remind me command.</value>
        public MelmevoCommand RemindMeCommand
        {
            get
            {
                if (this.remindMeCommand == null)
                {
                    this.remindMeCommand = new MelmevoCommand(this.RemindMe, this.CanRemindMe);
                }

                return this.remindMeCommand;
            }
        }

        /// <summary>
        /// Gets the URL click command.
        /// </summary>
        /// <value>The URL click command.</value>
        public MelmevoCommand UrlClickCommand
        {
            get
            {
                if (this.urlClickCommand == null)
                {
                    this.urlClickCommand = new MelmevoCommand(this.OnUrlClick, this.CanUrlClick);
                }

                return this.urlClickCommand;
            }
        }

        internal static ILicenseManager MyLicenseManager
        {
            get
            {
                if (myLicenseManager == null)
                {
                    myLicenseManager = LicenseManager.MyLicenseManager;
                }

                return myLicenseManager;
            }

            set
            {
                myLicenseManager = value;
            }
        }

        /// <summary>
        /// Determines whether this instance can remind me.
        /// </summary>
        /// <param name="param">The param.</param>
        /// <returns>
        ///   <c>true</c> if this instance can remind me; otherwise, <c>false</c>.
        /// </returns>
        internal bool CanRemindMe(object param)
        {
            // Reminders are offered only while a licence is loaded and its courtesy time has not
            // run out.
            return this.myLicenseData != null && !this.myLicenseData.InactiveByInitialCourtesyTimeElapsed;
        }

        /// <summary>
        /// Handles the NextCommand command.
        /// </summary>
        /// <param name="param">The param.</param>
        internal void Next(object param)
        {
            try
            {
                // A key that is already registered goes straight to activation and skips key
                // validation.
                if (this.keyAlreadyRegistered)
                {
                    this.Activate(null);
                }
                else if (this.CurrentData != null && !string.IsNullOrEmpty(this.CurrentData.LicenceKey) && MyLicenseManager.ValidateLicense(this.CurrentData.LicenceKey, this.productCode, this.groupCode))
                {
                    this.MyLicenseData = MyLicenseManager.GetDetails(this.CurrentData.LicenceKey);
                    this.LicenseValidMessage = Resources.LicenseSuccessMessage;
                    this.MyStep = WizardStep.LicenseOnlineActivation;
                }
                else
                {
                    this.MyStep = WizardStep.LicenseValidation;
                }
            }
            catch (LicensingException licEx)
            {
                // The message box shows only for the concrete LicenseManager, so a substituted
                // manager gets no dialog. The field is read directly here, not through the lazy
                // property.
                if (myLicenseManager is LicenseManager)
                {
                    MessageBox.Show(licEx.Message, Resources.LicenseKeyValidationFailedTitle, MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        /// <summary>
        /// Offlines the activate.
        /// </summary>
        /// <param name="param">The param.</param>
        internal void OfflineActivate(object param)
        {
            bool errored = false;
            try
            {
                // currentData is read without a null check, and this step assumes a key was
                // entered before.
                MyLicenseManager.AddActivationCode(this.currentData.LicenceKey, this.ActivationCode);
            }
            catch (LicensingException licEx)
            {
                errored = true;
                if (myLicenseManager is LicenseManager)
                {
                    MessageBox.Show(licEx.Message, Resources.LicenseKeyValidationFailedTitle, MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }

            // The wizard moves to Finish only when AddActivationCode throws no LicensingException;
            // its return value is not looked at.
            if (errored == false)
            {
                this.MyStep = WizardStep.Finish;
                this.FinishTitle = Resources.FinishTitle;
            }
        }

        /// <summary>
        /// Reminds me.
        /// </summary>
        /// <param name="param">The param.</param>
        internal void RemindMe(object param)
        {
            // Zero means no reminder period has been set, so a 30-day default is set and stored
            // once through RemindMeLater.
            if (this.currentData.DaysToRemind == 0)
            {
                this.currentData.DaysToRemind = 30;
                myLicenseManager.RemindMeLater(this.currentData);
            }

            // The days left are the reminder period minus whole calendar days since activation.
            // For example, with 30 days, activated on the 1st and today the 11th, the result is
            // 20. It can go negative once the period has passed.
            int days = this.myLicenseData.ActivationDateTime.HasValue
                ? this.currentData.DaysToRemind - (int)(LicenseManager.Now.Value.Date - this.myLicenseData.ActivationDateTime.Value.Date).TotalDays
                : this.currentData.DaysToRemind;
            this.DaysRemainingTitle = string.Format(CultureInfo.CurrentCulture, Resources.ReminderTitle, days);
            this.MyStep = WizardStep.Reminder;
        }

        /// <summary>
        /// Activates the worker_do work.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.ComponentModel.DoWorkEventArgs"/> instance containing the event data.</param>
        internal void activateworker_DoWork(object sender, DoWorkEventArgs e)
        {
            // This runs on the BackgroundWorker thread, so it must not touch UI-bound properties.
            if (this.keyAlreadyRegistered)
            {
                // Check the server for them...
                MyLicenseManager.ActivateKey(this.currentData);
            }
            else
            {
                MyLicenseManager.RegisterAndActivateKey(this.currentData, this.productCode, this.groupCode);
            }
        }

        /// <summary>
        /// Runs back on the thread that called RunWorkerAsync. An activation failure opens offline
        /// activation, and any other error is rethrown.
        /// </summary>
        internal void activateworker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                if (e.Error is ActivationFailedException)
                {
                    this.OfflineActivationTitle = string.Format(CultureInfo.CurrentCulture, Resources.ActivationFailedTitle, this.productCode);
                    this.OfflineActivationUrl = ConfigurationManager.AppSettings["AuthorisationUrl"];
                    this.MyStep = WizardStep.LicenseOfflineActivation;
                }
                else if (e.Error != null)
                {
                    // Rethrowing from the completion handler sends the error to the UI thread; the
                    // finally block still clears Activating first.
                    throw e.Error;
                }
            }
            finally
            {
                // Activating is cleared even on error, so the Next and Activate commands become
                // enabled again.
                Activating = false;
            }

            // Only a step still on validation or online activation moves to Finish; after a
            // failure the step is already offline activation and stays there.
            if (this.MyStep == WizardStep.LicenseOnlineActivation || this.MyStep == WizardStep.LicenseValidation)
            {
                this.MyStep = WizardStep.Finish;
                this.FinishTitle = Resources.FinishTitle;
            }
        }

        private void Activate(object param)
        {
            // Set before the worker starts so that CanActivate and CanNext return false while the
            // call is running.
            Activating = true;
            System.ComponentModel.BackgroundWorker activateWorker = new System.ComponentModel.BackgroundWorker();
            activateWorker.DoWork += this.activateworker_DoWork;
            activateWorker.RunWorkerCompleted += this.activateworker_RunWorkerCompleted;
            activateWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Determines whether this instance can activate.
        /// </summary>
        /// <param name="param">The param.</param>
        /// <returns>
        ///   <c>true</c> if this instance can activate; otherwise, <c>false</c>.
        /// </returns>
        private bool CanActivate(object param)
        {
            // The user name and email address are required before online activation can start.
            return this.CurrentData != null && !string.IsNullOrEmpty(this.CurrentData.UserName) && !string.IsNullOrEmpty(this.CurrentData.EmailAddress) && !Activating;
        }

        /// <summary>
        /// Determines whether this instance can finish.
        /// </summary>
        /// <param name="param">The param.</param>
        /// <returns>
        ///   <c>true</c> if this instance can finish; otherwise, <c>false</c>.
        /// </returns>
        private bool CanFinish(object param)
        {
            return true;
        }

        /// <summary>
        /// Determines whether this instance can next.
        /// </summary>
        /// <param name="param">The param.</param>
        /// <returns>
        ///   <c>true</c> if this instance can next; otherwise, <c>false</c>.
        /// </returns>
        private bool CanNext(object param)
        {
            // Only keys of exactly 32 or 64 characters can go forward; a null key disables Next.
            return this.CurrentData != null && this.CurrentData.LicenceKey != null && (this.CurrentData.LicenceKey.Length == 32 || this.CurrentData.LicenceKey.Length == 64) && !Activating;
        }

        /// <summary>
        /// Determines whether this instance can offline activate.
        /// </summary>
        /// <param name="param">The param.</param>
        /// <returns>
        ///   <c>true</c> if this instance can offline activate; otherwise, <c>false</c>.
        /// </returns>
        private bool CanOfflineActivate(object param)
        {
            return !string.IsNullOrEmpty(this.ActivationCode);
        }

        /// <summary>
        /// Determines whether this instance can URL click.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        /// <returns>
        ///   <c>true</c> if this instance can URL click; otherwise, <c>false</c>.
        /// </returns>
        private bool CanUrlClick(object parameter)
        {
            return true;
        }

        /// <summary>
        /// Finishes the specified param.
        /// </summary>
        /// <param name="param">The param.</param>
        private void Finish(object param)
        {
            if (this.callbackOnFinish != null)
            {
                this.callbackOnFinish.Invoke();
            }
        }

        /// <summary>
        /// Called when [URL click].
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        private void OnUrlClick(object parameter)
        {
            // The parameter is cast to string, so a command parameter of any other type throws
            // here.
            Process.Start((string)parameter);
        }
    }
}
