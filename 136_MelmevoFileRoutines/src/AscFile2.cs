using Melmevo.DataSource;
using Melmevo.DataSource.CanFd;
using Melmevo.FileRoutines.Can_Fd_Files;
using Melmevo.Utilities;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Messaging;
using System.Text;

namespace Melmevo.FileRoutines
{
    /// <summary>
    /// Class to handle ASC file loading and parsing
    /// </summary>
    public partial class AscFile2 : IDisposable
    {
        #region Fields

        /// <summary>
        /// memory mapped file used to access the ascii file data
        /// </summary>
        private MemoryMappedFile memoryMapFile;

        /// <summary>
        /// memory mapped file eccessor used to access the ascii file data
        /// </summary>
        private MemoryMappedViewAccessor memoryMappedViewAccessor;

        private const string synctimeString = "synctime:";
        private const string busString = "// bus";

        /// <summary>
        /// holds the curson position for sequential scans through the files
        /// </summary>
        private Dictionary<string, int> sequentialDataAccessMessageCursor = new Dictionary<string, int>();
        private Dictionary<string, string> sequentialDataAccessSignalMessageId = new Dictionary<string, string>();

        #endregion

        #region Properties
        /// <summary>
        /// Gets the listing of available Can Signals from DBC file.
        /// </summary>
        public Dictionary<string, ReadOnlyCollection<CanFullSignal>> AvailableCanSignals { get; private set; } = new Dictionary<string, ReadOnlyCollection<CanFullSignal>>();

        /// <summary>
        /// Gets the listing of buses in file
        /// </summary>
        public readonly Dictionary<string, string> Buses = new Dictionary<string, string>();

        /// <summary>
        /// Gets the time of the last event in the ASC File.
        /// </summary>
        public double EndTime { get; private set; } = double.MinValue;

        /// <summary>
        /// Gets the time of the first event in the ASC File.
        /// </summary>
        public double StartTime { get; private set; } = double.MaxValue;

        /// <summary>
        /// Gets list of messages in ASC file with their location and file position.
        /// </summary>
        public Dictionary<string, Dictionary<string, List<(double Time, long Location, int Length)>>> MessageIdentifiers { get; private set; } = new Dictionary<string, Dictionary<string, List<(double Time, long Location, int Length)>>>();

        /// <summary>
        /// Gets the sync time from ASC File
        /// </summary>
        public uint SyncTime { get; private set; } = 0;

        private readonly object cancelLoadRequestLock = new object();
        private bool cancelLoadRequestBackingField = false;

        /// <summary>
        /// Gets and sets the Can Signals from DBC files
        /// </summary>
        public Dictionary<string, List<CanFullSignal>> DataBaseSignals { get; set; } = new Dictionary<string, List<CanFullSignal>>();

        /// <summary>
        /// static flag to indicate if a data offset and length has been supplied with the observer when reading data lines
        /// </summary>
        public static bool UseDataStartAndLength = false;

        /// <summary>
        /// Split separator for message lines. Empty entries are removed, so runs of spaces count as
        /// one.
        /// </summary>
        private static char[] SpaceDelim = new[] { ' ' };

        /// <summary>
        /// Gets whether Ascii file is CAN or CAN FD format.
        /// </summary>
        private bool IsCanFd { get; set; } = false;

        /// <summary>
        /// Set false once Load finishes, whether it was cancelled or not.
        /// </summary>
        private bool IsLoading { get; set; } = true;

        private object MessageIdentifierLock { get; set; } = new object();

        /// <summary>
        /// Set by ParseData and cleared by Load when a throttled refresh of the matching signals
        /// runs.
        /// </summary>
        private bool NewIdentifierFound = false;
        /// <summary>
        /// Tick count after which a pending refresh may run, set 200 ms after the latest new
        /// identifier.
        /// </summary>
        private long UpdateMatchingSignalsTime = 0;
        /// <summary>
        /// Key that stands for every bus, both in DataBaseSignals and as an argument to
        /// GetMatchingSignals.
        /// </summary>
        private string AllBuses = "AllBuses";
        #endregion
        /// <summary>
        /// Gets the filename currently loaded in the file parser
        /// </summary>
        public string FileName { get; private set; }

        #region Helper Properties
        /// <summary>
        /// Token index of the bus after splitting a message line on spaces: 1 for CAN, 2 for CAN
        /// FD.
        /// </summary>
        private int BusIdPosition
        {
            get { return IsCanFd ? 2 : 1; }
        }

        private bool CancelLoadRequested
        {
            get { return cancelLoadRequestBackingField; }
            set
            {
                // The lock is taken only when the value actually changes. Reads are not locked.
                if (value != cancelLoadRequestBackingField)
                {
                    lock (cancelLoadRequestLock)
                    {
                        cancelLoadRequestBackingField = value;
                    }
                }
            }
        }

        /// <summary>
        /// Gets the exception that occured while loading a file.
        /// </summary>
        public Exception LoadException { get; private set; }

        /// <summary>
        /// Token index of the hex identifier: 2 for CAN, 4 for CAN FD.
        /// </summary>
        private int IdPosition
        {
            get { return IsCanFd ? 4 : 2; }
        }
        /// <summary>
        /// Token index of the data byte count: 5 for CAN, 9 for CAN FD. The data bytes follow it
        /// one per token.
        /// </summary>
        private int LengthPosition
        {
            get { return IsCanFd ? 9 : 5; }
        }

        #endregion
        #region Public Methods

        /// <summary>
        /// Load file into the parser object
        /// </summary>
        /// <param name="filename"></param>
        public async Task LoadAsync(string filename)
        {
            await Task.Run(() => Load(filename));
        }

