using System.Linq;
using System.Windows.Media;
using Melmevo.VBOXTestSuite.PluginBase.Analysis.MultipleSessionTest;

namespace Melmevo.VBOXTestSuite.PluginBase
{
    public partial class PluginLevelSessionInfo
    {
        /// <summary>Whether the session is the one the others are compared with (in a multiple-session test).</summary>
        public bool IsReferenceSession { get; set; }

        /// <summary>The place of the session among the plug-in's sessions, as an index of the trough colours.</summary>
        public int ColourIndex
        {
            get
            {
                int index = Parent?.SessionInfoList.IndexOf(this) ?? -1;
                return index < 0 ? 0 : index % MultiSessionConstants.TroughColours.Length;
            }
        }

        /// <summary>The session's first time (UTC including day), NaN without a session.</summary>
        public double StartTime => Session?.StartTime is Melmevo.DataSource.TimeSeconds start ? (double)start : double.NaN;

        /// <summary>The session's last time (UTC including day), NaN without a session.</summary>
        public double EndTime => Session?.EndTime is Melmevo.DataSource.TimeSeconds end ? (double)end : double.NaN;
    }

    /// <summary>Values shared by the plug-ins that show several sessions together.</summary>
    public static class MultiSessionConstants
    {
        /// <summary>
        /// The default colours of the sessions in turn (the first session the first, ...), the
        /// same colours in the same order as the default colours of new items.
        /// </summary>
        public static readonly Color[] TroughColours =
        {
            Colors.Red, Colors.Blue, Colors.Green, Colors.Orange, Colors.Purple, Colors.DarkCyan,
            Colors.Magenta, Colors.Brown, Colors.Olive, Colors.Navy, Colors.DeepPink, Colors.Teal,
        };

        /// <summary>The alpha, red, green and blue values of a colour, to compare two colours by value.</summary>
        public static byte[] GetColourValues(this Color colour)
        {
            return new[] { colour.A, colour.R, colour.G, colour.B };
        }
    }
}

namespace Melmevo.VBOXTestSuite.PluginBase.Analysis.MultipleSessionTest
{
    /// <summary>
    /// A plug-in that compares several sessions with one of them, its reference session.
    /// </summary>
    public abstract class MultipleSessionTestVM : PluginViewModelBase
    {
        public PluginLevelSessionInfo ReferenceSession { get; set; }
    }
}
