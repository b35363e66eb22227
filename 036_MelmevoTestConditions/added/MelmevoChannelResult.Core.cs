using Melmevo.DataSource;

namespace Melmevo.TestConditions
{
    public partial class MelmevoChannelResult
    {
        /// <summary>A standard channel's value at a line, as it is (no interpolation between samples).</summary>
        public MelmevoChannelResult(string name, double value, VBoxChannel vboxChannel)
            : this(name, value, vboxChannel, false)
        {
        }
    }
}
