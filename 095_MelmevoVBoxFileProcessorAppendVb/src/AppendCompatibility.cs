/*
 * Decides which parsed data files can be appended together, choosing a master file and sorting the
 * other files into exclusion groups. Inspect first probes the video files each data file refers to
 * through InspectAvi. It then tries master candidates in order until one lands in the compatible
 * set or too few files remain, and writes a text report into message. The exclusion lists are
 * static, so they are shared by every instance. The Process overloads must run after Inspect, and
 * they remove the files from the most recent Inspect from a list of paths, parsed data or details.
 */
namespace Melmevo.VBoxFileProcessor.AppendVboPlugin
{
  #region Using Directives

  using System;
  using System.Collections.Generic;
  using System.IO;
  using System.Linq;
  using System.Text;
  using GalaSoft.MvvmLight.Messaging;
  using Melmevo.DataSource;
  using Melmevo.FileRoutines.MelmevoDataFile.File;
  using FileDetails = Melmevo.FileRoutines.MelmevoDataFile.File.Details;
  using AppendVboResources = Properties.AppendVboResources;

  #endregion

  public class AppendCompatibility : FileCompatibility
  {
    #region Fields

    private const int MinimumFiles = 2;
    private bool markAsHasError;
    /// <summary>
    /// One entry per inspected file name, with a null list when the file has no video base, or else
    /// (video index, file exists) pairs.
    /// </summary>
    private List<(string, List<(string, bool)>)> aviFileResults = new List<(string, List<(string, bool)>)>();
    /// <summary>
    /// Static exclusion lists, reassigned on each pass of the master search in Inspect.
    /// </summary>
    private static List<FileDetails> NoChannels { get; set; }
    private static List<FileDetails> NoData { get; set; }
    private static List<FileDetails> NoMatch { get; set; }
    private static List<FileDetails> Okay { get; set; }
    private static List<FileDetails> NoAviMatch { get; set; }

    #endregion

    #region Properties

    public override string Message
    {
      get
      {
        return message;
      }
    }

    public override bool Issues
    {
      get
      {
        // True whenever the report is non-empty, which can happen while ReportsProblem is false.
        return Message.Length > 0;
      }
    }

    public override bool ReportsProblem
    {
      get
      {
        // Set on the final pass of the master search: true when fewer than MinimumFiles files
        // remain from the master onward, or fewer than that are compatible.
        return markAsHasError;
      }
    }
    private string message = string.Empty;
    #endregion

    #region Methods

