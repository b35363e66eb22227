using System.Windows.Markup;

namespace Melmevo.VBOXTestSuite.BrakeTest.J2909
{
    /// <summary>
    /// A standard channel given by a channel name or an expression of channel names, as the J2909
    /// settings view lists the channels its multi-channel setting offers.
    /// </summary>
    [ContentProperty(nameof(Expression))]
    public class ChannelNames
    {
        /// <summary>The channel name or the expression of channel names.</summary>
        public string Expression { get; set; }

        public override string ToString() => Expression;
    }
}
