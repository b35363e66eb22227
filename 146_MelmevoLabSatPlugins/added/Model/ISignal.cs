namespace Melmevo.LabSat.Plugins.Model
{
    /// <summary>A CAN output signal as the automation interface sets it.</summary>
    public interface ISignal
    {
        CanFormat CanFormat { get; set; }

        bool Extended { get; set; }

        uint Id { get; set; }

        byte Length { get; set; }

        NumberFormat NumberFormat { get; set; }

        double Offset { get; set; }

        SignalName Payload { get; set; }

        double Scale { get; set; }

        byte StartByte { get; set; }
    }
}
