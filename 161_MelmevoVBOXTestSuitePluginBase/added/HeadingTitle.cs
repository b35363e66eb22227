using System.Collections.Generic;
using Melmevo.DataSource;

namespace Melmevo.VBOXTestSuite.PluginBase
{
    /// <summary>
    /// The heading of a test (SettingsBase.HeadingWithParameters): a text with {0}, {1}...
    /// placeholders and the elements that fill them, each a value in a unit type (shown in the
    /// user's unit) or a fixed text.
    /// </summary>
    public partial class HeadingTitle
    {
        public HeadingTitle(string text, List<TitleElemment> elements)
        {
            Text = text;
            Elements = elements ?? new List<TitleElemment>();
        }

        public string Text { get; }

        public List<TitleElemment> Elements { get; }

        public class TitleElemment
        {
            public ParameterUnitType UnitType { get; set; }

            public double? Value { get; set; }

            public string Text { get; set; }
        }
    }
}
