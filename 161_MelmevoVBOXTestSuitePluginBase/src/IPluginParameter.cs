/*
 * Requires a plugin parameter object to expose a read-only product identifier.
 */
using System.Windows;

namespace Melmevo.VBOXTestSuite.PluginBase;

public interface IPluginParameter
{
    string ProductIdentifier { get; }
}
