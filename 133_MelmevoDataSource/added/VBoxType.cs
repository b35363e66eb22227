namespace Melmevo.DataSource
{
    /// <summary>
    /// The kind of VBOX unit that logged the data.
    /// </summary>
    public enum VBoxType
    {
        Unknown,
        VBoxII,
        VBox3,
        VBox3i,
        VBoxIIIDashboard,
        VBoxProfessional,
        VBoxRT2002,
        VBoxRT3003,
        VBoxRT1003,
        V1302L,
        ActSmart,
        Shortrange,
        Remote,
        Race550,
        Race450,
        VBoxSto,
        /// <summary>A unit that reports IMU data with its GNSS data.</summary>
        IMUDataAvailable,
        VBox,
        NotAvailable
    }
}
