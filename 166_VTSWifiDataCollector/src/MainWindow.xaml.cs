/*
 * Declares two file-format prefixes, DBAQ and VAQD, with implicit values 0 and 1.
 */
namespace VTSWifiDataCollector
{
    #region Helper Enums
    public enum FileFormatPrefix
    {
        DBAQ,
        VAQD
    }
    #endregion
}
