using System;

namespace Melmevo.Gnss
{
    /// <summary>
    /// A live LabSat could not be connected to or set up.
    /// </summary>
    public class LabSatException : Exception
    {
        public LabSatException(string message) : base(message)
        {
        }
    }
}
