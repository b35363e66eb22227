using System;
using System.IO;
using System.Linq;
using System.Threading;
using CommunityToolkit.Mvvm.Input;
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.DataTypes;
using Melmevo.Utilities;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.Messages;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using GalaSoft.MvvmLight.Messaging;
using Melmevo.SessionManager;
using System.Threading.Tasks;
using Melmevo.Utilities.Mvvm;

namespace VBOXTestSuite
{
    /// <summary>
    /// Scripting facade over one HostWindowViewModel. Most members assume the host exists, so
    /// Dispose must be the last call.
    /// </summary>
    public class TestAPIProvider
    {
        private HostWindowViewModel host;

        public TestAPIProvider()
        {
            // Set before the host is built so plugins created during construction and
            // InitialiseForAPI already see test mode.
            PluginViewModelBase.IsInTestMode = true;
            // The host is created with no window; InitialiseForAPI prepares it for use without a
            // UI.
            host = new HostWindowViewModel(null);
            host.InitialiseForAPI();
        }

        ///<summary>
        ///Online: waits for tracking satellites to rise above 3
        ///</summary>
        public Boolean WaitForsatelliteLock(int maximumSecondsToWait = 300)
        {
            DateTime lastSampleTime = DateTime.UtcNow;
            // Returns true as soon as TrackingSatellites reads 4 or more. It returns false only
            // once more than maximumSecondsToWait seconds have passed since the call. A null
            // reading (offline or no record yet) just keeps waiting.
            while (true)
            {
                double? trackSatChannel = GetCurrentChannelValueInOnlineMode(VBoxChannel.Satellites);
                if (trackSatChannel != null && trackSatChannel.Value >= 4)
                {
                    return true;
                }
                if ((DateTime.UtcNow - lastSampleTime).TotalSeconds > maximumSecondsToWait)
                {
                    return false;
                }
                // Pumps the dispatcher so online data keeps arriving while this thread waits.
                // Without it the channel value could never change on a UI thread.
                CommandHelper.DoEvents(DispatcherPriority.Background);
                // Blocks for about 500 ms between samples; each loop is one sample plus this
                // delay.
                Task.Run(async () => { await Task.Delay(500); }).Wait();

            }
        }

        /// <summary>
        /// Returns the enum's default value when there is no host or no online manager.
        /// </summary>
        public Online.OnlineConnectionAttemptStatus LastOnlineConnectionAttemptStatus => host?.OnlineManager?.LastOnlineConnectionAttemptStatus ?? default;

        /// <summary>
        /// UtcTime must be "hh:mm:ss" with at least three parts, or indexing throws. For example
        /// "12:30:15" gives 12*3600 + 30*60 + 15 = 45015 seconds, which is compared with the
        /// GpsSecs channel. The loop polls once a second and never pumps the dispatcher.
        /// </summary>
        public void WaitUntilUtcTime(string UtcTime)
        {
            int a = 0;
            double lastSeconds = 0;
            var sw = new Stopwatch();


            var splitTime = UtcTime.Split(':');
            double targetUtcSeconds = (Convert.ToDouble(splitTime[0]) * 60 * 60) + (Convert.ToDouble(splitTime[1]) * 60) + Convert.ToDouble(splitTime[2]);

            while (true)
            {
                double? currentUtcSeconds = GetCurrentChannelValueInOnlineMode(VBoxChannel.Time);
                if (currentUtcSeconds != null && currentUtcSeconds >= targetUtcSeconds)
                {
                    RLLogger.GetLogger().LogMessage("Utc time " + UtcTime + " reached.");
                    return;
                }
                // The ?? applies to the whole subtraction. A null reading gives 0 remaining, and
                // the next reading then counts as not getting closer.
                double secondsRemaining = targetUtcSeconds - currentUtcSeconds ?? 0;


                // Writes a progress line about every 10 polls, which is roughly every 10 seconds.
                a++;
                if (a >= 10)
                {
                    RLLogger.GetLogger().LogMessage(string.Format("Utc time secs: {0} Waiting for UTC secs: {1} diff={2:0.0}", currentUtcSeconds, targetUtcSeconds, targetUtcSeconds - currentUtcSeconds));
                    a = 0;
                }

                // The stopwatch starts the first time the remaining time fails to shrink and is
                // reset whenever a poll gets closer. After 60 s without getting closer it throws.
                // Since lastSeconds starts at 0, the first poll only counts when it reads
                // 0 or less remaining.
                if (secondsRemaining >= lastSeconds)
                {
                    if (!sw.IsRunning)
                    {
                        sw.Restart();
                    }

                    if (sw.Elapsed.TotalSeconds > 60)
                    {
                        throw new System.TimeoutException(string.Format("Waiting for {0} but time not getting closer. Seconds remaining {1} last seconds remaining: {2:0.0} ", UtcTime, secondsRemaining, lastSeconds));
                    }
                }
                else
                {
                    sw.Reset();
                }

                lastSeconds = secondsRemaining;

                // One-second sleep without DoEvents; this only works if the channel updates off
                // this thread.
                Thread.Sleep(1000);
            }
        }

        public void RefreshComPorts()
        {
            host.OnlineManager.DoComPortDisconnectionReconnectionCheck(true);
        }

