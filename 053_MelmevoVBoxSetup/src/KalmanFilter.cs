using Melmevo.FileRoutines.MelmevoDataFile;
using Melmevo.Utilities;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using src = Melmevo.VBox.Setup;


namespace Melmevo.VBox.Setup
{
	/// <summary>
	/// Settings for the Kalman filter.
	/// </summary>
	public partial class KalmanFilter : BasePropertyChanged, ISummary
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="KalmanFilter"/> class.
		/// </summary>
		/// <param name="kalmanFilter">settings from eeprom.</param>
		/// <param name="kalmanFilterStatusChanged">method to call when status changes.</param>
		public KalmanFilter(KalmanFilterDefinition kalmanFilter, Action kalmanFilterStatusChanged) : this(kalmanFilter, kalmanFilterStatusChanged, false, 0) { }

		/// <summary>
		/// Initializes a new instance of the <see cref="KalmanFilter"/> class.
		/// </summary>
		/// <param name="kalmanFilter">settings from eeprom.</param>
		/// <param name="kalmanFilterStatusChanged">method to call when status changes</param>
		/// <param name="supportsImu"><see langword="true" /> if IMU supported, <see langword="false" /> otherwise.</param>
		/// <param name="imuEnabled">true is IMU is available; false otherwise.</param>
		public KalmanFilter(KalmanFilterDefinition kalmanFilter, Action kalmanFilterStatusChanged, bool supportsImu, byte imuEnabled) :
			this(kalmanFilter, kalmanFilterStatusChanged, supportsImu, imuEnabled, null, null, null) { }

