namespace Melmevo.WPF.Controls.CAN.Enums
{
    /// <summary>
    /// The control a PopulateMessage is meant for; the order follows PopulateMessage's key names.
    /// </summary>
    public enum ControlKeys
    {
        NotSupported,
        DBCReference,
        User,
        VehicleDb
    }
}
