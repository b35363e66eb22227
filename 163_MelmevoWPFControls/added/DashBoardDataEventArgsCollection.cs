using System.Collections.Generic;

namespace Melmevo.WPF.Controls
{
    /// <summary>
    /// Several sets of dashboard data passed together (e.g. one per channel group).
    /// </summary>
    public class DashBoardDataEventArgsCollection : List<DashBoardDataEventArgs>, IDashboardData
    {
    }
}