        /// <summary>
        /// Indexes every Tx and Rx line by bus and identifier with its time, file position and
        /// length. It also collects bus names and the sync time, and sends progress, bus and
        /// identifier messages along the way.
        /// </summary>
        public void Load(string filename)
        {
            FileName = filename;
            CancelLoadRequested = false;
            var buses = new Dictionary<string, string>();
            var messageNames = new Dictionary<string, string>();
            var length = new FileInfo(filename).Length;
            long readPositionInFile = 0;
            long startByte = 0;
            int dataLength = 0;
            bool? isCanFd = null;
            var updateStatus = 0.0;

            try
            {
                // The file is opened read only and shared for reading. leaveOpen is false, so
                // disposing the map also closes the stream.
                memoryMapFile = MemoryMappedFile.CreateFromFile(File.Open(filename, FileMode.Open, FileAccess.Read, FileShare.Read), null, 0, MemoryMappedFileAccess.Read, HandleInheritability.None, false);
                // The accessor stays open after Load returns. GetValueAt and GetAjustedCorrectTime
                // read lines from it by their stored position, and Dispose releases it.
                memoryMappedViewAccessor = memoryMapFile.CreateViewAccessor(0, 0, MemoryMappedFileAccess.Read);
                using (var mmStream = memoryMapFile.CreateViewStream(0, 0, MemoryMappedFileAccess.Read))
                using (TextReader reader = new StreamReader(mmStream))
                {
                    string line;
                    // Cancellation is checked once per line, so a cancel stops the load after the
                    // current line.
                    while (((line = reader.ReadLine()) != null) && !this.CancelLoadRequested)
                    {
                        // Each line's byte size is its ASCII byte count plus the bytes of its line
                        // ending, one or two, read from the file just after the line. The stored
                        // file positions are built from this sum.
                        dataLength = Encoding.ASCII.GetByteCount(line);
                        if (startByte + dataLength < length && memoryMappedViewAccessor.ReadByte(startByte + dataLength) == '\r')
                            dataLength++;
                        if (startByte + dataLength < length && memoryMappedViewAccessor.ReadByte(startByte + dataLength) == '\n')
                            dataLength++;
                        readPositionInFile += dataLength;
                        // Example: 5,000,000 bytes read of a 20,000,000 byte file gives 0.25,
                        // reported as 25.
                        var newUpdatePercentage = (double)readPositionInFile / length;
                        // A progress message is sent only when the read fraction has grown by more
                        // than 0.01 since the last one. That is at most about 100 messages per
                        // file.
                        if ((newUpdatePercentage - updateStatus) > 0.01)
                        {
                            updateStatus = newUpdatePercentage;
                            WeakReferenceMessenger.Default.Send(FilePerctageReadUpdateMessage.Create(FileName, updateStatus * 100, FilePerctageReadUpdateMessage.LoadStatus.Loading));
                        }

                        // The schema is decided once, from the first Tx or Rx line. The token
                        // positions used by ParseData depend on it, so it must be set before that
                        // line is parsed.
                        if (!isCanFd.HasValue)
                            DetermineCanSchema(ref line, ref isCanFd);

                        // Every line is parsed, including the one that fixed the CAN or CAN FD
                        // schema, so the first message line is indexed with the right token
                        // positions.
                        ParseData(ref line, startByte, buses);

                        // startByte is the offset where the next line begins. It must be updated
                        // only after ParseData, because ParseData records the offset of the
                        // current line.
                        startByte = readPositionInFile;

                        // The signal match is refreshed no sooner than 200 ms after the latest new
                        // identifier. A burst of new identifiers therefore causes one refresh, not
                        // one per identifier.
                        if (NewIdentifierFound && DateTime.Now.Ticks > UpdateMatchingSignalsTime)
                        {
                            NewIdentifierFound = false;
                            GetMatchingSignals(AllBuses);
                        }
                    }
                }
            }
            catch (IOException ex)
            {
                LoadException = ex;
            }
            // A cancelled load reports the last percentage that was sent, not 100.
            WeakReferenceMessenger.Default.Send(FilePerctageReadUpdateMessage.Create(FileName, CancelLoadRequested ? updateStatus * 100 : 100, CancelLoadRequested ? FilePerctageReadUpdateMessage.LoadStatus.Cancelled : FilePerctageReadUpdateMessage.LoadStatus.Complete));
            IsLoading = false;
            // This final refresh catches identifiers whose throttled refresh was still pending
            // when the loop ended.
            if (!this.CancelLoadRequested)
            {
                GetMatchingSignals(AllBuses);
            }
        }

        /// <summary>
        /// Finds the Can Signals from a user selected Dbc File.
        /// </summary>
        /// <param name="filename">Filename of DBC file to be loaded.</param>
        public void LoadDbcFile(string filename)
        {
            LoadDbcFile(filename, AllBuses);
        }

        /// <summary>
        /// Loads and Stores the Can Signals and returns all signals present in the user provided DBC file
        /// </summary>
        public void LoadDbcFile(string filename, string busId)
        {
            if (File.Exists(filename))
            {
                if (!DataBaseSignals.ContainsKey(busId))
                {
                    // Signals added under the same bus id accumulate. Loading the same file twice
                    // adds its signals twice.
                    DataBaseSignals.Add(busId, new List<CanFullSignal>(new CanFdDbcFileReader(filename).Load().ToCanFdFullSignals()));
                }
                else
                    DataBaseSignals[busId].AddRange(new List<CanFullSignal>((new CanFdDbcFileReader(filename).Load().ToCanFdFullSignals())));
                // Only the affected bus is refreshed, except for AllBuses, which refreshes every
                // bus.
                GetMatchingSignals(busId);
            }
        }

        public void CancelCurrentAction()
        {
            CancelLoadRequested = true;
        }

        public void SetCustomSignals(List<CanFullSignal> signals)
        {
            SetCustomSignals(signals, AllBuses);
        }

        public void SetCustomSignals(List<CanFullSignal> signals, string busId)
        {
            if (!DataBaseSignals.ContainsKey(busId))
            {
                DataBaseSignals.Add(busId, new List<CanFullSignal>(signals));
            }
            else
                DataBaseSignals[busId].AddRange(new List<CanFullSignal>((signals)));
            GetMatchingSignals(busId);
        }

        public void ClearAllCanSignals()
        {
            // After clearing, the refresh removes every bus entry from AvailableCanSignals,
            // because no bus has a matching signal any more.
            DataBaseSignals.Clear();
            GetMatchingSignals(AllBuses);
        }

        /// <summary>
        /// Returns, for each requested signal found on the given bus, the decoded values and their time stamps
        /// for the messages between the start and end times.
        /// </summary>
        /// <param name="busId">The bus the signals are read from.</param>
        /// <param name="signals">The CanFullSignals to be extracted from the asc file.</param>
        /// <param name="startTimeAscFile">Time of the first message to be used.</param>
        /// <param name="endTimeAscFile">Messages at or after this time are not used.</param>
        /// <returns>tuple item 1 - CanFullSignal, item 2 collection of tuples of time signal and value</returns>
        public async Task<IEnumerable<(CanFullSignal Signal, List<(double time, double value)>)>> GetCanSignalValuesAsync(string busId, List<CanFullSignal> signals, double startTimeAscFile, double endTimeAscFile)
        {
            return await ExtractCanSignalValuesAsync(busId, signals, startTimeAscFile, endTimeAscFile);
        }

