using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Melmevo.DataSource;

namespace Melmevo.FileRoutines
{
    /// <summary>
    /// An ASC CAN log read as samples: the given signals are decoded (through <see cref="AscFile2"/>)
    /// and each time at which one of them was logged gives a sample holding the latest value of
    /// every signal seen so far.
    /// </summary>
    public class AscFile : IDisposable
    {
        private readonly AscFile2 file = new AscFile2();
        private readonly List<CanFullSignal> signals;

        public AscFile(string fileName, List<CanFullSignal> signals)
        {
            this.signals = signals ?? new List<CanFullSignal>();
            this.file.Load(fileName);
            this.file.SetCustomSignals(this.signals);
            // the header line "date <text>" says when the log was written
            this.CreationDateTime = System.IO.File.ReadLines(fileName).Take(10)
                .FirstOrDefault(l => l.StartsWith("date ", StringComparison.OrdinalIgnoreCase))?.Substring(5).Trim() ?? string.Empty;
        }

        public string CreationDateTime { get; }

        public IEnumerable<Sample> Samples
        {
            get
            {
                var values = this.file.AvailableCanSignals.Keys
                    .SelectMany(bus => this.file.GetCanSignalValuesAsync(bus, this.signals).Result)
                    .SelectMany(s => s.Item2.Select(v => (v.time, s.Signal, v.value)))
                    .OrderBy(v => v.time).ToList();
                var latest = new Dictionary<CanFullSignal, double>();
                for (int i = 0; i < values.Count; i++)
                {
                    latest[values[i].Signal] = values[i].value;
                    if (i + 1 < values.Count && values[i + 1].time == values[i].time)
                    {
                        continue;
                    }

                    var canChannels = new CanChannels();
                    canChannels.Channels.AddRange(latest.Select(c => new MelmevoChannel(c.Key.Name, c.Value, c.Key.Units)));
                    yield return new Sample(new StandardChannels(), new CalculatedChannels(), canChannels);
                }
            }
        }

        public void Dispose() => this.file.Dispose();
    }
}
