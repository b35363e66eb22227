/*
 * Decodes a signal's value from a payload using AscFile2.ExtractCanSignalFromRawData at offset 0,
 * returning Item2.
 */
namespace Melmevo.VBOX.CANReader
{
    public static class ExtensionMethods
    {
        public static double ExtractValue(this DataSource.CanFullSignal signal, byte[] bytes)
        {
            var data = FileRoutines.AscFile2.ExtractCanSignalFromRawData(signal, bytes, 0);
            return data.Item2;
        }
    }
}
