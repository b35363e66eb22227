/*
 * Holds one CAN port's settings as two bit-timing register bytes plus a termination flag, and
 * turns them into baud rate values and text for data binding. The baud rate and bit timing getters
 * both recompute from Btr0, Btr1, chip and clock on each read, so the register bytes are the only
 * stored timing state. Setting a baud rate writes new register bytes through BitTimingSetting and
 * raises change notifications. A copy of the bytes taken at construction, and refreshed by
 * ClearBaudRateChanged, lets callers detect timing changes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using Melmevo.Utilities;
using Melmevo.Core;
using Melmevo.VBox.Setup.Properties;

namespace Melmevo.VBox.Setup
{
	public class CanPortBase : BasePropertyChanged, ICanPortSettings
	{
		#region Baud Rate

		private DefaultBaudRate baudRate;
		private bool isTerminationEnabled;
	

		public virtual ReadOnlyCollection<DefaultBaudRate> AvailableBaudRates => new ReadOnlyCollection<DefaultBaudRate>(
			new List<DefaultBaudRate>
			{
				DefaultBaudRate.OneMeg,
				DefaultBaudRate.FiveHundredK,
				DefaultBaudRate.TwoHundredAndFiftyK,
				DefaultBaudRate.OneHundredAndTwentyFiveK,
			});

		public virtual DefaultBaudRate BaudRate
		{
			get => VBoxCan.GetBaudRate(BitTimingSetting, CanChip, false);
			set
			{
				// The custom setting is passed by reference, so ApplyBaudRate can read or replace
				// the per-chip custom timing kept for this port.
				BitTimingSetting = VBoxCan.ApplyBaudRate(value, CanChip, ref customBitTimingSetting);
				SetCanBaudRateViewModel.ResetTolerance();
				RaisePropertyChanged("BaudRate");
				RaisePropertyChanged("Summary");
			}
		}

		public string BaudRateAsString
		{
			// A default enum value falls back to text built from the raw bit timing.
			get => BaudRate != default(DefaultBaudRate) ? BaudRate.LocalisedString(false) : CustomBaudRateAsString;
		}

		private string CustomBaudRateAsString
		{
			get
			{
				if (CanChip == CanChipType.Unknown)
					return string.Empty;

				// For example, 1000 kHz takes the Mbit/s branch, while anything below 1000 uses
				// the kbit/s text.
				if (BitTimingSetting.BaudRateKHz < 1000)
					return BitTimingSetting.BaudRateKHzAsString + " kbit/s";

				return $"{BitTimingSetting.BaudRateKHz / 1000} Mbit/s";
			}
		}

		#endregion

		public BitTimingSetting BitTimingSetting
		{
			get
			{
				// Ports built with the chip-less constructor have an Unknown chip and so no bit
				// timing.
				if (CanChip == CanChipType.Unknown)
					return null;

				// Each read also overwrites SampleCount through the out argument.
				return CanBaudRateCalculator.GetBaudRateKhz(CanChip, ClockRateMHz, Btr0, Btr1, out SampleCount);
			}
			set
			{
				// Only the first two Btr entries are used.
				Btr0 = value.Btr[0];
				Btr1 = value.Btr[1];
				RaisePropertyChanged("BitTimingSetting");
				RaisePropertyChanged("BaudRate");
				RaisePropertyChanged("BaudRateKHzAsString");
			}
		}

		public bool IsTerminationEnabled
		{
			get => isTerminationEnabled;
			set
			{
				if (value != isTerminationEnabled)
				{
					isTerminationEnabled = value;
					RaisePropertyChanged("IsTerminationEnabled");
					RaisePropertyChanged("Summary");
				}
			}
		}

		protected internal string IsTerminatedString => IsTerminationEnabled ? BaseModulesResources.Terminated : BaseModulesResources.Unterminated;

		public readonly CanChipType CanChip;
		public readonly double ClockRateMHz;
		public CanPortType PortType { get; private set; }
		public virtual string Summary => "";

		public byte Btr0 { get; protected set; }
		public byte Btr1 { get; protected set; }

		/* Old baud rate */
		private byte OldBtr0;
		private byte OldBtr1;
		/// <summary>
		/// True once Btr0 or Btr1 differs from the last copy.
		/// </summary>
		public bool BaudRateChanged => OldBtr0 != this.Btr0 || OldBtr1 != Btr1;

		protected NumberOfSamples SampleCount;
		private BitTimingSetting customBitTimingSetting;

		internal CanPortBase(CanPortType portType, CanChipType canChip, double clockRateMhz, NumberOfSamples numberOfSamples, 
			byte btr0, byte btr1, bool isTerminated)
		{
			CanChip = canChip;
			ClockRateMHz = clockRateMhz;
			SampleCount = numberOfSamples;
			Btr0 = btr0;
			Btr1 = btr1;

			OldBtr0 = btr0;
			OldBtr1 = btr1;

			// Goes through the property setter, which copies the calculated Btr bytes back into
			// Btr0 and Btr1 and raises notifications.
			BitTimingSetting = CanBaudRateCalculator.GetBaudRateKhz(canChip, clockRateMhz, btr0, btr1);
			PortType = portType;
			isTerminationEnabled = isTerminated;

			// Each supported chip gets a starting custom timing, and any other chip throws.
			switch (canChip)
			{
				case CanChipType.Intel:
					customBitTimingSetting = new BitTimingSetting(0, 0x76, 500);
					break;
				case CanChipType.Str73:
					customBitTimingSetting = new BitTimingSetting(0x67, 0x05, 500);
					break;
				case CanChipType.Mpc5200MsCan:
					customBitTimingSetting = new BitTimingSetting(0x15, 0x03, 500);
					break;
				default:
					throw new ArgumentException($"Unexpected CanChipType : {canChip}", "canChip");
			}
		}

		/// <summary>
		/// Leaves Btr0, Btr1 and their copies at zero, so BaudRateChanged starts false.
		/// </summary>
		internal CanPortBase(CanPortType portType, bool isTerminated)
		{
			CanChip = CanChipType.Unknown;
			PortType = portType;
			isTerminationEnabled = isTerminated;
		}

	  public virtual void UpdateFromRsfSettings()
	  {
	    MessageBox.Show("TO DO - CanPort.cs UpdateFromRsfSettings");
	  }

    public void SubscribeToPropertyChangedEvent(PropertyChangedEventHandler eventHandler)
		{
			PropertyChanged += eventHandler;
		}

	  /// <summary>
	  /// After this call, BaudRateChanged stays false until Btr0 or Btr1 changes again.
	  /// </summary>
	  public void ClearBaudRateChanged()
	  {
	    OldBtr0 = Btr0;
	    OldBtr1 = Btr1;
	  }
	} //end of class
} //end of namespace
