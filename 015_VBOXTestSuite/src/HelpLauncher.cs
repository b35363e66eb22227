/*
 * Routes help requests through a replaceable static launcher. Callers use
 * HelpLauncherProvider.Current, which by default asks a plugin to open its own MindTouch page, or
 * opens a fixed general topic when no plugin is given.
 */
using Melmevo.Core.MindTouch;
using Melmevo.VBOXTestSuite.PluginBase;

namespace VBOXTestSuite;

/// <summary>
/// Launches the MindTouch help page(s) for a plugin or the General section.
/// </summary>
/// <remarks>
/// Held behind an interface so the MindTouch browser launch can be swapped out;
/// the implementation in use can be replaced through <see cref="HelpLauncherProvider"/>.
/// </remarks>
public interface IHelpLauncher
{
    /// <summary>Launches the help page for <paramref name="plugin"/> or, when null, the General page.</summary>
    void Launch(PluginViewModelBase? plugin);
}

/// <summary>
/// Global Service Locator that provides access to IHelpLauncher instances.
/// </summary>
public static class HelpLauncherProvider
{
    /// <summary>
    /// Gets or sets the current IHelpLauncher service instance.
    /// Can be directly set to replace it with another implementation.
    /// </summary>
    public static IHelpLauncher Current { get; set; } = new RealHelpLauncher();
}

internal sealed class RealHelpLauncher : IHelpLauncher
{
    public void Launch(PluginViewModelBase? plugin)
    {
        // A plugin handles its own page through its command, called with a null parameter; a null
        // plugin falls back to the general topic key passed to the shared MindTouch command.
        if (plugin != null)
            plugin.LaunchMindTouchPageCommand.Execute(null);
        else
            MindTouchHelper.MindTouchLaunchCommand.Execute("VBTSGeneral");
    }
}
