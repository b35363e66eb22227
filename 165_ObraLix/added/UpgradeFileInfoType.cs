namespace ObraLix
{
    /// <summary>
    /// The kind of image held in one block of an upgrade file.
    /// </summary>
    internal enum UpgradeFileInfoType
    {
        MainFirmware,
        Bootloader,
        FrontPanel,
        Xylinx,
        VipsPositionEngine
    }
}
