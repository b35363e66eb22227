using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.Settings;
using System;
using System.Collections.Generic;

namespace Melmevo.VBOXTestSuite.R51Test
{
    /// <summary>
    /// The header takes the settings captured with the test run, so a report shows the conditions
    /// the data was recorded under even if the saved settings have since changed.
    /// </summary>
    public class R51ReportHeader : ReportHeaderBase<R51SessionData, R51Settings>
    {
        /// <param name="data">Collection of all of the data to be displayed in the header.</param>
        /// <param name="title">Allows you to provide a <see cref="Func{String}"/> to set the title. It is saved as a <see cref="Func{String}"/> because everytime we open the settings window, we need to be able to open settings that have correct translations. (Having a function that can be evaluated means we get a new <see cref="string"/> every time the title is displayed rather than modifying the existing one).</param>
        /// <param name="settings">The settings that were used during the test (not the current settings stored on disk or in the UI).</param>
        public R51ReportHeader(Dictionary<string, R51SessionData> data, Func<string> title, R51Settings settings)
            : base(data, settings, title)
        {
        }
    }
}
