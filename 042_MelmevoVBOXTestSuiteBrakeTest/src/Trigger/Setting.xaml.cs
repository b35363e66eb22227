/*
 * Declares SessionData as an empty subclass of SessionDataView.
 */
using System.Windows.Controls;

namespace Melmevo.VBOXTestSuite.BrakeTest.Trigger
{
    public class SessionData : SessionDataView
    {
    }
}
