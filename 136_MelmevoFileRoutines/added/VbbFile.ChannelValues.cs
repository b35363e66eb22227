using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Melmevo.FileRoutines.MelmevoDataFile
{
    public partial class VbbFile
    {
        /// <summary>
        /// The values of the channels, per channel group, of the records whose sample time (including
        /// the day count, in seconds) lies between startTime and endTime inclusive.
        /// </summary>
        public List<(List<ChannelDefinition> ChannelDefinition, List<(double, List<double>)> ChannelValues)> GetChannelValue(
            List<ChannelDefinition> channels, double startTime, double endTime, Action<double> reportProgress = null)
        {
            var result = new List<(List<ChannelDefinition> ChannelDefinition, List<(double, List<double>)> ChannelValues)>();
            foreach (var groupChannels in GetGroups(channels))
            {
                var group = ChannelGroups.FirstOrDefault(g => g.Id == groupChannels.Key);
                if (group == null || group.RecordCount <= 0)
                    continue;

                double TimeAt(int i) => GetSampleTime(group.RecordIndices[i], group.GetDayCount(group.RecordIndices[i].Item1));

                var startIndex = 0;
                while (startIndex < group.RecordCount && TimeAt(startIndex) < startTime)
                    startIndex++;
                var endIndex = group.RecordCount - 1;
                while (endIndex >= startIndex && TimeAt(endIndex) > endTime)
                    endIndex--;

                result.Add(endIndex < startIndex
                    ? (groupChannels.Value, new List<(double, List<double>)>())
                    : group.GetChannelValue(this, groupChannels.Value, startIndex, endIndex, reportProgress));
            }
            return result;
        }

        public Task<List<(List<ChannelDefinition>, List<(double, List<double>)>)>> GetChannelValueAsync(List<ChannelDefinition> channels, double startTime, double endTime) =>
            Task.Run(() => GetChannelValue(channels, startTime, endTime).Select(r => (r.ChannelDefinition, r.ChannelValues)).ToList());
    }
}
