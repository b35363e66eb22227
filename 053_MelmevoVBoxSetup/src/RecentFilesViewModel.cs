/*
 * Keeps the list of recently used files. Each view-model constructor filters the saved user list
 * by file existence and type: .RCF files must contain a matching VBOX line, and .RSF files must
 * load through MelmevoSettingsFiles for the given unit. Duplicate paths are removed and the result
 * is capped at fifteen. Every instance registers with the MvvmLight messenger for
 * UpdateRecentFileListMessage, and on each message updates its observable list on the UI
 * dispatcher, mirrors the change into RecentFileSettings and saves it. RecentFile computes a
 * display group from pinning and last-access date, and RecentFileComparer matches files by exact
 * path.
 */
using Melmevo.Core;
using Melmevo.FileRoutines;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using Melmevo.Utilities.Win;
using Melmevo.VBox.Setup.Properties;
using System.Windows;

namespace Melmevo.VBox.Setup
{
  public partial struct UpdateRecentFileListMessage
  {
    /// <summary>
    /// The action defaults to Load, which adds the file or moves it to the top of the list.
    /// </summary>
    public UpdateRecentFileListMessage(string filename, bool updateLastAccessedInformation, RecentFileAction action = RecentFileAction.Load)
    {
      FileName = filename;
      UpdateLastAccessedInformation = updateLastAccessedInformation;
      Action = action;
    }

    internal readonly string FileName;
    internal readonly bool UpdateLastAccessedInformation;
    public readonly RecentFileAction Action;
  }

  public struct RecentFileActionMessage
  {
    public readonly RecentFile File;
    public readonly RecentFileAction Action;

    public RecentFileActionMessage(RecentFile file, RecentFileAction action)
    {
      File = file;
      Action = action;
    }
  }

  /// <summary>
  /// Represents a single recent file
  /// </summary>
  [Serializable]
  public class RecentFile
  {
    public string FileName { get; internal set; }

    public bool IsPinned { get; set; }

    /// <summary>
    /// Set at construction; after that, only UpdateLastAccessedInformation and internal code change
    /// it.
    /// </summary>
    public DateTime LastAccessed { get; internal set; } = DateTime.Now;

    public RecentFile(string fileName)
    {
      FileName = fileName;
    }

    public void UpdateLastAccessedInformation()
    {
      LastAccessed = DateTime.Now;
    }

    /// <summary>
    /// Pinned files always group as Pinned (index 0). Otherwise, week numbers use Sunday-start
    /// weeks and are compared only within the same calendar year. Example: viewed on a Wednesday, a
    /// file last opened on the Monday of the same week has a week difference of 0 and a day gap of
    /// 2, so it is ThisWeek (index 3). Any earlier year gives Older with index 6, while an older
    /// date in the same year gives Older with index 5.
    /// </summary>
    public string Group
    {
      get
      {
        int groupIndex = 0;
        string group = BaseModulesResources.Pinned;

        if (!IsPinned)
        {
          DateTime now = DateTime.Now;

          if (LastAccessed.Year == now.Year)
          {
            if (LastAccessed.Date == now.Date)
            {
              group = BaseModulesResources.Today;
              groupIndex = 1;
            }
            else
            {
              // Example: if today is Sunday and the file was opened on Saturday, the week
              // difference is 1, so the file lands in LastWeek rather than Yesterday.
              int weekDifference = DateTimeFormatInfo.CurrentInfo.Calendar.GetWeekOfYear(DateTime.Now, CalendarWeekRule.FirstDay, DayOfWeek.Sunday) 
                                    - DateTimeFormatInfo.CurrentInfo.Calendar.GetWeekOfYear(LastAccessed, CalendarWeekRule.FirstDay, DayOfWeek.Sunday);

              if (weekDifference == 0)
              {
                if ((DateTime.Now.Date - LastAccessed.Date).TotalDays == 1)
                {
                  group = BaseModulesResources.Yesterday;
                  groupIndex = 2;
                }
                else
                {
                  group = BaseModulesResources.ThisWeek;
                  groupIndex = 3;
                }                
              }
              else if (weekDifference < 2)
              {
                group = BaseModulesResources.LastWeek;
                groupIndex = 4;
              }
              else
              {
                group = BaseModulesResources.Older;
                groupIndex = 5;
              }
            }
          }
          else
          {
            group = BaseModulesResources.Older;
            groupIndex = 6;
          }
        }

        // GroupIndex is set only as a side effect of reading Group, so it is current only after
        // Group has been read.
        GroupIndex = groupIndex;
        return group;
      }
    }

    public int GroupIndex { get; private set; }
  }

  [Serializable]
  public class RecentFilesList
  {
    public List<RecentFile> Files { get; set; }

    public RecentFilesList()
    {
      Files = new List<RecentFile>();
    }
  }

