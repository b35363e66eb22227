namespace Melmevo.DataSource
{
    /// <summary>
    /// The unit type bytes that the VBOX II SX / SL module (079) and VDMS Touch CTS (125) name. The
    /// numbers are those of the unit catalogue (Melmevo.Core.Modules) and of the core's unit type
    /// checks: the SX / SL family is 39, 41, 48, 58 and 62, of which only 58 offers roll (hence the
    /// roll unit, VB2SXRLL_1) and only 62 lacks the 10 Hz serial rate that 079 gives Sl, Sx2 and
    /// Gs1Sp (hence Sp); the catalogue names 39 and 48 SX and 41 SL. GalviVan is the catalogue's
    /// GalviVan unit, 0x5D, which module 117 is exported for. Vci and Can are the two CAN module types
    /// that the core's module check (SpeedSensorModule.CheckForVciModules) lets load a vehicle database:
    /// 11 and 35 (35 is the catalogue's CAN02).
    /// </summary>
    public enum UnitTypes : byte
    {
        Vci = 11,
        Can = 35,
        Sx2 = 0x27,
        Sl = 0x29,
        Gs1Sp = 0x30,
        VB2SXRLL_1 = 0x3A,
        Sp = 0x3E,
        GalviVan = 0x5D,
    }
}