        ///<summary>
        ///Online: waits for Elapsed time seconds to reach the value.
        ///</summary>
        public void WaitUntilElapsedTime(double waitTimeInSeconds)
        {
            while (true)
            {
                double? elapsedTime = GetElapsedTimeInOnlineMode();
                if (elapsedTime != null && elapsedTime.Value >= waitTimeInSeconds)
                {
                    return;
                }
                CommandHelper.DoEvents(DispatcherPriority.Background);
                Thread.Sleep(500);
            }
        }

        ///<summary>
        ///Online: connect to the specified comm port  example portnumber is COM1, COM2 etc
        ///Can Connection: Set 'expectCAN' to true when handshaking a CAN connection, false when handshaking a Serial connection.
        ///IMU connection over Ext on CAN model hardware: Set 'expectCAN' to false when connected to an IMU to provide compatibility with MiniScrDrv32.dll, VBOX IVR
        ///'expectCAN' is only be used for a connection where the VBTS COM Port Wizard fails to automatically determine the connection parameters (baud dance fails).
        ///this allows users to use a pass-through only driver for communicating over serial (R3166)
        ///return true if connected, false if failed to connect
        ///print the message to console in case if failed
        ///</summary>
        public Boolean ConnectOnline(string portNumber, string sessionDatFileName = null, bool expectCAN = false, string logFileName = "")
        {
            try
            {
                Online.Port requestPort = null;
                int attempts;
                // Up to three lookups. Each miss refreshes the port list and waits 3 s, so an
                // absent port costs about 9 s before giving up.
                for (attempts = 0; requestPort == null && attempts < 3; attempts++)
                {
                    requestPort = host.OnlineManager.Ports.Where(c => c is Online.Port).Cast<Online.Port>()
                                .FirstOrDefault(d => d.PortNumber == portNumber);

                    if (requestPort == null)
                    {
                        Console.WriteLine($"{portNumber} not listed in VBTS. Refreshing COM port list.");
                        host.OnlineManager.RefreshComPorts();
                        Thread.Sleep(3000);
                    }
                }

                if (requestPort == null)
                {
                    string portsToLog = "";
                    host.OnlineManager.Ports.Where(p => p is Online.Port).Cast<Online.Port>().ForEach(p => portsToLog += p.PortNumber + ", ");
                    Console.WriteLine($"Failed to see port {portNumber}. Concerned port is null. VBTS sees {portsToLog}");
                    return false;
                }

                // Must be set before ConnectOnlineCommand runs so the handshake uses the requested
                // CAN or serial mode.
                host.OnlineManager.CanConnectionMode = expectCAN;
                if (!string.IsNullOrEmpty(logFileName))
                {
                    host.OnlineManager.TargetCommsLogFile = logFileName;
                }

                host.OnlineManager.ConnectOnlineCommand.Execute(requestPort);

                var startTime = DateTime.UtcNow;
                // Success is judged by JustConnectedOnlineSession becoming non-null within 90 s.
                // DoEvents keeps the connection work moving while this thread waits.
                while (host.OnlineManager.JustConnectedOnlineSession == null && (DateTime.UtcNow - startTime).TotalSeconds < 90)
                {
                    CommandHelper.DoEvents(DispatcherPriority.Background);
                    Thread.Sleep(1000);
                }

                bool success = host.OnlineManager.JustConnectedOnlineSession != null;
                // A session dat file is only loaded when the first plugin is a multiple-runs test
                // and has a grid for the empty online session. Otherwise the file name is ignored.
                if (success && !string.IsNullOrEmpty(sessionDatFileName) && host.ActivePlugins.Count > 0
                    && host.ActivePlugins[0].ViewModel is MultipleRunsTestViewModel)
                {
                    var viewModel = host.ActivePlugins[0].ViewModel as MultipleRunsTestViewModel;
                    var gridArea = viewModel.ResultGrids.Find(c => c.OnlineEmptySession);
                    if (gridArea != null)
                    {
                        gridArea.SessionData.LoadSessionDataFromFile(sessionDatFileName, false);
                    }
                }

                Console.WriteLine($"ConnectOnline vbts result = {success} after {((DateTime.UtcNow - startTime).TotalSeconds)}s");

                // A failed attempt closes the port so the next ConnectOnline starts from a closed
                // port. Errors from closing are only logged.
                if (!success)
                {
                    try
                    {
                        Console.WriteLine($"Port open failed...justconnectedonlinesession={(host.OnlineManager.JustConnectedOnlineSession == null ? "null" : "not null")}, JustConnectedOnline= {host.OnlineManager.JustConnectedOnline}");
                        host.OnlineManager.CloseActivePort();
                    }
                    catch
                    {
                        Console.WriteLine("Port open failed...then error trying to CloseActivePort");
                    }
                }

                return success;

            }
            catch (Exception ex)
            {
                var exceptionStack = ex.GetBaseException().StackTrace;
                var exceptionMessage = ex.GetBaseException().Message;
                return false;
            }
        }
        ///<summary>
        ///Online: cold start the comm port
        ///</summary>
        public void ColdStartConnectedVbox()
        {
            host.OnlineManager.ColdStartActivePort();
        }

        ///<summary>
        ///Online: send the command to the comm port
        ///</summary>
        public Boolean SendDataToConnectedPort(byte[] command)
        {
            // Returns false while offline without touching the port.
            return host.IsOnline && host.OnlineManager.SendBytesToActivePort(command);
        }

