namespace Melmevo.WPF.Controls.CAN
{
    /// <summary>
    /// Where a selected CAN signal comes from.
    /// </summary>
    public enum CanSourceTypes
    {
        Unknown,
        Dbc,
        Ref,
        User,
        VehicleDb
    }
}