        /// <summary>
        /// Returns Can Signal Values (see above for description)
        /// </summary>
        /// <param name="signals"></param>
        /// <param name="startTimeAscFile"></param>
        /// <returns></returns>
        public async Task<IEnumerable<(CanFullSignal Signal, List<(double time, double value)>)>> GetCanSignalValuesAsync(string busId, List<CanFullSignal> signals, double startTimeAscFile)
        {
            return await ExtractCanSignalValuesAsync(busId, signals, startTimeAscFile, double.MaxValue);
        }

        public async Task<IEnumerable<(CanFullSignal Signal, List<(double time, double value)>)>> GetCanSignalValuesAsync(string busId, List<CanFullSignal> signals)
        {
            return await ExtractCanSignalValuesAsync(busId, signals, double.MinValue, double.MaxValue);
        }

        /// <summary>
        /// gets any matching signals for messages in the asc file alone
        /// ignoring any bth information
        /// </summary>
        private void GetMatchingSignals(string busId)
        {
            var availableCanSignals = new List<CanFullSignal>();
            var requiredBuses = new List<string>();
            var requiredDataBaseSignals = new List<CanFullSignal>();

            // For AllBuses, every bus found in the file is matched against the signals of every
            // database entry. For a single bus, its own signals and the AllBuses signals are both
            // used.
            if (string.Equals(busId, AllBuses))
            {
                lock (MessageIdentifierLock)
                {
                    Buses.ForEach(b => requiredBuses.Add(b.Key));
                }
                DataBaseSignals.ForEach(db => requiredDataBaseSignals.AddRange(db.Value));
            }
            else
            {
                requiredBuses.Add(busId);
                if (DataBaseSignals.ContainsKey(busId))
                    requiredDataBaseSignals.AddRange(DataBaseSignals[busId]);
                if (DataBaseSignals.ContainsKey(AllBuses))
                    requiredDataBaseSignals.AddRange(DataBaseSignals[AllBuses]);
            }


            lock (MessageIdentifierLock)
            {
                foreach (var bus in requiredBuses)
                {
                    // A new list is made for each bus, because the ReadOnlyCollection created over
                    // it wraps the list rather than copying it.
                    availableCanSignals = new List<CanFullSignal>();
                    // The entry for a bus is always removed first. A bus with no matching signal ends
                    // up with no entry rather than an empty one.
                    if (AvailableCanSignals.ContainsKey(bus))
                        AvailableCanSignals.Remove(bus);

                    // The lock keeps the identifier dictionaries from being added to by a load running
                    // on another thread during this scan.
                    lock (MessageIdentifierLock)
                    {
                        if (MessageIdentifiers.ContainsKey(bus))
                        {
                            if (MessageIdentifiers[bus].Count > 0)
                            {
                                if (requiredDataBaseSignals.Count > 0)
                                {
                                    foreach (CanFullSignal signal in requiredDataBaseSignals)
                                    {
                                        var messageIDs = MessageIdentifiers[bus].Select(x => x.Key).ToList();
                                        // A signal is available on a bus when its identifier key
                                        // appears there, ignoring case.
                                        if (messageIDs.Contains(GetAscIdentifier(signal), StringComparer.OrdinalIgnoreCase))
                                            availableCanSignals.Add(signal);
                                    }
                                }
                            }
                        }
                    }
                    if (availableCanSignals.Count > 0)
                    {
                        AvailableCanSignals.Add(bus, new ReadOnlyCollection<CanFullSignal>(availableCanSignals));
                    }
                }
            }

            // Receivers get the live AvailableCanSignals dictionary, not a copy.
            WeakReferenceMessenger.Default.Send(AvailableCanSignalsUpdatedMessage.Create(FileName, AvailableCanSignals));
        }

        /// <summary>
        /// This method requires that the decode method be called first so that all available signals can be decoded and stored.
        /// </summary>
        /// <param name="busid"></param>
        /// <param name="signal"></param>
        /// <param name="atTime"> the map function will try to find the closest or exact match to the requested time... this
        /// should be accurate enough as there will be multiple messages per seconds</param>
        /// <returns></returns>
        public double? GetValueAt(string busid, CanFullSignal signal, double atTime)
        {
            // Returns null when the bus or the signal's message is not in the file.
            if (!this.MessageIdentifiers.ContainsKey(busid)) return null;

            var messageid = GetAscIdentifier(signal);

            var matchingMessageId = MessageIdentifiers[busid].FirstOrDefault(c => string.Compare(c.Key, messageid, true) == 0).Key;

            if (matchingMessageId == null)
                return null;

            // this check ensures that the dictionary to track start points for each signals is initialised for that 
            // message ID. 
            if (!sequentialDataAccessMessageCursor.ContainsKey(matchingMessageId))
            {
                // if the class level dictionary does not contain this message id, create a new
                // item in the dictionary and set the index of the messages to be the start of the file.
                sequentialDataAccessMessageCursor[matchingMessageId] = 0;
            }

            var messagesToCheck = MessageIdentifiers[busid][matchingMessageId];

            // A cursor past the end of the list is clamped to the last message.
            if (!(sequentialDataAccessMessageCursor[matchingMessageId] < messagesToCheck.Count))
            {
                sequentialDataAccessMessageCursor[matchingMessageId] = messagesToCheck.Count - 1;
            }

            var time = messagesToCheck[sequentialDataAccessMessageCursor[matchingMessageId]].Time;
            // Steps forward until the cursor's message is the first one later than atTime, or the
            // last message is reached.
            while (time <= atTime && sequentialDataAccessMessageCursor[matchingMessageId] < messagesToCheck.Count - 1)
            {
                sequentialDataAccessMessageCursor[matchingMessageId]++;
                time = messagesToCheck[sequentialDataAccessMessageCursor[matchingMessageId]].Time;
            }

            // At cursor 0 there is no earlier message, so the previous time equals the current
            // time and no interpolation is done.
            var previousTime = (sequentialDataAccessMessageCursor[matchingMessageId] > 0 ?
                messagesToCheck[sequentialDataAccessMessageCursor[matchingMessageId] - 1].Time : time);

            var forwards = false;
            // Steps back while the earlier message is still after atTime. The cursor never goes
            // below 1, so an earlier message always exists. This handles a call with a smaller
            // time than the one before.
            while (previousTime > atTime && sequentialDataAccessMessageCursor[matchingMessageId] > 1)
            {
                sequentialDataAccessMessageCursor[matchingMessageId]--;
                previousTime = messagesToCheck[sequentialDataAccessMessageCursor[matchingMessageId] - 1].Time;
                forwards = true;
            }

            // After stepping back, the current time has to be re-read at the new cursor.
            if (forwards)
            {
                time = messagesToCheck[sequentialDataAccessMessageCursor[matchingMessageId]].Time;
            }

            var currentMessage = messagesToCheck[sequentialDataAccessMessageCursor[matchingMessageId]];
            var previousMessage = (sequentialDataAccessMessageCursor[matchingMessageId] > 0 ?
                messagesToCheck[sequentialDataAccessMessageCursor[matchingMessageId] - 1] : currentMessage);

            // Each line is read into a 1024 byte buffer, so a stored line length must not exceed
            // 1024.
            var firstRawData = new byte[1024];
            memoryMappedViewAccessor.ReadArray<byte>(previousMessage.Location, firstRawData, 0, previousMessage.Length);

            var secondRawData = new byte[1024];
            memoryMappedViewAccessor.ReadArray<byte>(currentMessage.Location, secondRawData, 0, currentMessage.Length);

            var firstLine = System.Text.Encoding.ASCII.GetString(firstRawData, 0, previousMessage.Length);
            var secondLine = System.Text.Encoding.ASCII.GetString(secondRawData, 0, currentMessage.Length);

            var firstDataArray = ExtractRawCanDataFromLine(firstLine, matchingMessageId);
            var secondDataArray = ExtractRawCanDataFromLine(secondLine, matchingMessageId);

            var firstDataValue = ExtractCanSignalFromRawData(signal, firstDataArray, previousTime);
            var secondDataValue = ExtractCanSignalFromRawData(signal, secondDataArray, time);
            // When both times are equal, the value of the earlier message is returned as is.
            if (previousTime == time)
            {
                return firstDataValue.Value;
            }
            else
            {
                // Linear interpolation between the two messages. Example: 10 at 1.0 and 20 at 1.2,
                // with atTime 1.05, gives fraction 0.25 and result 12.5. A time outside the pair
                // gives a fraction outside 0 to 1, which extrapolates.
                var fraction = (atTime - previousTime) / (time - previousTime);
                return firstDataValue.Value + (secondDataValue.Value - firstDataValue.Value) * fraction;
            }
        }

