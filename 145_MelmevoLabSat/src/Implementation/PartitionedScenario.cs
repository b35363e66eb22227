using NLog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;

namespace Melmevo.LabSat.Implementation
{
    /// <summary>
    /// PartitionedScenario provides an implementation of a LabSat partitioned scenario.
    /// </summary>
    /// <remarks>
    /// A partitioned scenario holds a number of actual scenarios, each of which are only
    /// 2GB in size.
    /// </remarks>
    internal class PartitionedScenario : IPartitionedScenario
    {
        /// <summary>
        /// The NLog logger for this class.
        /// </summary>
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The maximum size in bytes of a LabSat scenario part (2GB).
        /// </summary>
        protected const long TwoGB = 2147483648; // 2GB

        /// <summary>
        /// The LabSat channel mode.
        /// </summary>
        protected ChannelMode _channelMode;

        /// <summary>
        /// The maximum number of bytes per part in this scenario.
        /// </summary>
        protected long _chunkSize;

        /// <summary>
        /// The current scenario destination (folder).
        /// </summary>
        protected internal IScenarioDestination _currentDestination;

        /// <summary>
        /// The current scenario part.
        /// </summary>
        protected internal IScenarioPart _currentScenario;

        /// <summary>
        /// The description of the current scenario part.
        /// </summary>
        protected string _description;

        /// <summary>
        /// Indicates that the current drive has been prepped, ready to be moved to.
        /// </summary>
        protected bool _drivePrepped;

        /// <summary>
        /// The current folder, if the scenario is in replay mode.
        /// </summary>
        protected string _folder;

        /// <summary>
        /// The LabSat that is associated with this scenario.
        /// </summary>
        protected ILabSat _labSat;

        /// <summary>
        /// The LabSat 2 that is associated with this scenario.
        /// </summary>
        /// <remarks>
        /// Will be null if the associated LabSat is a LabSat 1.
        /// </remarks>
        protected ILabSat2 _labSat2;

        /// <summary>
        /// The destination that was in use before moving to the current one.
        /// </summary>
        protected IScenarioDestination _lastDestination;

        /// <summary>
        /// The last scenario part.
        /// </summary>
        protected IScenarioPart _lastScenario;

        /// <summary>
        /// The LabSat record mode.
        /// </summary>
        protected LabSatMode _mode;

        /// <summary>
        /// The next scenario part, awaiting use.
        /// </summary>
        protected IScenarioPart _nextScenario;

        /// <summary>
        /// Indicates that the next scenario has been opened in a backgound thread.
        /// </summary>
        protected bool _openingNextScenario;

        /// <summary>
        /// The number of bytes that have been written to or read from this scenario.
        /// </summary>
        protected long _totalBytes;

        /// <summary>
        /// An internal flag to indicate that we moved to a new destination with the last scenario.
        /// </summary>
        private bool _movedToNextDestination;

        /// <summary>
        /// The list of scenario destinations (folders).
        /// </summary>
        protected IList<IScenarioDestination> _destinations = new List<IScenarioDestination>();

        /// <summary>
        /// The list of scenario parts.
        /// </summary>
        protected LinkedList<IScenarioPart> _scenarios = new LinkedList<IScenarioPart>();

        /// <summary>
        /// The lock guarding the total byte count.
        /// </summary>
        private object totalBytesLock = new object();

        /// <summary>
        /// The handle pinning the shorts last returned by pointer.
        /// </summary>
        private GCHandle _pinnedShorts;

