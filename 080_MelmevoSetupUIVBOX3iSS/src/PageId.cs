/*
 * Declares eight named constants with implicit values zero through seven, in declaration order.
 */
namespace Melmevo.SetupUI.VBOX3iSS
{
    public enum PageId
    {
        /// <summary>
        /// Reordering or inserting members changes the numeric value of every later member.
        /// </summary>
        General,
        Can,
        Digital,
        Adas,
        Gnss,
        Imu,
        Serial,
        Tests,
    }
}
