namespace Melmevo.WPF.Controls.CAN
{
    /// <summary>
    /// Where a selected CAN signal comes from. The CAN controls (063) name it, and the set-up core's
    /// CAN input channels (053) keep it: it stands here, in the library both reference, under the
    /// controls' namespace.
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
