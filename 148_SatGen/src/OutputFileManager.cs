/*
 * Picks output folders and file names for scenarios, and works out which output modes,
 * quantizations and channel counts each output device allows, using the licensed features and
 * saved folder settings from ViewModelLocator. AssignOutputFileName first resolves the directory
 * through GetOutputDirectory, which falls back to a Documents subfolder when the saved folder is
 * missing. With automatic naming it then tries numbered names against both the disk and the
 * simulation's output queue. SetOutputFolder stores a folder for each device and stores an empty
 * string for paths that do not exist, so later lookups fall back to Documents.
 * GetAvailableQuantizations lists the allowed values, and ValidateQuantization moves a chosen
 * value back into such a list.
 */
using Melmevo.Gnss;
using Melmevo.Gnss.SatGen;
using Melmevo.SatGen;
using Melmevo.SatGen.Core;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using ViewModelLocator = Melmevo.SatGen.ViewModelLocator;

static class OutputFileManager
{
    #region Fields

    /// <summary>
    /// Fallback directory used whenever a device's saved folder is empty or no longer exists.
    /// </summary>
    private static readonly string DocumentsFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "MelmevoSatGen", "kml");

    #endregion

    #region Methods

    /// <summary>
    /// Try to auto generate output file depending on the name and number of output devices
    /// If nothing works then fall back to name of scenario
    /// </summary>
    /// <param name="scenarioFile">Scenario</param>
    public static void AssignOutputFileName(Scenario scenarioFile)
    {
        // This is set first because both naming loops build their candidate paths from it.
        scenarioFile.OutputDirectory = GetOutputDirectory(scenarioFile.OutputDevice);

        if (scenarioFile.AutomaticFileNaming)
        {
            // The device's extension is appended to every candidate name below.
            string fileExtension = OutputHelper.GetFileExtension(scenarioFile.OutputDevice);

            // Find list of log file names inside model
            string[] outputQueueFileNames = Melmevo.SatGen.Core.ViewModelLocator.Get<SimulationModel>()
                .OutputQueue
                .OfType<IFileOutput>()
                .Select(ss => ss.OutputFilePath)
                .ToArray();

            // Subfolder devices get one folder per run, named like the file. For example, scenario
            // "Drive" becomes folder "Drive 001" holding "Drive 001" plus the extension. The loop
            // has no end condition and leaves only by returning.
            if (OutputHelper.HasSubFolder(scenarioFile.OutputDevice))
            {
                // Remove the .ext from in the list of output log file names
                string[] outputFileNamesWithoutExtension =
                    outputQueueFileNames
                        ?.Where(x => Path.GetExtension(x) == OutputHelper.GetFileExtension(scenarioFile.OutputDevice))
                        .Select(x => Path.ChangeExtension(x, string.Empty)?.TrimEnd('.'))
                        .ToArray();

                // for folder formats - each sat gen log will generate its own folder of logs, so its
                // unlikely we can have name collision issues UNLESS we use the same scenario in two
                // session, so just make sure that the folder doesn't exist
                for (int i = 1; ; i += 1)
                {
                    // The 000 format pads to three digits: i = 7 gives "Drive 007", and from 1000
                    // upward the number just grows wider.
                    string outputFileName = $"{scenarioFile.Name} {i:000}";
                    string outputFolder = Path.Combine(scenarioFile.OutputDirectory, outputFileName);
                    string outputFile = Path.Combine(outputFolder, outputFileName + fileExtension);
                    // A number is taken only if neither the folder nor its file exists, and no
                    // queued output path equals the folder path once its extension has been
                    // removed. ChangeExtension with an empty string leaves a trailing dot, which
                    // TrimEnd strips.
                    if (!Directory.Exists(outputFolder)
                        && !File.Exists(outputFile)
                        && (outputFileNamesWithoutExtension == null || !outputFileNamesWithoutExtension.Contains(outputFolder)))
                    {
                        // Only the bare name is stored; the folder part is rebuilt from
                        // OutputDirectory and this name.
                        scenarioFile.OutputFileName = outputFileName;
                        return;
                    }
                }
            }

            // For standard formats, tag name with next available sequence number, no other checks necessary
            for (int i = 1; ; i += 1)
            {
                // Standard formats write straight into the output directory, with the same padded
                // numbering.
                string outputFileName = $"{scenarioFile.Name} {i:000}";
                string outputFile = Path.Combine(scenarioFile.OutputDirectory, outputFileName + fileExtension);
                // The file must not exist and must not match a queued full path. For TunnelSat and
                // LabSat3W there are two more checks: no ".lvv" file with the same base name may
                // exist, and no queued output may have that base name with any extension or
                // folder. That comparison is ordinal and case-sensitive. So "Drive 001" is skipped
                // if "Drive 001.lvv" is already on disk.
                if (!File.Exists(outputFile) && (outputQueueFileNames == null || !outputQueueFileNames.Contains(outputFile)) &&
                    ((scenarioFile.OutputDevice != OutputDevice.TunnelSat && scenarioFile.OutputDevice != OutputDevice.LabSat3W) ||
                     (!File.Exists(Path.Combine(scenarioFile.OutputDirectory, outputFileName + ".lvv")) &&
                      (outputQueueFileNames == null || !outputQueueFileNames.Any(x => string.Equals(Path.GetFileNameWithoutExtension(x), outputFileName))))))
                {
                    // The first free number wins, so gaps left by deleted files are filled again.
                    scenarioFile.OutputFileName = outputFileName;
                    return;
                }
            }
        }

        // No auto generate filename
        scenarioFile.OutputFileName = scenarioFile.Name;
    }

    /// <summary>
    /// Gets available output modes for a device
    /// </summary>
    public static OutputMode[] GetSupportedOutputModes(OutputDevice outputDevice)
    {
        List<OutputMode> options = new List<OutputMode>();

        // Uses the same device pair that IsStreamingDevice treats as streaming.
        bool serialOutput = outputDevice switch
        {
            OutputDevice.FSGPS or OutputDevice.MelmevoCAN => true,
            _ => false
        };

        // Streaming devices can be switched off or run at 2 Hz; every other device gets only ON
        // here.
        if (serialOutput)
        {
            options.Add(OutputMode.Off);
            options.Add(OutputMode.ON2Hz);
        }
        else
        {
            options.Add(OutputMode.ON);
        }

        // NMEA ends up with {ON, LowLatency}.
        if (outputDevice == OutputDevice.NMEA)
        {
            options.Add(OutputMode.LowLatency);
        }

        // TunnelSat ends up with {ON, Off}, so Off comes after ON in its list.
        if (outputDevice == OutputDevice.TunnelSat)
        {
            options.Add(OutputMode.Off);
        }

        return options.ToArray();
    }

    /// <summary>
    /// Without the MultiFrequency feature, or for LabSat1, only Q2 is offered; otherwise every
    /// value from 1 up to the channel plan's maximum is returned.
    /// </summary>
    internal static Quantization[] GetAvailableQuantizations(
        OutputDevice outputDevice,
        ReadOnlyDictionary<ConstellationType, SignalType> signalSelection)
    {
        if (!ViewModelLocator.Features.Contains(Feature.MultiFrequency) || outputDevice == OutputDevice.LabSat1)
        {
            return new[] { Quantization.Q2 };
        }

        // The channel plan is asked for Q32, and its MaxQuantization becomes the upper bound.
        Quantization count = OutputHelper.GetChannelPlan(outputDevice, signalSelection, Quantization.Q32).MaxQuantization;

        // The array length is the numeric value of the maximum; if that value is 0, the array is
        // empty.
        Quantization[] availableValues = new Quantization[(int)count];

        // The array is filled from the top down, so it ends up in ascending order. With a maximum
        // whose value is 4, slots 3 to 0 receive values 4 to 1.
        Quantization candidate = count;
        while (candidate > 0)
        {
            availableValues[(int)candidate - 1] = candidate;
            candidate = candidate - 1;
        }

        return availableValues;
    }

    /// <summary>
    /// An unavailable choice becomes the first listed value, which is the lowest for lists built by
    /// GetAvailableQuantizations, or Q2 if the list is empty.
    /// </summary>
    public static Quantization ValidateQuantization(Quantization chosen, IEnumerable<Quantization> availableQuantizations)
    {
        if (!availableQuantizations.Contains(chosen))
        {
            chosen = availableQuantizations.Any() ? availableQuantizations.First() : Quantization.Q2;
        }

        return chosen;
    }

    /// <summary>
    /// The result is the smaller of the device's channel limit and the licensed channel count. For
    /// example, LabSat4 (4) with Channels2 gives 2.
    /// </summary>
    internal static int GetMaxChannels(OutputDevice outputDevice)
    {
        Feature[] features = ViewModelLocator.Features;
#pragma warning disable CS8524 // The switch expression does not handle some values of its input type (it is not exhaustive) involving an unnamed enum value.
        int result = outputDevice switch
#pragma warning restore CS8524 // The switch expression does not handle some values of its input type (it is not exhaustive) involving an unnamed enum value.
        {
            OutputDevice.LabSat1 or OutputDevice.KML or OutputDevice.CSV or OutputDevice.TunnelSat => 1,
            OutputDevice.LabSat2 or OutputDevice.FSGPS                                            => 2,
            OutputDevice.LabSat3 or OutputDevice.NMEA                                             => 3,
            OutputDevice.LabSat4 or OutputDevice.MelmevoCAN or OutputDevice.LabSat3W                => 4,
            _                                      => throw new ArgumentException($"Unknown output device: {outputDevice}", nameof(outputDevice)),
        };

        // With no Channels feature the count stays 0, so the method returns 0 for every device.
        int feature = 0;
        // The features are tested from Channels1 upward, so if several are present the lowest one
        // decides.
        if (features.Contains(Feature.Channels1)) feature = 1;
        else if (features.Contains(Feature.Channels2)) feature = 2;
        else if (features.Contains(Feature.Channels3)) feature = 3;
        else if (features.Contains(Feature.Channels4)) feature = 4;

        return Math.Min(result, feature);
    }
    /// <summary>
    /// Reads the saved folder for the device and throws for any value not listed.
    /// </summary>
    private static string GetOutputDirectory(OutputDevice outputDevice)
    {
        // Set default Directory
        string directory =
#pragma warning disable CS8524 // The switch expression does not handle some values of its input type (it is not exhaustive) involving an unnamed enum value.
            outputDevice switch
#pragma warning restore CS8524 // The switch expression does not handle some values of its input type (it is not exhaustive) involving an unnamed enum value.
            {
                OutputDevice.LabSat1 => ViewModelLocator.Settings.OutputFileFolderLS1,
                OutputDevice.LabSat2 => ViewModelLocator.Settings.OutputFileFolderLS2,
                OutputDevice.LabSat3 => ViewModelLocator.Settings.OutputFileFolderLS3,
                OutputDevice.LabSat4 => ViewModelLocator.Settings.OutputFileFolderLS4,
                OutputDevice.LabSat3W => ViewModelLocator.Settings.OutputFileFolderLS3W,
                OutputDevice.NMEA => ViewModelLocator.Settings.OutputFileFolderNMEA,
                OutputDevice.KML => ViewModelLocator.Settings.OutputFileFolderKML,
                OutputDevice.CSV => ViewModelLocator.Settings.OutputFileFolderCSV,
                OutputDevice.TunnelSat => ViewModelLocator.Settings.OutputFileFolderTunnelSat,
                OutputDevice.FSGPS or OutputDevice.MelmevoCAN => string.Empty,
                _ => throw new ArgumentException($"'{outputDevice}' is an unknown output device", nameof(outputDevice)),
            };

        // FSGPS and MelmevoCAN map to an empty string, which never exists as a directory, so they
        // also end up in the Documents folder. So does a saved folder that has since been deleted.
        if (!Directory.Exists(directory))
        {
            // Default to Documents folder if directory is not valid
            directory = DocumentsFolder;
        }

        return directory;
    }

    /// <summary>
    /// Unlike GetOutputDirectory, this stores an empty string rather than the Documents path when
    /// the folder is unusable.
    /// </summary>
    public static void SetOutputFolder(OutputDevice outputDevice, string directory)
    {
        // Null, empty and deleted paths are all stored as empty, which GetOutputDirectory later
        // replaces with the Documents fallback.
        if (string.IsNullOrEmpty(directory) || !Directory.Exists(directory))
        {
            directory = string.Empty;
        }

#pragma warning disable CS8524 // The switch expression does not handle some values of its input type (it is not exhaustive) involving an unnamed enum value.
        switch (outputDevice)
#pragma warning restore CS8524 // The switch expression does not handle some values of its input type (it is not exhaustive) involving an unnamed enum value.
        {
            case OutputDevice.LabSat1:
                ViewModelLocator.Settings.OutputFileFolderLS1 = directory;
                break;
            case OutputDevice.LabSat2:
                ViewModelLocator.Settings.OutputFileFolderLS2 = directory;
                break;
            case OutputDevice.LabSat3:
                ViewModelLocator.Settings.OutputFileFolderLS3 = directory;
                break;
            case OutputDevice.LabSat4:
                ViewModelLocator.Settings.OutputFileFolderLS4 = directory;
                break;
            case OutputDevice.LabSat3W:
                ViewModelLocator.Settings.OutputFileFolderLS3W = directory;
                break;
            case OutputDevice.NMEA:
                ViewModelLocator.Settings.OutputFileFolderNMEA = directory;
                break;
            case OutputDevice.KML:
                ViewModelLocator.Settings.OutputFileFolderKML = directory;
                break;
            case OutputDevice.CSV:
                ViewModelLocator.Settings.OutputFileFolderCSV = directory;
                break;
            case OutputDevice.TunnelSat:
                ViewModelLocator.Settings.OutputFileFolderTunnelSat = directory;
                break;
            // Streaming devices have no folder setting, so nothing is written for them.
            case OutputDevice.FSGPS:
            case OutputDevice.MelmevoCAN:
                break;
            default:
                throw new ArgumentException($"'{outputDevice}' is an unknown output device");
        }

        // Settings are saved for every known device, even when nothing changed; an unknown device
        // throws before this point.
        ViewModelLocator.Settings.Save();
    }

    #endregion
}