  public partial class RecentFilesViewModel : BasePropertyChanged
  {
    private readonly int MaximumNumberOfFilesInList = 15;
    private RecentFileSettings Settings { get; set; } = new RecentFileSettings(null);

    public RecentFilesViewModel(IList<string> requiredVBOX = null)
    {
      int validFilesCount = 0;

      // With no required VBOX list, every existing file counts toward the limit of fifteen. The
      // counter runs inside Where, before Distinct, so duplicate paths each use up a place.
      bool isFileValid(RecentFile file, IList<string> requiredVbox)
      {
        if (!File.Exists(file.FileName))
        {
          return false;
        }

        // With a non-empty list, only .RCF files whose VBOX line names one of the required entries
        // pass; ToUpper makes the extension check case-insensitive.
        if ((requiredVBOX?.Count ?? 0) == 0)
        {
          validFilesCount++;
          return validFilesCount <= MaximumNumberOfFilesInList;
        }

        return Path.GetExtension(file.FileName.ToUpper()) == ".RCF" && IsValidRcf(file, requiredVbox, ref validFilesCount);
      }

      var recentFilesList = new List<RecentFile>(Settings.UsersRecentFilesList
                                              .Where(f => isFileValid(f, requiredVBOX))
                                              .Distinct(new RecentFileComparer()));

      // Keeps the first fifteen valid entries in their saved order.
      RecentFiles = recentFilesList.Count <= MaximumNumberOfFilesInList ? new ObservableCollection<RecentFile>(recentFilesList) : new ObservableCollection<RecentFile>(recentFilesList.Take(MaximumNumberOfFilesInList));
      // Every constructor registers, so each live instance reacts to every
      // UpdateRecentFileListMessage sent through the default messenger.
      Messenger.Default.Register<UpdateRecentFileListMessage>(this, UpdateRecentFileList);
    }

    /// <summary>
    /// Initialisataion method for .Rsf list
    /// </summary>
    public RecentFilesViewModel(short unitType, List<byte> subType)
    {
      int validFilesCount = 0;

      bool isFileValid(RecentFile file, short unittype, List<byte> subtype)
      {
        if (!File.Exists(file.FileName))
        {
          return false;
        }

        // A file is listed only if MelmevoSettingsFiles.Load accepts it for this unit type and
        // subtype.
        return Path.GetExtension(file.FileName.ToUpper()) == ".RSF" && IsValidRsf(file, unittype, subtype, ref validFilesCount);
      }

      // Only .RSF files that MelmevoSettingsFiles.Load accepts are kept; the fifteen-entry cap is
      // applied by Take alone.
      var recentFilesList = new List<RecentFile>(Settings.UsersRecentFilesList
                                                .Where(f => isFileValid(f, unitType, subType))
                                                .Distinct(new RecentFileComparer()));
      
      RecentFiles = recentFilesList.Count <= MaximumNumberOfFilesInList ? new ObservableCollection<RecentFile>(recentFilesList) : new ObservableCollection<RecentFile>(recentFilesList.Take(MaximumNumberOfFilesInList));
      Messenger.Default.Register<UpdateRecentFileListMessage>(this, UpdateRecentFileList);
    }

    /// <summary>
    /// Initialisataion method for .Rsf and .Rcf list
    /// </summary>
    public RecentFilesViewModel(IList<string> rcfVBox, (short, List<byte>) rsfVBox)
    {
      int validFilesCount = 0;

      // The extension selects the check, and any other extension is dropped. A non-null rcfVBox is
      // needed once an .RCF file is reached, because IsValidRcf filters it with Where.
      bool isFileValid(RecentFile file)
      {
        if (!File.Exists(file.FileName))
        {
          return false;
        }

        var extension = Path.GetExtension(file.FileName.ToUpper());
        switch(extension)
        {
          case ".RSF":
            return IsValidRsf(file, rsfVBox.Item1, rsfVBox.Item2, ref validFilesCount);
          case ".RCF":
            return IsValidRcf(file, rcfVBox, ref validFilesCount);
          default:
            return false;
        }
      }

      var recentFilesList = new List<RecentFile>(Settings.UsersRecentFilesList
                                              .Where(f => isFileValid(f))
                                              .Distinct(new RecentFileComparer()));

      RecentFiles = recentFilesList.Count <= MaximumNumberOfFilesInList ? new ObservableCollection<RecentFile>(recentFilesList) : new ObservableCollection<RecentFile>(recentFilesList.Take(MaximumNumberOfFilesInList));
      Messenger.Default.Register<UpdateRecentFileListMessage>(this, UpdateRecentFileList);
    }

