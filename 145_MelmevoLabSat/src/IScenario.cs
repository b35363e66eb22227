using System;

namespace Melmevo.LabSat
{
    /// <summary>
    /// A scheduled recording on a LabSat.
    /// </summary>
    public interface IScenario
    {
        /// <summary>
        /// Gets the path.
        /// </summary>
        /// <value>The path.</value>
        string Path { get; }

        /// <summary>
        /// Gets the name of the scenario.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Gets the size of the scenario, in bytes.
        /// </summary>
        long Size { get; }

        /// <summary>
        /// Gets the length of the scenario.
        /// </summary>
        /// <returns>The length.</returns>
        long Length { get; }

        /// <summary>
        /// Gets the current bytes.
        /// </summary>
        /// <returns>The current number of bytes read.</returns>
        long CurrentBytes { get; }

        /// <summary>
        /// Gets or sets the current number of seconds read.
        /// </summary>
        /// <value>The current seconds.</value>
        long CurrentSeconds { get; set; }

        /// <summary>
        /// Refreshes the scenario.
        /// </summary>
        void Refresh();

        /// <summary>
        /// Starts the scenario from the specified offset.
        /// </summary>
        /// <param name="seconds">The offset, in seconds.</param>
        void StartFrom(long seconds);

        /// <summary>Resets the stream to the start of the file.</summary>
        void ResetStream();

        /// <summary>
        /// Resets the stream to the start of the file to start writing.
        /// </summary>
        void OpenWriteStream();

        /// <summary>
        /// Reads the specified number of bytes.
        /// </summary>
        /// <param name="count">The count.</param>
        /// <exception cref="System.NullReferenceException">Thrown if the stream was never opened.</exception>
        /// <returns>An array of bytes.</returns>
        byte[] ReadBytes(int count);

        /// <summary>
        /// Reads the specified number of shorts.
        /// </summary>
        /// <param name="count">The number of shorts.</param>
        /// <exception cref="System.NullReferenceException">Thrown if the stream was never opened.</exception>
        /// <returns>An array of shorts.</returns>
        short[] ReadShorts(int count);

        /// <summary>
        /// Gets a read stream.
        /// </summary>
        /// <param name="count">The number of shorts.</param>
        /// <param name="readCount">The number of shorts successfully read.</param>
        /// <returns>
        /// An IntPtr pointing to a buffer of shorts.
        /// </returns>
        nint ReadShorts(int count, out int readCount);

        /// <summary>
        /// Writes the specified bytes.
        /// </summary>
        /// <param name="bytes">The bytes.</param>
        void WriteBytes(byte[] bytes);

        /// <summary>
        /// Writes the specified shorts.
        /// </summary>
        /// <param name="shorts">The shorts.</param>
        void WriteShorts(short[] shorts);

        /// <summary>
        /// Closes this instance.
        /// </summary>
        void Close();

        /// <summary>
        /// Version of the scenario itself, separate from ILabSat.Version, which is the hardware
        /// version.
        /// </summary>
        int Version { get; }
    }
}