        ///<summary>
        ///Online: returns comm port if connected, null otherwise
        ///</summary>
        public String GetCurrentOnlineConnectedPort()
        {
            // ActivePort is assumed non-null whenever IsOnline is true.
            return host.IsOnline ? host.OnlineManager.ActivePort.PortNumber : null;
        }

        ///<summary>
        ///Online: disconnect from comm port.
        ///</summary>
        public void Disconnect()
        {
            // The raw comms log is saved before going offline, while the online manager still has
            // it.
            StopAndSaveSerialCommsLog();
            host.IsOffline = true;
        }

        public void Dispose()
        {
            host?.Dispose();
            host = null;
        }

        ///<summary>
        ///Checks whether we are in Online mode
        ///</summary>
        public bool AreWeInOnlineMode()
        {
            return host?.IsOnline ?? false;
        }

        ///<summary>
        ///Tells whether the online test is running is running
        ///</summary>
        public bool IsOnlineTestRunning()
        {
            // Running counts only while online; an offline run reports false.
            return host?.IsOnline == true ? host?.IsRunning == true : false;
        }

        ///<summary>
        ///Online:gets distance travelled
        ///</summary>
        public double? GetDistanceTravelledInOnlineMode()
        {
            return GetCurrentChannelValueInOnlineMode("Distance");
        }
        ///<summary>
        ///Online:gets ellapsedtime in seconds
        ///</summary>
        public double? GetElapsedTimeInOnlineMode()
        {
            return GetCurrentChannelValueInOnlineMode("Elapsed time");
        }
        ///<summary>
        ///GPS Channel Names or Standard Channel Names are used to identify a given channel value
        ///Online: gets the channel value from the last record received by the current Online Session
        ///GpsSecs by standard channel name or "GPS Time" (set by clock menu) by GPS name will fetch UTC time
        ///</summary>
        public double? GetCurrentChannelValueForChName(string channelName)
        {
            // Lowercased so the names below and enum names match without regard to case.
            channelName = channelName.ToLower();

            switch (channelName)
            {
                case "elapsed time":
                case "elapsedtime":
                    return GetElapsedTimeInOnlineMode();
                case "distance":
                    return GetDistanceTravelledInOnlineMode();
                // Enum names are matched first. Any other name falls through as a CAN channel
                // name, so a misspelt standard name is looked up as CAN and gives null.
                default:
                    // check if it is VBox channel
                    if (Enum.GetNames(typeof(VBoxChannel)).Any(c => c.ToLower() == channelName))
                    {
                        VBoxChannel vboxChannel = (VBoxChannel)Enum.Parse(typeof(VBoxChannel), channelName, true);
                        return GetCurrentChannelValueInOnlineMode(vboxChannel);
                    }
                    else
                    {
                        //assume it is a CAN channel
                        return GetCurrentChannelValueInOnlineMode(channelName);
                    }
            }
        }


        ///<summary>
        ///GPS Channel Names or Standard Channel Names are used to identify a given channel value
        ///Online: gets the GPSGroup channel value for the current Online Session ( CAN or OBDII channels are grouped together as ChannelsGroup)
        ///GpsSecs by standard channel name or "GPS Time" (set by clock menu) by GPS name will fetch UTC time
        ///</summary>
        public double? GetCurrentChannelValueInOnlineMode(Melmevo.DataSource.VBoxChannel standardChannel)
        {
            if (!AreWeInOnlineMode())
            {
                return null;
            }

            return GetCurrentOnlineSession()?.LastRecordReceived?.GetChannelValue(standardChannel);
        }

        public OnlineSession GetCurrentOnlineSession()
        {
            if (!AreWeInOnlineMode())
            {
                return null;
            }

            // While a test runs, the newest non-empty online session that is not yet loaded is the
            // live one. Otherwise the session created at connection is used.
            if (IsOnlineTestRunning())
            {
                return SessionsMaster.Instance.GetSessions(host.HostId).Where(c => c is OnlineSession && !(c is OnlineEmptySession)).Cast<OnlineSession>().LastOrDefault(d => !d.IsLoaded);
            }

            return host.OnlineManager?.JustConnectedOnlineSession;
        }

        /// <summary>
        /// pluginid must be below ActivePlugins.Count. Negative ids are not caught here and fail on
        /// indexing.
        /// </summary>
        public PluginViewModelBase GetPluginViewModelBaseOrThrow(int pluginid = 0)
        {
            if (host.ActivePlugins.Count() <= pluginid)
            {
                throw new IndexOutOfRangeException($"Plugin id {pluginid} not found");
            }

            return host.ActivePlugins[pluginid].ViewModel;
        }

        ///<summary>
        ///Sometimes an online session may have custom channels, so the channel names must be fetched from the summary session data viewmodel
        ///</summary>
        public List<(VBoxChannel standardChannel, string name)> GetChannelNamesForCurrentOnlineSession(int pluginid = 0)
        {
            if (!AreWeInOnlineMode())
            {
                throw new InvalidOperationException("Not in online mode");
            }
            var session = GetCurrentOnlineSession();
            return GetChannelNamesForSession(session);
        }

