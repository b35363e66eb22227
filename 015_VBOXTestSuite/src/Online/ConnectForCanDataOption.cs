/*
 * List entry for the CAN data connection option; it holds only a localized caption.
 */
using Melmevo.Core;

namespace VBOXTestSuite.Online
{
    public class ConnectForCanDataOption
    {
        public string Caption => Properties.Resources.CanDataOnlineConnection;
    }
}
