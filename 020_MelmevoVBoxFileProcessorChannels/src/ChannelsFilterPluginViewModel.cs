using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

using Melmevo.DataSource;
using Melmevo.FileRoutines;
using Melmevo.FileRoutines.MelmevoDataFile;
using Melmevo.VBoxFileProcessor.PluginInterfaces;
using Melmevo.WPF.Controls;

using File = Melmevo.FileRoutines.MelmevoDataFile.File;
using Properties = Melmevo.VBoxFileProcessor.ChannelsFilterPlugin.Properties;

namespace Melmevo.VBoxFileProcessor.ChannelsFilterPlugin
{
  [VBoxFileProcessorPluginAttribute(
    ProductIdentifier = "AAA",
    ProductName = "Channel Filter",
    RequiresRegistration = false)]
  [DataContract]
  [CLSCompliant(false)]
  public partial class ChannelsFilterPluginViewModel : VBoxFileProcessorPluginBase, ICsvExport
  {
    /// <summary>
    /// Serialized so the user's selections and their order persist with the plugin's saved
    /// settings.
    /// </summary>
    [DataMember]
    private ChannelSelections availableAdditionalChannels = new ChannelSelections();

    [DataMember]
    private ChannelSelections availableStandardChannels = new ChannelSelections();

    private bool exportingToCsv;

    private string duplicateChannelName = string.Empty;

    protected override bool PluginRequiresMainSoftwareRegistration
    {
      get
      {
        return false;
      }
    }

    public bool? AdditionalChecked
    {
      get
      {
        if(availableAdditionalChannels != null && availableAdditionalChannels.Count != 0)
        {
          if(availableAdditionalChannels.All((c) => c.Selected))
          {
            return true;
          }
        }

        // A null or empty list reads as unchecked, so the tri-state box is false rather than true
        // when there is nothing to select.
        if(availableAdditionalChannels == null || availableAdditionalChannels.Count == 0 || availableAdditionalChannels.All((c) => !c.Selected))
        {
          return false;
        }

        // Null is the indeterminate state, used when only some channels are selected.
        return null;
      }

      set
      {
        // Clicking an indeterminate box clears every channel instead of leaving the mixed state.
        if(!value.HasValue)
        {
          value = false;
        }

        if(availableAdditionalChannels != null)
        {
          foreach(ChannelSelection c in availableAdditionalChannels)
          {
            c.Selected = value.Value;
          }
        }

        OnPropertyChanged("AdditionalChecked");
      }
    }

    /// <summary>
    ///   Gets the available additional channels.
    ///   This is a combination of official VBox channels and user created ones.
    /// </summary>
    public ChannelSelections AvailableAdditionalChannels
    {
      get
      {
        return availableAdditionalChannels;
      }

      internal set
      {
        availableAdditionalChannels = value;

        OnPropertyChanged("AvailableAdditionalChannels");
      }
    }

    /// <summary>
    ///   Gets the available stanadrd channels.
    ///   Retruns all standard channels which have been found in the data file.
    /// </summary>
    public ChannelSelections AvailableStandardChannels
    {
      get
      {
        return availableStandardChannels;
      }

      internal set
      {
        availableStandardChannels = value;

        OnPropertyChanged("AvailableStandardChannels");
      }
    }

    /// <summary>
    ///   Gets or sets a value indicating whether the data is being exported to a .csv file
    /// </summary>
    public bool CsvExport
    {
      get
      {
        return exportingToCsv;
      }

      set
      {
        exportingToCsv = value;
        // Changing the export target alters the outgoing data, so the host is notified before the
        // property change.
        OutgoingDataChanged();
        OnPropertyChanged("CsvExport");
      }
    }

    /// <summary>
    ///   Gets the category this plugin belong to, for grouping purposes.
    /// </summary>
    public override Category Category
    {
      get
      {
        return Category.Filtering;
      }
    }

    /// <summary>
    ///   Gets a long description for this plugin.
    /// </summary>
    public override string Description
    {
      get
      {
        return Properties.Resources.ChannelsFilterPluginDescription;
      }
    }

