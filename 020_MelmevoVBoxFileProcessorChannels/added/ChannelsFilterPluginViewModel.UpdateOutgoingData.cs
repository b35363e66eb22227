using System;
using System.Collections.Generic;
using System.Linq;

using Melmevo.DataSource;
using Melmevo.WPF.Controls;

using File = Melmevo.FileRoutines.MelmevoDataFile.File;

namespace Melmevo.VBoxFileProcessor.ChannelsFilterPlugin
{
  /// <summary>
  /// The channel lists the filter offers, built from the incoming data, and the outgoing channels
  /// they leave: the selected standard channels and the selected additional channels, in list order
  /// and under their display names, as DoWork writes them.
  /// </summary>
  public partial class ChannelsFilterPluginViewModel
  {
    protected override File.Details UpdateOutgoingData(File.Details incomingData, bool changedBySelf)
    {
      if(incomingData.AvailableCanChannels == null)
      {
        incomingData.AvailableCanChannels = new List<File.CanChannel>();
      }

      // A change the plug-in made itself (a tick, a rename) keeps the lists as they are.
      if(!changedBySelf)
      {
        MultipleFileInfo multi = incomingData.CustomObject as MultipleFileInfo;
        VBoxChannel standardChannels = multi != null ? multi.StandardChannelsUnion : incomingData.AvailableChannels;
        IEnumerable<File.CanChannel> additionalChannels = multi != null ? (IEnumerable<File.CanChannel>)multi.AdditionalChannelsUnion : incomingData.AvailableCanChannels;

        // One entry per channel bit the data has (names that share a bit give one entry); a channel
        // seen before keeps its tick, a new one comes ticked.
        var standard = new ChannelSelections();
        foreach(VBoxChannel channel in Enum.GetValues(typeof(VBoxChannel)).Cast<VBoxChannel>().Distinct())
        {
          ulong bit = (ulong)channel;
          if(bit != 0 && (bit & (bit - 1)) == 0 && (standardChannels & channel) == channel)
          {
            standard.Add(availableStandardChannels?.FirstOrDefault(c => c.StandardChannel == channel) ?? new ChannelSelection(channel) { Selected = true });
          }
        }

        // Channels seen before keep their place, tick and new name; new ones follow, ticked.
        var additional = new ChannelSelections();
        if(availableAdditionalChannels != null)
        {
          foreach(ChannelSelection c in availableAdditionalChannels.Where(a => additionalChannels.Any(i => i.Name == a.Name)))
          {
            additional.Add(c);
          }
        }

        foreach(File.CanChannel c in additionalChannels.Where(i => additional.All(a => a.Name != i.Name)))
        {
          additional.Add(new ChannelSelection(c.Name, c.Units) { Selected = true });
        }

        AvailableStandardChannels = standard;
        AvailableAdditionalChannels = additional;
      }

      // Two selected channels may not leave under one name.
      DuplicateChannelName = availableAdditionalChannels.Where(c => c.Selected).GroupBy(c => c.DisplayName).Where(g => g.Count() > 1).Select(g => g.Key).FirstOrDefault() ?? string.Empty;

      VBoxChannel selectedStandard = VBoxChannel.None;
      foreach(ChannelSelection c in availableStandardChannels.Where(c => c.Selected))
      {
        selectedStandard |= c.StandardChannel;
      }

      incomingData.AvailableChannels = selectedStandard;
      incomingData.AvailableCanChannels = availableAdditionalChannels.Where(c => c.Selected).Select(c => new File.CanChannel(c.DisplayName, c.Units)).ToList();
      return incomingData;
    }
  }
}
