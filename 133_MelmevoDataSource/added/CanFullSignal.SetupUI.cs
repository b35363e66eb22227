namespace Melmevo.DataSource
{
    public partial class CanFullSignal
    {
        /// <summary>
        /// Takes the definition of another signal (the setup UIs copy back the channel edited in
        /// the CAN channel dialog): frame, decoding, name, units, scale and offset, and the limits
        /// when the source is a <see cref="CanSignal"/>. A null source changes nothing.
        /// </summary>
        public void Copy(ICanSignal source)
        {
            if (source == null)
            {
                return;
            }

            Name = source.Name;
            Identifier = source.Identifier;
            IsExtended = source.IsExtended;
            DataLengthCode = source.DataLengthCode;
            StartBit = source.StartBit;
            Length = source.Length;
            ByteOrder = source.ByteOrder;
            DataFormat = source.DataFormat;
            MultiplexorType = source.MultiplexorType;
            Units = source.Units;
            Scale = source.Scale;
            Offset = source.Offset;
            IsEncrypted = source.IsEncrypted;
            if (source is CanSignal signal)
            {
                Minimum = signal.Minimum;
                Maximum = signal.Maximum;
            }
        }
    }
}
