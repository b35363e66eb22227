/*
 * Gives read and write access to the list of recent files.
 */
namespace Melmevo.VBox.Setup
{
    public interface IRecentFiles
    {
        RecentFilesList RecentFiles { get; set; }
    }
}