        /// <summary>
        /// This method requires that the decode method be called first so that all available signals can be decoded and stored.
        /// </summary>
        /// <param name="busid"></param>
        /// <param name="signal"></param>
        /// <param name="approximateTime"> this is the target time for the value to be seen in a message</param>
        /// <param name="atValue"> this is the target value, that the file is scanned for</param>
        internal double? GetAjustedCorrectTime(string busid, CanFullSignal signal, double approximateTime, double atValue)
        {
            // Returns null when the bus or the signal's message is not in the file. Cursor
            // placement is the same as in GetValueAt.
            if (!this.MessageIdentifiers.ContainsKey(busid)) return null;

            var messageid = GetAscIdentifier(signal);

            var matchingMessageId = MessageIdentifiers[busid].FirstOrDefault(c => string.Compare(c.Key, messageid, true) == 0).Key;

            if (matchingMessageId == null)
                return null;

            // this check ensures that the dictionary to track start points for each signals is initialised for that 
            // message ID. 
            if (!sequentialDataAccessMessageCursor.ContainsKey(matchingMessageId))
            {
                // if the class level dictionary does not contain this message id, create a new
                // item in the dictionary and set the index of the messages to be the start of the file.
                sequentialDataAccessMessageCursor[matchingMessageId] = 0;
            }

            var messagesToCheck = MessageIdentifiers[busid][matchingMessageId];

            if (!(sequentialDataAccessMessageCursor[matchingMessageId] < messagesToCheck.Count))
            {
                sequentialDataAccessMessageCursor[matchingMessageId] = messagesToCheck.Count - 1;
            }

            var time = messagesToCheck[sequentialDataAccessMessageCursor[matchingMessageId]].Time;
            while (time <= approximateTime && sequentialDataAccessMessageCursor[matchingMessageId] < messagesToCheck.Count - 1)
            {
                sequentialDataAccessMessageCursor[matchingMessageId]++;
                time = messagesToCheck[sequentialDataAccessMessageCursor[matchingMessageId]].Time;
            }

            var previousTime = (sequentialDataAccessMessageCursor[matchingMessageId] > 0 ?
                messagesToCheck[sequentialDataAccessMessageCursor[matchingMessageId] - 1].Time : time);

            var forwards = false;
            while (previousTime > approximateTime && sequentialDataAccessMessageCursor[matchingMessageId] > 1)
            {
                sequentialDataAccessMessageCursor[matchingMessageId]--;
                previousTime = messagesToCheck[sequentialDataAccessMessageCursor[matchingMessageId] - 1].Time;
                forwards = true;
            }

            if (forwards)
            {
                time = messagesToCheck[sequentialDataAccessMessageCursor[matchingMessageId]].Time;
            }

            // The search widens outward from the cursor. backCounter moves the message pair
            // earlier and forwardCounter moves it later, until a pair brackets atValue or both
            // ends are reached.
            int backCounter = 0;
            int forwardCounter = 0;
            bool backDone = false;
            bool forwardDone = false;
            (double Time, double Value) firstDataValue;
            (double Time, double Value) secondDataValue;
            do
            {
                time = messagesToCheck[sequentialDataAccessMessageCursor[matchingMessageId] - backCounter].Time;
                previousTime = messagesToCheck[Math.Max(0, sequentialDataAccessMessageCursor[matchingMessageId] - 1 - backCounter)].Time;

                var currentMessage = messagesToCheck[sequentialDataAccessMessageCursor[matchingMessageId] - backCounter];
                var previousMessage = (sequentialDataAccessMessageCursor[matchingMessageId] > 0 ?
                    messagesToCheck[Math.Max(0, sequentialDataAccessMessageCursor[matchingMessageId] - 1 - backCounter)] : currentMessage);

                var firstRawData = new byte[1024];
                memoryMappedViewAccessor.ReadArray<byte>(previousMessage.Location, firstRawData, 0, previousMessage.Length);

                var secondRawData = new byte[1024];
                memoryMappedViewAccessor.ReadArray<byte>(currentMessage.Location, secondRawData, 0, currentMessage.Length);

                var firstLine = System.Text.Encoding.ASCII.GetString(firstRawData, 0, previousMessage.Length);
                var secondLine = System.Text.Encoding.ASCII.GetString(secondRawData, 0, currentMessage.Length);

                var firstDataArray = ExtractRawCanDataFromLine(firstLine, matchingMessageId);
                var secondDataArray = ExtractRawCanDataFromLine(secondLine, matchingMessageId);

                firstDataValue = ExtractCanSignalFromRawData(signal, firstDataArray, previousTime);
                secondDataValue = ExtractCanSignalFromRawData(signal, secondDataArray, time);

                // A pair brackets atValue when the value crosses it in either direction. The
                // second value may equal atValue.
                if ((firstDataValue.Value > atValue && secondDataValue.Value <= atValue) ||
                    (firstDataValue.Value < atValue && secondDataValue.Value >= atValue))
                {
                    break;
                }
                else
                {
                    if (sequentialDataAccessMessageCursor[matchingMessageId] - backCounter > 0)
                    {
                        backCounter++;
                    }
                    else
                    {
                        backDone = true;
                    }

                    time = messagesToCheck[sequentialDataAccessMessageCursor[matchingMessageId] + forwardCounter].Time;
                    previousTime = messagesToCheck[Math.Max(0, sequentialDataAccessMessageCursor[matchingMessageId] - 1 + forwardCounter)].Time;

                    var currentMessage2 = messagesToCheck[sequentialDataAccessMessageCursor[matchingMessageId] + forwardCounter];
                    var previousMessage2 = (sequentialDataAccessMessageCursor[matchingMessageId] > 0 ?
                        messagesToCheck[Math.Max(0, sequentialDataAccessMessageCursor[matchingMessageId] - 1 + forwardCounter)] : currentMessage2);

                    var firstRawData2 = new byte[1024];
                    memoryMappedViewAccessor.ReadArray<byte>(previousMessage2.Location, firstRawData2, 0, previousMessage2.Length);

                    var secondRawData2 = new byte[1024];
                    memoryMappedViewAccessor.ReadArray<byte>(currentMessage2.Location, secondRawData2, 0, currentMessage2.Length);

                    var firstLine2 = System.Text.Encoding.ASCII.GetString(firstRawData2, 0, previousMessage2.Length);
                    var secondLine2 = System.Text.Encoding.ASCII.GetString(secondRawData2, 0, currentMessage2.Length);

                    var firstDataArray2 = ExtractRawCanDataFromLine(firstLine2, matchingMessageId);
                    var secondDataArray2 = ExtractRawCanDataFromLine(secondLine2, matchingMessageId);

                    firstDataValue = ExtractCanSignalFromRawData(signal, firstDataArray2, previousTime);
                    secondDataValue = ExtractCanSignalFromRawData(signal, secondDataArray2, time);

                    if ((firstDataValue.Value > atValue && secondDataValue.Value <= atValue) ||
                        (firstDataValue.Value < atValue && secondDataValue.Value >= atValue))
                    {
                        break;
                    }
                    else
                    {
                        if (sequentialDataAccessMessageCursor[matchingMessageId] + forwardCounter < messagesToCheck.Count - 1)
                        {
                            forwardCounter++;
                        }
                        else
                        {
                            forwardDone = true;
                        }
                    }
                    // When both directions are exhausted, the last pair tried is used even though
                    // it does not bracket atValue.
                    if (backDone & forwardDone)
                        break;
                }
            }
            while (true);

            // Equal values cannot be interpolated, because that would divide by zero, so the
            // earlier time is returned.
            if (firstDataValue.Value == secondDataValue.Value)
            {
                return previousTime;
            }
            else
            {
                // Example: 10 at 2.0 and 30 at 2.1, with atValue 15, gives fraction 0.25 and time
                // 2.025.
                var fractionAtValue = (atValue - firstDataValue.Value) / (secondDataValue.Value - firstDataValue.Value);
                return previousTime + ((time - previousTime) * (fractionAtValue));
            }
        }