    public string DuplicateChannelName
    {
      get
      {
        return duplicateChannelName;
      }

      set
      {
        duplicateChannelName = value;

        OnPropertyChanged("DuplicateChannelName");
      }
    }

    /// <summary>
    /// All input files must share one channel set, because a single selection list is applied to
    /// every sample.
    /// </summary>
    public override bool MultipleInputFilesNeedToHaveSameChannels
    {
      get
      {
        return true;
      }
    }

    public Action SelectionChanged
    {
      get
      {
        // Bound by the view so any single channel toggle tells the host that the output data has
        // changed.
        return OutgoingDataChanged;
      }
    }

    public bool? StandardChecked
    {
      get
      {
        if(availableStandardChannels != null && availableStandardChannels.Count != 0)
        {
          if(availableStandardChannels.All((c) => c.Selected))
          {
            return true;
          }
        }

        if(availableStandardChannels == null || availableStandardChannels.Count == 0 || availableStandardChannels.All((c) => !c.Selected))
        {
          return false;
        }

        return null;
      }

      set
      {
        if(!value.HasValue)
        {
          value = false;
        }

        if(availableStandardChannels != null)
        {
          foreach(ChannelSelection c in availableStandardChannels)
          {
            c.Selected = value.Value;
          }
        }

        OnPropertyChanged("StandardChecked");
      }
    }

    /// <summary>
    ///   Gets the short title for this plugin.
    /// </summary>
    public override string Title
    {
      get
      {
        return Properties.Resources.ChannelsFilterPluginTitle;
      }
    }

    /// <summary>Does the work of this plugin – Processes the incoming data and keeps only the selected channels</summary>
    /// <param name="details">The Input file Details</param>
    /// <param name="data">The input file data</param>
    /// <param name="additionalFilesUsed">Any additional files that are needed.</param>
    /// <returns>Enumerable of the processed data</returns>
    public override IEnumerable<Sample> DoWork(File.Details details, IEnumerable<Sample> data, AdditionalFileInformations additionalFilesUsed)
    {
      // Samples are filtered lazily, one at a time, and each sample's channel lists are replaced
      // in place before it is yielded.
      foreach(Sample s in data)
      {
        // Only channels that are both listed and selected survive; a channel absent from the
        // selection lists is dropped even if it exists in the sample.
        s.StandardChannels.Channels = new List<MelmevoChannel>(s.StandardChannels.Channels.Where(c => availableStandardChannels.Any(a => a.StandardChannel == c.StandardChannel && a.Selected)));
        s.CanChannels.Channels = new List<MelmevoChannel>(s.CanChannels.Channels.Where(c => availableAdditionalChannels.Any(a => a.Name == c.Name && a.Selected)));
        // Walking the selection list backwards and inserting each found channel at index 0 leaves
        // the kept channels in selection-list order; for a list A,B,C the inserts go C, then B,
        // then A, giving A,B,C.
        for(int i = availableAdditionalChannels.Count - 1; i >= 0; i--)
        {
          MelmevoChannel channel = s.CanChannels.Channels.FirstOrDefault(c => c.Name == availableAdditionalChannels[i].Name);
          if(channel != null)
          {
            s.CanChannels.Channels.Remove(channel);
            s.CanChannels.Channels.Insert(0, channel);
          }
        }

        // Renaming must come after reordering, because the reorder loop matches on the original
        // names; First cannot fail here since every remaining channel passed the name match above.
        s.CanChannels.Channels.ForEach(c => c.Name = availableAdditionalChannels.First(d => d.Name == c.Name).DisplayName);
        yield return s;
      }
    }

    /// <summary>Validates the specified property name from all the property Names of the class.</summary>
    /// <param name="propertyName">Name of the Property to Validate</param>
    /// <returns>If the validation cannot be completed then return Pending.<br /> If an error occurs then return an error message<br /> Otherwise return Empty</returns>
    public override string Validate(string propertyName)
    {
      // An empty property name means whole-object validation; a recorded duplicate name blocks the
      // plugin without tying the error to any field shown.
      if(string.IsNullOrEmpty(propertyName) && !string.IsNullOrEmpty(DuplicateChannelName))
      {
        return "NonDisplayedError";
      }

      return string.Empty;
    }
  }
}
