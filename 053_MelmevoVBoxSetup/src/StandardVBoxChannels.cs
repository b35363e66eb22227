/*
 * Holds a unit's standard channels, each with logging and serial flags, along with a live count of
 * logged channels and commands that select or deselect all channels at once. The constructors make
 * sure the bits in 0x100000FF are set in the log word, uploading the word to the unit when they
 * were not, and then build a fixed list of built-in channels plus any extra channels. Each
 * channel's change events recount the logged channels, run the caller's usage callbacks and
 * refresh command state. Select-all and deselect-all run on a background task and marshal each
 * channel change back to the UI thread.
 */
using GalaSoft.MvvmLight.CommandWpf;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;

using Melmevo.Utilities;
using Melmevo.VBox.Setup.Properties;
using Melmevo.Comms.Serial;
using Melmevo.Core;
using Melmevo.Core.Win;

using System.Threading.Tasks;
using System.Windows.Threading;

namespace Melmevo.VBox.Setup
{
	public class StandardVBoxChannels : BasePropertyChanged, ICanLogAndSendOverSerial
	{
		private ObservableCollection<StandardChannel> channels;
		private int channelsBeingLogged;
		/// <summary>
		/// Backs MaximumLogCount; nothing in this class sets it except that property.
		/// </summary>
		private int maxmimumLogCount;
		private ICommand selectDeSelectLogAll;
		private ICommand selectDeSelectSendOverSerialAll;
		private short unitType;
		/// <summary>
		/// Optional module whose IsBusy flag is raised during bulk select or deselect; it stays
		/// null unless the second full constructor receives one.
		/// </summary>
		private SpeedSensorModule VBox;

		/// <summary>
		/// Only checks the argument; it adds no channels, so Channels starts as an empty
		/// collection.
		/// </summary>
		public StandardVBoxChannels(IVBoxApi vboxApi)
		{
			if (vboxApi == null) throw new ArgumentException();
		}

		/// <summary>
		/// Chains to the full constructor with an empty extra-channel array and no module.
		/// </summary>
		public StandardVBoxChannels(short unitType, ComPort port, Action calculateLogUsage, Action calculateSerialUsage,
			ref uint logChannels1,  int logChannels1Address, uint telemetryChannels1, KalmanFilter kalmanFilter): this(unitType, port, calculateLogUsage, calculateSerialUsage,
			ref logChannels1,  logChannels1Address, telemetryChannels1, kalmanFilter, new StandardChannel[0], null)
		{
		}

		public StandardVBoxChannels(short unitType, ComPort port, Action calculateLogUsage, Action calculateSerialUsage,
			ref uint logChannels1, int logChannels1Address, uint telemetryChannels1, KalmanFilter kalmanFilter, StandardChannel[] extraChannels, SpeedSensorModule vbox=null)
		{
			VBox = vbox;
			this.unitType = unitType;
			// Check default log settings are being logged on correct channels
			if ((logChannels1 & 0x100000FF) != 0x100000FF && logChannels1Address != 0)
			{
				logChannels1 |= 0x100000FF;

				List<byte> data1 = new List<byte>();

				// Sends the word least significant byte first; for example, 0x00000001 becomes
				// 0x100000FF and is sent as FF 00 00 10.
				for (int j = 0; j < 4; j++)
				{
					data1.Add((byte)(logChannels1 >> (8 * j)));
				}
				
				port.UploadToUnit_StandardProtocol (logChannels1Address, data1, false);		// Don't need to circular save here as it will overwrite the default memory settings which is bad in any circumstance
			}

			InititialiseStandardVBoxChannels(logChannels1, telemetryChannels1, extraChannels, calculateLogUsage, calculateSerialUsage);
		}

		/// <summary>
		/// Same check as the constructor above, but for a byte-swapped word, which is cast to uint
		/// for the mask and shifts; this overload never sets VBox.
		/// </summary>
		public StandardVBoxChannels(short unitType, ComPort port, Action calculateLogUsage, Action calculateSerialUsage,
			ref DataTypes.ByteSwapped.UInt32 logChannels1, int logChannels1Address, uint telemetryChannels1, KalmanFilter kalmanFilter, StandardChannel[] extraChannels)
		{
			this.unitType = unitType;
			// Check default log settings are being logged on correct channels
			if (((uint)logChannels1 & 0x100000FF) != 0x100000FF && logChannels1Address != 0)
			{
				logChannels1 = (DataTypes.ByteSwapped.UInt32)((uint)logChannels1 | 0x100000FF);

				List<byte> data1 = new List<byte>();

				for (int j = 0; j < 4; j++)
				{
					data1.Add((byte)((uint)logChannels1 >> (8 * j)));
				}

				port.UploadToUnit_StandardProtocol(logChannels1Address, data1, false);		// Don't need to circular save here as it will overwrite the default memory settings which is bad in any circumstance
			}

			InititialiseStandardVBoxChannels((uint)logChannels1, telemetryChannels1, extraChannels, calculateLogUsage, calculateSerialUsage);
		}

