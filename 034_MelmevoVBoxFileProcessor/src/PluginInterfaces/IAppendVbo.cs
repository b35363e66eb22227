/*
 * Declares a plugin contract with one read-write flag about empty rows.
 */
namespace Melmevo.VBoxFileProcessor.PluginInterfaces
{
    public interface IAppendVbo
    {
        /// <summary>
        /// Used to check if only non empty Vbo table need to be added.
        /// </summary>
        bool DiscardEmptyRows { get; set; }
    }
}