        public List<(VBoxChannel standardChannel, string name)> GetChannelNamesForSession(int sessionId = 0, int pluginid = 0)
        {
            var session = GetSessionOrThrow(sessionId);
            return GetChannelNamesForSession(session);
        }

        /// <summary>
        /// pluginid is only used when the plugin's channels are needed; the public overloads never
        /// pass theirs on.
        /// </summary>
        private List<(VBoxChannel standardChannel, string name)> GetChannelNamesForSession(SessionBase session, int pluginid = 0)
        {
            var channelNames = new List<(VBoxChannel standardChannel, string name)>();
            // VBB/VBO files and online sessions without a serial channel manager list every
            // non-calculated channel, named by ChannelName or else ChannelKey. With a manager,
            // only channels sent over serial are listed.
            if (session is VbbSession || session is VboSession)
            {
                session.GetAllChannels(GetPluginViewModelBaseOrThrow(pluginid)).Where(c => !c.IsAutoCalculatedChannel)
               .ForEach(c => channelNames.Add((c.StandardChannel, !string.IsNullOrEmpty(c.ChannelName) ? c.ChannelName : c.ChannelKey)));
            }
            else if (session is OnlineSession || session is OnlineEmptySession)
            {
                if (host.OnlineManager.ChannelsOverSerialManager != null)
                {
                    host.OnlineManager.ChannelsOverSerialManager?.Loggedchannels.Where(c => c.SentOverSerial)
                             .ForEach(c => channelNames.Add((c.StandardChannel, c.ChannelName)));
                }
                else
                {
                    session.GetAllChannels(GetPluginViewModelBaseOrThrow(pluginid)).Where(c => !c.IsAutoCalculatedChannel)
                             .ForEach(c => channelNames.Add((c.StandardChannel, !string.IsNullOrEmpty(c.ChannelName) ? c.ChannelName : c.ChannelKey)));
                }
            }

            return channelNames;
        }

        ///<summary>
        ///Online: gets the value of the named channel from the last record received by the current Online Session
        ///</summary>
        public double? GetCurrentChannelValueInOnlineMode(string canChannelName)
        {
            if (!AreWeInOnlineMode())
            {
                return null;
            }

            return GetCurrentOnlineSession()?.LastRecordReceived?.GetChannelValue(canChannelName);
        }

        /// <summary>
        /// Online: Starts the test
        /// </summary>
        /// <returns>Returns 'True' if test is running</returns>
        public bool StartOnlineTest()
        {
            // Don't RUN if VBTS is not in online mode
            if (!AreWeInOnlineMode())
            {
                return false;
            }
            host.RunCommand.Execute(null);
            // Reports IsRunning right after the command; if the command does its work later this
            // can still be false.
            return host.IsRunning;
        }

        /// <summary>
        /// Online: Pauses the test
        /// </summary>
        /// <returns>Returns 'True' if test is paused</returns>
        public bool PauseOnlineTest()
        {
            // Don't PAUSE if VBTS is not in online mode
            if (!AreWeInOnlineMode())
            {
                return false;
            }
            host.PauseCommand.Execute(null);
            return !host.IsRunning;
        }

        /// <summary>
        /// Online: Stops the test
        /// </summary>
        /// <returns>Returns 'True' if test has stopped</returns>
        public bool StopOnlineTest()
        {
            // Don't STOP if VBTS is not in online mode
            if (!AreWeInOnlineMode())
            {
                return false;
            }

            // Stop is skipped when it cannot execute. The result then only reflects whether the
            // test is already stopped.
            if (host.StopCommand.CanExecute(null))
            {
                host.StopCommand.Execute(null);
            }

            return !host.IsRunning;
        }

        ///<summary>
        ///Removes all offline sessions
        ///</summary>
        public void ClearAllSessions()
        {
            host.ClearAllCommand.Execute(null);
        }

        ///<summary>
        ///Load an offline data file
        ///</summary>
        public void LoadOfflineDataFile(string datafile, bool clearAllAvailableSessionsBeforeLoadingThisFile = false, bool removeAllPluginsBeforeLoadingData = false)
        {
            if (clearAllAvailableSessionsBeforeLoadingThisFile)
            {
                host.ClearAllCommand.Execute(null);
            }

            if (removeAllPluginsBeforeLoadingData)
            {
                // Closes plugins from the last index down, because closing may remove the entry
                // from ActivePlugins.
                for (var pluginIndex = host.ActivePlugins.Count - 1; pluginIndex >= 0; pluginIndex--)
                {
                    host.ActivePlugins[pluginIndex].CloseCommand.Execute(null);
                }
            }

            HostWindowViewModel.FileView filePath = new HostWindowViewModel.FileView(datafile);
            host.OpenDataFileCommand.Execute(filePath);
            //give some time to load the data, certain tests e.g. noise test  are very slow to load the session data (28 seconds to load 912mb Datasavervbo.vbo)
            var stopWatch = new Stopwatch();
            stopWatch.Start();
            // Waits until the host and every plugin have finished loading and post-processing,
            // checking every 500 ms. It throws after 5 minutes. This loop does not pump the
            // dispatcher.
            while (host.SessionLoading || host.PostProcessing || host.ActivePlugins.Any(c => c.ViewModel != null && (c.ViewModel.IsSessionLoading || c.ViewModel.IsReloadingLonely)))
            {
                Thread.Sleep(500);

                if (stopWatch.Elapsed.TotalMinutes >= 5)
                {
                    throw new TimeoutException($"File load exceeded timeout threshold after {stopWatch.Elapsed.TotalSeconds}. Filename: {datafile}");
                }
            }
        }