        /// <summary>
        /// This builds the key used in MessageIdentifiers: lower case hex, with an "x" suffix for
        /// extended identifiers. Example: extended identifier 0x1A3 gives "1a3x". Lookups compare
        /// it ignoring case, because the file may use upper case hex.
        /// </summary>
        private static string GetAscIdentifier(CanFullSignal signal) => signal.Identifier.ToString("x") + (signal.IsExtended ? "x" : "");

        /// <summary>
        /// Reads the stored lines of the messages that carry the requested signals within the requested time range
        /// and decodes the signal values from them.
        /// </summary>
        /// <param name="busId"></param>
        /// <param name="signals"></param>
        /// <param name="startTime"></param>
        /// <param name="endTime"></param>
        /// <returns></returns>
        private async Task<IEnumerable<(CanFullSignal Signal, List<(double Time, double Value)>)>> ExtractCanSignalValuesAsync(
            string busId, List<CanFullSignal> signals, double startTime, double endTime)
        {
            // Returns null for an unknown bus, and also when cancelled, from either later check.
            if (!this.MessageIdentifiers.ContainsKey(busId)) return null;
            // The cancel flag is shared with Load, so CancelCurrentAction also stops an
            // extraction. A flag left set by an earlier load is cleared here.
            CancelLoadRequested = false;

            var ascIdentifiers = new List<string>();
            var linesToRead = new List<(string Id, long Position, int Length, double Time)>();

            foreach (var signal in signals)
            {
                if (CancelLoadRequested)
                {
                    break;
                }
                // Keys are compared in lower case, so each message is read only once, even when
                // several signals share it.
                var requiredId = GetAscIdentifier(signal).ToLower();
                if (!ascIdentifiers.Contains(requiredId) && MessageIdentifiers[busId].ContainsKeyIgnoreCase(requiredId))
                {
                    ascIdentifiers.Add(requiredId);
                    // The time lists are in file order, which SkipWhile and TakeWhile assume means
                    // rising time. startTime is inclusive and endTime is exclusive.
                    linesToRead.AddRange(MessageIdentifiers[busId].First(m => m.Key.ToLower() == requiredId).Value.SkipWhile(x => x.Time < startTime).TakeWhile(x => x.Time < endTime).Select(x => (id: requiredId, position: x.Location, length: x.Length, time: x.Time)).ToList());
                }
            }
            // The lines are read in order of file position, so the mapped file is walked forward.
            var linesRead = CancelLoadRequested ? null : await ReadLinesAsync(linesToRead.OrderBy(x => x.Position), linesToRead.Count);

            var tasks = CancelLoadRequested ? null : new List<Task<(CanFullSignal Signal, List<(double Time, double Value)>)>>(linesRead.Count);

            foreach (var signal in signals)
            {
                if (CancelLoadRequested)
                {
                    break;
                }
                var requiredId = GetAscIdentifier(signal).ToLower();
                if (MessageIdentifiers[busId].ContainsKeyIgnoreCase(requiredId))
                {
                    // Each signal is decoded on its own task from the lines of its message only.
                    tasks.Add(GetRequestedCanSignalValuesAsync(signal, linesRead.Where(l => l.Id.ToLower() == requiredId).Select(l => (l.Time, l.Line)).ToList()));
                }
            }
            var canSignalValues = CancelLoadRequested ? null : await Task.WhenAll(tasks);

            return canSignalValues;
        }