    public override void Inspect(List<FileRoutines.MelmevoDataFile.ParsedData> source)
    {
      // Null or empty input leaves message and the static lists exactly as the previous call left
      // them.
      if ((source == null) || (!source.Any()))
      {
        return;
      }

      var work = source.Select(c => c.Details).ToList();
      var stringBuilder = new StringBuilder();
      stringBuilder.Clear();
      int masterIndex = 0;

      // Writes a header with the count and plural, for example "Title (1 file)" or "Title (3
      // files)", then the optional description, the comma-joined names and a blank line. An empty
      // list writes nothing.
      void ReportCategory(List<FileDetails> collection, string category, string description)
      {
        if (collection.Count == 0)
        {
          return;
        }

        // ReSharper disable once AccessToModifiedClosure
        stringBuilder.AppendLine($"{category} ({collection.Count} file{(collection.Count == 1 ? string.Empty : "s")})");
        if (!string.IsNullOrEmpty(description))
        {
          stringBuilder.AppendLine($"({description})");
        }

        stringBuilder.AppendLine(string.Join(", ", collection.Select(x => x.TheFile.Name)));
        stringBuilder.AppendLine();
      }

      // Progress is sent as (true, name) once per file, and as (false, empty) when the method
      // finishes.
      foreach (var file in work)
      {
        // Transmit progress.
        Messenger.Default.Send((true, file.TheFile.Name));
        if (string.IsNullOrEmpty(file.AVIFileBase))
        {
          aviFileResults.Add((file.TheFile.Name, null));
        }
        else
        {
          aviFileResults.Add((file.TheFile.Name, InspectAvi(file.TheFile.FullName)));
        }
      }

      bool isMaster;
      List<(string, List<string>)> avis = null;
      do
      {
        // Every group on this pass is measured against work[masterIndex].
        NoChannels = work
          .FindAll(fd => fd.AvailableChannels == VBoxChannel.None)
          .ToList();
        // Files already in NoChannels are removed so that they appear in only one group.
        NoData = work
          .FindAll(fd => fd.LineCount == 0)
          .Except(NoChannels)
          .ToList();
        // A file matches when it has every standard channel flag of the master, and extra flags
        // are allowed. It must also have the same sets of calculated and CAN channel names, in any
        // order. For example, against a master with A|B, a file with A|B|C matches and a file with
        // only A does not.
        NoMatch = work.Except(work.FindAll(fd =>
            (fd.AvailableChannels & work[masterIndex].AvailableChannels) == work[masterIndex].AvailableChannels &&
            fd.AvailableCalculatedChannels.Select(x => x.Name).OrderBy(x => x).SequenceEqual(work[masterIndex]
              .AvailableCalculatedChannels.Select(x => x.Name).OrderBy(x => x)) &&
            fd.AvailableCanChannels.Select(x => x.Name).OrderBy(x => x).SequenceEqual(work[masterIndex]
              .AvailableCanChannels.Select(x => x.Name).OrderBy(x => x)))
          .ToList())
          .Except(NoChannels.Union(NoData))
          .ToList();
        NoAviMatch = new List<FileDetails>();
        // When the master has video, files with no video base are flagged first, and extensions
        // are compared only if no file lacks a base.
        if (!string.IsNullOrEmpty(work[masterIndex].AVIFileBase))
        {
          NoAviMatch = work.FindAll(fd => string.IsNullOrEmpty(fd.AVIFileBase)).ToList();
          if (!NoAviMatch.Any())
          {
            NoAviMatch = work.FindAll(fd => !string.Equals(work[masterIndex].AVIFileExtension, fd.AVIFileExtension,
              StringComparison.CurrentCultureIgnoreCase)).ToList();
          }

          // Lists, for each file, the indices whose video file was not found, and drops files with
          // none. Once set, this list carries over into later passes.
          avis = aviFileResults.Select(v =>
            (v.Item1, (v.Item2 ?? new List<(string, bool)>()).Where(a => a.Item2 == false).Select(a => a.Item1).ToList())).Where(v => v.Item2.Any()).ToList();
        }
        else
        {
          // When the master has no video, any file with video is excluded.
          NoAviMatch = work.FindAll(fd => !string.IsNullOrEmpty(fd.AVIFileBase)).ToList();
        }

        // Files with missing videos are matched by name, ignoring case. They are kept out of Okay
        // but are not in any static list, so Process does not remove them.
        var missingAvis = avis == null || !avis.Any()
          ? new List<FileDetails>()
          : work.Where(w => (avis.Select(m => m.Item1))
            .Contains(w.TheFile.Name, StringComparer.InvariantCultureIgnoreCase));
        // Report result.
        Okay = work.Except(NoMatch).Except(NoData).Except(NoChannels).Except(NoAviMatch)
          .Except(missingAvis)
          .ToList();
        isMaster = Okay.Contains(work[masterIndex]);
        // The candidate moves forward only while another file exists; at the last index it stays
        // put.
        if (!isMaster && masterIndex + 1 < work.Count)
        {
          // Try next master.
          masterIndex++;
        }

        // For example, with 5 files and masterIndex 4, 5 - 4 = 1 < 2, so an error is set and the
        // loop ends.
        markAsHasError = (work.Count - masterIndex < MinimumFiles) || (Okay.Count < MinimumFiles);
        if (!markAsHasError)
        {
          // In a do-while this jumps to the condition, so the loop repeats only when the master is
          // not in Okay and there is no error.
          continue;
        }

        // Terminate loop.
        stringBuilder.AppendLine(AppendVboResources.NoUsableDataMessage);
        stringBuilder.AppendLine();
      }
      while (isMaster == false && markAsHasError == false);

      // The detailed report is written only when some file was excluded or has missing videos.
      if (NoChannels.Any() || NoData.Any() || NoMatch.Any() || NoAviMatch.Any() || (avis != null && avis.Any()))
      {
        stringBuilder.AppendLine(string.Format(AppendVboResources.CompatibilityPreamble, work[masterIndex].TheFile.Name));
        stringBuilder.AppendLine();
        ReportCategory(Okay, AppendVboResources.CompatibilityOkTitle, string.Format(AppendVboResources.CompatibilityOkExplanation, work[masterIndex].TheFile.Name));
        stringBuilder.AppendLine(AppendVboResources.CompatibilityExclusionExplanation);
        stringBuilder.AppendLine();
        ReportCategory(NoChannels, AppendVboResources.CompatibilityChannelsTitle, AppendVboResources.CompatibilityChannelsExplanation);
        ReportCategory(NoData, AppendVboResources.CompatibilityDataTitle, AppendVboResources.CompatibilityDataExplanation);
        ReportCategory(NoMatch, AppendVboResources.CompatibilityMatchTitle, string.Format(AppendVboResources.CompatibilityMatchExplanation, work[masterIndex].TheFile.Name));
        ReportCategory(NoAviMatch, AppendVboResources.CompatibilityAviTitle, AppendVboResources.CompatibilityAviExplanation);
        if (avis != null && avis.Any())
        {
          stringBuilder.AppendLine();
          // Expected names are built from base + index + the extension stored in the details, with
          // nothing inserted between them.
          foreach (var (filename, item2) in avis)
          {
            var detail = work.FirstOrDefault(w => string.Equals(w.TheFile.Name, filename, StringComparison.InvariantCultureIgnoreCase));
            if (detail != null)
            {
              stringBuilder.AppendLine(filename + " is missing " + string.Join(", ", item2.Select(f => detail.AVIFileBase + f + detail.AVIFileExtension)));
            }
          }
        }
      }

      // Complete progress.
      Messenger.Default.Send((false, string.Empty));
      message = stringBuilder.ToString();
    }

