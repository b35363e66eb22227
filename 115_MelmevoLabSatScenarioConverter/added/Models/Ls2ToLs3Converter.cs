using System;
using System.ComponentModel;
using Melmevo.LabSatScenarioConverter.ViewModels;

namespace Melmevo.LabSatScenarioConverter.Models
{
    /// <summary>
    /// Converts between LabSat 2 (.LS2) and LabSat 3 (.LS3) files. The sample layouts this needs are not part of this code base, so the
    /// conversion is refused.
    /// </summary>
    public class Ls2ToLs3Converter : ConverterBase
    {
        public Ls2ToLs3Converter(ScenarioType sourceType, string sourcePath, ScenarioType destinationType, string destinationPath, BackgroundWorker backgroundWorker, DoWorkEventArgs doWorkEventArgs)
            : base(sourceType, sourcePath, destinationType, destinationPath, backgroundWorker, doWorkEventArgs)
        {
        }

        /// <exception cref="NotSupportedException">Always.</exception>
        public override void Convert()
        {
            throw new NotSupportedException($"File format conversion not supported: {SourceType} to {DestinationType}");
        }
    }
}
