namespace Melmevo.WPF.Controls
{
    /// <summary>
    /// Data sent to a dashboard, one item or a list of them.
    /// </summary>
    public interface IDashboardData
    {
    }
}
