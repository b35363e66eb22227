using System.IO.Ports;

namespace Melmevo.SatGen.Core
{
    /// <summary>
    /// Interface that provides a <see cref="SerialPort"/>.
    /// </summary>
    public interface ISerialPortOutputParameters
    {
        /// <summary>
        /// The serial port to use for the <see cref="SatGenParameterisation"/>.
        /// </summary>
        public SerialPort SerialPort { get; set; }

    }
}
