namespace Melmevo.Comms.Serial
{
    /// <summary>
    /// A serial port that belongs to a unit connected over USB.
    /// </summary>
    public class MelmevoPort
    {
        public MelmevoPort(string portName)
        {
            PortName = portName;
        }

        public string PortName { get; }

        public override string ToString() => PortName;
    }
}