        private async Task<List<(string Id, double Time, string Line)>> ReadLinesAsync(IEnumerable<(string Id, long Position, int Length, double Time)> data, long count)
        {
            return await Task.Run(() => ReadLines(data, count));
        }

        public void Dispose()
        {
            memoryMappedViewAccessor?.Dispose();
            memoryMapFile?.Dispose();
        }

        /// <summary>
        ///  This method is just a wrapper for the below GetRequestedCanSignalValues() method to add the task async functionality.
        /// </summary>
        /// <param name="canSignal"></param>
        /// <param name="data"></param>
        private Task<(CanFullSignal Signal, List<(double Time, double Value)>)> GetRequestedCanSignalValuesAsync(
            CanFullSignal canSignal, List<(double Time, string Line)> data)
        {
            return Task.Run(() => GetRequestedCanSignalValues(canSignal, data));
        }

        /// <summary>
        /// Decodes the requested signal from each of the given lines and returns the signal with its list of times and values.
        /// Lines that do not hold the signal's message give a NaN value.
        /// </summary>
        private (CanFullSignal Signal, List<(double Time, double Value)>) GetRequestedCanSignalValues(CanFullSignal canSignal, List<(double Time, string Line)> data)
        {
            var valueList = new List<(double Time, double Value)>(data.Count);

            foreach (var l in data)
            {
                // A line that does not hold this message, or is too short, gives an empty array
                // and a NaN value.
                var rawData = ExtractRawCanDataFromLine(l.Line, GetAscIdentifier(canSignal));
                if (rawData.Length != 0)
                    valueList.Add(ExtractCanSignalFromRawData(canSignal, rawData, l.Time));
                else
                    valueList.Add((l.Time, double.NaN));
            }
            return (canSignal, valueList);
        }

        /// <summary>
        /// Returns the data bytes of a Tx or Rx line when its identifier matches requiredId,
        /// ignoring case. Otherwise it returns an empty array.
        /// </summary>
        private byte[] ExtractRawCanDataFromLine(string line, string requiredId)
        {
            var returnResult = new byte[0];

            // Only Tx and Rx lines carry data. Any other line yields an empty array.
            if (line.Contains(" Rx ") || line.Contains(" Tx "))
            {
                var stringArray = line.Split(SpaceDelim, StringSplitOptions.RemoveEmptyEntries);
                if ((stringArray.Length > LengthPosition) && int.TryParse(stringArray[LengthPosition], out int tmpLength))
                {
                    // The line must have a token for every data byte that its count field
                    // promises.
                    if ((stringArray.Length > LengthPosition + tmpLength))
                    {
                        if (string.Equals(requiredId, stringArray[IdPosition], StringComparison.OrdinalIgnoreCase))
                        {
                            returnResult = new byte[int.Parse(stringArray[LengthPosition])];
                            for (int i = 0; i < returnResult.Length; ++i)
                            {
                                // Data bytes are hex tokens that follow the byte count in order.
                                returnResult[i] = byte.Parse(stringArray[LengthPosition + i + 1], NumberStyles.HexNumber);
                            }
                        }
                    }
                }
            }

            return returnResult;
        }