        ///<summary>
        ///Get cep for the last online session
        ///</summary>
        public double? GetCEPOfLastOnlineSession(double cepPercentage)
        {
            // Offline uses the first plugin's current session, which throws if no plugin is
            // active.
            SessionBase currentSession = !AreWeInOnlineMode()
                            ? host.ActivePlugins[0].ViewModel.CurrentSession
                            : GetCurrentOnlineSession();

            if (currentSession == null)
            {
                Console.WriteLine("No current VBTS session detected");
                return null;
            }
            return currentSession.CalculateCEP(cepPercentage);
        }

        public string GetActiveIMUName(int sessionId)
        {
            var session = GetSessionOrThrow(sessionId);
            return session.GetIMUName();
        }

        ///<summary>
        ///Loads settings file
        ///</summary>
        public void LoadSettingsFile(string vbtsSettingsFile, bool clearAllAvailableSessionsBeforeApplyingTheSettings = false)
        {
            if (clearAllAvailableSessionsBeforeApplyingTheSettings)
            {
                host.ClearAllCommand.Execute(null);
            }

            var filePath = new HostWindowViewModel.FileView(vbtsSettingsFile);
            host.OpenSettingsCommand.Execute(filePath);

            // Plugins created from the settings file are pointed back at this host before waiting
            // on their loading flags.
            host.ActivePlugins.ToList().ForEach(c => c.ViewModel.ParentWindowViewModel = host);

            Stopwatch sw = Stopwatch.StartNew();
            while (host.SessionLoading || host.PostProcessing || host.ActivePlugins.Any(c => c.ViewModel != null && (c.ViewModel.IsSessionLoading || c.ViewModel.IsReloadingLonely)))
            {
                if (sw.Elapsed.TotalSeconds > 120)
                {
                    throw new TimeoutException($"LoadSettingsFile timeout in the API. SessionLoading={host.SessionLoading} PostProcessing={host.PostProcessing}");
                }
                Thread.Sleep(500);
            }

            // The second wait gets its own 120 s budget.
            sw.Restart();
            // Ensure the plugins are loaded correctly
            var firstPlugin = host.ActivePlugins.FirstOrDefault(c => c.ViewModel != null);
            if (firstPlugin != null)
            {
                // Calls the loaded hook directly on the first plugin's service, which can start
                // more loading. That is why the same wait repeats.
                firstPlugin.ViewModel.GetService().PluginLoadedMain(firstPlugin.ViewModel);
                while (host.SessionLoading || host.PostProcessing || host.ActivePlugins.Any(c => c.ViewModel != null && (c.ViewModel.IsSessionLoading || c.ViewModel.IsReloadingLonely)))
                {
                    if (sw.Elapsed.TotalSeconds > 120)
                    {
                        throw new TimeoutException($"LoadSettingsFile timeout 2 in the API. SessionLoading={host.SessionLoading} PostProcessing={host.PostProcessing}");
                    }
                    Thread.Sleep(500);
                }
            }
        }

        //This returns the first plugin ResultGridAreaViewModel by default for ALL TESTS (eg. MultipleRunsTests, just TOA etc)
        public ResultGridAreaViewModel GetResults(int sessionIndex = 0, int pluginIndex = 0)
        {
            if (host.ActivePlugins.Count == 0)
            {
                return null;
            }

            //introduced pluginIndex to simplify when additional plugins are added as a result of an offline data file load. eg. In bounce when using an online session ,the LoadOfflineDataFile fetches the secondary offline DataSaverVBO which triggers another plugin to be added- The Brakeintotrap
            var viewModel = host.ActivePlugins[pluginIndex].ViewModel as MultipleRunsTestViewModel;

            // Returns null for a non-multiple-runs plugin or an out-of-range session index.
            // pluginIndex itself is not range-checked.
            return viewModel != null && viewModel.ResultGrids.Count > sessionIndex ? viewModel.ResultGrids[sessionIndex] : null;
        }


        public List<ResultGridAreaViewModel> GetAllResults(int pluginIndex = 0)
        {
            if (host.ActivePlugins.Count == 0)
            {
                return null;
            }
            // Throws NullReferenceException when that plugin is not a MultipleRunsTestViewModel.
            return (host.ActivePlugins[pluginIndex].ViewModel as MultipleRunsTestViewModel).ResultGrids;
        }

        ///<summary>
        ///send cold start command over serial
        ///</summary>
        public void SendColdStartCommand()
        {
            if (!host.IsOnline)
            {
                Console.WriteLine("VBTS is not online; cold start failed.");
                return;
            }

            host.OnlineManager.ColdStartActivePort();
        }

        private SessionBase GetSessionOrThrow(int sessionIndex)
        {
            // Index 0 while a test runs maps to the live online session rather than the stored
            // list's first entry.
            if (sessionIndex + 1 > SessionsMaster.Instance.GetSessions(host.HostId).Count()
                || SessionsMaster.Instance.GetSessions(host.HostId)[sessionIndex] == null)
            {
                throw new Exception($"Could not find session index {sessionIndex}");
            }
            if (sessionIndex == 0 && IsOnlineTestRunning())
            {
                return GetCurrentOnlineSession();
            }
            return SessionsMaster.Instance.GetSessions(host.HostId)[sessionIndex];
        }

