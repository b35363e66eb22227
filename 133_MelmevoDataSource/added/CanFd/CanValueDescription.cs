using System.Globalization;
using Melmevo.DataSource.CanFd.Interfaces;

namespace Melmevo.DataSource.CanFd
{
    public class CanValueDescription : ICanValueDescription
    {
        public CanValueDescription(double value, string description)
        {
            this.Value = value;
            this.Description = description;
        }

        public double Value { get; set; }

        public string Description { get; set; }

        public string ToDbcString() => this.Value.ToString(CultureInfo.InvariantCulture) + " \"" + this.Description + "\"";
    }
}
