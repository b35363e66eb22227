/*
 * Tracks whether a plugin may be used, based on its licence and, by default, on whether the main
 * software is registered. RefreshAvailability looks up the licence for PluginID and then for the
 * group ID, and it sets IsAvailable, ExpiryDate and RequiresActivation. The setters of those
 * properties raise change notifications for the derived status properties the UI binds to.
 * RegisterLicenseCommand opens the licence wizard and refreshes when it closes. Each instance
 * re-reads Title whenever the UI culture changes.
 */
using Melmevo.Core.Win;
using Melmevo.Licensing.Properties;
using Melmevo.Utilities;
using Melmevo.Utilities.Win;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.Serialization;
using System.Threading;

namespace Melmevo.Licensing
{
	[System.CLSCompliant(false)]
	[DataContract()]
	public abstract class LicensedPlugin : BasePropertyChanged, IDisposable
	{
		


		/// <summary>
		/// The static flag is shared by every plugin and starts true, so plugins that need the main
		/// software stay available until the host sets it to false.
		/// </summary>
		static LicensedPlugin()
		{
			MainSoftwareRegistered = true;
		}

		public LicensedPlugin()
		{
			Infralution.Localization.Wpf.CultureManager.UICultureChanged += CultureManager_UICultureChanged;
		}

		/// <summary>
		/// Data contract deserialization does not run constructors, so the culture-change
		/// subscription is repeated here for deserialized instances.
		/// </summary>
		[OnDeserialized()]
		void OnDataContractDeserialized(StreamingContext context)
		{
			Infralution.Localization.Wpf.CultureManager.UICultureChanged += CultureManager_UICultureChanged;
		}

		public static bool MainSoftwareRegistered { get; set; }

		public event EventHandler AvailabilityChanged;

		public abstract string PluginID { get; }

		public abstract string Title { get; }


		public virtual LicenseGroup Group
		{
			get
			{
				return null;
			}
		}
		public bool IsAvailable
		{
			get
			{
				return isAvailable;
			}
			protected set
			{
				// Notifications fire only on a real change; OnAvailabilityChanged and then
				// AvailabilityChanged run after the new value is stored.
				if (isAvailable != value)
				{
					OnPropertyChangedUI("IsAvailable");
					isAvailable = value;
					OnPropertyChangedUI(nameof(RequiresActivation));
					OnPropertyChangedUI(nameof(RequiresActivationAndAvailable));
					OnPropertyChangedUI(nameof(RequiresActivationAndNotAvailable));
					OnPropertyChangedUI(nameof(HavePermenantLicence));
					OnPropertyChangedUI(nameof(RequiresLicense));
					OnPropertyChangedUI(nameof(Licence));
					OnAvailabilityChanged();
					AvailabilityChanged?.Invoke(this, null);
				}
			}
		}

		/// <summary>
		/// Called when <see cref="IsAvailable"/> changes.
		/// </summary>
		protected virtual void OnAvailabilityChanged()
		{
		}



		public bool RequiresRegistration { get; protected set; }

		public bool RequiresActivation
		{

			get
			{
				return requiresActivation;
			}
			protected set
			{
				// Unlike IsAvailable, this raises every notification on each assignment, even when
				// the value is the same.
				requiresActivation = value;
				OnPropertyChangedUI(nameof(RequiresActivation));
				OnPropertyChangedUI(nameof(RequiresActivationAndAvailable));
				OnPropertyChangedUI(nameof(RequiresActivationAndNotAvailable));
				OnPropertyChangedUI(nameof(HavePermenantLicence));
				OnPropertyChangedUI(nameof(RequiresLicense));
				OnPropertyChangedUI(nameof(Licence));
			}
		}

		public bool RequiresActivationAndAvailable
		{

			get
			{
				return RequiresActivation && IsAvailable;
			}
		}

		public bool RequiresActivationAndNotAvailable
		{

			get
			{
				return RequiresActivation && !IsAvailable;
			}
		}

		/// <summary>
		/// Together with RequiresLicense, this splits the states: available without activation is a
		/// permanent licence, and neither available nor awaiting activation means a licence is
		/// needed.
		/// </summary>
		public bool HavePermenantLicence
		{
			get
			{
				return IsAvailable && !RequiresActivation;
			}
		}

		public bool RequiresLicense
		{
			get
			{
				return !IsAvailable && !RequiresActivation;
			}
		}


		/// <summary>
		/// The items are in the order LicenseCommand.Execute reads them: plugin ID, group ID or
		/// null, then title.
		/// </summary>
		public List<string> LicenseCommandParameter { get => new List<string>() { PluginID, Group != null ? Group.Id : null, Title }; }

		public DateTime? ExpiryDate
		{
			get { return expiryDate; }
			protected set
			{
				expiryDate = value;
				OnPropertyChangedUI(nameof(ExpiryDate));
			}
		}

