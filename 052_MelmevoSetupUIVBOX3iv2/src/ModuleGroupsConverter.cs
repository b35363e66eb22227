/*
 * Splits modules into display groups for one of three log rows chosen by
 * ModuleGroupsConverterType. Modules are grouped by the first UI group of their record id, and one
 * list is added per group. Unless advanced view is on, only internal modules enter a list. Each
 * row type then applies its own rule to decide which modules are added. The result is a list of
 * lists, or null when no module was placed in any list or when the inputs have the wrong types.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using Melmevo.FileRoutines;
using static Melmevo.FileRoutines.MelmevoDataFile.VbbFile;
using Melmevo.VBox.Setup;

namespace Melmevo.SetupUI.VBOX3iv2
{
    /// <summary>
    /// The three values select which row's rule the converter applies; they are passed in as the
    /// third bound value.
    /// </summary>
    public enum ModuleGroupsConverterType
    {
        LogSummary,
        AlwaysLogged,
        RequiresEnabling
    }
    
    class ModuleGroupsConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if ((values[0] is IEnumerable<IVBoxApiModule> modules)
                && (values[1] is bool showAdvanced
                && (values[2] is ModuleGroupsConverterType rowType)))
            {
                // Internal means: not DAQ3, VCI1, OBD2, DAQ2 or RS232, not a DSP03, and not
                // external. Any of these is shown only when showAdvanced is true.
                static bool IsInternalModule(IVBoxApiModule module)
                {
                    return module.VbbId != RecordId.DAQ3
                           && module.VbbId != RecordId.VCI1
                           && module.VbbId != RecordId.OBD2
                           && module.VbbId != RecordId.DAQ2
                           && module.VbbId != RecordId.RS232
                           && !module.VbbId.IsDsp03(module.UnitType)
                           && !module.VbbId.IsExternalModule(module.UnitType);
                }
                
                // There is one inner list per group key, in the order GroupBy first meets each
                // key.
                var groups = new List<List<IVBoxApiModule>>();

                // Group channels
                foreach (var grouping in modules.GroupBy(m => RecordIdExtensionMethods.GetGroups(m.VbbId).First()))
                {
                    // Set up channel grouping
                    groups.Add(new List<IVBoxApiModule>());
                    
                    // With showAdvanced true every module in the grouping is tested; otherwise
                    // internal modules only.
                    foreach (var m in grouping.Where(module => showAdvanced || IsInternalModule(module)))
                    {
                        switch (rowType)
                        {
                            case ModuleGroupsConverterType.LogSummary:
                                // The module is added when it has at least one channel that is
                                // both logged and configured OK.
                                if (m.Channels.Sum(c => c is { IsBeingLogged: true, IsConfiguredOk: true } ? 1 : 0) > 0)
                                    groups.Last().Add(m);
                                break;
                            case ModuleGroupsConverterType.AlwaysLogged:
                                // This rule ignores channels: every module outside the External
                                // group is added.
                                if (grouping.Key != UIChannelGroup.External)
                                    groups.Last().Add(m);
                                break;
                            case ModuleGroupsConverterType.RequiresEnabling:
                                // The module is added only in the External group, and only when it
                                // has at least one channel and is either found or has a logged
                                // channel. For example, a missing external module with no logged
                                // channels is left out.
                                if (grouping.Key == UIChannelGroup.External && m.Channels.Count > 0 && (!m.NotFound || m.Channels.Any(c => c.IsBeingLogged)))
                                    groups.Last().Add(m);
                                break;
                        }
                    }

                    // If no channels in this group, cancel adding it to the groups.
                    if (rowType == ModuleGroupsConverterType.LogSummary
                        && groups.Last().Sum(module =>
                            module.Channels.Sum(c => c is { IsBeingLogged: true, IsConfiguredOk : true } ? 1 : 0)) == 0)
                    {
                        groups.Remove(groups.Last());
                        continue;
                    }
                }

                // Counts modules across all groups; zero anywhere gives null, so an empty row
                // binds to null rather than to an empty list.
                return groups.Sum(t => t.Count) > 0 ? groups : null;
            }

            return null;
        }
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
