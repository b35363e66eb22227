/*
 * Watches WMI volume-change events for drive arrival (EventType 2) and removal (EventType 3), and
 * switches file-backed VbbSession entries on that drive on or off. A removal marks matching
 * enabled sessions as disabled. An arrival removes matching disabled sessions through the parent
 * view model, one at a time, then reopens them from their saved file paths. The watcher starts in
 * the constructor, and Dispose releases it and clears the parent.
 */
using Melmevo.SessionManager;
using System;
using System.Linq;
using System.Management;
using System.Threading;

namespace VBOXTestSuite.Persistence
{
    class WindowsEventsWatcher : IDisposable
    {
        private HostWindowViewModel parent;
        ManagementEventWatcher watcher = new ManagementEventWatcher();
        internal WindowsEventsWatcher(HostWindowViewModel parent)
        {
            var q = new WqlEventQuery("SELECT * FROM Win32_VolumeChangeEvent WHERE EventType = 2 or EventType = 3");
            watcher.EventArrived += new EventArrivedEventHandler(watcher_EventArrived);
            watcher.Query = q;
            watcher.Start();
            this.parent = parent;
        }

        public void Dispose()
        {
            watcher.Dispose();
            parent = null;
        }

        void watcher_EventArrived(object sender, EventArrivedEventArgs e)
        {
            // If the EventType property is absent, the value becomes 0, which takes the arrival
            // branch below.
            var eventType = Convert.ToByte(e.NewEvent?.Properties?.Cast<PropertyData>()?.FirstOrDefault(c => c.Name == "EventType")?.Value ?? 0);
            var driveRemovedOrAdded = e.NewEvent?.Properties?.Cast<PropertyData>()?.FirstOrDefault(c => c.Name == "DriveName")?.Value?.ToString();

            if (eventType == 3) //Device Removed
            {
                // A session matches when its current file path starts with the reported drive
                // name, for example "E:" matching "E:\data\run.vbb".
                SessionsMaster.Instance.Sessions.Where(c => c is VbbSession && !c.IsDisabled && c.CurrentFileName.StartsWith(driveRemovedOrAdded)).ToList().ForEach(c => c.IsDisabled = true);
            }
            else //Device Arrived
            {
                var sessions = SessionsMaster.Instance.Sessions.Where(c => c is VbbSession && c.IsDisabled && c.CurrentFileName.StartsWith(driveRemovedOrAdded)).ToList();
                if (sessions.Any())
                {
                    foreach (var session in sessions)
                    {
                        if (System.IO.File.Exists(session.CurrentFileName)) //Check if the file is available and has ot been just placed into recyle bin
                        {
                            // The callback sets this event, so each removal finishes before the
                            // next one starts.
                            ManualResetEvent evt = new ManualResetEvent(false);
                            parent.RemoveSession(session.SessionKey, false, false, () => { evt.Set(); });
                            evt.WaitOne();
                        }
                    }

                    // Paths are taken from the session list captured before removal.
                    foreach (var item in sessions.Select(s => new HostWindowViewModel.FileView(s.CurrentFileName)).ToList())
                    {
                        if (System.IO.File.Exists(item.FullFilePath))
                        {
                            parent.OpenDataFile(item);
                        }
                    }
                }
            }
        }
    }
}
