using Melmevo.DataSource;
using Melmevo.SessionManager;

namespace Melmevo.VBOXTestSuite.PluginBase.Graph;

/// <summary>
/// What the video area asks of the graph: how the x axis places the data (so a changed axis
/// restarts the video from its first points) and the UTC time of the cursor for a session.
/// </summary>
public partial class GraphAreaViewModel
{
    /// <summary>The positioning mode of the selected x axis (UTC time, elapsed time, distance, a plug-in's own linear channel); None without an axis.</summary>
    public eXAxixPositioningMode GetXAxisPositioningMode()
    {
        var axis = selectedXAxis;
        if (axis == null)
        {
            return eXAxixPositioningMode.None;
        }

        if (axis.StandardChannel == VBoxChannel.Time)
        {
            return eXAxixPositioningMode.UtcTime;
        }

        if (axis.Name == "Elapsed time")
        {
            return eXAxixPositioningMode.ElapsedTime;
        }

        if (axis.Name == "Distance")
        {
            return eXAxixPositioningMode.Distance;
        }

        return parent != null && parent.IsPluginDefinedLinearChannel(axis.Name, out _) ? eXAxixPositioningMode.PluginDefinedLinearChannel : eXAxixPositioningMode.None;
    }

    /// <summary>The UTC time (seconds including the day) at the cursor for the session; NaN without one.</summary>
    public double GetUtcTimeOfCursor(SessionBase session)
    {
        return (session == null ? null : GetUtcTimeBasedOnCursor(session.SessionKey)) ?? double.NaN;
    }
}
