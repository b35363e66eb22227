namespace Melmevo.FileRoutines
{
    /// <summary>
    /// Serial numbers by which a VBOX's module reports what it is. A CAN hub answers as a CAN
    /// module with the serial number 99991 (its second port 99992, as the set-up's CAN hub check
    /// of 091 reads them).
    /// </summary>
    public enum VboxModule
    {
        CanHub = 99991,
    }
}