    private bool IsValidRsf(RecentFile file, short unitType, List<byte> subType, ref int validFilesCount)
    {
      bool fileIsDisplayed = false;
      byte[] buffer = null;
      List<(MelmevoSettingsFiles.RsfExtraData Data, object Value)> attributes = null;

      Version version = new Version(0, 0, 0);
      int? serialNumber = null;
      bool loadIsSites = false;

      // The whole file is loaded with version 0.0.0 and no serial number, and success alone
      // decides visibility. The loaded buffer and attributes are discarded, and the count argument
      // is left unchanged.
      if (MelmevoSettingsFiles.Load(file.FileName, unitType, subType, version, serialNumber, ref buffer, ref attributes, out string _, out loadIsSites))
      {
        fileIsDisplayed = true;
      }

      return fileIsDisplayed;
    }

    private bool IsValidRcf(RecentFile file, IList<string> requiredVBOX, ref int validFilesCount)
    {
      bool fileIsDisplayed = false;

      byte[] content;
      try
      {
        // Read fully into memory; an I/O or access error simply hides the file.
        content = File.ReadAllBytes(file.FileName);
      }
      catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
      {
        return false;
      }

      using (var stream = new MemoryStream(content))
      using (TextReader textStream = new StreamReader(stream))
      {
        string rcfLine = "";
        // Only the first line starting with "VBOX - {" is examined. The text after those eight
        // characters is split on spaces, and its first token must equal a non-blank required name
        // exactly, including case. Example: "VBOX - {ABC DEF" gives the token "ABC".
        while ((rcfLine = textStream.ReadLine()) != null)
        {
          if (rcfLine.StartsWith("VBOX - {"))
          {
            string[] tokens = rcfLine.Substring(8).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (tokens.Length == 0)
            {
              break;
            }

            foreach (var requiredVb in requiredVBOX.Where(v => !string.IsNullOrWhiteSpace(v)))
            {
              if (string.Equals(tokens[0], requiredVb))
              {
                fileIsDisplayed = true;
                break;
              }
            }

            break;
          }
        }
      }

      return fileIsDisplayed;
    }

    public ObservableCollection<RecentFile> RecentFiles { get; private set; }

    private void UpdateRecentFileList(UpdateRecentFileListMessage param)
    {
      // Runs synchronously on the application's dispatcher thread, where RecentFiles is changed.
      Application.Current.Dispatcher.Invoke(() =>
      {
        // Paths are matched with an ordinal, case-sensitive comparison, so differently cased paths
        // are treated as separate files.
        RecentFile existingFile = RecentFiles.FirstOrDefault((f) => string.Equals(f.FileName, param.FileName));

        switch (param.Action)
        {
          case RecentFileAction.Load:
          case RecentFileAction.Save:

            // A new path goes to the top of the list. An existing one is moved to the top, and its
            // timestamp is refreshed only when the message asks for it.
            if (existingFile == null)
            {
              AddFile(new RecentFile(param.FileName));
            }
            else
            {
              if (param.UpdateLastAccessedInformation)
              {
                existingFile.UpdateLastAccessedInformation();
              }

              // Removing before re-adding moves the entry to index 0 and keeps Settings in step
              // with RecentFiles.
              RemoveFile(existingFile);
              AddFile(existingFile);
            }
            break;

          case RecentFileAction.RemoveFromList:

            if (existingFile != null)
            {
              if (RecentFiles.Contains(existingFile))
              {
                RemoveFile(existingFile);
              }
            }
            break;
        }

        // Settings are saved after every message, including ones that changed nothing.
        Settings.Save();

        return;
      });
    }

    /// <summary>
    /// Adds to both Settings and the top of RecentFiles. For example, adding to a full list of
    /// fifteen gives sixteen, and the last, oldest entry is removed from both.
    /// </summary>
    private void AddFile(RecentFile fileToAdd)
    {
      Settings.AddFile(fileToAdd);
      RecentFiles.Insert(0, fileToAdd);

      if (RecentFiles.Count > MaximumNumberOfFilesInList)
      {
        RemoveFile(RecentFiles.Last());
      }
    }

    private void RemoveFile(RecentFile fileToRemove)
    {
      Settings.RemoveFile(fileToRemove);
      RecentFiles.Remove(fileToRemove);
    }
  }

  internal class RecentFileComparer : IEqualityComparer<RecentFile>
  {
    /// <summary>
    /// Two files are equal when their paths match exactly; two nulls are equal, and a null never
    /// equals a non-null file.
    /// </summary>
    public bool Equals(RecentFile file1, RecentFile file2)
    {
      if (object.ReferenceEquals(file1, file2))
      {
        return true;
      }

      if ((file1 is null) || (file2 is null))
      {
        return false;
      }

      return string.Equals(file1.FileName, file2.FileName);
    }

    public int GetHashCode(RecentFile file)
    {
      if (file is null)
      {
        return 0;
      }

      // Hashes the path so that it agrees with Equals; a null file or null path hashes to 0.
      return file.FileName is null ? 0 : file.FileName.GetHashCode();
    }
  }
}
