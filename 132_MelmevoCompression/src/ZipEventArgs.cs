using System;

namespace Melmevo.Compression
{
    /// <summary>
    /// Status values for each processing action.
    /// </summary>
    public class ZipEventArgs : EventArgs
    {
        /// <summary>
        /// Zip or UnZip action.
        /// </summary>
        public readonly zipAction action;
        /// <summary>
        /// Event zipActionStatus value.
        /// </summary>
        public readonly zipActionStatus status;
        /// <summary>
        /// Input file item.
        /// </summary>
        public readonly string input;
        /// <summary>
        /// Output file item.
        /// </summary>
        public readonly string output;
        /// <summary>
        /// Constructor class that creates a new instance of this class.
        /// </summary>
        /// <param name="action">Zip or UnZip action</param>
        /// <param name="status">Event component status</param>
        /// <param name="input">Input file item</param>
        /// <param name="output">Ouput file item</param>
        public ZipEventArgs(zipAction action, zipActionStatus status, string input, string output)
        {
            // Fields are readonly, so handlers receive a fixed snapshot of the action and status
            // at the moment the event is raised; input and output name the files involved and are
            // stored exactly as passed.
            this.action = action;
            this.status = status;
            this.input = input;
            this.output = output;
        }
    }
}