        public int GetSessionCount()
        {
            return SessionsMaster.Instance.GetSessions(host.HostId).Where(s => !(s is OnlineEmptySession)).Count();
        }

        ///<summary>
        ///Checks for missing samples and returns a list of missing samples (up to that point) in seconds and does not include other channels
        ///</summary>
        public List<(string utcTimeSeconds, int missingCount)> FindMissingSamples(int sessionIndex)
        {
            var droppedSamples = new List<(string utcTimeSeconds, int missingCount)>();
            var session = GetSessionOrThrow(sessionIndex);
            double lastTimeSeconds = 0;
            //Get all the records from the session
            var channelRecords = session.GetAllRecords(VBoxChannel.Speed);
            // Records come from the Speed channel, so only its sample times are checked.
            if (channelRecords.Count() == 0)
            {
                throw new InvalidOperationException($"Find missing samples check error - no data in session {sessionIndex}");
            }
            channelRecords.ForEach(r =>
            {
                    //We cannot rely on gps secs channel to check the missing samples since it has only two decimal places 
                    //So used Utc channel incl. day to check the missing samples
                    double utcTime = Math.Round(r.GetUtcTimeIncludingDay(), 3);
                // The expected time is rounded to 2 decimals while actual times use 3, so an
                // interval finer than 0.01 s shows as a gap. For example last=10.000 and interval
                // 0.05 give expected 10.05. An actual 10.20 gives (10.20-10.05)/0.05 = 3 missing.
                var currentExpectedUtcTime = Math.Round(lastTimeSeconds + session.MinimumTimeInterval, 2);
                // The first record only sets the baseline. A record earlier than expected gives a
                // negative count.
                if (lastTimeSeconds != 0 && utcTime != currentExpectedUtcTime)
                {
                    int missingCount = Convert.ToInt32((utcTime - currentExpectedUtcTime) / session.MinimumTimeInterval);
                    string utcTimeSeconds = ((TimeSeconds)utcTime).ToString(TimeUnit.HoursMinutesSeconds);
                    droppedSamples.Add((utcTimeSeconds, missingCount));
                }

                lastTimeSeconds = utcTime;
            });

            return droppedSamples;
        }

        ///<summary>
        ///Fetches all the available session level channels in plugin ViewModel
        ///<param name="pluginIndex">if plugins count more than one, find the session for a given plugin id</param>
        ///<returns>A sessionIndex mapped to a list of channels values</returns>
        ///</summary>
        public Dictionary<int, List<(string channelNameInVbts, VBoxChannel standardChannel, List<(double utcTimeIncludesDays, double value)> values)>> GetSamplesInSessions(int pluginIndex = 0)
        {
            var samples = new Dictionary<int, List<(string channelNameInVbts, VBoxChannel standardChannel, List<(double utcTimeIncludingDays, double value)> values)>>();
            var sessionCount = SessionsMaster.Instance.GetSessions(host.HostId).Count();
            var plugin = host.ActivePlugins[pluginIndex].ViewModel;
            // Every session is sampled with the channel list of session 0 (or the live session),
            // and sessions of other types are skipped.
            var refchannels = GetSessionOrThrow(0).AvailableSessionLevelChannels;
            for (int refIndex = 0; refIndex < sessionCount; refIndex++)
            {
                var session = SessionsMaster.Instance.GetSessions(host.HostId)[refIndex];
                if (session is OnlineSession onlinesession)
                {
                    samples.Add(refIndex, GetVBOChannelsToAdd(onlinesession, refchannels));
                }
                else if (session is VboSession vbosession)
                {
                    samples.Add(refIndex, GetVBOChannelsToAdd(vbosession, refchannels));
                }
                else if (session is VbbSession vbbsession)
                {
                    samples.Add(refIndex, GetVBBChannelsToAdd(vbbsession, refchannels));
                }
            }

            return samples;
        }

        private List<(string channelNameInVbts, VBoxChannel standardChannel, List<(double utcTimeIncludingDays, double value)> values)> GetVBBChannelsToAdd(VbbSession session, IEnumerable<SessionChannelInfo> refchannels)
        {
            var channelsToAdd = new List<(string channelNameInVbts, VBoxChannel standardChannel, List<(double utcTimeIncludingDays, double value)> values)>();
            var records = session.GetAllRecords();
            var dictionary = new Dictionary<string, List<(double utcTimeIncludingDays, double value)>>();

            foreach (var record in records)
            {
                var utcTime = record.GetUtcTimeIncludingDay();

                foreach (var chinfo in refchannels)
                {
                    List<(double utcTimeIncludingDays, double value)> forch;
                    // Values are grouped per ChannelKey across records. A missing value is stored
                    // as 0, so a gap and a true zero look the same.
                    if (dictionary.ContainsKey(chinfo.ChannelKey))
                    {
                        forch = dictionary[chinfo.ChannelKey];
                    }
                    else
                    {
                        forch = new List<(double utcTimeIncludingDays, double value)>();
                        dictionary.Add(chinfo.ChannelKey, forch);
                    }

                    double value = record.GetChannelValue(chinfo) ?? 0;
                    forch.Add((utcTime, value));
                }
            }

            return dictionary.Select(c =>
                {
                    var chinfo = refchannels.FirstOrDefault(ch => ch.ChannelKey == c.Key);
                    // The name is always ChannelName here, even when empty, unlike the VBO path
                    // which falls back to ChannelKey.
                    return (chinfo.ChannelName, chinfo.StandardChannel, c.Value);
                }).ToList();
        }