    /// <summary>
    /// Finds the position of the avifileindex column among the [header] lines, reads the video base
    /// and extension from the two lines after [avi], and then, for each [data] line, takes that
    /// column and checks whether the matching video file sits beside the data file.
    /// </summary>
    private List<(string, bool)> InspectAvi(string filename)
    {
      List<(string, bool)> result = new List<(string, bool)>();
      if (!File.Exists(filename))
      {
        return result;
      }

      string[] videoExtensions = { "avi", "mp4" };
      using StreamReader streamReader = File.OpenText(filename);
      string line = string.Empty;
      int indexIndex = -1;
      int timeIndex = -1;
      // Skips to the [header] line, or to the end of the file.
      while (line != null && !line.StartsWith("[header]", StringComparison.InvariantCultureIgnoreCase))
      {
        line = streamReader.ReadLine();
      }

      int count = -1;
      // Because count starts at -1, the first name after [header] gets position 0. The scan stops
      // at the first blank line or at the end of the file.
      while (!string.IsNullOrEmpty(line))
      {
        count++;
        line = streamReader.ReadLine();
        if (string.IsNullOrEmpty(line))
        {
          continue;
        }

        if (line.StartsWith("avifileindex", StringComparison.InvariantCultureIgnoreCase))
        {
          indexIndex = count;
        }

        if (line.StartsWith("avisynctime", StringComparison.InvariantCultureIgnoreCase))
        {
          timeIndex = count;
        }
      }

      // Without the video file-index column there is nothing to check, so the result stays empty.
      if (indexIndex == -1)
      {
        return result;
      }

      // Skips to the [avi] section marker.
      while (line != null && !line.StartsWith("[avi]", StringComparison.InvariantCultureIgnoreCase))
      {
        line = streamReader.ReadLine();
      }

      // Video file base.
      string identifer = streamReader.ReadLine();

      // Video file extension.
      string extension = streamReader.ReadLine();
      // An empty or absent extension line falls back to avi.
      if (string.IsNullOrEmpty(extension))
      {
        extension = videoExtensions[0];
      }

      while (line != null && !line.StartsWith("[data]", StringComparison.InvariantCultureIgnoreCase))
      {
        line = streamReader.ReadLine();
      }

      // Data lines are split on single spaces, and the header position selects the index column.
      count = 0;
      string priorIndex = string.Empty;
      while (!streamReader.EndOfStream)
      {
        line = streamReader.ReadLine();
        if (string.IsNullOrEmpty(line))
        {
          continue;
        }

        ++count;
        string thisIndex = line.Split(' ')[indexIndex];
        // Only changes of index add entries, so indices 0,0,1,1,0 yield entries for 0, 1 and 0.
        if (string.Equals(thisIndex, priorIndex, StringComparison.InvariantCultureIgnoreCase))
        {
          continue;
        }

        // For example, base B, index 3 and extension mp4 check for B3.mp4 in the same directory as
        // the data file.
        result.Add((thisIndex, File.Exists(Path.Combine(Path.GetDirectoryName(filename) ?? string.Empty,
          identifer + thisIndex + "." + extension))));
        priorIndex = thisIndex;
      }

      return result;
    }

    public override void Process(ref List<string> target)
    {
      // Removes excluded files by exact full path, building a new list and assigning it through
      // ref.
      target = 
        target.Except(
          NoChannels.Union(NoData).Union(NoMatch).Union(NoAviMatch).Select(x => x.TheFile.FullName))
          .ToList();
    }

    public override void Process(ref List<FileRoutines.MelmevoDataFile.ParsedData> target)
    {
      // Removes entries in place, matching on file name only with ordinary string equality.
      target.RemoveAll(x =>
        NoChannels.Union(NoData).Union(NoMatch).Union(NoAviMatch).Select(f => f.TheFile.Name).Contains(
          x.Details.TheFile.Name));
    }

    public override void Process(ref List<FileDetails> target)
    {
      target.RemoveAll(x =>
        NoChannels.Union(NoData).Union(NoMatch).Union(NoAviMatch).Select(f => f.TheFile.Name).Contains(
          x.TheFile.Name));
    }

    #endregion
  }
}
