namespace Melmevo.DataSource
{
    /// <summary>
    /// A CAN signal as set up on a device channel: its frame and where its bits lie in the data.
    /// </summary>
    public partial interface ICanSignal
    {
        string Name { get; set; }

        int Identifier { get; set; }

        bool IsExtended { get; set; }

        /// <summary>Gets or sets the number of data bytes of the frame.</summary>
        byte DataLengthCode { get; set; }

        byte StartBit { get; set; }

        byte Length { get; set; }

        ByteOrder ByteOrder { get; set; }

        DataFormat DataFormat { get; set; }

        MultiplexorType MultiplexorType { get; set; }
    }
}