		public ObservableCollection<StandardChannel> Channels
		{
			get
			{
				// Created on first access, so Channels is never null, even before initialisation.
				return channels ?? (channels = new ObservableCollection<StandardChannel>());
			}
		}
		public int ChannelsBeingLogged
		{
			get
			{
				return channelsBeingLogged;
			}
			set
			{
				channelsBeingLogged = value;
				RaisePropertyChanged("ChannelsBeingLogged");
			}
		}
		public int MaximumLogCount
		{
			get
			{
				return maxmimumLogCount;
			}
			set
			{
				maxmimumLogCount = value;
				RaisePropertyChanged("MaximumLogCount");
			}
		}
		public ICommand SelectDeSelectLog
		{
			get
			{
				// The command is built on first read; a value assigned through the setter replaces
				// it.
				if (selectDeSelectLogAll == null)
					selectDeSelectLogAll = new Melmevo.Core.Win.MelmevoCommand(ExecuteSelectDeSelectLog, CanExecuteSelectDeSelectLog);

				return selectDeSelectLogAll;
			}
			set
			{
				selectDeSelectLogAll = value;
			}
		}
		public ICommand SelectDeSelectSendOverSerial
		{
			get
			{
				if (selectDeSelectSendOverSerialAll == null)
					selectDeSelectSendOverSerialAll = new Melmevo.Core.Win.MelmevoCommand(ExecuteSelectDeSelectSendOverSerial,
																			CanExecuteSelectDeSelectSendOverSerial);

				return selectDeSelectSendOverSerialAll;
			}
			set
			{
				selectDeSelectSendOverSerialAll = value;
			}
		}
		internal bool IsModified { get; set; }

		/// <summary>
		/// Forces the same default bits as the constructors and sends the new value to the unit;
		/// there is no zero-address check here.
		/// </summary>
		public static void CheckLogChannelsDefaultValues(ref uint logChannels1, int logChannels1Address, ComPort port)
		{
			if ((logChannels1 & 0x100000FF) != 0x100000FF)
			{
				logChannels1 = logChannels1 | 0x100000FF;

				List<byte> data1 = new List<byte>();

				for (int j = 0; j < 4; j++)
				{
					data1.Add((byte)(logChannels1 >> (8 * j)));
				}

				port.UploadToUnit_StandardProtocol (logChannels1Address, data1, false);		// Don't need to circular save here as it will overwrite the default memory settings which is bad in any circumstance
			}
		}

		#region UI Operations

		internal void Create()
		{
		}

