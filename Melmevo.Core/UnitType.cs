namespace Melmevo.Core
{
    /// <summary>
    /// Unit types of the products. Most members are the unit type byte a unit reports; the
    /// VBOX 3i variants that modules export by (type &lt;&lt; 8 | subtype) carry that packed code.
    /// The numbers that the modules' exports and checks give are used as given (0x3C VBOX 3i,
    /// 0x6B 'k' VBOX 4, 0x17 IMU04, 0x3C61..0x3C65 and 0x3C53/0x3C73 the 3i variants); the sources
    /// give no number for the other names, so they take free numbers from 0xB0 up (see the README).
    /// </summary>
    public enum UnitType
    {
        Imu04 = 0x17,
        VBOX3i = 0x3C,
        VBOX4 = 0x6B,

        // VBOX 3i variants (type 0x3C, subtype letter): 'a'..'c' are the V3 firmware units,
        // 'd'/'e' the V3 ADAS units (ModuleExtensionMethods), 'S'/'s' the speed sensors.
        VBOX3iDual = 0x3C61,
        VBOX3iPPP = 0x3C62,
        VBOX3iDualPPP = 0x3C63,
        VBOX3iAdas = 0x3C64,
        VBOX3iDualAdas = 0x3C65,
        VB3iSSVboxII = 0x3C53,
        VB3iSSVboxIITripG = 0x3C73,

        // Unit types whose numbers are not in the sources.
        VBOX3i10 = 0xB0,
        VBOXGPS = 0xB1,
        VBoxIS = 0xB2,
        VBoxTT10Hz = 0xB3,
        VBoxTT20Hz = 0xB4,
        VBoxTT100Hz = 0xB5,
        VBOXAutomotive = 0xB6,
        VBOX3iADAS = 0xB7,
        VBOXPro = 0xB8,
        VBOXTouch = 0xB9,
        VBOXVideoHD2 = 0xBA,
        VCIS = 0xBB,
        MiniVBox = 0xBC,
        Vbox05Di = 0xBD,
        Vbox06Di = 0xBE,
        ModularAxu = 0xBF,
        ModularAxuLegacy = 0xC0,
        HdLite = 0xC1,
        HdLiteRev2 = 0xC2,
        HdLiteRev3 = 0xC3,
        Imu04Express = 0xC4,
        PcCan = 0xC5,
        RedBox = 0xC6,
        RedBoxDac02 = 0xC7,
        TargetBox = 0xC8,
        XrsMkIi = 0xC9,
        ComBox = 0xCA,
        Vbox = 0xCB,
        VboxIiS = 0xCC,
        VboxIiSRtk = 0xCD,
        VboxIiSVadm = 0xCE,
        VboxIiSRtkVadm = 0xCF,
        VboxIiSVidi = 0xD0,
        VboxIiSRtkVidi = 0xD1,
    }
}