        private List<(string channelNameInVbts, VBoxChannel standardChannel, List<(double utcTimeIncludingDays, double value)> values)> GetVBOChannelsToAdd(InMemorySessionBase session, IEnumerable<SessionChannelInfo> refchannels)
        {
            var channelsToAdd = new List<(string channelNameInVbts, VBoxChannel standardChannel, List<(double utcTimeIncludingDays, double value)> values)>();
            var records = session.GetAllRecords();
            using (var enumerator = refchannels.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    var chinfo = enumerator.Current;
                    // Makes one pass over all records for each channel, storing 0 for missing
                    // values.
                    channelsToAdd.Add((!string.IsNullOrEmpty(chinfo.ChannelName) ? chinfo.ChannelName : chinfo.ChannelKey, chinfo.StandardChannel, records.Select(v => (v.GetUtcTimeIncludingDay(), v.GetChannelValue(chinfo) ?? 0)).ToList()));
                }
            }

            return channelsToAdd;
        }
        /// <summary>
        /// Local time as ddMM-HHmm, for example 0503-1407, so saves in the same minute share a
        /// name.
        /// </summary>
        private string LogDtTmFileSuffix => $"{DateTime.Now.Day:00}{DateTime.Now.Month:00}-{DateTime.Now.Hour:00}{DateTime.Now.Minute:00}";

        ///<summary>
        ///Saves the Online session as  VBO of it's assigned NED origin and then re-load the saved VBO
        ///</summary>
        public string SaveOnlineSessionToFileOrIgnore(int sessionIndex, string targetfolder)
        {
            string retval = null;
            var session = GetSessionOrThrow(sessionIndex);
            // Returns null for the empty session and for file-based sessions; only live online
            // sessions are saved.
            if (session is OnlineEmptySession)
            {
                return null;
            }
            if (session is OnlineSession onlineSession)
            {
                var targetfilename = Path.Combine(targetfolder, session.SessionDisplayName + "-" + LogDtTmFileSuffix + "(" + session.UnitCaption + ").vbo");
                var resetevent = new ManualResetEvent(false);
                // The callback signals the event only after the file exists. An error thrown in
                // the callback does not reach this thread.
                session.SaveAsVbo(targetfilename, null, null, System.Globalization.CultureInfo.CurrentCulture, progressArgs =>
                 {
                     if (progressArgs.Item1 != null)
                     {
                         throw progressArgs.Item1;
                     }

                     if (File.Exists(targetfilename))
                     {
                         retval = targetfilename;
                         resetevent.Set();
                     }
                     else
                     {
                         throw new FileNotFoundException("Failed to find saved file in SaveOnlineSessionToFileOrIgnore,VBTS API");
                     }
                 }, null);


                // Waits at most 20 s. On timeout retval stays null, which means nothing was saved.
                resetevent.WaitOne(20000);
            }
            return retval;
        }

        private IEnumerable<SessionChannelInfo> GetAllChannelsForSession(SessionBase session)
        {
            // Calculated and custom channels are left out because only logger channels can be
            // switched over the link.
            return session.AvailableSessionLevelChannels.Where(c => !c.IsAutoCalculatedChannel && !c.IsCustomChannel);
        }

        ///<summary>
        ///Switchs on the top "n" available channels over lowspeed CAN
        ///The channels list order can vary depending on how the set up an SDC for CAN connection
        ///So use utmost caution while using this method
        ///</summary>
        public void SwitchOnTopNChannelsOrThrow(int numberOfChannels)
        {
            // Takes the first n in the order the session lists them, and that order depends on the
            // logger setup.
            var usechannels = GetAllChannelsForSession(GetCurrentOnlineSession()).Take(numberOfChannels);
            this.SwitchOnChannelsOrThrow(usechannels.Select(c =>
                {
                    if (string.IsNullOrEmpty(c.ChannelName))
                    {
                        return c.StandardChannel.ToString();
                    }
                    else
                    {
                        return c.ChannelName;
                    }
                }));
        }

        private SessionChannelInfo FindChannelInSession(string channelName, IEnumerable<SessionChannelInfo> sessionChannels)
        {
            // Matching ignores case and checks the user channel name first, then the standard
            // name. The first channel that matches wins.
            return sessionChannels.Where(c =>
                    string.Compare(c.ChannelName, channelName, true) == 0
                    ||
                    string.Compare(c.StandardChannel.ToString(), channelName, true) == 0
                    ).FirstOrDefault();
        }