		/// <summary>
		/// Adds thirteen built-in channels with the numbers shown; the first eight are given
		/// IsConfigurable.No for both flags, vertical velocity No then Yes, and the rest Yes for
		/// both.
		/// </summary>
		internal void InititialiseStandardVBoxChannels(uint logChannels1, uint telemetryChannels1, StandardChannel[] extraChannels, Action calculateLogUsage, Action calculateSerialUsage)
		{
			Channels.Add(new StandardChannel(BaseModulesResources.Satellites, 0, IsConfigurable.No,
															IsConfigurable.No, logChannels1, telemetryChannels1, true, true));
			Channels.Add(new StandardChannel(BaseModulesResources.UtcTime, 1, IsConfigurable.No,
															IsConfigurable.No, logChannels1, telemetryChannels1, true, true));
			Channels.Add(new StandardChannel(BaseModulesResources.Latitude, 2, IsConfigurable.No,
															IsConfigurable.No, logChannels1, telemetryChannels1, true, true));
			Channels.Add(new StandardChannel(BaseModulesResources.Longitude, 3, IsConfigurable.No,
															IsConfigurable.No, logChannels1, telemetryChannels1, true, true));
			Channels.Add(new StandardChannel(BaseModulesResources.Speed, 4, IsConfigurable.No,
															IsConfigurable.No, logChannels1, telemetryChannels1, true, true));
			Channels.Add(new StandardChannel(BaseModulesResources.Heading, 5, IsConfigurable.No,
															IsConfigurable.No, logChannels1, telemetryChannels1, true, true));
			Channels.Add(new StandardChannel(BaseModulesResources.Height, 6, IsConfigurable.No,
															IsConfigurable.No, logChannels1, telemetryChannels1, true, true));
			Channels.Add(new StandardChannel(BaseModulesResources.TriggerEventTime, 28, IsConfigurable.No,
															IsConfigurable.No, logChannels1, telemetryChannels1, true, true));
			Channels.Add(new StandardChannel(BaseModulesResources.VerticalVelocity, 7, IsConfigurable.No,
															IsConfigurable.Yes, logChannels1, telemetryChannels1, true, true));
			Channels.Add(new StandardChannel(BaseModulesResources.LongitudinalAcceleration, 8, IsConfigurable.Yes,
															IsConfigurable.Yes, logChannels1, telemetryChannels1, true, true));
			Channels.Add(new StandardChannel(BaseModulesResources.LateralAcceleration, 9, IsConfigurable.Yes,
															IsConfigurable.Yes, logChannels1, telemetryChannels1, true, true));
			Channels.Add(new StandardChannel(BaseModulesResources.GlonassSatellites, 16, IsConfigurable.Yes,
															IsConfigurable.Yes, logChannels1, telemetryChannels1, true, true));
			Channels.Add(new StandardChannel(BaseModulesResources.GpsSatellites, 17, IsConfigurable.Yes,
															IsConfigurable.Yes, logChannels1, telemetryChannels1, true, true));

			// A null array is allowed; extras go after the built-ins, so the loop below also
			// subscribes them.
			if(extraChannels != null)
			{
				foreach(StandardChannel extraChannel in extraChannels)
				{
					Channels.Add(extraChannel);
				}
			}

			foreach (StandardChannel c in Channels)
			{
                // Every channel, extras included, gets this handler. A logging change recounts the
                // logged channels before the log-usage callback runs; a serial change only runs
                // the serial-usage callback. Both then refresh command state.
                c.PropertyChanged += (s, e) =>
                {
                    if (e.PropertyName == "IsBeingLogged")
                    {
                        GetChannelsBeingLogged();
                        calculateLogUsage?.Invoke();
                        CommandHelper.RefreshCommands();
                    }
                    if (e.PropertyName == "IsBeingSentOverSerial")
                    {
                        calculateSerialUsage?.Invoke();
                        CommandHelper.RefreshCommands();
                    }
                };
			}

			// Sets the initial count once, because the handlers only react to later changes;
			// IsModified is then reset so that construction does not count as an edit.
			GetChannelsBeingLogged();
			IsModified = false;
		}

		#endregion

		#region ICommand operations

		private bool CanExecuteSelectDeSelectLog(object param)
		{
			return CanExecuteSelectDeSelectLogSendOverSerial(param, true);
		}

		/// <summary>
		/// A null param gives false and any bool gives true straight away. Strings map to select or
		/// deselect, where log and serial keys are interchangeable; any other string, including an
		/// empty one, throws. The result is true only if at least one enabled channel would change;
		/// for example, with every log-enabled channel already logged, "SelectLogAll" gives false
		/// and "DeSelectLogAll" gives true.
		/// </summary>
		private bool CanExecuteSelectDeSelectLogSendOverSerial(object param, bool log)
		{
			if (param == null)
				return false;
			if (param is bool)
				return true;

			bool returnValue = false;
			bool selectDeSelect = false;

			string key = param as string;

			if (!string.IsNullOrEmpty(key))
			{
				if (string.Equals(key, "SelectLogAll") || string.Equals(key, "SelectSendOverSerialAll"))
					selectDeSelect = true;
				else if (string.Equals(key, "DeSelectLogAll") || string.Equals(key, "DeSelectSendOverSerialAll"))
					selectDeSelect = false;
				else throw new ArgumentException("CanExecuteSelectDeSelectLogAll - Unrecognised param value - " + key);
			}
			else if (param is bool value)
				selectDeSelect = value;
			else throw new ArgumentException("CanExecuteSelectDeSelectLogAll - Unrecognised param type");


			foreach (StandardChannel channel in Channels)
			{
				if (log)
				{
					if (selectDeSelect)
					{
						if (channel.IsLoggingEnabled && !channel.IsBeingLogged)
							returnValue = true;
					}
					else
					{
						if (channel.IsLoggingEnabled && channel.IsBeingLogged)
							returnValue = true;
					}
				}
				else
				{
					if (selectDeSelect)
					{
						if (channel.IsSerialEnabled && !channel.IsBeingSentOverSerial)
							returnValue = true;
					}
					else
					{
						if (channel.IsSerialEnabled && channel.IsBeingSentOverSerial)
							returnValue = true;
					}
				}
			}
			return returnValue;
		}

