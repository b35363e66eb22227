using Melmevo.Utilities;
using Melmevo.VBox.Setup.Properties;
using Melmevo.VBox.Setup.Shared_Structures;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Threading;

namespace Melmevo.VBox.Setup
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Windows.Threading;
    using Melmevo.VBox.Setup.Properties;
    using Melmevo.VBox.Setup.Shared_Structures;

    /// <summary>
    /// Class <c>FimChannelDefinition</c> defines the FimChannel
    /// </summary>
    /// <seealso cref="Melmevo.VBox.Setup.ExternalModuleChannelDefinition" />
    public class FimChannelDefinition : ExternalModuleChannelDefinition
    {
        /// <summary>
        /// The pulses per cc
        /// </summary>
        private double pulsesPerCc;

        /// <summary>
        /// The pulses per revolution
        /// </summary>
        private ushort pulsesPerRevolution;

        /// <summary>
        /// The reset on brake trigger
        /// </summary>
        private bool resetOnBrakeTrigger;

        /// <summary>
        /// The smoothing
        /// </summary>
        private ushort smoothing;

        /// <summary>
        /// The speed source
        /// </summary>
        private FimFuelSpeedSource speedSource;

        /// <summary>
        /// The type
        /// </summary>
        private FimDataType type;

        /// <summary>
        /// The tyre diameter
        /// </summary>
        private double? tyreDiameter;

        /// <summary>
        /// The tyre height
        /// </summary>
        private int? tyreHeight;

        /// <summary>
        /// The tyre width
        /// </summary>
        private int? tyreWidth;

        /// <summary>
        /// The wheel diameter
        /// </summary>
        private ushort wheelDiameter;

        /// <summary>
        /// Initializes a new instance of the <see cref="FimChannelDefinition"/> class.
        /// </summary>
        /// <param name="channel">The channel.</param>
        /// <param name="settings">The settings.</param>
        /// <param name="requestResponseId">The request response id.</param>
        /// <param name="availableTypes">The available types.</param>
        /// <param name="isExtended">if set to <c>true</c> [is extended].</param>
        /// <param name="uiDispatcher">The ui dispatcher from current thread</param>
        public FimChannelDefinition(ChannelDefinition channel, Model.FimSettingsDefinition settings, CanSlotConfigurationDefinition requestResponseId, List<FimDataType> availableTypes, bool isExtended, Dispatcher uiDispatcher) : base(channel.Name.Data, channel.Units.Data, channel.ScaleOffset.Scale, channel.ScaleOffset.Offset, requestResponseId.ResponseIdentifier, requestResponseId.RequestIdentifier, isExtended, uiDispatcher)
        {
            this.AvailableTypes = new ReadOnlyCollection<FimDataType>(availableTypes);
            var tempList = new List<int>();
            // Tyre widths from 145 to 335 in steps of 10, giving 20 choices.
            for (var i = 145; i <= 335; i = i + 10)
            {
                tempList.Add(i);
            }

            this.AvailableTyreWidth = new ReadOnlyCollection<int>(tempList);
            tempList = new List<int>();
            // Tyre aspect ratios from 30 to 85 in steps of 5, giving 12 choices.
            for (var i = 30; i <= 85; i = i + 5)
            {
                tempList.Add(i);
            }

            this.AvailableTyreHeight = new ReadOnlyCollection<int>(tempList);
            // Rim diameters in inches; SetWheelDiameter converts them with 25.4 mm per inch.
            this.AvailableTyreDiameter = new ReadOnlyCollection<double>(new List<double> { 12.0, 13.0, 14.0, 15.0, 16.0, 16.5, 17.0, 18.0, 19.0, 19.5, 20.0, 21.0, 22.0, 23.0 });
            // A stored FuelUsed code is read back as Fuel when this channel offers Fuel, matching
            // the save path, which writes Fuel as code 6.
            if (availableTypes.Contains(FimDataType.Fuel) && settings.DataType == (byte)FimDataType.FuelUsed)
            {
                this.type = FimDataType.Fuel;
            }
            else
            {
                // Unknown stored codes fall back to Frequency, so a corrupt or blank type byte
                // still gives a usable channel.
                this.type = Enum.IsDefined(typeof(FimDataType), (int)settings.DataType) ? (FimDataType)settings.DataType : FimDataType.Frequency;
            }

            // Passing false keeps the units loaded from the stored channel instead of overwriting
            // them with the type's default units.
            this.FimDataTypeChanged(false);
            this.pulsesPerRevolution = settings.PulsesPerRevolution;
            // Units must already be set here, because the conversion factor depends on them.
            var conversionFactor  = GetPulsesPerCCScale(this.Units);
            // This inverts the save formula Scale = 1 / ((1000 / factor) * pulsesPerCc); with
            // litres (factor 1) and a scale of 0.001, pulsesPerCc = 1 / 0.001 / 1000 = 1. A zero
            // stored scale gives infinity.
            this.pulsesPerCc = 1 / channel.ScaleOffset.Scale / (1000 / conversionFactor);
            this.wheelDiameter = settings.WheelDiameter;
            // Bit 0x10 of ExtraInfo[4] is the reset-on-brake-trigger flag; the save handler sets
            // and clears the same bit.
            this.resetOnBrakeTrigger = (channel.ExtraInformationAndStatus.ExtraInfo[4] & 0x10) == 0x10;
            // The top 4 bits of ExtraInfo[2] hold the speed source; values that are not defined
            // fall back to 0.
            this.SpeedSource = (FimFuelSpeedSource?)(Enum.IsDefined(typeof(FimFuelSpeedSource), channel.ExtraInformationAndStatus.ExtraInfo[2] >> 12) ? channel.ExtraInformationAndStatus.ExtraInfo[2] >> 12 : 0);
            // The low 12 bits of ExtraInfo[2] hold the smoothing, 0 to 4095.
            this.smoothing = (ushort)(channel.ExtraInformationAndStatus.ExtraInfo[2] & 0x0FFF);
        }

        #region Public Properties

        /// <summary>
        /// Gets the available types.
        /// </summary>
        /// <value>
        /// The available types.
        /// </value>
        public ReadOnlyCollection<FimDataType> AvailableTypes { get; private set; }

        /// <summary>
        /// Gets the available tyre diameter.
        /// </summary>
        /// <value>
        /// The available tyre diameter.
        /// </value>
        public ReadOnlyCollection<double> AvailableTyreDiameter { get; private set; }

        /// <summary>
        /// Gets the available tyre height.
        /// </summary>
        /// <value>
        /// The available tyre height.
        /// </value>
        public ReadOnlyCollection<int> AvailableTyreHeight { get; private set; }

        /// <summary>
        /// Gets the available tyre width.
        /// </summary>
        /// <value>
        /// The available tyre width.
        /// </value>
        public ReadOnlyCollection<int> AvailableTyreWidth { get; private set; }

        /// <summary>
        /// Gets a value indicating whether this instance is scale visible.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is scale visible; otherwise, <c>false</c>.
        /// </value>
        public override bool IsScaleVisible
        {
            get
            {
                // Frequency and RPM hide both scale and offset; every other type shows them.
                return this.type != FimDataType.Frequency && this.type != FimDataType.RPM;
            }

            set
            {
                base.IsScaleVisible = value;
                return;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is scale readonly.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is scale readonly; otherwise, <c>false</c>.
        /// </value>
        public override bool IsScaleReadonly
        {
            get
            {
                // For these types the scale is derived from units, pulses or tyre data rather than
                // typed in, so it is shown read only.
                return this.type == FimDataType.Speed ||
                        this.type == FimDataType.VehicleSeparation ||
                        this.type == FimDataType.VehicleSeparationMph ||
                        this.type == FimDataType.Fuel ||
                        this.type == FimDataType.FuelUsed;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is offset visible.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is offset visible; otherwise, <c>false</c>.
        /// </value>
        public override bool IsOffsetVisible
        {
            get
            {
                return this.type != FimDataType.Frequency && this.type != FimDataType.RPM;
            }

            set
            {
                base.IsScaleVisible = value;
                return;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is offset readonly.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is offset readonly; otherwise, <c>false</c>.
        /// </value>
        public override bool IsOffsetReadonly
        {
            get
            {
                return this.IsScaleReadonly;
            }
        }

        /// <summary>
        /// Gets or sets the pulses per cc.
        /// </summary>
        /// <value>
        /// The pulses per cc.
        /// </value>
        public double PulsesPerCc
        {
            get
            {
                return this.pulsesPerCc;
            }

            set
            {
                this.pulsesPerCc = value;
                // For FuelUsed the scale is computed only when the channel is written back in the
                // view model, so it is left alone here.
                if (this.type != FimDataType.FuelUsed)
                {
                    // With litres the factor is 1000, so 2 pulses per cc gives Scale = 1 / (1000 *
                    // 2) = 0.0005.
                    var conversionFactor = 1000 / GetPulsesPerCCScale(this.Units);
                    this.Scale = (float)(1 / (conversionFactor * value));
                }

                this.RaisePropertyChanged("PulsesPerCc");
            }
        }

        /// <summary>
        /// Gets or sets the pulses per revolution.
        /// </summary>
        /// <value>
        /// The pulses per revolution.
        /// </value>
        public ushort PulsesPerRevolution
        {
            get
            {
                return this.pulsesPerRevolution;
            }

            set
            {
                this.pulsesPerRevolution = value;
                this.RaisePropertyChanged("PulsesPerRevolution");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [reset on brake trigger].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [reset on brake trigger]; otherwise, <c>false</c>.
        /// </value>
        public bool ResetOnBrakeTrigger
        {
            get
            {
                return this.resetOnBrakeTrigger;
            }

            set
            {
                this.resetOnBrakeTrigger = value;
                this.RaisePropertyChanged("ResetOnBrakeTrigger");
            }
        }

        /// <summary>
        /// Gets or sets the smoothing.
        /// </summary>
        /// <value>
        /// The smoothing.
        /// </value>
        public ushort? Smoothing
        {
            get
            {
                // Smoothing applies only to FuelUsed; for other types the getter returns null so
                // the view can hide it.
                return this.Type == FimDataType.FuelUsed ? this.smoothing : default(ushort?);
            }

            set
            {
                // A null value (shown while the type is not FuelUsed) keeps the stored smoothing.
                this.smoothing = value ?? this.smoothing;
                this.RaisePropertyChanged("Smoothing");
            }
        }

        /// <summary>
        /// Gets or sets the speed source.
        /// </summary>
        /// <value>
        /// The speed source.
        /// </value>
        public FimFuelSpeedSource? SpeedSource
        {
            get
            {
                // Like Smoothing, the speed source is exposed only for FuelUsed.
                return this.Type == FimDataType.FuelUsed ? this.speedSource : default(FimFuelSpeedSource?);
            }

            set
            {
                this.speedSource = value.Value;
                this.RaisePropertyChanged("SpeedSource");
            }
        }

        /// <summary>
        /// Gets or sets the type.
        /// </summary>
        /// <value>
        /// The type.
        /// </value>
        public FimDataType Type
        {
            get
            {
                return this.type;
            }

            set
            {
                this.type = value;
                this.RaisePropertyChanged("Type");
                // SpeedSource and Smoothing depend on Type, so they are notified as well as Type
                // itself.
                this.RaisePropertyChanged("SpeedSource");
                this.RaisePropertyChanged("Smoothing");
                this.RaisePropertyChanged("IsScaleReadonly");
                this.RaisePropertyChanged("IsOffsetReadonly");
                // This runs last and may reset Units, Scale and Offset to the new type's defaults.
                this.FimDataTypeChanged();
            }
        }

        /// <summary>
        /// Gets or sets the tyre diameter.
        /// </summary>
        /// <value>
        /// The tyre diameter.
        /// </value>
        public double? TyreDiameter
        {
            get
            {
                return this.tyreDiameter;
            }

            set
            {
                this.tyreDiameter = value;
                // The tyre setters raise no notification of their own; WheelDiameter notifies only
                // after all three tyre values are set.
                this.SetWheelDiameter();
            }
        }

        /// <summary>
        /// Gets or sets the height of the tyre.
        /// </summary>
        /// <value>
        /// The height of the tyre.
        /// </value>
        public int? TyreHeight
        {
            get
            {
                return this.tyreHeight;
            }

            set
            {
                this.tyreHeight = value;
                this.SetWheelDiameter();
            }
        }

        /// <summary>
        /// Gets or sets the width of the tyre.
        /// </summary>
        /// <value>
        /// The width of the tyre.
        /// </value>
        public int? TyreWidth
        {
            get
            {
                return this.tyreWidth;
            }

            set
            {
                this.tyreWidth = value;
                this.SetWheelDiameter();
            }
        }

        /// <summary>
        /// Gets or sets the wheel diameter.
        /// </summary>
        /// <value>
        /// The wheel diameter.
        /// </value>
        public ushort WheelDiameter
        {
            get
            {
                return this.wheelDiameter;
            }

            set
            {
                this.wheelDiameter = value;
                this.RaisePropertyChanged("WheelDiameter");
            }
        }

        #endregion

        /// <summary>
        /// Gets the pulses per Cc scale.
        /// </summary>
        /// <param name="units">The units.</param>
        /// <returns>Conversion factor</returns>
        private static double GetPulsesPerCCScale(string units)
        {
            // The factor is the volume or rate unit per litre; units that do not match stay at
            // 1.0, that is litres.
            var conversionFactor = 1.0;
            if (string.Equals(units, BaseModulesResources.LitresPerHour))
            {
                conversionFactor = 3600.0;
            }

            if (string.Equals(units, BaseModulesResources.FuelUnitsGallonUK))
            {
                conversionFactor = 0.2199687986;
            }

            if (string.Equals(units, BaseModulesResources.GallonPerHourUK))
            {
                // Per-hour units multiply the per-litre factor by the 3600 seconds in an hour.
                conversionFactor = 0.2199687986 * 3600;
            }

            if (string.Equals(units, BaseModulesResources.FuelUnitsGallonUS))
            {
                conversionFactor = 0.2641720524;
            }

            if (string.Equals(units, BaseModulesResources.GallonPerHourUS))
            {
                conversionFactor = 0.2641720524 * 3600;
            }

            return conversionFactor;
        }

        /// <summary>
        /// Handles the fim data type changed.
        /// </summary>
        private void FimDataTypeChanged(bool updateUnits = true)
        {
            switch (this.type)
            {
                case FimDataType.Frequency:
                    // Passing null clears the unit choices for types with a fixed unit.
                    this.SetAvailableUnits(null);
                    if (updateUnits)
                    {
                        this.Units = BaseModulesResources.Hertz;
                    }

                    break;
                case FimDataType.VehicleSeparation:
                    this.SetAvailableUnits(null);
                    if (updateUnits)
                    {
                        this.Units = BaseModulesResources.VehicleSeparationSpeedUnits_KilometresPerHour;
                    }

                    break;
                case FimDataType.VehicleSeparationMph:
                    this.SetAvailableUnits(null);
                    if (updateUnits)
                    {
                        this.Units = BaseModulesResources.VehicleSeparationSpeedUnits_MilesPerHour;
                    }

                    break;
                case FimDataType.Speed:
                case FimDataType.RPM:
                    this.SetAvailableUnits(null);
                    if (updateUnits)
                    {
                        // Speed and RPM store no unit text.
                        this.Units = string.Empty;
                    }

                    break;
                case FimDataType.Fuel:

                    this.SetAvailableUnits(new List<string>
                    {
                        BaseModulesResources.FuelUnitsLitres,
                        BaseModulesResources.FuelUnitsGallonUK,
                        BaseModulesResources.FuelUnitsGallonUS
                    });

                    if (updateUnits)
                    {
                        this.Units = BaseModulesResources.FuelUnitsLitres;
                    }

                    break;
                case FimDataType.FuelUsed:
                    this.SetAvailableUnits(new List<string>
                    {
                        BaseModulesResources.LitresPerHour,
                        BaseModulesResources.GallonPerHourUK,
                        BaseModulesResources.GallonPerHourUS
                    });
                    if (updateUnits)
                    {
                        this.Units = BaseModulesResources.LitresPerHour;
                    }

                    break;

            }

            // These types have a derived scale, so any user-entered scale and offset are reset to
            // 1 and 0.
            if (this.type == FimDataType.Speed ||
                this.type == FimDataType.VehicleSeparation ||
                this.type == FimDataType.VehicleSeparationMph ||
                this.type == FimDataType.Fuel)
            {
                this.Scale = 1;
                this.Offset = 0;
            }
        }

        /// <summary>
        /// Sets the wheel diameter.
        /// </summary>
        private void SetWheelDiameter()
        {
            if (this.tyreDiameter.HasValue && this.tyreHeight.HasValue && this.tyreWidth.HasValue)
            {
                // The diameter is the rim in millimetres plus two sidewalls. For example, 225/45
                // R17 gives (17 * 25.4 / 2 + 45 * 2.25) * 2 = 634.3, which is truncated to 634 by
                // the ushort cast.
                this.WheelDiameter = (ushort)(((this.tyreDiameter.Value * 25.4 / 2) + (this.tyreHeight.Value * (this.tyreWidth.Value / 100.0))) * 2);
            }
        }
    }
}
