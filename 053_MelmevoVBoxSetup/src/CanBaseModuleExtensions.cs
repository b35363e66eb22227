using System;

namespace Melmevo.VBox.Setup;

/// <summary>
/// Extension methods for the <see cref="CanBaseModule"/> class.
/// </summary>
public static class CanBaseModuleExtensions
{
    public static Action GetWriteDataToModule(this CanBaseModule @this)
    {
        // A ModuleVbbId of zero selects the direct module write; any other id selects the VBox API
        // write.
        if (@this.ModuleVbbId == 0)
        {
            return @this.WriteDataToModule;
        }
        return @this.WriteDataToModuleVboxApi;
    }
}