		/// <summary>
		/// Checks run in order, and when the plugin needs the main software, that registration
		/// alone decides the text. After that, plugins that need no registration are reported as
		/// free. The remaining text comes from availability and activation, with the expiry
		/// formatted as dd MMM yyyy.
		/// </summary>
		public string Licence
		{
			get
			{

				//Check if this package requires the main software to be registered
				if (this.PluginRequiresMainSoftwareRegistration)
				{
					if (!MainSoftwareRegistered)
					{
						return Resources.SoftwareRequiresRegistration;
					}
					else
					{
						return Resources.SoftwareRegistered;
					}
				}


				if (!RequiresRegistration)
				{
					return Resources.Free;
				}
				else
				{
					if (IsAvailable)
					{
						if (RequiresActivation)
						{
							return string.Format(CultureInfo.CurrentCulture, Resources.LicenceRequiresActivationMessage, ExpiryDate.Value.ToString("dd MMM yyyy"));
						}
						else
						{
							if (!ExpiryDate.HasValue)
							{
								return Resources.LicenceGrantedMessageIndef;
							}
							else
							{
								return string.Format(CultureInfo.CurrentCulture, Resources.LicenceGrantedMessage, ExpiryDate.Value.ToString("dd MMM yyyy"));
							}

						}
					}
					else
					{
						return Resources.LicenceNotGrantedMessage;
					}
				}


			}
		}

		/// <summary>
		/// This is true unless a subclass overrides it. When true, Licence reports only the
		/// registration status, and MainSoftwareRegistered has the final say on IsAvailable.
		/// </summary>
		protected virtual bool PluginRequiresMainSoftwareRegistration { get => true; }

		public virtual bool RequiresSoftwareRegistration
		{
			get
			{
				return PluginRequiresMainSoftwareRegistration && !MainSoftwareRegistered;
			}
		} 

		private void CultureManager_UICultureChanged(object sender, EventArgs e)
		{

			RaisePropertyChanged("Title");

			OnLanguageChanged();
		}

		protected virtual void OnLanguageChanged()
		{}

		/// <summary>
		/// Refreshes licence information.
		/// The plugin is available when <see cref="RequiresRegistration"/> is false
		/// or <c>Helper.IsNotWpfApplication</c> is true.
		/// </summary>
		public void RefreshAvailability()
		{
			// Without a registration requirement, or outside a WPF application, the plugin is
			// simply available. When no licence is found under either ID, the earlier IsAvailable,
			// ExpiryDate and RequiresActivation values are kept.
			if (!this.RequiresRegistration || Helper.IsNotWpfApplication)
			{
				IsAvailable = true;
				RequiresActivation = false;
			}
			else
			{
				LicenseData licence = LicenseManager.MyLicenseManager.GetLicence(PluginID);
				if (licence == null && Group != null && !string.IsNullOrEmpty(Group.Id))
				{
					licence = LicenseManager.MyLicenseManager.GetLicence(Group.Id);

				}
				if (licence != null)
				{
					IsAvailable = licence.IsActive;
					ExpiryDate = licence.ExpiryDate;
					// Activation is required both during the courtesy period and after it has
					// elapsed without activation.
					RequiresActivation = licence.InactiveByInitialCourtesyTimeElapsed || licence.ActiveByInitialCourtesyTime;
				}
			}

			//If this plugin requires the main software to be registered then whether it is available or not is almost
			//irelivant as it wont be able to work anyway..
			if (this.PluginRequiresMainSoftwareRegistration)
			{
				// Replaces whatever the licence lookup decided above.
				IsAvailable = MainSoftwareRegistered;
			}
		}

		/// <summary>
		/// Created on first use and then reused; its OnFinish refreshes this plugin.
		/// </summary>
		public LicenseCommand RegisterLicenseCommand
		{
			get
			{
				if (registerLicenseCommand == null)
				{
					registerLicenseCommand = new LicenseCommand();
					registerLicenseCommand.OnFinish = OnLicenseCommandFinish;

				}
				return registerLicenseCommand;
			}
		}

		private void OnLicenseCommandFinish(string id)
		{
			// Clears LicenseManager's cached licences first, so that the refresh looks them up
			// again after the wizard has run.
			LicenseManager.MyLicenseManager.ClearLicenceCache();
			RefreshAvailability();
		}

		/// <summary>
		/// Dispose of the regular timer.
		/// </summary>
		public virtual void Dispose()
		{
			if (regularTimer != null)
			{
				regularTimer.Dispose();
			}
		}

		private Timer regularTimer;
		private bool isAvailable;
		private bool requiresActivation;
		private DateTime? expiryDate;
		private LicenseCommand registerLicenseCommand;
	}
}
