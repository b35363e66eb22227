using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using Melmevo.Libraries.Adas;

namespace Melmevo.VBOXTestSuite.PluginBase.Settings
{
    public abstract partial class SurveySettingsBase
    {
        /// <summary>The lanes of the survey, one per colour given as WPF colours.</summary>
        protected List<Lane> CreateLanes(string laneIdFormat, params Color[] colours)
        {
            return CreateLanes(laneIdFormat, colours.Select(c => c.ToRLColor()).ToArray());
        }
    }
}