		/// <summary>
		/// Initializes a new instance of the <see cref="KalmanFilter"/> class.
		/// </summary>
		/// <param name="vbox">The vbox.</param>
		/// <param name="requiresImu">if set to <c>true</c> [requires imu].</param>
		/// <param name="isEnabled">if set to <c>true</c> [is enabled].</param>
		/// <param name="imuXOffset">imu x offset.</param>
		/// <param name="imuYOffset">imu y offset.</param>
		/// <param name="imuZOffset">imu z offset.</param>
		/// <param name="kalmanFilterStatusChanged">method to call when status changes.</param>
		public KalmanFilter(VBoxModule vbox, bool requiresImu, bool isEnabled, double imuXOffset, double imuYOffset, double imuZOffset, Action kalmanFilterStatusChanged)
		{
			VBox = vbox;
			if (VBox != null)
			{
				Port = VBox.Port;
			}

			VBoxApi = vbox as IVBoxApi;
			SupportsImu = true;
			RequiresImu = requiresImu;
			isImuInUse = isEnabled;
			// The ImuLeverArmOffsets constructor takes the Y offset first and the X offset second,
			// so the arguments are deliberately swapped here. The same order is used wherever
			// eeprom offsets are wrapped, so keep it consistent when adding new call sites.
			imuLeverArmCorrection = new ImuLeverArmOffsets(imuYOffset, imuXOffset, imuZOffset, true, true, true);
			imuLeverArmCorrection.PropertyChanged += (s, e) => RaisePropertyChanged("ImuLeverArmCorrection");
			if (kalmanFilterStatusChanged != null)
			{
				// The callback fires only for IMU usage changes. Unlike the eeprom constructor,
				// filter level changes do not trigger it here.
				PropertyChanged += (s, e) =>
				{
					switch (e.PropertyName)
					{
						case "IsImuInUse":
						case "IsImuEnabled":
						kalmanFilterStatusChanged();
						break;
					}
				};
			}
			// IsModified is cleared after setup, so that loading the initial values does not count
			// as a user edit.
			UpdateSummary();
			IsModified = false;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="KalmanFilter"/> class.
		/// </summary>
		/// <param name="kalmanFilter">settings from eeprom.</param>
		/// <param name="kalmanFilterStatusChanged">method to call when status changes</param>
		/// <param name="supportsImu"><see langword="true" /> if IMU supported, <see langword="false" /> otherwise.</param>
		/// <param name="imuEnabled">true is IMU is available; false otherwise.</param>
		/// <param name="imuXOffset">imu X offset.</param>
		/// <param name="imuYOffset">imu Y offset.</param>
		/// <param name="imuZOffset">imu Z offset.</param>
		public KalmanFilter(KalmanFilterDefinition kalmanFilter, Action kalmanFilterStatusChanged, bool supportsImu, byte imuEnabled, float? imuXOffset, float? imuYOffset, float? imuZOffset)
		{
			PositionLevel = kalmanFilter.PositionFilterLevel;
			VelocityLevel = kalmanFilter.VelocityFilterLevel;
			SupportsImu = supportsImu;
			if (SupportsImu)
			{
				// Link this first so false is not presented as the textbox is restored
				if ((imuEnabled & FILTER_IMU_ENABLED) == FILTER_IMU_ENABLED)
				{
					IsImuAvailable = true;
				}

				// Only bit 0 of imuEnabled is read here. For example, 0x03 means in use and 0x02
				// means not in use.
				IsImuInUse = (imuEnabled & FILTER_IMU_ENABLED) == FILTER_IMU_ENABLED;
			}

			if (imuXOffset != null && imuYOffset != null && imuZOffset != null)
			{
				// Offsets are wrapped only when all three are supplied. Otherwise
				// imuLeverArmCorrection stays null, and an ImuLeverArmCorrection change would then
				// fail in PropertyHasChanged.
				imuLeverArmCorrection = new ImuLeverArmOffsets(imuYOffset.Value, imuXOffset.Value, imuZOffset.Value, true, true, true);
				imuLeverArmCorrection.PropertyChanged += (s, e) => RaisePropertyChanged("ImuLeverArmCorrection");
			}


			if (kalmanFilterStatusChanged != null)
			{
				PropertyChanged += (s, e) =>
				{
					switch (e.PropertyName)
					{
						case "PositionLevel":
						case "VelocityLevel":
						case "IsImuInUse":
						case "IsImuEnabled":
						kalmanFilterStatusChanged();
						break;

						default:
						break;
					}
				};
			}

			UpdateSummary();
			IsModified = false;
		}

		const byte FILTER_IMU_ENABLED = 0x1;

		#region GUI stuff

		ImuLeverArmOffsets imuLeverArmCorrection;
		ImuLeverArmOffsets uwbToImuOffset;

		bool isEnabled;

		bool isImuAvailable;

		bool isImuInUse;

		byte positionLevel;

		ImuRoofMount roofMountOptions;

		byte velocityLevel;

		#endregion GUI stuff

		private Func<bool> GetDisableStaticInitialisation;

		private Action<bool> SetDisableStaticInitialisation;

		#region Properties

		private VBoxModule VBox { get; set; }

		private IVBoxApi VBoxApi { get; set; }

		/// <summary>
		/// Gets the kalman filter validation summary.
		/// </summary>
		public Summary Summary { get; private set; } = new Summary(Properties.BaseModulesResources.Imu, string.Empty);

		/// <summary>
		/// Gets a value indicating whether an IMU is required for the selected vbox type.
		/// </summary>
		private bool RequiresImu { get; set; } = true;

		/// <summary>
		/// Gets or sets the disable static initialisation.
		/// </summary>
		public bool? DisableStaticInitialisation
		{
			// This returns null until AddSupportForDisableStaticInitialisation supplies delegates.
			get { return GetDisableStaticInitialisation == null ? null : GetDisableStaticInitialisation() as bool?; }
			set
			{
				if (SetDisableStaticInitialisation != null)
				{
					// Assigning null throws here when a setter delegate exists, because
					// value.Value is read.
					SetDisableStaticInitialisation(value.Value);
					RaisePropertyChanged("DisableStaticInitialisation");
					Summary.Content = GetSummary();
				}
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether VIPS should be updated for external IMU input.
		/// </summary>
		public bool VipsExternalImuEnabled
		{
			get
			{
				// External mode is inferred, not stored: it is on whenever any signed current
				// offset differs from the internal one. If the external and internal offsets are
				// equal, this always reads false.
				return UwbToImuOffset != null ? UwbToImuOffset.SignedAboveBelowValue != InternalUwbToImuOffset.SignedAboveBelowValue ||
					UwbToImuOffset.SignedAheadBehindValue != InternalUwbToImuOffset.SignedAheadBehindValue ||
					UwbToImuOffset.SignedRightLeftValue != InternalUwbToImuOffset.SignedRightLeftValue : false;
			}

			set
			{
				// When AddSupportForVipsExternalImu has not been called, UwbToImuOffset is null
				// and setting this property does nothing, raising no event.
				if (UwbToImuOffset != null)
				{
					if (value)
					{
						// Use external offsets.
						UwbToImuOffset.AboveBelow = ExternalUwbToImuOffset.AboveBelow;
						UwbToImuOffset.AboveBelowValue = ExternalUwbToImuOffset.AboveBelowValue;

						UwbToImuOffset.AheadBehind = ExternalUwbToImuOffset.AheadBehind;
						UwbToImuOffset.AheadBehindValue = ExternalUwbToImuOffset.AheadBehindValue;

						UwbToImuOffset.RightLeft = ExternalUwbToImuOffset.RightLeft;
						UwbToImuOffset.RightLeftValue = ExternalUwbToImuOffset.RightLeftValue;
					}
					else
					{
						// Use internal offsets.
						UwbToImuOffset.AboveBelow = InternalUwbToImuOffset.AboveBelow;
						UwbToImuOffset.AboveBelowValue = InternalUwbToImuOffset.AboveBelowValue;

						UwbToImuOffset.AheadBehind = InternalUwbToImuOffset.AheadBehind;
						UwbToImuOffset.AheadBehindValue = InternalUwbToImuOffset.AheadBehindValue;

						UwbToImuOffset.RightLeft = InternalUwbToImuOffset.RightLeft;
						UwbToImuOffset.RightLeftValue = InternalUwbToImuOffset.RightLeftValue;
					}

					RaisePropertyChanged("VipsExternalImuEnabled");
				}
			}
		}

		/// <summary>
		/// Gets the imu lever arm correction.
		/// </summary>
		/// <value>
		/// The imu lever arm correction.
		/// </value>
		public ImuLeverArmOffsets ImuLeverArmCorrection
		{
			get
			{
				return imuLeverArmCorrection;
			}

			private set
			{
				imuLeverArmCorrection = value;
				RaisePropertyChanged("ImuLeverArmCorrection");
			}
		}

		/// <summary>
		/// Gets the uwb to imu offset.
		/// </summary>
		/// <value>
		/// The uwb to imu offset.
		/// </value>
		public ImuLeverArmOffsets UwbToImuOffset
		{
			get
			{
				return uwbToImuOffset;
			}

			private set
			{
				uwbToImuOffset = value;
				RaisePropertyChanged("UwbToImuOffset");
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether this <see cref="KalmanFilter"/> is enabled.
		/// </summary>
		public bool IsEnabled
		{
			get
			{
				return isEnabled;
			}

			set
			{
				isEnabled = value;
				RaisePropertyChanged("IsEnabled");
				Summary.Content = GetSummary();
			}
		}

		/// <summary>
		/// Gets the IMU available status.
		/// </summary>
		public bool IsImuAvailable
		{
			get
			{
				if (!RequiresImu)
				{
					return true;
				}

				if (VBoxApi == null)
				{
					// Without a VBOX API, an IMU that is already in use counts as available even
					// if the available flag was never set. This stops a loaded "in use" state from
					// being dropped when IsImuInUse re-checks availability.
					return isImuAvailable || isImuInUse;
				}
				else
				{
					// When a VBOX API is present, availability comes only from the detected
					// roof-mount IMU modules and the stored flag is ignored. An empty module list
					// yields no match.
					return VBoxApi.Modules.FirstOrDefault(m => m != null && m.VbbId == VbbFile.RecordId.CanModuleRoofMountImu_Internal) != null ||
						VBoxApi.Modules.FirstOrDefault(m => m != null && m.VbbId == VbbFile.RecordId.CanModuleRoofMountImu04_Internal) != null;
				}
			}

			set
			{
				// There is no way to configure IMU on the VBOX. For VBOX systems software only modules, this 
				// information is received from the system and should not be set here.
				if (VBoxApi == null)
				{
					bool isImuAvailableBefore = isImuAvailable;
					isImuAvailable = SupportsImu ? value : false;
					if (isImuAvailable != isImuAvailableBefore)
					{
						RaisePropertyChanged("IsImuAvailable");
					}
				}
			}
		}

		/// <summary>
		/// Gets or sets the IMU useage status
		/// </summary>
		public bool IsImuInUse
		{
			get
			{
				return isImuInUse;
			}

			set
			{
				// The requested value is clamped to false whenever the IMU is not available. The
				// local therefore holds the new value, despite its name. Setting true on a unit
				// without an IMU leaves the property false and raises no event.
				var isImuInUseBefore = IsImuAvailable ? value : false;
				if (isImuInUseBefore != isImuInUse)
				{
					isImuInUse = isImuInUseBefore;
					RaisePropertyChanged("IsImuInUse");
					// IsImuAvailable is raised here as well, because its getter depends on
					// isImuInUse when there is no VBOX API.
					RaisePropertyChanged("IsImuAvailable");
				}
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether [loading rcf data].
		/// </summary>
		/// <value>
		///   <c>true</c> if [loading rcf data]; otherwise, <c>false</c>.
		/// </value>
		public bool LoadingRcfData { get; set; }

		/// <summary>
		/// Gets or sets the position level.
		/// </summary>
		/// <value>
		/// The position level.
		/// </value>
		public byte PositionLevel
		{
			get
			{
				return positionLevel;
			}

			set
			{
				positionLevel = value;
				RaisePropertyChanged("PositionLevel");
			}
		}

		/// <summary>
		/// Gets or sets the roof mount options.
		/// </summary>
		/// <value>
		/// The roof mount options.
		/// </value>
		public ImuRoofMount RoofMountOptions
		{
			get
			{
				return roofMountOptions;
			}

			set
			{
				roofMountOptions = value;
				RaisePropertyChanged("RoofMountOptions");
			}
		}

		/// <summary>
		/// Gets a value indicating whether IMU is supported.
		/// </summary>
		/// <value>
		///   <c>true</c> if [supports imu]; otherwise, <c>false</c>.
		/// </value>
		public bool SupportsImu { get; private set; }

		/// <summary>
		/// Gets a value indicating whether [disable static initialisation supported].
		/// </summary>
		/// <value>
		///   <c>true</c> if [disable static initialisation supported]; otherwise, <c>false</c>.
		/// </value>
		public bool DisableStaticInitialisationSupported { get; private set; }

		/// <summary>
		/// Gets or sets a value indicating whether [VIPS external imu supported].
		/// </summary>
		public bool VipsExternalImuSupported { get; private set; }

		/// <summary>
		/// Gets a value indicating whether VBOX Kalman Filter settings need updating.
		/// </summary>
		public bool UpdateVboxRequired
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// Gets or sets the velocity level.
		/// </summary>
		/// <value>
		/// The velocity level.
		/// </value>
		public byte VelocityLevel
		{
			get
			{
				return velocityLevel;
			}

			set
			{
				velocityLevel = value;
				RaisePropertyChanged("VelocityLevel");
			}
		}
		#endregion Properties

		#region External imu stuff
		/// <summary>
		/// Gets a value indicating whether the module in configuration is modified.
		/// this might not exists in every module, for those that doesn't exist will be normally
		/// set to true.
		/// </summary>
		/// <value>
		///   <c>true</c> if [is modified]; otherwise, <c>false</c>.
		/// </value>
		internal bool IsModified { get; private set; }

		/// <summary>
		/// Gets or sets the internal uwb to imu offset.
		/// </summary>
		private ImuLeverArmOffsets InternalUwbToImuOffset { get; set; }

		/// <summary>
		/// Gets or sets the external uwb to imu offset.
		/// </summary>
		private ImuLeverArmOffsets ExternalUwbToImuOffset { get; set; }
		#endregion External imu stuff

		/// <summary>
		/// Gets or sets the port.
		/// </summary>
		private Comms.Serial.ComPort.ComPort Port { get; set; }

		/// <summary>
		/// Adds supports for disable static initialisation.
		/// </summary>
		/// <param name="getDisableStaticInitialisation">The delegate to get disable static initialisation.</param>
		/// <param name="setDisableStaticInitialisation">The delegate to set disable static initialisation.</param>
		public void AddSupportForDisableStaticInitialisation(Func<bool> getDisableStaticInitialisation, Action<bool> setDisableStaticInitialisation)
		{
			// Both delegates are required. If either is null, the feature stays unsupported and
			// nothing is stored.
			if (getDisableStaticInitialisation != null && setDisableStaticInitialisation != null)
			{
				DisableStaticInitialisationSupported = true;
				GetDisableStaticInitialisation = getDisableStaticInitialisation;
				SetDisableStaticInitialisation = setDisableStaticInitialisation;
				RaisePropertyChanged("DisableStaticInitialisationSupported");
			}
		}

		/// <summary>
		/// Adds supports for VIPS external IMU.
		/// </summary>
		/// <param name="externalVips">The external vips.</param>
		/// <param name="internalVips">The internal vips.</param>
		/// <param name="uwbToImu">The uwb to imu offset values.</param>
		public void AddSupportForVipsExternalImu(Eeprom.LeverArmOffsets_t externalVips, Eeprom.LeverArmOffsets_t internalVips, Eeprom.LeverArmOffsets_t uwbToImu)
		{
			ExternalUwbToImuOffset = new ImuLeverArmOffsets(externalVips.Y, externalVips.X, externalVips.Z, true, true, true);
			InternalUwbToImuOffset = new ImuLeverArmOffsets(internalVips.Y, internalVips.X, internalVips.Z, true, true, true);
			UwbToImuOffset = new ImuLeverArmOffsets(uwbToImu.Y, uwbToImu.X, uwbToImu.Z, true, true, true);
			UwbToImuOffset.PropertyChanged += (s, e) => RaisePropertyChanged("UwbToImuOffset");
			VipsExternalImuSupported = true;
			RaisePropertyChanged("VipsExternalImuSupported");
			RaisePropertyChanged("VipsExternalImuEnabled");
		}

		/// <summary>
		/// Marks the IMU as available.
		/// </summary>
		/// <param name="canModules">The detected CAN modules.</param>
		public void CheckIfImuDetected(ObservableCollection<CanBaseModule> canModules)
		{
			IsImuAvailable = true;
		}

		/// <summary>
		/// Creates the specified VBOX version.
		/// </summary>
		public void Create()
		{
		}

		/// <summary>
		/// Update the VBOX file with the latest changes from the PC.
		/// </summary>
		/// <param name="kalmanFilter">The data file to update.</param>
		/// <param name="e">The <see cref="System.ComponentModel.PropertyChangedEventArgs"/> instance containing the event data.</param>
		public void PropertyHasChanged(ref KalmanFilterDefinition kalmanFilter, PropertyChangedEventArgs e)
		{
			byte imu = 0;
			PropertyHasChanged(ref kalmanFilter, ref imu, e);
		}

		/// <summary>
		/// Update the VBOX file with the latest changes from the PC.
		/// </summary>
		/// <param name="kalmanFilter">The data file to update.</param>
		/// <param name="imuEnabled">imu enabled/disabled flag.</param>
		/// <param name="e">The <see cref="PropertyChangedEventArgs"/> instance containing the event data.</param>
		public void PropertyHasChanged(ref KalmanFilterDefinition kalmanFilter, ref byte imuEnabled, PropertyChangedEventArgs e)
		{
			float f = 0;
			// The same local f is passed by ref for all three offsets, so any offset writes land
			// in one discarded variable. Only the level and flag outputs matter to callers of this
			// overload.
			PropertyHasChanged(ref kalmanFilter, ref imuEnabled, ref f, ref f, ref f, e);
		}

		/// <summary>
		/// Update the VBOX file with the latest changes from the PC.
		/// </summary>
		/// <param name="kalmanFilter">The data file to update.</param>
		/// <param name="imuEnabled">imu enabled/disabled flag.</param>
		/// <param name="imuXOffset">imu x-offset.</param>
		/// <param name="imuYOffset">imu y-offset.</param>
		/// <param name="imuZOffset">imu z-offset.</param>
		/// <param name="e">The <see cref="PropertyChangedEventArgs"/> instance containing the event data.</param>
		public void PropertyHasChanged(ref KalmanFilterDefinition kalmanFilter, ref byte imuEnabled, ref float imuXOffset, ref float imuYOffset, ref float imuZOffset, PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				case "PositionLevel":
				kalmanFilter.PositionFilterLevel = PositionLevel;
				break;

				case "VelocityLevel":
				kalmanFilter.VelocityFilterLevel = VelocityLevel;
				break;

				case "IsImuInUse":
				// Only bit 0 is changed and the other bits are preserved. For example, 0x06
				// becomes 0x07 when the IMU is in use, and 0x07 becomes 0x06 when it is not.
				imuEnabled = isImuInUse ? (byte)(imuEnabled | FILTER_IMU_ENABLED) : (byte)(imuEnabled & ~FILTER_IMU_ENABLED); //Keeps other bits in imuEnabled
				UpdateSummary();
				break;

				case "IsImuAvailable":
				case "SupportsImu":
				case "IsEnabled":
				case "RoofMountOptions":
				UpdateSummary();
				break;

				case "ImuLeverArmCorrection":
				// Direction plus magnitude is turned into a signed float: Ahead is positive on X,
				// Right is positive on Y and Below is positive on Z. For example, Behind 0.5
				// writes -0.5.
				imuXOffset = imuLeverArmCorrection.AheadBehind == LeverArmBehindAhead.Ahead ? (float)imuLeverArmCorrection.AheadBehindValue : -(float)imuLeverArmCorrection.AheadBehindValue;
				imuYOffset = imuLeverArmCorrection.RightLeft == LeverArmRightLeft.Right ? (float)imuLeverArmCorrection.RightLeftValue : -(float)imuLeverArmCorrection.RightLeftValue;
				imuZOffset = imuLeverArmCorrection.AboveBelow == LeverArmAboveBelow.Below ? (float)imuLeverArmCorrection.AboveBelowValue : -(float)imuLeverArmCorrection.AboveBelowValue;
				break;

				case "UwbToImuOffset":
				case "VipsExternalImuEnabled":
				case "DisableStaticInitialisation":
				break;

				default:
				// Every property raised by this class must be listed in this switch, or it will
				// throw. New property names need a case here, or the handler will fail on the
				// first change. The order-only overloads feed in the same PropertyChanged events.
				throw new ArgumentException("KalmanFilter property not recognised");
			}

			IsModified = true;
		}

		/// <summary>
		/// Records the changes made by the user.
		/// </summary>
		/// <param name="isEnabled">if set to <c>true</c> [is enabled].</param>
		/// <param name="imuXOffset">The imu x offset.</param>
		/// <param name="imuYOffset">The imu y offset.</param>
		/// <param name="imuZOffset">The imu z offset.</param>
		/// <param name="propertyName">Name of the property.</param>
		/// <exception cref="System.ArgumentException"></exception>
		public void PropertyHasChanged(ref src.DataTypes.ByteSwapped.Single isEnabled, ref src.DataTypes.ByteSwapped.Double imuXOffset,
			ref src.DataTypes.ByteSwapped.Double imuYOffset, ref src.DataTypes.ByteSwapped.Double imuZOffset, string propertyName)
		{
			switch (propertyName)
			{
				case "IsImuInUse":
				// The enable flag is stored as a byte-swapped single, 1.0 for in use and 0.0
				// otherwise, not as a bit mask.
				isEnabled = isImuInUse ? 1.0f : 0.0f;
				UpdateSummary();
				RaisePropertyChanged("UpdateVboxRequired");
				break;

				case "IsImuAvailable":
				case "SupportsImu":
				case "IsEnabled":
				case "RoofMountOptions":
				case "VelocityLevel":
				case "PositionLevel":
				UpdateSummary();
				break;

				case "ImuLeverArmCorrection":
				// This uses the same sign convention as the eeprom overload, kept at double
				// precision.
				imuXOffset = imuLeverArmCorrection.AheadBehind == LeverArmBehindAhead.Ahead ? imuLeverArmCorrection.AheadBehindValue : -imuLeverArmCorrection.AheadBehindValue;
				imuYOffset = imuLeverArmCorrection.RightLeft == LeverArmRightLeft.Right ? imuLeverArmCorrection.RightLeftValue : -imuLeverArmCorrection.RightLeftValue;
				imuZOffset = imuLeverArmCorrection.AboveBelow == LeverArmAboveBelow.Below ? imuLeverArmCorrection.AboveBelowValue : -imuLeverArmCorrection.AboveBelowValue;
				break;

				// These names are raised by this class or by its bindings but have no stored field
				// here. They are accepted so the default case does not throw, and they still mark
				// the settings as modified.
				case "UwbToImuOffset":
				case "PitchCalibrationValue":
				case "CalibrationStatus":
				case "RollCalibrationValue":
				case "CalibrationAvailable":
				case "YawCalibrationValue":
				case "UpdateVboxRequired":
				case "VipsExternalImuEnabled":
				case "DisableStaticInitialisation":
				break;

				default:
				throw new ArgumentException("KalmanFilter property not recognised - " + propertyName);
			}

			IsModified = true;
		}

		/// <summary>
		/// Updates the summary.
		/// </summary>
		public void UpdateSummary()
		{
			Summary.Content = GetSummary();
		}

		/// <summary>
		/// Gets the summary.
		/// </summary>
		/// <returns></returns>
		private string GetSummary()
		{
			var imuDataAsStringList = new List<string>
			{
				SupportsImu && IsImuInUse ? Properties.BaseModulesResources.Enabled.ToLower().FirstLetterToUpperCase() :
											Properties.BaseModulesResources.Disabled.ToLower().FirstLetterToUpperCase()
			};
			if (SupportsImu && IsImuInUse)
			{
				// Static initialisation appears in the summary only when it is supported and not
				// disabled.
				if (GetDisableStaticInitialisation != null && GetDisableStaticInitialisation() == false)
				{
					imuDataAsStringList.Add(Properties.BaseModulesResources.ImuStaticInitialisation);
				}

				if (VipsExternalImuEnabled == true)
				{
					imuDataAsStringList.Add(Properties.BaseModulesResources.VipsExternalImu);
				}

				if (RoofMountOptions != null)
				{
					if (RoofMountOptions.IsInUse)
					{
						imuDataAsStringList.Add(Properties.BaseModulesResources.RoofMount.FirstLetterToUpperCase());
					}

					if (RoofMountOptions.SupportsAdasLowDynamicsMode && RoofMountOptions.IsAdasLowDynamicsMode)
					{
						imuDataAsStringList.Add(Properties.BaseModulesResources.AdasMode);
					}
				}
			}

			// The summary is a comma-joined list ending with a full stop. For example, "Enabled,
			// Roof mount."
			return string.Join(", ", imuDataAsStringList) + ".";
		}
	}

	/// <summary>
	/// Represents the Roof Mount options in the Kalman Filter tab of Setup.
	/// </summary>
	public class ImuRoofMount : BasePropertyChanged
	{
		private readonly double DefaultAboveBelowValueWhenEnabled;
		private bool isAdasLowDynamicsMode;
		private bool isInUse;
		private ImuLeverArmOffsets leverArmOffset;
		private bool supportsAdasLowDynamicsMode;

		/// <summary>
		/// Initializes a new instance of the <see cref="ImuRoofMount" /> class.
		/// </summary>
		/// <param name="kalmanFilter">The Kalman filter.</param>
		/// <param name="isInUse">if set to <c>true</c> [is in use].</param>
		/// <param name="xOffset">The x offset.</param>
		/// <param name="yOffset">The y offset.</param>
		/// <param name="zOffset">The z offset.</param>
		/// <param name="isAdasLowDynamicsMode">Is Adas Low Dynamics Mode</param>
		/// <param name="isRoofMountImu04Available">Function for verifying if the preloaded emulation mode supports RoofMountImu04</param>
		/// <param name="defaultAboveBelowValueWhenEnabled">Default value when the feature is turned on</param>
		public ImuRoofMount(KalmanFilter kalmanFilter, bool isInUse, float xOffset, float yOffset, float zOffset, bool? isAdasLowDynamicsMode, Func<bool> isRoofMountImu04Available, double defaultAboveBelowValueWhenEnabled = 1.0d)
		{
			DefaultAboveBelowValueWhenEnabled = defaultAboveBelowValueWhenEnabled;
			Initialize(kalmanFilter, isInUse, xOffset, yOffset, zOffset, isAdasLowDynamicsMode != null, isAdasLowDynamicsMode ?? false, isRoofMountImu04Available);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ImuRoofMount" /> class.
		/// </summary>
		/// <param name="kalmanFilter">The Kalman filter.</param>
		/// <param name="isInUse">if set to <c>true</c> [is in use].</param>
		/// <param name="xOffset">The x offset.</param>
		/// <param name="yOffset">The y offset.</param>
		/// <param name="zOffset">The z offset.</param>
		/// <param name="isAdasLowDynamicsMode">Is Adas Low Dynamics Mode</param>
		/// <param name="isRoofMountImu04Available">Function for verifying if the preloaded emulation mode supports RoofMountImu04</param>
		/// <param name="isAdasLowDynamicsModeSupported">if set to <c>true</c> [is Adas Low Dynamics Mode supported].</param>
		/// <param name="defaultAboveBelowValueWhenEnabled">Default value when the feature is turned on</param>
		public ImuRoofMount(KalmanFilter kalmanFilter, bool isInUse, double xOffset, double yOffset, double zOffset, bool isAdasLowDynamicsMode, Func<bool> isRoofMountImu04Available, bool isAdasLowDynamicsModeSupported, double defaultAboveBelowValueWhenEnabled = 1.0d)
		{
			DefaultAboveBelowValueWhenEnabled = defaultAboveBelowValueWhenEnabled;
			Initialize(kalmanFilter, isInUse, xOffset, yOffset, zOffset, isAdasLowDynamicsModeSupported, isAdasLowDynamicsMode, isRoofMountImu04Available);
		}

		/// <summary>
		/// Sets up the roof mount options and follows the IMU usage of the Kalman filter.
		/// </summary>
		private void Initialize(KalmanFilter kalmanFilter, bool isInUse, double xOffset, double yOffset, double zOffset, bool isAdasLowDynamicsModeSupported, bool isAdasLowDynamicsMode, Func<bool> isRoofMountImu04Available)
		{
			KalmanFilter = kalmanFilter;
			this.isInUse = isInUse;
			leverArmOffset = new ImuLeverArmOffsets(xOffset, yOffset, zOffset, true, true, true);
			supportsAdasLowDynamicsMode = isAdasLowDynamicsModeSupported;
			IsRoofMountImu04Available = isRoofMountImu04Available;
			if (supportsAdasLowDynamicsMode)
			{
				this.isAdasLowDynamicsMode = isAdasLowDynamicsMode;
			}

			// Roof mount follows the filter's IMU usage. Turning the IMU on resets the roof mount
			// offsets.
			kalmanFilter.PropertyChanged += (s, e) =>
			{
				if (string.Equals(e.PropertyName, "IsImuInUse"))
				{
					RaisePropertyChanged("IsEnabled");
					RaisePropertyChanged("IsInUse");
					if (kalmanFilter.IsImuInUse)
					{
						ResetLeverArmOffsets();
					}
				}
			};
		}

		#region Properties

		/// <summary>
		/// Gets or sets a value indicating whether this instance is Adas Low Dynamics Mode.
		/// </summary>
		/// <value>
		///   <c>true</c> if this instance is Adas Low Dynamics Mode; otherwise, <c>false</c>.
		/// </value>
		public bool IsAdasLowDynamicsMode
		{
			get
			{
				if (!supportsAdasLowDynamicsMode)
				{
					return false;
				}

				return isAdasLowDynamicsMode;
			}
			set
			{
				// When ADAS low dynamics mode is unsupported, the value is ignored, but the change
				// event is still raised so bindings re-read the value, which is false.
				if (supportsAdasLowDynamicsMode)
				{
					isAdasLowDynamicsMode = value;
				}

				RaisePropertyChanged("IsAdasLowDynamicsMode");
			}
		}

		/// <summary>
		/// Gets a value indicating whether this instance is enabled.
		/// </summary>
		/// <value>
		///   <c>true</c> if this instance is enabled; otherwise, <c>false</c>.
		/// </value>
		public bool IsEnabled
		{
			get
			{
				return KalmanFilter != null && KalmanFilter.IsImuInUse;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether this instance is in use.
		/// </summary>
		/// <value>
		///   <c>true</c> if this instance is in use; otherwise, <c>false</c>.
		/// </value>
		public bool IsInUse
		{
			get
			{
				return IsEnabled && isInUse;
			}
			set
			{
				// The offsets are reset only on a real change, so re-setting the same value keeps
				// any edited offsets.
				if (value != isInUse)
				{
					isInUse = value;
					RaisePropertyChanged("IsInUse");
					ResetLeverArmOffsets();
				}

				// Turning roof mount off always clears ADAS mode, even when the value has not
				// changed. No change event is raised for that.
				if (!value)
				{
					isAdasLowDynamicsMode = false;
				}
			}
		}

		/// <summary>
		/// Gets or sets the lever arm offset.
		/// </summary>
		/// <value>
		/// The lever arm offset.
		/// </value>
		public ImuLeverArmOffsets LeverArmOffset
		{
			get
			{
				return leverArmOffset;
			}
			set
			{
				leverArmOffset = value;
				RaisePropertyChanged("LeverArmOffset");
			}
		}

		/// <summary>
		/// Gets a value indicating whether the Kalman filter module supports the Adas Low Dynamics mode.
		/// </summary>
		/// <value>
		///   <c>true</c> if the Kalman filter module supports the Adas Low Dynamics mode; otherwise, <c>false</c>.
		/// </value>
		public bool SupportsAdasLowDynamicsMode
		{
			get
			{
				return supportsAdasLowDynamicsMode;
			}
			private set
			{
				supportsAdasLowDynamicsMode = value;
				RaisePropertyChanged("SupportsAdasLowDynamicsMode");
			}
		}

		private KalmanFilter KalmanFilter { get; set; }
		#endregion

		#region Methods
		/// <summary>
		/// Resets the lever arm offsets.
		/// </summary>
		private void ResetLeverArmOffsets()
		{
			LeverArmOffset.AheadBehind = LeverArmBehindAhead.Ahead;
			LeverArmOffset.AheadBehindValue = 0.0;
			LeverArmOffset.RightLeft = LeverArmRightLeft.Right;
			LeverArmOffset.RightLeftValue = 0.0;
			LeverArmOffset.AboveBelow = LeverArmAboveBelow.Below;
			// The reset uses IsInUse, which also requires the filter's IMU to be in use. For
			// example, enabling roof mount gives Below 1.0 with the default setting, and disabling
			// it gives 0.0.
			LeverArmOffset.AboveBelowValue =
				IsInUse ? DefaultAboveBelowValueWhenEnabled : 0.0;
		}

		/// <summary>
		/// Function for verifying if the preloaded emulation mode supports RoofMountImu04
		/// </summary>
		/// <value>
		/// Function for verifying if the preloaded emulation mode supports RoofMountImu04
		/// </value>
		private Func<bool> IsRoofMountImu04Available { get; set; }
		#endregion
	}

	/// <summary>
	/// Struct for holding the data used for aligning Kalman Filter
	/// </summary>
	public readonly struct KalmanFilterAlignSettings
	{
		/// <summary>
		/// Determines if the roof mount is enabled.
		/// </summary>
		public readonly bool RoofMountEnabled;
		/// <summary>
		/// Determines if the robot blend is enabled.
		/// </summary>
		public readonly bool RobotBlendEnabled;
		/// <summary>
		/// Determines if the adas mode is enabled.
		/// </summary>
		public readonly bool AdasModeEnabled;
		/// <summary>
		/// Contains the offset from the roof mount IMU to vbox imu.
		/// </summary>
		public readonly ImuLeverArmOffsets RoofMountLeverArmOffset;
		/// <summary>
		/// Contains the offset from the external IMU to the vbox lever arm offset.
		/// </summary>
		public readonly ImuLeverArmOffsets ImuLeverArmOffset;

		/// <summary>
		/// Initializes a new instance of the <see cref="KalmanFilterAlignSettings"/> class.
		/// </summary>
		/// <param name="roofMount">if set to <c>true</c> [roof mount enabled].</param>
		/// <param name="robotBlend">if set to <c>true</c> [robot blend enabled].</param>
		/// <param name="adasMode">if set to <c>true</c> [adas mode is enabled].</param>
		/// <param name="imuLeverArmOffset">The IMU lever arm offset.</param>
		/// <param name="roofMountLeverArmOffset">The lever arm offset for the roof mount.</param>
		public KalmanFilterAlignSettings(bool roofMount, bool robotBlend, bool adasMode,
			ImuLeverArmOffsets imuLeverArmOffset, ImuLeverArmOffsets roofMountLeverArmOffset)
		{
			RoofMountEnabled = roofMount;
			RobotBlendEnabled = robotBlend;
			AdasModeEnabled = adasMode;
			// Both offsets are copied through the copy constructor, so later edits to the caller's
			// objects do not change these settings. A null argument is passed straight to that
			// constructor.
			ImuLeverArmOffset = new ImuLeverArmOffsets(imuLeverArmOffset);
			RoofMountLeverArmOffset = new ImuLeverArmOffsets(roofMountLeverArmOffset);
		}
	}
}
