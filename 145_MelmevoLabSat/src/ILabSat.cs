using System;
using System.Runtime.InteropServices;
using Melmevo.LabSat.Implementation;

namespace Melmevo.LabSat
{
    /// <summary>A LabSat recorder or simulator.</summary>
    /// <remarks>This interface can be used directly, but if no type checking is required
    /// it can be more convenient to use <see cref="ILabSat2"/>.</remarks>   
    [ComVisible(true)]
    [Guid("E8343795-CBB4-4C13-AE1E-9525CBD537A6")]
    public interface ILabSat
    {
        /// <summary>The hardware device index.</summary>
        /// <value>A non-negative unique device index.</value>
        uint Index { get; }

        /// <summary>The serial number of this device.</summary>
        /// <value>The serial number.</value>
        string SerialNumber { get; }

        /// <summary>Whether the device is powered on and functional.</summary>
        /// <returns>If the device is ready.</returns>
        bool Powered { get; }

        /// <summary>The hardware version of the device.</summary>
        /// <returns>The device version number.</returns>
        int Version { get; }

        /// <summary>Whether the device supports streaming a scenario or only recording.</summary>
        bool Replay { get; }

        /// <summary>Whether the device supports recording data or only streaming a scenario.</summary>
        bool Record { get; }

        /// <summary>
        /// File extension used for this device's scenario files. The Accepted arrays list
        /// extensions in lower case, so compare against them in lower case.
        /// </summary>
        string DefaultFileExtension { get; }

        /// <summary>A list of accepted scenario file extensions (lower case).</summary>
        string[] AcceptedFileExtensions { get; }

        /// <summary>A list of the accepted scenario file type descriptions.</summary>
        string[] AcceptedFileTypeDescriptions { get; }

        /// <summary>A list of accepted recording scenario file extensions (lower case).</summary>
        string[] AcceptedRecordFileExtensions { get; }

        /// <summary>A list of the accepted recording scenario file type descriptions.</summary>
        string[] AcceptedRecordFileTypeDescriptions { get; }

        /// <summary>The current operational mode of the device.</summary>
        LabSatMode Mode { get; set; }

        /// <summary>The variable attenuation setting.</summary>
        float Attenuation { get; set; }

        /// <summary>Initialises the device. Should be called before using any other method.</summary>
        /// <param name="index">The index of the device, starting at one. Use <see cref="ILabSatFactory.GetConnectedLabSats"/> to see the list of devices.</param>
        /// <exception cref="Melmevo.LabSat.HardwareException">The device cannot be initialised.</exception>
        void Initialise(uint index);

        /// <summary>
        /// Attempts to re-initialise the currently connected device. This is useful if
        /// the existing connection fails.
        /// </summary>
        /// <returns>True if successful.</returns>
        bool ReInit();

        /// <summary>Upgrades the device's firmware.</summary>
        /// <param name="upgradeFileName">The path to the firmware upgrade file.</param>
        void Upgrade(string upgradeFileName);

        /// <summary>Gets a scenario from the specified file.</summary>
        /// <param name="fileName">The path to the scenario file.</param>
        /// <returns>The scenario.</returns>
        IScenario GetScenario(string fileName);

        /// <summary>Gets a recorder from the specified file.</summary>
        /// <param name="fileName">The path to the file to write.</param>
        /// <returns>The recorder.</returns>
        ILabSatAction GetRecorder(string fileName);

        /// <summary>Gets a recorder from the specified scenario.</summary>
        /// <param name="scenario">The scenario to write.</param>
        /// <returns>The recorder.</returns>
        ILabSatAction GetRecorder(IScenario scenario);

        /// <summary>Gets a replayer from the specified file.</summary>
        /// <param name="fileName">The path to a scenario file.</param>
        /// <returns>The replayer.</returns>
        ILabSatAction GetReplayer(string fileName);

        /// <summary>Gets a replayer from the specified scenario.</summary>
        /// <param name="scenario">The scenario to replay.</param>
        /// <returns>The replayer.</returns>
        ILabSatAction GetReplayer(IScenario scenario);

        /// <summary>Opens a stream to the device for the purpose of reading scenario data.</summary>
        void OpenReadStream(int blockSize);

        /// <summary>Opens a stream to the device for the purpose of writing scenario data.</summary>
        void OpenWriteStream(int blockSize);

        /// <summary>Opens a stream to the device for the purpose of reading scenario data.</summary>
        void OpenReadStream();

        /// <summary>Opens a stream to the device for the purpose of writing scenario data.</summary>
        void OpenWriteStream();

        /// <summary>Call to free the stream.</summary>
        /// <seealso cref="ReadShorts(int)"/>
        /// <seealso cref="WriteShorts(short[])"/>
        void CloseStream();

        /// <summary>
        /// Reads a number of shorts from the device.
        /// </summary>
        /// <param name="length"></param>
        /// <returns>An array of shorts from the device.</returns>
        /// <seealso cref="OpenReadStream"/>
        /// <seealso cref="CloseStream"/>
        /// <seealso cref="WriteShorts(short[])"/>
        short[] ReadShorts(int length);

        /// <summary>Writes shorts to the device.</summary>
        /// <param name="shorts">The data to write.</param>
        /// <seealso cref="OpenWriteStream"/>
        /// <seealso cref="CloseStream"/>
        /// <seealso cref="ReadShorts(int)"/>
        void WriteShorts(short[] shorts);

        /// <summary>Writes shorts to the device.</summary>
        /// <param name="shortsPointer">The pointer to the data to write.</param>
        /// <param name="count">The number of shorts to write.</param>
        /// <seealso cref="OpenWriteStream"/>
        /// <seealso cref="CloseStream"/>
        void WriteShorts(nint shortsPointer, int count);

        /// <summary>The number of shorts in the streaming buffer.</summary>
        /// <remarks>Used to estimate the current "age" of played back data.</remarks>
        int BufferLevel { get; }

        /// <summary>The maximum number of shorts the buffer has held.</summary>
        /// <remarks>Can be used to check the quality of operation, for information only.</remarks>
        /// <value>0 - 100, the peak buffer level as a percentage.</value>
        byte PeakBufferLevel { get; }
    }
}