        /// <summary>
        /// Decodes one signal from a message's data bytes into a time and physical value. Signals
        /// it cannot decode give NaN.
        /// </summary>
        public static (double Time, double Value) ExtractCanSignalFromRawData(CanFullSignal canSignal, byte[] data, double time)
        {
            // can frame check
            if (canSignal is CanFdFullSignal canFdSignal)
            {
                // Signals longer than 64 bits cannot fit the 64-bit union, so they decode to NaN.
                if (canFdSignal.Length > 64) return (time, double.NaN); // this shouldn't happen.. since DBC min,max should be used
            }
            else if (canSignal.Length > 64) return (time, double.NaN); // this shouldn't happen.. since DBC min,max should be used

            bool isValid = false;
            double value = 0;

            var length = System.Convert.ToByte(canSignal.Length);

            int startBit = canSignal is CanFdFullSignal canFdSignal2 ? System.Convert.ToInt32(canFdSignal2.StartBit) : canSignal.StartBit;

            // IEEE double ignores the start bit and always uses the first 8 data bytes.
            if (canSignal.DataFormat == DataFormat.IEEE_Double)
            {
                doubleUnion result = new doubleUnion();

                if (canSignal.ByteOrder != ByteOrder.Intel)
                {
                    // Array.Reverse reorders the caller's array in place.
                    Array.Reverse(data);
                }
                result.b0_LSB = data[0];
                result.b1 = data[1];
                result.b2 = data[2];
                result.b3 = data[3];
                result.b4 = data[4];
                result.b5 = data[5];
                result.b6 = data[6];
                result.b7_MSB = data[7];

                isValid = true;
                value = result.data;
            }
            else if (32 < length)
            {
                // use usigned int for bit manipulation, then convert as required at the end
                doubleUnion result = new doubleUnion();

                // startBit >> 3 is the byte that holds the start bit. Example: start bit 13 is in
                // byte 1.
                var index = startBit >> 3;

                // Intel order takes bytes upward from that byte. The other order takes them
                // downward. Bytes beyond the data stay zero.
                if (canSignal.ByteOrder == ByteOrder.Intel)
                {
                    if (index < data.Length)
                        result.b0_LSB = data[index++];

                    if (index < data.Length)
                        result.b1 = data[index++];

                    if (index < data.Length)
                        result.b2 = data[index++];

                    if (index < data.Length)
                        result.b3 = data[index++];

                    if (index < data.Length)
                        result.b4 = data[index++];

                    if (index < data.Length)
                        result.b5 = data[index++];

                    if (index < data.Length)
                        result.b6 = data[index++];

                    if (index < data.Length)
                        result.b7_MSB = data[index++];
                }
                else
                {
                    if (index >= 0)
                        result.b0_LSB = data[index--];

                    if (index >= 0)
                        result.b1 = data[index--];

                    if (index >= 0)
                        result.b2 = data[index--];

                    if (index >= 0)
                        result.b3 = data[index--];

                    if (index >= 0)
                        result.b4 = data[index--];

                    if (index >= 0)
                        result.b5 = data[index--];

                    if (index >= 0)
                        result.b6 = data[index--];

                    if (index >= 0)
                        result.b7_MSB = data[index--];
                }
                // The mask keeps the low `length` bits. Example: length 12 gives 0xFFF. Length 64
                // is special cased, because a shift by 64 would not clear the value.
                var mask = (length == 64) ? 0xFFFFFFFFFFFFFFFF : (1UL << length) - 1;
                // Drops the bits below the start bit inside its first byte. Example: start bit 13
                // shifts right by 5.
                result.utemp >>= startBit & 7;
                result.utemp &= mask;

                if (canSignal.DataFormat == DataFormat.Signed2sComp)
                {
                    // Sign extension tricks like (n<<8)>>8 only work on a 2's complement machine, so the sign is extended explicitly.
                    mask = 1;
                    // The mask now selects the sign bit. Example: for length 4 it is 8.
                    mask <<= length - 1;

                    if ((result.utemp & mask) != 0)
                    {
                        // Scrap the sign bit, so it is clear that we want all other bits set to 1 (positive 1 would have set them to 0)
                        mask--;
                        // mask-- then ~mask gives every bit from the sign bit upward. Example: for
                        // length 4 this is all bits except the lowest three.
                        mask = ~mask;
                        result.utemp &= ~mask;
                        // Example for length 4 with raw 0b1010: the low bits 0b010 are combined
                        // with the upper ones set, giving -6.
                        result.utemp |= mask;
                    }
                    isValid = true;
                    value = result.temp;
                }
                else
                {
                    isValid = true;
                    value = result.utemp;
                }
            }
            else if (length == 0)
            {
                // length = 0 means that we don't actually apply any data for the extraction
            }
            else if (length <= 32)
            {
                Union result = new Union();

                var index = startBit >> 3;

                if (canSignal.ByteOrder == ByteOrder.Intel)
                {
                    if (index < data.Length)
                        result.b0_LSB = data[index++];

                    if (index < data.Length)
                        result.b1 = data[index++];

                    if (index < data.Length)
                        result.b2 = data[index++];

                    if (index < data.Length)
                        result.b3_MSB = data[index++];
                }
                else
                {
                    if (index >= 0)
                        result.b0_LSB = data[index--];

                    if (index >= 0)
                        result.b1 = data[index--];

                    if (index >= 0)
                        result.b2 = data[index--];

                    if (index >= 0)
                        result.b3_MSB = data[index--];
                }

                if (canSignal.DataFormat == DataFormat.IEEE_Float)
                {
                    isValid = true;
                    value = result.data;
                }
                else
                {
                    // Length 32 is special cased, because 1u << 32 would not give a 33rd bit.
                    var mask = (length == 32) ? 0xFFFFFFFF : (1u << length) - 1;

                    // Unsigned2sComp takes the loaded 32-bit word whole, without the start bit
                    // shift or the length mask.
                    if (canSignal.DataFormat == DataFormat.Unsigned2sComp)
                    {
                        // the 32bit signed int has already been loaded: do nothing else to it
                        isValid = true;
                        value = result.temp;
                    }
                    else
                    {
                        result.utemp >>= startBit & 7;
                        result.utemp &= mask;

                        if (canSignal.DataFormat == DataFormat.Signed2sComp)
                        {
                            // Sign extension tricks like (n<<8)>>8 only work on a 2's complement machine, so the sign is extended explicitly.
                            mask = 1;
                            mask <<= length - 1;

                            if ((result.utemp & mask) != 0)
                            {
                                // Scrap the sign bit, so it is clear that we want all other bits set to 1 (positive 1 would have set them to 0)
                                mask--;
                                mask = ~mask;
                                result.utemp &= ~mask;
                                result.temp = (int)((0xffffffff) & mask | (result.utemp));
                            }
                            isValid = true;
                            value = result.temp;
                        }
                        else
                        {
                            isValid = true;
                            value = result.utemp;
                        }
                    }
                }
            }

            if (!isValid)
            {
                return (time, double.NaN);
            }

            // Raw to physical value. Example: raw 200 with scale 0.5 and offset -40 gives 60.
            value = value * canSignal.Scale + canSignal.Offset;

            return (time, value);
        }

        /// <summary>
        /// Records the time and file position of a Tx or Rx message line against its bus and identifier,
        /// or reads the bus names and sync time from comment lines.
        /// </summary>
        private void ParseData(ref string line, long startByte, Dictionary<string, string> buses)
        {
            if (line.Contains(" Rx ") || line.Contains(" Tx "))
            {
                var stringArray = line.Split(SpaceDelim, StringSplitOptions.RemoveEmptyEntries);
                // The line must contain every data byte that its count field claims, or it is not
                // indexed.
                if ((stringArray.Length > LengthPosition) && int.TryParse(stringArray[LengthPosition], out int tmpLength) && (stringArray.Length > LengthPosition + tmpLength))
                {
                    // The identifier must be hex, optionally with a trailing "x" for extended. The
                    // stored key keeps the token exactly as written in the file.
                    if (double.TryParse(stringArray[0], NumberStyles.Float, CultureInfo.InvariantCulture, out double time) &&
                        (int.TryParse(stringArray[IdPosition], NumberStyles.HexNumber, null, out int identifierValue) ||
                         (stringArray[IdPosition].EndsWith("x") && int.TryParse(stringArray[IdPosition].Substring(0, stringArray[IdPosition].Length - 1), NumberStyles.HexNumber, null, out identifierValue))))
                    {
                        // The byte count is parsed again only to check that it fits a byte, so a
                        // count above 255 throws here.
                        var messageLength = byte.Parse(stringArray[LengthPosition]);
                        // The stored position is the start of this line and the stored length is
                        // its character count. GetValueAt reads exactly these bytes back.
                        var location = startByte;
                        var lineLength = line.Length;
                        var bus = stringArray[BusIdPosition];
                        var identifier = stringArray[IdPosition];

                        if (!MessageIdentifiers.ContainsKey(bus))
                        {
                            // Additions are locked so that GetMatchingSignals on another thread
                            // does not see a dictionary half updated. The ContainsKey checks
                            // themselves are not locked.
                            lock (MessageIdentifierLock)
                            {
                                MessageIdentifiers.Add(bus, new Dictionary<string, List<(double Time, long Location, int Length)>>());
                                // The bus name comes from "// bus" lines seen earlier in the file. A
                                // bus whose name line comes later, or never, gets an empty name.
                                Buses.Add(bus, buses.ContainsKey(bus) ? buses[bus] : "");
                            }
                            // Each new bus sends the full bus list. The message copies it.
                            WeakReferenceMessenger.Default.Send(BusesInUseMessage.Create(FileName, Buses));
                        }

                        if (!MessageIdentifiers[bus].ContainsKey(identifier))
                        {
                            lock (MessageIdentifierLock)
                            {
                                MessageIdentifiers[bus].Add(identifier, new List<(double Time, long Location, int Length)>());
                            }
                            WeakReferenceMessenger.Default.Send(IdentifierFoundMessage.Create(FileName, identifier));
                            NewIdentifierFound = true;
                            UpdateMatchingSignalsTime = DateTime.Now.AddMilliseconds(200).Ticks;
                        }

                        // Entries are appended in file order, which the time range and cursor
                        // searches depend on.
                        MessageIdentifiers[bus][identifier].Add((time, location, lineLength));
                        // StartTime and EndTime are the smallest and largest times found, not the
                        // times of the first and last lines.
                        if (time < StartTime)
                            StartTime = time;
                        if (time > EndTime)
                            EndTime = time;
                    }
                }
            }
            else if (line.StartsWith("//"))
            {
                if (line.StartsWith(busString))
                {
                    // The line is split on the bus marker, ":" and ",". The first part becomes the
                    // key and the second the name. A repeated key keeps its first name.
                    var busParts = line.Split(new[] { busString, ":", "," }, StringSplitOptions.RemoveEmptyEntries);
                    if (busParts.Length >= 2 && !buses.ContainsKey(busParts[0]))
                        buses.Add(busParts[0], busParts[1]);
                }
                else if (line.Contains(synctimeString) && uint.TryParse(line.Substring(line.IndexOf(synctimeString) + synctimeString.Length), out uint syncTime))
                {
                    SyncTime = syncTime;
                }
            }
        }

