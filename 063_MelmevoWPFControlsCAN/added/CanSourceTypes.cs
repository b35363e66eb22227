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
        VehicleDb,

        // the VBOX 4 setup UI's (098) names: the same values
        VehicleDB = VehicleDb,
        DBCOrReferenceSignal = Dbc
    }
}