		private bool CanExecuteSelectDeSelectSendOverSerial(object param)
		{
			return CanExecuteSelectDeSelectLogSendOverSerial(param, false);
		}

		private void ExecuteSelectDeSelectLog(object param)
		{
			ExecuteSelectDeSelectLogSendOverSerial(param, true);
		}

		/// <summary>
		/// Parses param the same way, except that a null param throws instead of returning false.
		/// The work is queued at ApplicationIdle and moved to a background task, which sleeps 5 ms
		/// per channel and applies each change on the UI thread. With thirteen channels, that is at
		/// least 65 ms of sleep.
		/// </summary>
		private void ExecuteSelectDeSelectLogSendOverSerial(object param, bool log)
		{
			bool selectDeSelect = false;

			string key = param as string;

			if (!string.IsNullOrEmpty(key))
			{
				switch (key)
				{
					case "SelectLogAll" :
					case "SelectSendOverSerialAll" :
						selectDeSelect = true;
						break;
					case "DeSelectLogAll" :
					case "DeSelectSendOverSerialAll" :
						selectDeSelect = false;
						break;
					default:
						throw new ArgumentException("StandardVBoxChannels:ExecuteSelectDeSelectLogAll - Unrecognised param value - " + (string)param);
				}	
			}
			else if (param is bool)
				selectDeSelect = (bool)param;
			else throw new ArgumentException("StandardVBoxChannels:ExecuteSelectDeSelectLogAll - Unrecognised param type");


			// IsBusy stays set until the final dispatcher call after the loop, so it covers every
			// queued channel change.
			if(VBox != null) VBox.IsBusy = true;

			//For large numbers of updates, this works as a technique to not overload the UI
			Application.Current.Dispatcher.BeginInvoke(new Action(() =>
			{
				Task.Factory.StartNew(() =>
				{
					foreach (StandardChannel channel in Channels)
					{
						System.Threading.Thread.Sleep(5);
						// Invoke blocks the task until the change is applied; each change fires
						// the channel's handler, which updates the count and usage before the next
						// channel is processed.
						Application.Current.Dispatcher.Invoke(new Action(() =>
						{
							if (log)
							{
								// Like the serial branch, this checks IsLoggingEnabled, so fixed
								// channels are left as they are.
								if (channel.IsLoggingEnabled && channel.IsBeingLogged != selectDeSelect)
									channel.IsBeingLogged = selectDeSelect;
							}
							else
							{
								if (channel.IsSerialEnabled && channel.IsBeingSentOverSerial != selectDeSelect)
									channel.IsBeingSentOverSerial = selectDeSelect;
							}
						}));
					}

					// After every channel is handled, clears the busy flag and asks WPF to
					// re-check CanExecute so the buttons reflect the new state.
					Application.Current.Dispatcher.Invoke(new Action(() =>
					{
						if (VBox != null) VBox.IsBusy = false;
						//Update the commands
						CommandManager.InvalidateRequerySuggested();
					}));
				});
            }), DispatcherPriority.ApplicationIdle);
		}

		private void ExecuteSelectDeSelectSendOverSerial(object param)
		{
			ExecuteSelectDeSelectLogSendOverSerial(param, false);
		}

		#endregion

		/// <summary>
		/// Counts every channel whose IsBeingLogged is true, fixed channels included; setting
		/// ChannelsBeingLogged raises its change notification even when the count is unchanged.
		/// </summary>
		private void GetChannelsBeingLogged()
		{
			int channelsCounter = 0;

			foreach (StandardChannel channel in Channels)
			{
				if (channel.IsBeingLogged)
				{
					channelsCounter++;
				}
			}
			ChannelsBeingLogged = channelsCounter;
		}
	}
}