        ///<summary>
        ///Switchs on the provided channel name list over CAN
        ///Channel name can be either of the GPS channel name (user assigned) or Standard Channel Names
        ///</summary>
        public void SwitchOnChannelsOrThrow(IEnumerable<string> requiredChannels)
        {
            string missingChannelNames = null;
            var channels = GetAllChannelsForSession(GetCurrentOnlineSession());
            foreach (var ch in requiredChannels)
            {
                var found = FindChannelInSession(ch, channels);
                if (found == null)
                {
                    missingChannelNames += ch + ", ";
                    Console.WriteLine("Could not find " + ch + " to switch on");
                    continue;
                }
                Console.WriteLine("Attempting to switch on channel " + ch);
                SwitchOnChannel(found);
                // Short pause between requests so each requirement message is sent separately.
                System.Threading.Thread.Sleep(50);
            }

            // Every found channel is still requested before throwing for the missing ones.
            if (!string.IsNullOrEmpty(missingChannelNames))
            {

                throw new Exception("The following channels were not available to switch on over serial: "
                    + missingChannelNames + "." + Environment.NewLine + "Available channels: "
                    + string.Join(Environment.NewLine, channels.Select(c => "|" + (!string.IsNullOrEmpty(c.ChannelName) ? c.ChannelName : c.StandardChannel.ToString()) + "|")));
            }
        }

        ///<summary>
        ///Switchs on the provided channel
        ///</summary>
        public void SwitchOnChannel(SessionChannelInfo s)
        {
            SetChannelToRequired(s);
        }

        ///<summary>
        ///Switchs off all channels except the GNSS channel: Controls which channels are generated in the Online data stream.
        ///</summary>
        public void SwitchOffAllNonGNSSChannels()
        {
            var sessionChannels = GetAllChannelsForSession(GetCurrentOnlineSession());
            // the msgInterface lib does the logic of finding which message contain the requested msg so we just send a request to enable or disable a non core channel
            var channelsToSwitchOn = sessionChannels.Where(c => c.GroupId > 1); // where groupid is 1 then it is a GNSS parent (a core/compulsory channel) so do not switch it off
            host.OnlineManager.SwitchOffChannelsFromSerial(channelsToSwitchOn);
        }

        ///<summary>
        ///Sets the given channel to Required
        ///</summary>
        private void SetChannelToRequired(SessionChannelInfo s)
        {
            // Sent through the plug-ins' messenger. The online manager is expected to act on it,
            // so nothing here confirms the change.
            WeakReferenceMessenger.Default.Send(new OnlineChannelRequirementChangedMessage() { Channel = s.ToMelmevoChannel(false), Required = true });
        }

        ///<summary>
        ///Switch off the provided channels if present in the available channels
        ///</summary>
        public void SwitchOffChannelsIfPresent(IEnumerable<string> channelsToSwitchOff)
        {
            var allchannels = GetAllChannelsForSession(GetCurrentOnlineSession());
            var matchedchannels = new List<SessionChannelInfo>();
            foreach (var ch in channelsToSwitchOff)
            {
                var found = FindChannelInSession(ch, allchannels);
                if (found != null)
                {
                    matchedchannels.Add(found);
                }
            }
            if (matchedchannels.Count > 0)
            {
                host.OnlineManager.SwitchOffChannelsFromSerial(matchedchannels);
            }
        }
        /// <summary>
        /// if the raw serial comms is already started, no action is taken
        /// </summary>
        public void StartSerialCommsLogIfRequired(string fileName)
        {
            // Does nothing when a log is already running or no port is open, so calling twice
            // keeps the first file.
            if (host.OnlineManager.IsLoggingRawComms || host.OnlineManager.ActivePort == null)
            {
                return;
            }
            host.OnlineManager.StartRawCommsLog(fileName);
        }

        ///<summary>
        ///Stop and saves the log file(set during via StartSerialCommsLogIfRequired()) and clears the raw string builder
        ///</summary>
        public void StopAndSaveSerialCommsLog()
        {
            if (!host.OnlineManager.IsLoggingRawComms)
            {
                return;
            }
            host.OnlineManager.StopRawCommsLogAndSave();
        }

        ///<summary>
        ///Return the unique can ids present in the provided CAN log file
        ///</summary>
        public HashSet<string> GetUniqueCANIds()
        {
            // Only valid on a CAN connection set through expectCAN.
            if (!host.OnlineManager.CanConnectionMode)
            {
                throw new InvalidOperationException("Invalid call to GetNumberOfUniqueCANIds when not connected via CAN");
            }
            return host.OnlineManager.GetUniqueCANIds();
        }

        // The below FIVE APIS introduced for Signal checker. Signal checker should be decoupled from VBTS, and these APIs are temporary till a proper tool is written as a separate app
        public int GetGPSGroupRecordCount(int sessionID = 0) => GetSessionOrThrow(sessionID).GetGPSGroupRecordCount();
        public double GetSampleRateForSession(int sessionID = 0) => GetSessionOrThrow(sessionID).LogRate;
        public String GetUnitTypeDescription(int sessionID = 0) => GetSessionOrThrow(sessionID).UnitCaption;
        public UnitInformation GetUnitInformation(int sessionID = 0) => GetSessionOrThrow(sessionID).UnitInfo;
        /// <summary>
        /// Returns the negation of IsOnlineConnectionBroken2, so the name and value are opposite.
        /// </summary>
        public bool OnlineConnectionIsBroken => !host.OnlineManager.IsOnlineConnectionBroken2;

        public string HostId => host.HostId;

        public void SetExpectedCANSignalsForCANConnection(List<CanFullSignal> canSignals)
        {
            host.OnlineManager.SetExpectedCANSignalsForOnlineConnection(canSignals);
        }
    }
}