        /// <summary>
        /// Initializes a new instance of the <see cref="PartitionedScenario"/> class.
        /// </summary>
        /// <param name="labSat">The associated LabSat.</param>
        /// <param name="destinations">The list of destinations.</param>
        /// <param name="chunkSize">The maximum size, in bytes, of each scenario part.</param>
        /// <remarks>
        /// The specified chunk size should be no larger than 2147483648 bytes.
        /// </remarks>
        public PartitionedScenario(ILabSat labSat, IEnumerable<ScenarioDestination> destinations, long chunkSize = TwoGB)
        {
            // Starts in record mode; the destinations list is copied so that each destination can
            // be given this scenario's chunk size before use.
            _mode = LabSatMode.Record;
            _labSat = labSat;
            _labSat2 = labSat as ILabSat2;
            _chunkSize = chunkSize;
            // A LabSat 1 has no channel mode, so the field keeps its default value in that case.
            if (_labSat2 != null)
                _channelMode = _labSat2.ChannelMode;

            _destinations = new List<IScenarioDestination>();
            foreach (var d in destinations)
            {
                d.ChunkSize = chunkSize;
                _destinations.Add(d);
            }

            // With no destinations, no first part is created and the current scenario stays null
            // until a destination is added.
            _currentDestination = _destinations.FirstOrDefault();
            if (_currentDestination != null)
            {
                _currentScenario = _currentDestination.CreateNewScenario(_labSat, DateTime.UtcNow);
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PartitionedScenario"/> class.
        /// </summary>
        /// <param name="labSat">The associated LabSat.</param>
        /// <param name="filename">The filename of the scenario to replay.</param>
        /// <param name="chunkSize">The maximum size, in bytes, of each scenario part.</param>
        /// <remarks>
        /// The specified chunk size should be no larger than 2147483648 bytes.
        /// </remarks>
        public PartitionedScenario(ILabSat labSat, string filename, long chunkSize = TwoGB)
        {
            // The mode switches to replay only when the file exists; otherwise the instance stays
            // in record mode with no parts and a null current scenario.
            _mode = LabSatMode.Record;
            _labSat = labSat;
            _labSat2 = labSat as ILabSat2;
            _chunkSize = chunkSize;

            if (File.Exists(filename))
            {
                // We're in replay mode
                _mode = LabSatMode.Replay;

                // Open the scenario part
                // Clear the parts
                _scenarios.Clear();

                // The part type is chosen by the unit type, not by the file, so a LabSat 2 unit
                // always opens the file as a LabSat 2 part.
                IScenarioPart part = null;
                if (_labSat2 == null)
                {
                    part = new LabSat1ScenarioPart(labSat, filename, null);
                }
                else
                {
                    part = new LabSat2ScenarioPart(labSat, filename, null);
                }
                _currentScenario = part;

                // Follows the chain of parts that each part reports as its successor, so the list
                // holds the opened file and every later part in order.
                while (part != null)
                {
                    _scenarios.AddLast(part);
                    part = part.NextScenario;
                }

                // In replay the total is fixed at the sum of all part sizes; only recording adds
                // to it afterwards.
                lock (totalBytesLock)
                {
                    _totalBytes = _scenarios.Sum(s => s.Size);
                }

                Logger.Debug("Scenario consists of parts: {0}", string.Join(", ", _scenarios.Select(s => s.Name)));
            }
        }

        /// <summary>
        /// Occurs when the scenario destination changes.
        /// </summary>
        public event PartitionedScenarioEventHandler DestinationChanged;

        /// <summary>
        /// Occurs when the scenario file changes.
        /// </summary>
        public event PartitionedScenarioEventHandler FileChanged;

        /// <summary>
        /// Gets the channel mode of this scenario.
        /// </summary>
        /// <value>
        /// The channel mode of this scenario.
        /// </value>
        public ChannelMode ChannelMode
        {
            get
            {
                if (_currentScenario is LabSat2ScenarioPart)
                    return ((LabSat2ScenarioPart)_currentScenario).ChannelMode;
                else
                    return ChannelMode.A1;
            }
        }

        /// <summary>
        /// Gets the list of channel modes that can be used for this scenario.
        /// </summary>
        /// <value>
        /// The list of channel modes that can be used for this scenario.
        /// </value>
        public ChannelMode[] ChannelModeOptions
        {
            get
            {
                if (_currentScenario is LabSat2ScenarioPart)
                    return ((LabSat2ScenarioPart)_currentScenario).ChannelModeOptions;
                else
                    return null;
            }
        }

        /// <summary>
        /// Gets or sets the maximum size, in bytes, of this scenario.
        /// </summary>
        /// <value>
        /// The maximum size, in bytes, of this scenario.
        /// </value>
        public long ChunkSize
        {
            get
            {
                return _chunkSize;
            }
            set
            {
                _chunkSize = value;
                foreach (var destination in _destinations)
                {
                    destination.ChunkSize = _chunkSize;
                }
            }
        }

        /// <summary>
        /// Gets the current number of bytes that have been written to this scenario.
        /// </summary>
        /// <value>
        /// The current number of bytes that have been written to this scenario.
        /// </value>
        public long CurrentBytes
        {
            get
            {
                if (_mode == LabSatMode.Record)
                {
                    lock (totalBytesLock)
                    {
                        return _totalBytes;
                    }
                }
                else
                {
                    // We're in replay mode - we need to return a count which
                    // is the total for all parts leading up to the current
                    // scenario part, plus the current scenarios part's total.
                    var beforeCurrent = 0L;
                    // Position is the size of every earlier part plus the bytes read in the
                    // current one, e.g. parts of 2000 and 3000 bytes, 500 read into the second,
                    // gives 2500.
                    foreach (var p in _scenarios)
                    {
                        if (p == _currentScenario)
                        {
                            // This is it - exit the loop
                            return beforeCurrent + p.CurrentBytes;
                        }
                        beforeCurrent += p.Size;
                    }

                    // We must be in replay and past the end!
                    return beforeCurrent;
                }
            }
        }

        /// <summary>
        /// Gets the current scenario destination (folder).
        /// </summary>
        /// <value>
        /// The current scenario destination (folder).
        /// </value>
        public IScenarioDestination CurrentDestination
        {
            get
            {
                // While a destination change is pending, the previous destination is still
                // reported until the next part actually takes over.
                return _lastDestination ?? _currentDestination;
            }
        }

        public IScenario CurrentScenario
        {
            get
            {
                return _currentScenario;
            }
        }

        public long CurrentSeconds
        {
            get
            {
                // Whole seconds only, because the division is integer division; a null current
                // part reports zero.
                if (_currentScenario != null)
                    return CurrentBytes / _currentScenario.BytesPerSecond;
                return 0;
            }
            set
            {
                // Finds the part whose cumulative length covers the requested second and seeks
                // within it; e.g. lengths 100 and 100 with value 150 select the second part at 50
                // seconds. A value past the end changes nothing.
                var totals = 0L;
                foreach (var p in _scenarios)
                {
                    if (value < p.Length + totals)
                    {
                        _currentScenario = p;
                        _currentScenario.CurrentSeconds = value - totals;
                        break;
                    }

                    totals += p.Length;
                }
            }
        }

        /// <summary>
        /// Gets the description of the current scenario part.
        /// </summary>
        /// <value>
        /// The description of the current scenario part.
        /// </value>
        public string Description
        {
            get
            {
                return _description;
            }
            set
            {
                _description = value;
                if (_currentScenario is LabSat2ScenarioPart)
                {
                    ((LabSat2ScenarioPart)_currentScenario).Description = _description;
                }
            }
        }

        /// <summary>
        /// Gets the list of available scenario destinations (folders).
        /// </summary>
        /// <value>
        /// The list of available scenario destinations (folders).
        /// </value>
        public IList<IScenarioDestination> Destinations
        {
            get
            {
                return _destinations;
            }
        }

        /// <summary>
        /// Gets the total length, in seconds, of the scenario.
        /// </summary>
        /// <value>
        /// The total length, in seconds, of the scenario.
        /// </value>
        /// <remarks>
        /// The total length is calculated based on the current size of the scenario
        /// which, depending on the current record mode, may grow.
        /// </remarks>
        public long Length
        {
            get
            {
                lock (totalBytesLock)
                {
                    // Like CurrentSeconds, this uses the byte rate of the current part for the
                    // whole total, so it assumes all parts share one rate.
                    return _currentScenario == null ? 0 : _totalBytes / _currentScenario.BytesPerSecond;
                }
            }
        }

        /// <summary>
        /// Gets the full path of the scenario file.
        /// </summary>
        /// <value>
        /// The full path of the scenario file.
        /// </value>
        public string Name
        {
            get { return _currentScenario.Name; }
        }

        /// <summary>
        /// Gets the next scenario destination (folder).
        /// </summary>
        /// <value>
        /// The next scenario destination (folder).
        /// </value>
        public IScenarioDestination NextDestination
        {
            get
            {
                // Searches forward from the current destination, wrapping round, for the first
                // enabled one; the current destination itself is checked last, at i equal to
                // Count.
                var index = _destinations.IndexOf(_currentDestination);
                Logger.Trace("Current destination is index {0} of {1}", index, _destinations.Count);

                for (int i = 1; i <= _destinations.Count; i++)
                {
                    var position = (index + i) % _destinations.Count;
                    Logger.Debug("Testing destination {0} ( = {1} + {2} % {3})", position, index, i, _destinations.Count);
                    if (_destinations[position].Enabled)
                    {
                        Logger.Debug("Current destination is index {0} of {1}, moving to {2}", index, _destinations.Count, position);
                        if (_destinations.Count == 0)
                            return null;
                        // The chosen destination is reset before it is handed out, so it is ready
                        // to take new parts.
                        _destinations[position].Reset();
                        return _destinations[position];
                    }

                    Logger.Debug("Destination {0} ({1}) skipped as disabled", i, _destinations[position].Folder);
                }

                // When no destination is enabled, the current one is reset and reused.
                _currentDestination.Reset();
                return _currentDestination;
            }
        }

        /// <summary>
        /// Gets or sets the next scenario part.
        /// </summary>
        /// <value>
        /// The next scenario part.
        /// </value>
        public IScenario NextScenario
        {
            get
            {
                return _nextScenario;
            }
            set
            {
                _nextScenario = value as IScenarioPart;
            }
        }

        /// <summary>
        /// Gets the scenario folder.
        /// </summary>
        /// <value>
        /// The scenario folder.
        /// </value>
        public string Path
        {
            get
            {
                return _folder;
            }
        }

        /// <summary>
        /// Gets the LabSat 2 Unit Configuration.
        /// </summary>
        /// <value>
        /// The LabSat 2 Unit Configuration.
        /// </value>
        /// <remarks>
        /// Relevant only for scenarios recorded on a LabSat 2 series unit.
        /// </remarks>
        public IUnitConfiguration RecorderConfiguration
        {
            get
            {
                if (_currentScenario is LabSat2ScenarioPart)
                    return ((LabSat2ScenarioPart)_currentScenario).RecorderConfiguration;
                return null;
            }
        }

        /// <summary>
        /// Gets the LabSat 2 Unit Identification.
        /// </summary>
        /// <value>
        /// The LabSat 2 Unit Identification.
        /// </value>
        /// <remarks>
        /// Relevant only for scenarios recorded on a LabSat 2 series unit.
        /// </remarks>
        public IUnitIdentification RecorderIdentification
        {
            get
            {
                if (_currentScenario is LabSat2ScenarioPart)
                    return ((LabSat2ScenarioPart)_currentScenario).RecorderIdentification;
                return null;
            }
        }

        /// <summary>
        /// Gets the LabSat 2 Unit Configuration.
        /// </summary>
        /// <value>
        /// The LabSat 2 Unit Configuration.
        /// </value>
        /// <remarks>
        /// Relevant only for scenarios recorded on a LabSat 2 series unit.
        /// </remarks>
        public IUserConfiguration RecorderUserConfiguration
        {
            get
            {
                if (_currentScenario is LabSat2ScenarioPart)
                    return ((LabSat2ScenarioPart)_currentScenario).RecorderUserConfiguration;
                return null;
            }
        }

        /// <summary>
        /// Gets the total size, in bytes, of the scenario.
        /// </summary>
        /// <value>
        /// The total size, in bytes, of the scenario.
        /// </value>
        public long Size
        {
            get
            {
                lock (totalBytesLock)
                {
                    return _totalBytes;
                }
            }
        }

        /// <summary>
        /// Gets the LabSat scenario file format version.
        /// </summary>
        /// <value>
        /// The LabSat scenario file format version.
        /// </value>
        /// <remarks>
        /// The version indicates the format of the .ls or .ls2 scenario file, i.e. its contents.
        /// </remarks>
        public int Version
        {
            get { return _currentScenario.Version; }
        }

        /// <summary>
        /// Adds the specified destination (folder).
        /// </summary>
        /// <param name="folder">The folder path.</param>
        /// <param name="minDriveFreeSpace">The minimum drive free space in megabytes.</param>
        /// <param name="overwrite">if set to <c>true</c> then allow this destination to be overwritten.</param>
        /// <param name="enabled">if set to <c>true</c> then this destination can be used.</param>
        public void AddDestination(string folder, byte minDriveFreeSpace, bool overwrite, bool enabled = true)
        {
            Logger.Debug("Adding destination {0} with minimum space {1} and set to overwrite {2}", folder, minDriveFreeSpace, overwrite);

            if (_destinations == null)
            {
                _destinations = new List<IScenarioDestination>();
            }
            // A new destination takes the current chunk size and does not become current unless no
            // part exists yet.
            _destinations.Add(new ScenarioDestination(_labSat, this, folder, minDriveFreeSpace, overwrite) { ChunkSize = ChunkSize, Enabled = enabled });

            // The first enabled destination gets a part as soon as one is added; a failure here is
            // only logged, so the current scenario can remain null.
            if (_currentScenario == null)
            {
                _currentDestination = _destinations.FirstOrDefault(d => d.Enabled);
                if (_currentDestination != null)
                {
                    try
                    {
                        _currentScenario = _currentDestination.CreateNewScenario(_labSat, System.DateTime.UtcNow);
                        Logger.Debug("Scenario created in first destination");
                    }
                    catch (Exception ex)
                    {
                        Logger.ErrorException("Exception creating first scenario", ex);
                    }
                }
            }

            if (Logger.IsTraceEnabled)
            {
                Logger.Debug("Destinations are now:");
                foreach (var d in _destinations)
                {
                    Logger.Trace("{0} {1} {2} {3}", d.Folder, d.MaximumSize, d.Overwrite, d.Enabled);
                }
            }
        }

        /// <summary>
        /// Enables the destination at the specified folder.
        /// </summary>
        /// <param name="folder">The destinations folder.</param>
        public void EnableDestination(string folder)
        {
            foreach (var dest in Destinations.Where(d => d.Folder == folder))
                dest.Enabled = true;
        }

        /// <summary>
        /// Disables the destination at the specified folder.
        /// </summary>
        /// <param name="folder">The destinations folder.</param>
        public void DisableDestination(string folder)
        {
            foreach (var dest in Destinations.Where(d => d.Folder == folder))
                dest.Enabled = false;
        }

        public bool DestinationIsEnabled(string folder)
        {
            var dest = Destinations.FirstOrDefault(d => d.Folder == folder);
            return (dest != null && dest.Enabled);
        }

        /// <summary>
        /// Closes the current scenario.
        /// </summary>
        public void Close()
        {
            _currentScenario.Close();
        }

        /// <summary>
        /// Moves the next destination.
        /// </summary>
        public void MoveNextDestination()
        {
            Logger.Debug("Move to the next destination");
            // The flag makes the next part switch raise DestinationChanged and clear the
            // remembered last destination.
            _movedToNextDestination = true;
            _lastDestination = _currentDestination;
            _currentDestination = NextDestination;
            MoveNextScenario();
        }

        /// <summary>
        /// Moves the next destination specifying the path.
        /// </summary>
        /// <param name="path">The path to the scenario.</param>
        public void MoveNextDestination(string path)
        {
            Logger.Debug("Move to the destination {0}", path);
            _movedToNextDestination = true;
            // An unknown path leaves the current destination as it is, but the part still
            // advances.
            var dest = _destinations.FirstOrDefault(d => d.Folder == path);
            if (dest != null)
            {
                _lastDestination = null;
                _currentDestination = dest;
            }
            MoveNextScenario();
        }

        /// <summary>
        /// Moves the next scenario part.
        /// </summary>
        public void MoveNextScenario()
        {
            Logger.Debug("Move to the next scenario");
            // Any part already prepared is closed and its file deleted, so the new part is created
            // in the newly chosen destination.
            _openingNextScenario = true;
            if (NextScenario != null)
            {
                NextScenario.Close();
                File.Delete(NextScenario.Name);
            }
            NextScenario = GetNextScenario(DateTime.UtcNow);

            InternalMoveNextScenario();
        }

        /// <summary>
        /// Opens a new write stream.
        /// </summary>
        public void OpenWriteStream()
        {
            if (_currentScenario == null)
            {
                MoveNextScenario();
            }
            _currentScenario.OpenWriteStream();
        }

        /// <summary>
        /// Reads the specified number of bytes.
        /// </summary>
        /// <param name="count">The number of bytes to read.</param>
        /// <returns></returns>
        /// <remarks>
        /// This method is intended for replay purposes, hence the operation
        /// is limited to the current scenario data.
        /// </remarks>
        public byte[] ReadBytes(int count)
        {
            // A short read from one part is completed from the following parts, so replay runs
            // across part boundaries; the result is shorter than requested only at the end of the
            // last part.
            var data = _currentScenario.ReadBytes(count);
            while (data.Length < count)
            {
                if (_currentScenario == _scenarios.Last())
                    break;
                var nextScenarioNode = _scenarios.Find(_currentScenario).Next;
                if (nextScenarioNode == null) break;
                _currentScenario = nextScenarioNode.Value;
                var data2 = _currentScenario.ReadBytes(count - data.Length);
                var data3 = new byte[data.Length + data2.Length];
                Array.Copy(data, data3, data.Length);
                Array.Copy(data2, 0, data3, data.Length, data2.Length);
                data = data3;
            }

            return data;
        }

        /// <summary>
        /// Reads the specified number of bytes.
        /// </summary>
        /// <param name="count">The number of bytes to read.</param>
        /// <param name="readCount">The count read.</param>
        /// <returns>
        /// The pointer of the shorts that were read.
        /// </returns>
        public virtual IntPtr ReadShorts(int count, out int readCount)
        {
            var data = this.ReadShorts(count);
            readCount = data.Length;
            // The array stays pinned until the next call, so the returned pointer remains valid
            // until then.
            if (_pinnedShorts.IsAllocated)
                _pinnedShorts.Free();
            _pinnedShorts = GCHandle.Alloc(data, GCHandleType.Pinned);
            return _pinnedShorts.AddrOfPinnedObject();
        }

        /// <summary>
        /// Reads the specified number of shorts.
        /// </summary>
        /// <param name="count">The number of shorts to read.</param>
        /// <returns></returns>
        /// <remarks>
        /// This method is intended for replay purposes, hence the operation
        /// is limited to the current scenario data.
        /// </remarks>
        public short[] ReadShorts(int count)
        {
            var data = _currentScenario.ReadShorts(count);
            while (data.Length < count)
            {
                if (_currentScenario == _scenarios.Last())
                    break;
                var nextScenarioNode = _scenarios.Find(_currentScenario).Next;
                if (nextScenarioNode == null) break;
                _currentScenario = nextScenarioNode.Value;
                // Each next part is rewound before reading, so reading starts at its beginning.
                _currentScenario.ResetStream();
                var data2 = _currentScenario.ReadShorts(count - data.Length);
                var data3 = new short[data.Length + data2.Length];
                Array.Copy(data, data3, data.Length);
                Array.Copy(data2, 0, data3, data.Length, data2.Length);
                data = data3;
            }
            return data;
        }

        /// <summary>
        /// Refreshes this instance by re-reading the scenario file.
        /// </summary>
        public void Refresh()
        {
            foreach (var part in _scenarios)
            {
                part.Refresh();
            }
            _currentScenario.Refresh();
        }

        /// <summary>
        /// Removes the destination at the specified index.
        /// </summary>
        /// <param name="path">The destination path.</param>
        public void RemoveDestination(string path)
        {
            Logger.Debug("Removing destination {0}", path);
            if (_destinations == null || _destinations.Count == 0)
                return;

            var dest = _destinations.FirstOrDefault(d => d.Folder == path);

            // The current destination is left before it is removed, so recording never points at a
            // destination that is no longer in the list.
            if (dest == _currentDestination)
            {
                Logger.Debug("We're removing the current destination, so move to the next before we remove it.");
                MoveNextDestination();
            }

            if (dest != null)
                _destinations.Remove(dest);

            if (Logger.IsTraceEnabled)
            {
                Logger.Debug("Destinations are now:");
                foreach (var d in _destinations)
                {
                    Logger.Debug("{0} {1} {2}", d.Folder, d.MaximumSize, d.Overwrite);
                }
            }
        }

        /// <summary>
        /// Resets the stream position.
        /// </summary>
        /// <remarks>
        /// Not supported for a partitioned scenario.
        /// </remarks>
        public void ResetStream()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Starts recording fom the specified position in this instance.
        /// </summary>
        /// <param name="seconds">The second.</param>
        public void StartFrom(long seconds)
        {
            this.CurrentSeconds = seconds;
        }

        /// <summary>
        /// Writes the bytes.
        /// </summary>
        /// <param name="bytes">The bytes to be written to the scenario files.</param>
        public void WriteBytes(byte[] bytes)
        {
            _currentScenario.WriteBytes(bytes);
            // The lock is held only for the scenario total; the destination byte count is updated
            // outside it.
            lock (totalBytesLock)
                _totalBytes += bytes.Length;
            _currentScenario.Destination.CurrentBytes += bytes.Length;
            CheckSize();
        }

        /// <summary>
        /// Writes the specified shorts.
        /// </summary>
        /// <param name="shorts">The shorts.</param>
        public void WriteShorts(short[] shorts)
        {
            try
            {
                _currentScenario.WriteShorts(shorts);
                // Each short is two bytes, so the counts grow by twice the number of shorts.
                lock (totalBytesLock)
                    _totalBytes += shorts.Length * 2;
                _currentScenario.Destination.CurrentBytes += shorts.Length * 2;
                CheckSize();
            }
            catch (InvalidOperationException)
            {
                MoveNextDestination();
            }
        }

        /// <summary>
        /// Checks the size of the current scenario, and moves to the next (or creates next) scenario if required.
        /// </summary>
        protected void CheckSize()
        {
            // A part that has reached the chunk size is swapped for the prepared next part. If no
            // next part is ready, InternalMoveNextScenario throws.
            if (_currentScenario.CurrentBytes >= _chunkSize)
            {
                Logger.Trace("Size has exceed chunk size - moving to next scenario");
                InternalMoveNextScenario();
                _drivePrepped = false;
                return;
            }

            // At 75% of the chunk size the next part is created on a pool thread, so its creation
            // does not hold up writing. The flag stops the work being queued more than once.
            if (_nextScenario == null && !_openingNextScenario && _currentScenario.CurrentBytes > _chunkSize * 0.75)
            {
                Logger.Trace("Scenario size is now greater than 0.75 * chunk size - creating next scenario ready for use");
                _openingNextScenario = true;
                ThreadPool.QueueUserWorkItem(s =>
                {
                    var startTime = DateTime.UtcNow;
                    if (CurrentScenario != null)
                    {
                        // The byte rate used here is a fixed base rate, doubled for the
                        // single-channel modes A1 and B1 and multiplied by four for other LabSat 2
                        // modes. The start time is estimated from the bytes left; e.g. 409,200,000
                        // bytes left at a doubled rate of 4,092,000 gives 100 seconds.
                        int usPerSecond = 2046000;
                        var ls2 = _labSat as ILabSat2;
                        if (ls2 != null)
                        {
                            usPerSecond *= (ls2.ChannelMode == ChannelMode.A1 || ls2.ChannelMode == ChannelMode.B1 ? 2 : 4);
                        }
                        var currentSeconds = (_chunkSize - CurrentScenario.CurrentBytes) * 1.0 / usPerSecond;
                        startTime = DateTime.UtcNow + TimeSpan.FromSeconds(currentSeconds);
                        Logger.Trace("There are {0} seconds left of the current scenario, so setting the start time of the next to {1}", currentSeconds, startTime);
                    }

                    NextScenario = GetNextScenario(startTime);
                    _openingNextScenario = false;
                });
            }
            else if (_nextScenario != null && !_drivePrepped && _currentScenario.CurrentBytes > _chunkSize * 0.975)
            {
                Logger.Trace("Scenario is now 0.025 * chunk size away from moving to next scneario - wake up HDD by creating dummy file");
                _drivePrepped = true;
                ThreadPool.QueueUserWorkItem(s =>
                {
                    // Create a dummy .test.txt file just to wake up the drive
                    var name = NextScenario.Path + ".test.txt";
                    var sw = File.CreateText(name);
                    sw.WriteLine();
                    sw.Close();
                    File.Delete(name);
                });
            }
        }

        /// <summary>
        /// Gets the next scenario part for use in this scenario.
        /// </summary>
        /// <param name="startTime">The start time.</param>
        /// <returns>The next scenario part to use</returns>
        protected IScenarioPart GetNextScenario(DateTime startTime)
        {
            // The current part's name is passed along when it exists, so the destination can base
            // the new part on it.
            var scenario = _currentDestination.CreateNewScenario(_labSat, startTime, CurrentScenario == null ? null : CurrentScenario.Name);

            var tries = 0;
            while (scenario == null)
            {
                // Each destination may be tried about twice; after that, null is returned and the
                // caller is left without a next part.
                if (tries++ > 2 * _destinations.Count)
                {
                    Logger.Error("Could not get a scenario in 2 iterations through all destinations");
                    _openingNextScenario = false;
                    return null;
                }
                Logger.Debug("The current destination has returned a null new scenario");
                _lastDestination = _currentDestination;
                _currentDestination = NextDestination;
                scenario = _currentDestination.CreateNewScenario(_labSat, startTime, CurrentScenario == null ? null : CurrentScenario.Name);
                _movedToNextDestination = true;
            }

            _openingNextScenario = false;
            return scenario;
        }

        /// <summary>
        /// Internals the move next scenario.
        /// </summary>
        protected void InternalMoveNextScenario()
        {
            Logger.Trace("Internally moving to the next scenario");
            _lastScenario = _currentScenario;
            // The old part is closed on a pool thread so that writing can continue without waiting
            // for the close.
            ThreadPool.QueueUserWorkItem(s => { if (_lastScenario != null) _lastScenario.Close(); _lastScenario = null; });
            // The switch needs a prepared next part, so this order matters: CheckSize or
            // MoveNextScenario must fill in the next part first.
            if (_nextScenario == null)
            {
                Logger.Trace("No next scenario, must be out of space");
                throw new Exception("Out of space");
            }

            // Move to the next scenario
            _currentScenario = _nextScenario;
            _nextScenario = null;
            // DestinationChanged is raised only when a destination change was recorded, and before
            // FileChanged.
            if (_movedToNextDestination)
            {
                var handler2 = this.DestinationChanged;
                if (handler2 != null)
                {
                    handler2(this, new PartitionedScenarioEventArgs { Destination = _currentDestination.Folder });
                }
                _lastDestination = null;
                _movedToNextDestination = false;
            }

            var handler = this.FileChanged;
            if (handler != null)
            {
                handler(this, new PartitionedScenarioEventArgs());
            }
        }
    }
}
