/*
 * Backs a dialog that shows details for one session picked from the host's sessions, with online
 * sessions excluded, and lets its channels' scale and offset be edited. Setting SelectedSession
 * drives everything: it rebuilds the channel list, takes the EEPROM definition from Vbb sessions,
 * clears the cached firmware list and raises change notifications so the bound read-only
 * properties recompute from the new session. Most text properties give richer detail for Vbb
 * sessions and fall back to empty or generic text otherwise. In internal testing mode, CEP figures
 * are filled in by a background task after each selection, and OK writes edited scale and offset
 * values back to the session before closing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Collections.ObjectModel;
using Melmevo.Core;
using Melmevo.Maths;
using Melmevo.SessionManager;
using Melmevo.WPF.Utilities;
using Melmevo.WPF.Controls;
using Melmevo.DataSource;
using Melmevo.Utilities;
using System.Windows.Automation;
using VBOXTestSuite.Properties;
using Melmevo.VBOXTestSuite.PluginBase;
using System.Threading.Tasks;
using static Melmevo.FileRoutines.MelmevoDataFile.VbbFile;
using Resources = VBOXTestSuite.Properties.Resources;

namespace VBOXTestSuite.Dialogs
{
	[DialogView(typeof(FileInfo))]
	public class FileInfoViewModel : INotifyPropertyChanged
	{
		#region Private members

		/// <summary>
		/// Host window view model; its HostId selects which sessions are offered and its
		/// InternalTestingMode gates the CEP calculation and property.
		/// </summary>
		private HostWindowViewModel host;
		/// <summary>
		/// Set only for Vbb sessions and null for any other kind, so the EEPROM-based properties
		/// return empty text or null for non-Vbb sessions.
		/// </summary>
		private EEPROMData eepromDefinition;

		/// <summary>
		/// Replaced with a new collection on every session change rather than cleared, which is why
		/// the setter raises AvailableChannels explicitly.
		/// </summary>
		private ObservableCollection<IChannelOrganiserItem> availableChannels;
		private List<SessionBase> availableSessions;
		private SessionBase selectedSession;
		/// <summary>
		/// Lazily built cache; the SelectedSession setter resets it to null so the next read
		/// rebuilds it for the new session.
		/// </summary>
		private List<CaptionAndData> vbox4firmwareVersions;

		/// <summary>
		/// Backing fields for the CEP texts, written from the background task started in the
		/// SelectedSession setter.
		/// </summary>
		private string cep95;
		private string cep100;
		private string cep50;

		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="FileInfoViewModel" /> class.
		/// </summary>
		/// <param name="selectedSession">The session to show initially.</param>
		/// <param name="host">The host window.</param>
		public FileInfoViewModel(SessionBase selectedSession, HostWindowViewModel host)
		{
			// The host must be assigned before SelectedSession, because the setter reads
			// host.InternalTestingMode.
			this.host = host;
			SelectedSession = selectedSession;
		}
		#endregion

		#region Public properties

		/// <summary>
		/// Gets the available channels for selected session in the file info dialog.
		/// </summary>
		public ObservableCollection<IChannelOrganiserItem> AvailableChannels
		{
			get
			{
				return availableChannels;
			}
		}

		/// <summary>
		/// Gets the available sessions to select from.
		/// </summary>
		public List<SessionBase> AvailableSessions
		{
			get
			{
				if (availableSessions == null)
				{
					// Built once on first read and kept for the dialog's lifetime; online sessions
					// are filtered out of the host's session list.
					availableSessions = SessionsMaster.Instance.GetSessions(host?.HostId).Where(c => !(c is OnlineSession)).ToList();
				}
				return availableSessions;
			}
		}

		/// <summary>
		/// Gets or sets the selected session in the file info from available sessions..
		/// One of the sessions is selected by user.
		/// </summary>
		public SessionBase SelectedSession
		{
			get
			{
				return selectedSession;
			}
			set
			{
				// Reassigning the same session does nothing, so no rebuild, no notifications and
				// no new CEP task.
				if (selectedSession != value)
				{
					selectedSession = value;
					// Drops the cached firmware rows so Vbox4firmwareVersions is rebuilt for the
					// new session when the notification below is read.
					vbox4firmwareVersions = null;

					// Time channels and channels with a null or empty key are left out; each
					// remaining session channel is converted with ToChannelInfo, and OK later
					// matches these items back to the session's channels.
					availableChannels = new ObservableCollection<IChannelOrganiserItem>(selectedSession.AvailableSessionLevelChannels.Where(d =>
						(d.StandardChannel != VBoxChannel.Time) && !string.IsNullOrEmpty(d.ChannelKey)).Select(c => c.ToChannelInfo()));

					PropertyChanged.Raise(this, "AvailableChannels");

					// Only Vbb sessions carry an EEPROM definition; clearing it otherwise keeps a
					// previous session's settings from showing.
					if (selectedSession is VbbSession session)
					{
						eepromDefinition = session.EepromDefinition;
					}
					else
					{
						eepromDefinition = null;
					}

					// Raised after the channel list and EEPROM definition are updated, so bindings
					// that re-read these properties already see the new session.
					PropertyChanged.Raise(this, "SelectedSession");
					PropertyChanged.Raise(this, "IsVbb");
					PropertyChanged.Raise(this, "UnitName");
					PropertyChanged.Raise(this, "SerialNumber");
					PropertyChanged.Raise(this, "Firmware");
					PropertyChanged.Raise(this, "DateString");
					PropertyChanged.Raise(this, "FileCreationDateTime");
					PropertyChanged.Raise(this, "LogRate");
					PropertyChanged.Raise(this, "DualAntennaStatus");
					PropertyChanged.Raise(this, "IMUStatus");
					PropertyChanged.Raise(this, "ADASStatus");
					PropertyChanged.Raise(this, "GNSSVersion");
					PropertyChanged.Raise(this, "GNSSType");
					PropertyChanged.Raise(this, "GNSSDynamicMode");
					PropertyChanged.Raise(this, "KFVersion");
					PropertyChanged.Raise(this, "GNSSSettings");
					PropertyChanged.Raise(this, "Vbox4firmwareVersions");

					// CEP values are only worked out in internal testing mode; otherwise the CEP
					// fields keep whatever they last held.
					if (host.InternalTestingMode)
					{
						// Runs off the calling thread, so the CEP setters and their notifications
						// fire from a worker thread. A null result becomes empty text, and a value
						// of 1.23456 shows as "1.235 m".
						Task.Run(() =>
						{
							CEP50 = selectedSession.CalculateCEP(50)?.ToString("0.000 m") ?? string.Empty;
							CEP95 = selectedSession.CalculateCEP(95)?.ToString("0.000 m") ?? string.Empty;
							CEP100 = selectedSession.CalculateCEP(100)?.ToString("0.000 m") ?? string.Empty;
						});
					}
				}
			}
		}

		/// <summary>
		/// Gets the current state of internal testing mode.
		/// </summary>
		public bool InternalTestingMode
		{
			get
			{
				return host.InternalTestingMode;
			}
		}

		/// <summary>
		/// Gets the file creation date time.
		/// </summary>
		public string FileCreationDateTime
		{
			get
			{
				if (selectedSession != null)
				{
					// Date and time come from two separate GetCreationDateTime calls, joined with
					// a single space.
					return selectedSession.GetCreationDateTime().ToShortDateString() + " " + selectedSession.GetCreationDateTime().ToShortTimeString();
				}
				return string.Empty;
			}
		}

		public string GNSSOffset
		{
			get
			{
				if (selectedSession is VbbSession session)
				{
					// Shows the Vbb session's UTC time offset with an " s" suffix; any other
					// session kind shows "0 s".
					return session.UtcTimeOffsetInSeconds.ToString() + " s";
				}

				return "0 s";
			}
		}

		/// <summary>
		/// Gets the log rate
		/// </summary>
		public string LogRate
		{
			get
			{
				if (selectedSession != null)
				{
					// Check if detail page to be updated with new informations regarding log mode and log rate.
					if (eepromDefinition != null)
					{
						// EEPROM logger settings hold one setting per CRLF-separated line; empty
						// lines are dropped by the split.
						var lineBreak = new string[] { "\r\n" };
						var valueSplit = eepromDefinition.LoggerSettings.Split(lineBreak, StringSplitOptions.RemoveEmptyEntries);

						// With at least two lines, the first two are joined, so "Mode A\r\nRate
						// 10\r\n" gives "Mode A, Rate 10"; fewer lines fall through to the
						// session's numeric log rate.
						if (valueSplit.Length > 1)
						{
							return valueSplit[0] + ", " + valueSplit[1];
						}
					}
					// A rate of 10 gives "10 hz".
					return selectedSession.LogRate.ToString() + " hz";
				}

				return string.Empty;
			}
		}

		/// <summary>
		///  Gets the log mode
		/// </summary>
		public string LogMode
		{
			get
			{
				return string.Empty;
			}
		}

		/// <summary>
		/// Gets the serial number of unit.
		/// </summary>
		public string SerialNumber
		{
			get
			{
				if (selectedSession != null)
				{
					// Returns null rather than empty text when the session has no serial number.
					return selectedSession?.SerialNumber?.ToString();
				}
				return string.Empty;
			}
		}

		/// <summary>
		/// Gets the Dual antenna config.
		/// </summary>
		public string DualAntennaStatus
		{
			get
			{
				// Empty text when the session is not a Vbb session.
				if (eepromDefinition != null)
				{
					return eepromDefinition.DualAntennaConfig;
				}

				return string.Empty;
			}
		}

		/// <summary>
		/// Get GNSS settings.
		/// </summary>
		public List<CaptionAndData> GNSSSettings
		{
			get
			{
				if (eepromDefinition != null)
				{
					return eepromDefinition.GnssSettings;
				}

				// Returns null, not an empty list, when there is no EEPROM definition.
				return null;
			}
		}

		/// <summary>
		/// Get firmware version for the Vbox 4.
		/// </summary>
		public List<CaptionAndData> Vbox4firmwareVersions
		{
			get
			{
				// A non-Vbb session leaves the cache null, so every read re-enters here and
				// returns null.
				if (vbox4firmwareVersions == null)
				{
					if (SelectedSession is VbbSession session)
					{
						vbox4firmwareVersions = new List<CaptionAndData>();
						// Each lookup adds at most one row, in fixed order; a result whose key is
						// null or empty is treated as not found and is skipped, and a null value
						// shows as empty text.
						DictionaryItemDefinition dictSearch = session.VbbFileAccess.Dictionaries.Find(c => c.Key == "PPC Version");
						if (!string.IsNullOrEmpty(dictSearch.Key))
						{
							vbox4firmwareVersions.Add(new CaptionAndData { Caption = "Main app version", Value = dictSearch.Value?.ToString() ?? string.Empty });
						}
						dictSearch = session.VbbFileAccess.Dictionaries.Find(c => c.Key == "IMX Version");
						if (!string.IsNullOrEmpty(dictSearch.Key))
						{
							vbox4firmwareVersions.Add(new CaptionAndData { Caption = "Secondary processor", Value = dictSearch.Value?.ToString() ?? string.Empty });
						}
						dictSearch = session.VbbFileAccess.Dictionaries.Find(c => c.Key == "Front Panel Version");
						if (!string.IsNullOrEmpty(dictSearch.Key))
						{
							vbox4firmwareVersions.Add(new CaptionAndData { Caption = "Front panel version", Value = dictSearch.Value?.ToString() ?? string.Empty });
						}
						dictSearch = session.VbbFileAccess.Dictionaries.Find(c => c.Key == "Xilinx Version");
						if (!string.IsNullOrEmpty(dictSearch.Key))
						{
							vbox4firmwareVersions.Add(new CaptionAndData { Caption = "Xilinx", Value = dictSearch.Value?.ToString() ?? string.Empty });
						}
						dictSearch = session.VbbFileAccess.Dictionaries.Find(c => c.Key == "BT Version");
						if (!string.IsNullOrEmpty(dictSearch.Key))
						{
							vbox4firmwareVersions.Add(new CaptionAndData { Caption = "Bluetooth version", Value = dictSearch.Value?.ToString() ?? string.Empty });
						}
					}
				}
				// For a Vbb session this is a list, possibly empty, that stays cached until
				// SelectedSession changes.
				return vbox4firmwareVersions;
			}
		}

		/// <summary>
		/// Gets Adas information from the EEProm.
		/// </summary>
		public string ADASStatus
		{
			get
			{
				// Builds one line per fact: first the vehicle role, then ADAS counts.
				StringBuilder stringBuilder = new StringBuilder();

				if (selectedSession.IsSubjectVehicle)
				{
					stringBuilder.AppendLine(Melmevo.VBOXTestSuite.PluginBase.Properties.Resources.Subject);
				}
				else if (selectedSession.IsTargetVehicle)
				{
					// A target vehicle with no name falls back to the generic ADAS target text.
					stringBuilder.AppendLine(string.IsNullOrEmpty(selectedSession.TargetVehicleName) ? Resources.File_Info_ADASTarget : selectedSession.TargetVehicleName);
				}
				else
				{
					stringBuilder.AppendLine(Resources.File_Info_NotEnabled);
				}

				// Counts are only added for a subject vehicle in a Vbb session that has ADAS
				// information.
				if (selectedSession is VbbSession session && session.ADASInformations != null)
				{
					if (selectedSession.IsSubjectVehicle)
					{
						// Each count line is added only when its count is above zero, so a subject
						// with 2 other vehicles and no lanes, static targets or sign posts gets
						// just the role line and one count line.
						if (selectedSession.OtherVehiclesAvailable.Count > 0)
						{
							stringBuilder.AppendLine(string.Format(Resources.File_Info_ADASTargetNumber, selectedSession.OtherVehiclesAvailable.Count));
						}

						if (session.ADASInformations.Lanes.Count > 0)
						{
							stringBuilder.AppendLine(string.Format(Resources.File_Info_ADASNumberOfLines, session.ADASInformations.Lanes.Count));
						}

						if (session.ADASInformations.StaticTargets.Count > 0)
						{
							stringBuilder.AppendLine(string.Format(Resources.File_Info_AdasStaticTargets, session.ADASInformations.StaticTargets.Count));
						}

						if (session.ADASInformations.SignPosts.Count > 0)
						{
							stringBuilder.AppendLine(string.Format(Resources.File_Info_AdasSignPosts, session.ADASInformations.SignPosts.Count));
						}
					}
				}

				return stringBuilder.ToString();
			}
		}

		/// <summary>
		/// Gets IMU information for EEProm.
		/// </summary>
		public string IMUStatus
		{
			get
			{
				if (eepromDefinition != null)
				{
					// IMU name and integration settings are shown only when an EEPROM definition
					// exists, that is for Vbb sessions.
					string returnValue = selectedSession.GetIMUName();

					if (!string.IsNullOrEmpty(returnValue))
					{
						// The line break is added only after a non-empty name, so a missing name
						// leaves just the integration settings with no blank first line.
						returnValue += "\r\n";
					}

					return returnValue + eepromDefinition.ImuIntegrationSettings;
				}

				return string.Empty;
			}
		}

		public string GNSSType
		{
			get
			{
				if (selectedSession is VbbSession session)
				{
					return session.GNSSType;
				}

				return string.Empty;
			}
		}

		public string GNSSVersion
		{
			get
			{
				if (selectedSession is VbbSession session)
				{
					return session.GNSSVersion;
				}

				return string.Empty;
			}
		}

		public string GNSSDynamicMode
		{
			get
			{
				if (selectedSession is VbbSession session)
				{
					return session.GNSSDynamicMode;
				}

				return string.Empty;
			}
		}

		public string KFVersion
		{
			get
			{
				if (selectedSession is VbbSession session)
				{
					return session.KFVersion;
				}

				return string.Empty;
			}
		}

		public bool IsVbb
		{
			get
			{
				// Reads through the SelectedSession property, which returns the same field as the
				// other getters.
				return SelectedSession is VbbSession;
			}
		}

		public string UnitName
		{
			get
			{
				return selectedSession.UnitCaption;
			}
		}
		public string Firmware
		{
			get
			{
				// Strips the "Version : " prefix, so "Version : 1.2" gives "1.2". Returns null
				// when the session has no firmware text.
				return selectedSession.FirmwareString?.Replace("Version : ", string.Empty);
			}
		}

		public string CEP95
		{
			get => cep95;
			set
			{
				// A notification is raised only when the text actually changes, so recomputing an
				// identical CEP value does not refresh the binding.
				if (cep95 != value)
				{
					cep95 = value;
					PropertyChanged?.Raise(this, "CEP95");
				}
			}
		}

		public string CEP100
		{
			get => cep100;
			set
			{
				if (cep100 != value)
				{
					cep100 = value;
					PropertyChanged?.Raise(this, "CEP100");
				}
			}
		}

		public string CEP50
		{
			get => cep50;
			set
			{
				if (cep50 != value)
				{
					cep50 = value;
					PropertyChanged.Raise(this, "CEP50");
				}
			}
		}

		public string DateString
		{
			get
			{
				if (selectedSession is VbbSession vbb)
				{
					// Entries are joined with CRLF; the separator is added only when text already
					// exists, so there is no leading line break.
					string dateLog = string.Empty;
					if (vbb.Dates != null)
					{
						foreach (var item in vbb.Dates)
						{
							if (!string.IsNullOrEmpty(dateLog))
							{
								dateLog += "\r\n";
							}

							// Creation entries show only their date, and other entries show start
							// time, date and end time.
							if (item.Type == DateTimeType.Creation)
							{
								dateLog += string.Format(Resources.VbbFileDetail_DateLog_CreationDate, item.Date);
							}
							else
							{
								// Each time is converted to TimeSeconds text and cut at its first
								// '+', keeping only the part before it; a missing start or end
								// time shows as empty text.
								dateLog += string.Format(Resources.VbbFileDetail_DateLog_Info, item.StartTime == null ? string.Empty :
									((TimeSeconds)item.StartTime.Value).ToString().Split('+')[0] + " ", item.Date, item.EndTime == null ? string.Empty :
									((TimeSeconds)item.EndTime.Value).ToString().Split('+')[0]);
							}
						}
					}

					// Only the erroneous-data entry under key 1 is reported, and only when its
					// start or end is non-zero.
					if (vbb.ErroneousData != null && vbb.ErroneousData.ContainsKey(1))
					{
						if ((vbb.ErroneousData[1].Start != null && vbb.ErroneousData[1].Start.Value != 0) || (vbb.ErroneousData[1].End != null && vbb.ErroneousData[1].End.Value != 0))
						{
							if (!string.IsNullOrEmpty(dateLog))
							{
								dateLog += "\r\n";
							}

							// Unlike the date entries above, these times keep their full
							// TimeSeconds text.
							dateLog += string.Format(Resources.VbbFileDetail_DateLog_Error, vbb.ErroneousData[1].Start == null ? string.Empty : ((TimeSeconds)vbb.ErroneousData[1].Start.Value).ToString() + " ",
								vbb.ErroneousData[1].End == null ? string.Empty : ((TimeSeconds)vbb.ErroneousData[1].End.Value).ToString());
						}
					}

					return dateLog;
				}
				else
				{
					// Non-Vbb sessions show the creation date as day/month/year followed by the
					// enum name in brackets, for example "(Creation)".
					return selectedSession.GetCreationDateTime().ToString("dd/MM/yyy") + " (" + DateTimeType.Creation.ToString() + ")";
				}
			}
		}

		#endregion

		#region Public command

		/// <summary>
		/// Created on first read and reused afterwards.
		/// </summary>
		private MelmevoCommand cancelCommand;
		/// <summary>
		/// Gets the command which cancels the dialog.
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
		/// Determines whether the dialog can be cancelled.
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
			// Closing with false tells the caller nothing was applied.
			DialogService.MyInstance.CloseDialog(this, false);
		}

		#endregion

		#region Public events
		/// <summary>
		/// Add or remove the event.
		/// One event is for each property
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;
		#endregion

		#region Public commands

		private MelmevoCommand okCommand;
		/// <summary>
		/// Gets the command which closes the file info dialog.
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
		/// Determines whether the dialog can be confirmed.
		/// </summary>
		/// <param name="parameter">The parameter to accommodate the command canExecute method.</param>
		private bool CanOK(object parameter)
		{
			// OK is enabled only while a session is selected.
			return selectedSession != null;
		}

		/// <summary>
		/// Applies the channel changes and closes the dialog in action.
		/// </summary>
		/// <param name="parameter">The parameter to accommodate the command execute method.</param>
		private void OK(object parameter)
		{
			// Stays false for non-Vbb sessions, so closing through OK reports no change for them
			// even if channel values were edited.
			bool isChanged = false;
			if (IsVbb)
			{
				// Each item is cast to ChannelInfo, which matches how the setter builds the list
				// with ToChannelInfo.
				foreach (ChannelInfo chnl in availableChannels)
				{
					// Finds the session's own channel: same group, then by standard channel when
					// the edited item has one, or by key without the group id when its standard
					// channel is None.
					SessionChannelInfo findOriginalSessionLevelReferencedChnl = selectedSession.AvailableSessionLevelChannels.Find(c =>
							(c.GroupId == chnl.GroupId) &&
							((chnl.StandardChannel != VBoxChannel.None && c.StandardChannel == chnl.StandardChannel) ||
							(chnl.StandardChannel == VBoxChannel.None && c.ChannelKey == chnl.ChannelKeyWithoutGroupId)));
					// Only differing scale or offset values are written back, and any single
					// change marks the result as changed.
					if (findOriginalSessionLevelReferencedChnl.Scale != chnl.Scale || findOriginalSessionLevelReferencedChnl.Offset != chnl.Offset)
					{
						findOriginalSessionLevelReferencedChnl.Scale = chnl.Scale;
						findOriginalSessionLevelReferencedChnl.Offset = chnl.Offset;

						isChanged = true;
					}
				}
			}

			// The bool given to CloseDialog tells the caller whether any session channel was
			// modified.
			DialogService.MyInstance.CloseDialog(this, isChanged);
		}
		#endregion

	}

}