        /// <summary>
        /// Finds out if the filetype is CAN or CAN FD, using the first line of Tx or Rx type.  This is required as in
        /// formatting of the messages varies such that id tx and rx are preceded with a higher bus no for CAN FD mesages/signals
        /// </summary>
        private void DetermineCanSchema(ref string line, ref bool? isCanFd)
        {
            // Lines that are not Tx or Rx leave the schema undecided, so the next line is tried.
            if (!isCanFd.HasValue && ((line?.Contains(" Rx ") ?? false) || line?.Contains(" Tx ") == true))
            {
                // A first message line that contains "CANFD" selects the CAN FD token positions
                // for the whole file.
                isCanFd = line.Contains("CANFD");
                IsCanFd = isCanFd.Value;
            }
        }

        #endregion

        public sealed class IdentifierFoundMessage
        {
            /// <summary>
            /// Gets the name of the file that was loaded.
            /// </summary>
            public string Filename { get; }

            /// <summary>
            /// Gets the message identifier that was found.
            /// </summary>
            public string Identifier { get; }

            private IdentifierFoundMessage(string filename, string identifier)
            {
                Filename = filename;
                Identifier = identifier;
            }

            /// <summary>
            /// Creates a message for an identifier found in a file.
            /// </summary>
            /// <param name="filename"></param>
            /// <param name="identifier"></param>
            /// <returns></returns>
            public static IdentifierFoundMessage Create(string filename, string identifier) => new IdentifierFoundMessage(filename, identifier);
        }

        public sealed class FilePerctageReadUpdateMessage
        {

            /// <summary>
            /// Gets the name of the file that was loaded.
            /// </summary>
            public string Filename { get; }

            /// <summary>
            /// Gets the percentage of file that has been read in a value between 0 and 100
            /// </summary>
            public double PercentageRead { get; }

            public LoadStatus Status { get; }

            private FilePerctageReadUpdateMessage(string filename, double percentageRead, LoadStatus status)
            {
                Filename = filename;
                PercentageRead = percentageRead;
                Status = status;

            }

            /// <summary>
            /// Creates a message with the read progress of a file.
            /// </summary>
            /// <param name="filename"></param>
            /// <param name="percentageRead"></param>
            /// <param name="status"></param>
            /// <returns></returns>
            public static FilePerctageReadUpdateMessage Create(string filename, double percentageRead, LoadStatus status) => new FilePerctageReadUpdateMessage(filename, percentageRead, status);

            /// <summary>
            /// Cancelled is sent when a load stops on request. Complete is sent otherwise,
            /// including after an IOException.
            /// </summary>
            public enum LoadStatus { Loading, Complete, Cancelled, CancellationComplete = Cancelled };
        }

        public sealed class AvailableCanSignalsUpdatedMessage
        {

            /// <summary>
            /// Gets the name of the file that was loaded.
            /// </summary>
            public string Filename { get; }

            /// <summary>
            /// Gets the available Can Signals for each bus.
            /// </summary>
            public Dictionary<string, ReadOnlyCollection<CanFullSignal>> AvailableCanSignals { get; }

            private AvailableCanSignalsUpdatedMessage(string filename, Dictionary<string, ReadOnlyCollection<CanFullSignal>> availableCanSignals)
            {
                Filename = filename;
                AvailableCanSignals = availableCanSignals;
            }

            /// <summary>
            /// Creates a message with the available Can Signals of a file.
            /// </summary>
            /// <param name="filename"></param>
            /// <param name="availableCanSignals"></param>
            /// <returns></returns>
            public static AvailableCanSignalsUpdatedMessage Create(string filename, Dictionary<string, ReadOnlyCollection<CanFullSignal>> availableCanSignals) => new AvailableCanSignalsUpdatedMessage(filename, availableCanSignals);
        }

        public sealed class BusesInUseMessage
        {

            /// <summary>
            /// Gets the name of the file that was loaded.
            /// </summary>
            public string Filename { get; }

            /// <summary>
            /// Gets the buses in use with their names.
            /// </summary>
            public readonly Dictionary<string, string> Buses;

            private BusesInUseMessage(string filename, Dictionary<string, string> buses)
            {
                Filename = filename;
                // The buses are copied, so a receiver does not see buses added after the message
                // was sent.
                Buses = new Dictionary<string, string>(buses);
            }

            /// <summary>
            /// Creates a message with a copy of the buses in use in a file.
            /// </summary>
            /// <param name="filename"></param>
            /// <param name="buses"></param>
            /// <returns></returns>
            public static BusesInUseMessage Create(string filename, Dictionary<string, string> buses) => new BusesInUseMessage(filename, buses);
        }
    }
}
