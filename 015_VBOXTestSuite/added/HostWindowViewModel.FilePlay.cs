namespace VBOXTestSuite
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using Melmevo.DataSource;
    using Melmevo.SessionManager;

    /// <summary>
    /// A data file played as if a unit sent it (the internal testing shortcut Ctrl+Shift+Alt+O): the
    /// file's records reach an online session one by one at the file's log rate times
    /// <see cref="FilePlaySpeedFactor"/>. At the file's end the play waits for Ctrl+Space to start
    /// again, or goes round at once in loop mode (Ctrl+Alt+Space).
    /// </summary>
    public partial class HostWindowViewModel
    {
        private async void ConnectOnlineByFile()
        {
            var dialog = new Microsoft.Win32.OpenFileDialog { Filter = "VBOX data files (*.vbo)|*.vbo|All files (*.*)|*.*" };
            if (dialog.ShowDialog() != true)
            {
                return;
            }

            var fileSession = await new FileLoadService().OpenFileSessionAsync(this.hostId, dialog.FileName, null, null, false) as InMemorySessionBase;
            if (fileSession == null)
            {
                return;
            }

            var samples = fileSession.GetRawSamples().ToList();
            string source = System.IO.Path.GetFileName(dialog.FileName);

            // As on connecting to a unit: the empty session stands for the connection (it carries
            // the smoothing the records' calculated channels start from), the online session takes the records.
            var connection = new OnlineEmptySession(this.hostId, fileSession.Type, fileSession.UnitType, fileSession.EngineType,
                fileSession.FirmWareVersion, fileSession.LogRate, fileSession.AllAvailableChannels.ToList(), fileSession.CreationDateTime,
                fileSession.StartTime ?? 0, fileSession.UnitInfo, new List<CanChannel>())
            {
                PortName = source,
            };
            var online = new OnlineSession(this.hostId, Guid.NewGuid().ToString(), fileSession.Type, fileSession.UnitType, fileSession.EngineType,
                fileSession.FirmWareVersion, fileSession.LogRate, fileSession.AllAvailableChannels.ToList(), fileSession.CreationDateTime,
                fileSession.StartTime ?? 0, fileSession.UnitInfo, new List<CanChannel>())
            {
                PortName = source,
            };
            fileSession.Dispose();

            SessionsMaster.IsInSimulatedOnlineMode = true;
            this.IsOnline = true;
            SessionsMaster.Instance.AddSession(connection);
            this.SessionInitiated(connection);
            SessionsMaster.Instance.AddSession(online);
            this.SessionInitiated(online);

            this.sampleTimePeriod = online.LogRate > 0 ? 1000.0 / online.LogRate : 100;
            this.filePlayInLoopMode = false;
            this.filePlayWait.Reset();
            this.filePlayThread = new Thread(() => this.PlayFile(online, samples)) { IsBackground = true, Name = "File play" };
            this.filePlayThread.Start();
        }

        private void PlayFile(OnlineSession online, List<Melmevo.FileRoutines.Sample> samples)
        {
            while (!this.disposed && this.IsOnline && SessionsMaster.Instance.GetSession(this.hostId, online.SessionKey) != null)
            {
                foreach (var sample in samples)
                {
                    if (this.disposed || !this.IsOnline)
                    {
                        break;
                    }

                    online.AddRecord(new GNSSGroupChannelsRecord(sample));
                    this.waitTimeForFilePlay = (int)(this.sampleTimePeriod / Math.Max(1, this.FilePlaySpeedFactor));
                    Thread.Sleep(this.waitTimeForFilePlay);
                }

                if (!this.filePlayInLoopMode)
                {
                    this.filePlayWait.WaitOne();
                    this.filePlayWait.Reset();
                }
            }

            SessionsMaster.IsInSimulatedOnlineMode = false;
        }
    }
}
