using System;
using System.ComponentModel;
using Melmevo.LabSatScenarioConverter.ViewModels;

namespace Melmevo.LabSatScenarioConverter.Models
{
    /// <summary>
    /// Converts LabSat 1 (.bin) files to LabSat 2 or LabSat 3. The sample layouts this needs are not part of this code base, so the
    /// conversion is refused.
    /// </summary>
    public class IfToIqConverter : ConverterBase
    {
        public IfToIqConverter(ScenarioType sourceType, string sourcePath, ScenarioType destinationType, string destinationPath, BackgroundWorker backgroundWorker, DoWorkEventArgs doWorkEventArgs)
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
