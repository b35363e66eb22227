using System;
using System.ComponentModel;
using System.Linq;

namespace Melmevo.FileRoutines.MelmevoDataFile
{
    public partial class MelmevoDataFile
    {
        /// <summary>Progress of the loads started through Load, as a percentage with the file and status.</summary>
        public static event EventHandler<ProgressChangedEventArgs> ProgressChanged;

        /// <summary>Every standard channel, CAN channels included.</summary>
        public static RequiredChannel GetAllChannels()
        {
            return Enum.GetValues(typeof(RequiredChannel)).Cast<RequiredChannel>().Aggregate(RequiredChannel.None, (a, b) => a | b);
        }

        /// <summary>Every channel that can be calculated after loading.</summary>
        public static RequiredCalculatedChannel GetAllCalculatedChannels()
        {
            return Enum.GetValues(typeof(RequiredCalculatedChannel)).Cast<RequiredCalculatedChannel>().Aggregate(RequiredCalculatedChannel.None, (a, b) => a | b);
        }

        /// <summary>Loads every channel of the file in the background.</summary>
        public static void Load(string fileName, Action<LoadCompleteEventArgs> loadComplete)
        {
            Load(GetAllChannels(), GetAllCalculatedChannels(), fileName, loadComplete);
        }

        /// <summary>
        /// Loads the file in the background; loadComplete gets the result (ParsedData null when
        /// the load failed).
        /// </summary>
        public static void Load(RequiredChannel requiredChannels, RequiredCalculatedChannel requiredCalculatedChannels, string fileName, Action<LoadCompleteEventArgs> loadComplete)
        {
            ParsedData unused = null;
            var loader = new LoadDataFile(fileName, requiredChannels, requiredCalculatedChannels, true, ref unused, (requiredChannels & RequiredChannel.Can) != 0, false, !silent,
                data => loadComplete?.Invoke(new LoadCompleteEventArgs(data)));
            loader.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(LoadDataFile.PercentComplete))
                    ProgressChanged?.Invoke(loader, new ProgressChangedEventArgs(loader.PercentComplete, new Events.FileRoutinesUserState(loader.TheFile, loader.Status)));
            };
        }

        /// <summary>Loads every channel of the file now; null when it cannot be read.</summary>
        public static ParsedData LoadSynchronously(string fileName)
        {
            return LoadSynchronously(GetAllChannels(), GetAllCalculatedChannels(), fileName);
        }

        public static ParsedData LoadSynchronously(RequiredChannel requiredChannels, RequiredCalculatedChannel requiredCalculatedChannels, string fileName)
        {
            ParsedData data = null;
            new LoadDataFile(fileName, requiredChannels, requiredCalculatedChannels, false, ref data, (requiredChannels & RequiredChannel.Can) != 0, false, !silent, null);
            return data;
        }
    }
}
