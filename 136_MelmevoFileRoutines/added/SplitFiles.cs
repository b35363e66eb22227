using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Melmevo.DataSource;
using Melmevo.DataTypes;

namespace Melmevo.FileRoutines
{
    /// <summary>
    /// Loads a split file by name in the background and reports PercentComplete, then Result (the
    /// split points, or null when the file could not be read), through PropertyChanged.
    /// </summary>
    public partial class LoadSplitFile : INotifyPropertyChanged
    {
        private int percentComplete;
        private List<SplitPoint> result;

        internal LoadSplitFile()
        {
        }

        public LoadSplitFile(string fileName)
        {
            TheFile = new FileInfo(fileName);
            Status = "Loading " + TheFile.Name;
            NewSplitFileLoaded += (s, e) =>
            {
                PercentComplete = 100;
                Result = e.Splits?.Select(SplitFiles.ToSplitPoint).ToList();
            };
            LoadNewSplitFile(fileName, string.Empty);
        }

        private readonly object completionLock = new object();
        private PropertyChangedEventHandler propertyChanged;
        private bool resultRaised;

        /// <summary>
        /// The load starts in the constructor and its creator (SplitFile.Load) attaches its handler
        /// afterwards; where the end of the load does not wait for a UI thread it may come first, so a
        /// handler that attaches after the end is told of Result at once.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                bool ended;
                lock (completionLock)
                {
                    propertyChanged += value;
                    ended = resultRaised;
                }

                if (ended)
                {
                    value?.Invoke(this, new PropertyChangedEventArgs(nameof(Result)));
                }
            }

            remove
            {
                lock (completionLock)
                {
                    propertyChanged -= value;
                }
            }
        }

        public FileInfo TheFile { get; }

        public string Status { get; }

        public int PercentComplete
        {
            get => percentComplete;
            private set { percentComplete = value; propertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(PercentComplete))); }
        }

        public List<SplitPoint> Result
        {
            get => result;
            private set
            {
                result = value;
                PropertyChangedEventHandler handler;
                lock (completionLock)
                {
                    resultRaised = true;
                    handler = propertyChanged;
                }

                handler?.Invoke(this, new PropertyChangedEventArgs(nameof(Result)));
            }
        }
    }

    /// <summary>
    /// Saves split points to an SPL or DSF file (the layout follows the extension), at once or in
    /// the background with PercentComplete, then Result (the file, or null with ErrorMessage set),
    /// raised through PropertyChanged.
    /// </summary>
    public partial class SaveSplitFile : INotifyPropertyChanged
    {
        private int percentComplete;
        private FileInfo result;

        internal SaveSplitFile()
        {
        }

        public SaveSplitFile(IList<SplitPoint> splits, string fileName)
        {
            TheFile = new FileInfo(fileName);
            Status = "Saving " + TheFile.Name;
            fileLoader = new BackgroundWorker();
            fileLoader.DoWork += (s, e) => SaveSplDsf(splits, TheFile);
            fileLoader.RunWorkerCompleted += (s, e) =>
            {
                ErrorMessage = e.Error?.Message ?? string.Empty;
                PercentComplete = 100;
                Result = e.Error == null ? TheFile : null;
            };
            fileLoader.RunWorkerAsync();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public FileInfo TheFile { get; }

        public string Status { get; }

        public string ErrorMessage { get; private set; }

        public int PercentComplete
        {
            get => percentComplete;
            private set { percentComplete = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(PercentComplete))); }
        }

        public FileInfo Result
        {
            get => result;
            private set { result = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Result))); }
        }

        public static void SaveSplDsf(IList<SplitPoint> splits, FileInfo file)
        {
            var markers = new Splits();
            foreach (var split in splits)
                markers.Add(SplitFiles.ToSplitPosition(split));
            new SaveSplitFile().SaveSPL(markers, file);
        }
    }

    /// <summary>Turns the split markers of the split file readers into split points and back.</summary>
    internal static class SplitFiles
    {
        internal static SplitPoint ToSplitPoint(splitPositionInformation marker) => new SplitPoint(
            marker.Type == splitType.startFinish ? SplitType.StartFinish : marker.Type == splitType.finish ? SplitType.Finish : SplitType.Split,
            marker.Name, (double)marker.X_Longitude, (double)marker.Y_Latitude, (double)marker.X_LongitudeMinus10, (double)marker.Y_LatitudeMinus10);

        internal static splitPositionInformation ToSplitPosition(SplitPoint split) => new splitPositionInformation(
            split.Type == SplitType.StartFinish ? splitType.startFinish : split.Type == SplitType.Finish ? splitType.finish : splitType.split,
            split.Name, (double)split.LongitudeMinutes, (double)split.LatitudeMinutes, (double)split.LongitudeMinutesMinus10, (double)split.LatitudeMinutesMinus10);
    }
}
