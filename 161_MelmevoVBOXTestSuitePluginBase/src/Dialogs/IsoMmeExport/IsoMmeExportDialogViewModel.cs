using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Melmevo.Core.Win;
using Melmevo.SessionManager;
using Melmevo.VBOXTestSuite.PluginBase.IsoMmeExport;
using Melmevo.WPF.Controls;
using Melmevo.WPF.Utilities;

namespace Melmevo.VBOXTestSuite.PluginBase.Dialogs.IsoMmeExport
{
    /// <summary>
    /// Works on its own copies of the context's values. They reach the context only when
    /// ApplyToContext is called.
    /// </summary>
    [DialogView(typeof(IsoMmeExportDialog))]
    public class IsoMmeExportDialogViewModel : INotifyPropertyChanged
    {
        private readonly IsoMmeExportContext context;
        private readonly IReadOnlyList<ChannelInfo> availableChannels;
        /// <summary>
        /// The same channels as availableChannels, seen as IChannelDropDownItem. Every mapping row
        /// shares this one list.
        /// </summary>
        private readonly IReadOnlyList<IChannelDropDownItem> availableDropdownItems;

        private string scenario;
        private string typeOfTest;
        private string subtype;
        private int? impactLocationPercent;
        private string impactSide;
        private string nameTob2;

        private string driverState;
        private string laneDepartureSide;
        private string robustnessType;
        private string robustnessCode;
        private string robustnessParameter;

        /// <summary>All parent-scenario options (FVC, VVI, etc.) ready for the scenario dropdown.</summary>
        public IReadOnlyList<string> AllScenarios { get; }

        /// <summary>
        /// Types allowed for the currently selected scenario, ready for the Type
        /// dropdown. Driven by <see cref="RebuildFromScenario"/> when scenario
        /// changes. A pinned AllowedTypes list in the context takes precedence.
        /// </summary>
        public IReadOnlyList<string> AvailableTypes { get; private set; } = Array.Empty<string>();

        /// <summary>Subtypes valid for the scenario. Driven by <see cref="RebuildFromScenario"/>.</summary>
        public IReadOnlyList<string> AvailableSubtypes { get; private set; } = Array.Empty<string>();

        public IReadOnlyList<string> AvailableTargets { get; }

        public IReadOnlyList<string> ImpactSideOptions { get; }

        public IReadOnlyList<string> DriverStateOptions { get; }

        public IReadOnlyList<string> LaneDepartureSideOptions { get; }

        public IReadOnlyList<string> RobustnessTypeOptions { get; }

        /// <summary>
        /// Valid Code values for the currently selected robustness Type, each list
        /// starting with NOVALUE: VUT → {DI, IL}; Target → {S, A, IP, H};
        /// Environment → {N, HG, I, O}. Only NOVALUE for any other Type.
        /// </summary>
        public IReadOnlyList<string> RobustnessCodeOptions
        {
            get
            {
                switch (robustnessType)
                {
                    // Each read builds a new array, so a binding refreshed after the
                    // RobustnessCodeOptions change gets the current list.
                    case "VUT":         return new[] { "NOVALUE", "DI", "IL" };
                    case "Target":      return new[] { "NOVALUE", "S", "A", "IP", "H" };
                    case "Environment": return new[] { "NOVALUE", "N", "HG", "I", "O" };
                    default:            return new[] { "NOVALUE" };
                }
            }
        }

        /// <summary>
        /// One row per VUT/target channel that ISO-MME mandates for the
        /// current (scenario, NameTOB2). Rebuilt whenever scenario or NameTOB2
        /// changes. Each row's dropdown is populated with the recorder's
        /// channels.
        /// </summary>
        public ObservableCollection<ChannelMappingRowViewModel> MappingRows { get; }

        public string Scenario
        {
            get => scenario;
            set
            {
                if (scenario != value)
                {
                    // The field is assigned before rebuilding so RebuildFromScenario reads the new
                    // scenario. The rebuild may change TypeOfTest, Subtype and NameTob2, and it
                    // replaces the mapping rows.
                    scenario = value;
                    Raise();
                    RebuildFromScenario();
                }
            }
        }

        public string TypeOfTest
        {
            get => typeOfTest;
            set { if (typeOfTest != value) { typeOfTest = value; Raise(); } }
        }

        public string Subtype
        {
            get => subtype;
            set { if (subtype != value) { subtype = value; Raise(); } }
        }

        public int? ImpactLocationPercent
        {
            get => impactLocationPercent;
            set { if (impactLocationPercent != value) { impactLocationPercent = value; Raise(); } }
        }

        public string ImpactSide
        {
            get => impactSide;
            set { if (impactSide != value) { impactSide = value; Raise(); } }
        }

        public string NameTob2
        {
            get => nameTob2;
            set
            {
                if (nameTob2 != value)
                {
                    nameTob2 = value;
                    Raise();
                    // Target channels depend on NameTob2, so the rows are recreated. Choices made
                    // in the dialog are dropped, and only entries from the context's
                    // PreSetChannelMap are selected again.
                    RebuildMappingRows();
                }
            }
        }

        public string DriverState
        {
            get => driverState;
            set { if (driverState != value) { driverState = value; Raise(); } }
        }

        public string LaneDepartureSide
        {
            get => laneDepartureSide;
            set { if (laneDepartureSide != value) { laneDepartureSide = value; Raise(); } }
        }

        public string RobustnessType
        {
            get => robustnessType;
            set
            {
                if (robustnessType != value)
                {
                    robustnessType = value;
                    Raise();
                    // The new option list is announced before Code is checked against it, so the
                    // dropdown already holds that list when Code is reset.
                    Raise(nameof(RobustnessCodeOptions));
                    // Reset Code if it's no longer valid for the new Type.
                    if (!RobustnessCodeOptions.Contains(robustnessCode))
                        RobustnessCode = "NOVALUE";
                }
            }
        }

        public string RobustnessCode
        {
            get => robustnessCode;
            set { if (robustnessCode != value) { robustnessCode = value; Raise(); } }
        }

        public string RobustnessParameter
        {
            get => robustnessParameter;
            set { if (robustnessParameter != value) { robustnessParameter = value; Raise(); } }
        }

        /// <summary>
        /// Enabled only while CanOK holds. Mapping rows never block it.
        /// </summary>
        public MelmevoCommand OKCommand => okCommand ??=
            new MelmevoCommand(_ => DialogService.MyInstance.CloseDialog(this, true),
                                 _ => CanOK());
        private MelmevoCommand okCommand;

        public MelmevoCommand CancelCommand => cancelCommand ??=
            new MelmevoCommand(_ => DialogService.MyInstance.CloseDialog(this, false),
                                 _ => true);
        private MelmevoCommand cancelCommand;

        /// <summary>
        /// Fixed list, the same for every scenario, with NOVALUE last.
        /// </summary>
        private static readonly string[] AllTargets = { "GVT", "RVT", "EPTa", "EPTc", "EBTa", "EMT", "RMT", "NOVALUE" };

        /// <summary>
        /// The context is required. Null channels become an empty list, which leaves every row's
        /// dropdown empty.
        /// </summary>
        public IsoMmeExportDialogViewModel(IsoMmeExportContext context, IEnumerable<ChannelInfo> availableChannels)
        {
            this.context = context ?? throw new ArgumentNullException(nameof(context));
            this.availableChannels = (availableChannels ?? Array.Empty<ChannelInfo>()).ToList();
            // Build the IChannelDropDownItem adapter once — every channel-mapping row
            // shares the same source list.
            this.availableDropdownItems = this.availableChannels
                .Cast<IChannelDropDownItem>()
                .ToList();

            // Scenario list comes from IsoMmeScenarioCatalog unless the context
            // pins its own AllowedScenarios.
            AllScenarios = context.AllowedScenarios?.ToList()
                           ?? IsoMmeScenarioCatalog.AllScenarios;
            AvailableTargets = AllTargets;

            // Fields are set directly rather than through properties, so no events fire and no
            // per-field rebuild runs. A missing scenario falls back to the first listed one, or
            // null if the list is empty.
            scenario         = context.Scenario ?? AllScenarios.FirstOrDefault();
            typeOfTest       = context.TypeOfTest;
            subtype          = context.Subtype;
            impactSide       = context.ImpactSide;
            impactLocationPercent = context.ImpactLocationPercent;
            // A missing target defaults to GVT, the same default RebuildFromScenario applies.
            nameTob2         = context.NameTob2 ?? "GVT";

            // Missing values become "NOVALUE" so each dropdown starts on an entry it offers. A
            // missing Parameter becomes empty text.
            driverState          = context.DriverState          ?? "NOVALUE";
            laneDepartureSide    = context.LaneDepartureSide    ?? "NOVALUE";
            robustnessType       = context.RobustnessLayer?.Type      ?? "NOVALUE";
            robustnessCode       = context.RobustnessLayer?.Code      ?? "NOVALUE";
            robustnessParameter  = context.RobustnessLayer?.Parameter ?? "";

            // Robustness Type/Code dropdowns get fixed lists. Code's allowed
            // values depend on Type and are exposed as RobustnessCodeOptions.
            ImpactSideOptions         = new[] { "FR", "LE", "RE", "RI", "NOVALUE" };
            DriverStateOptions        = new[] { "Attentive", "Inattentive", "NOVALUE" };
            LaneDepartureSideOptions  = new[] { "Driver", "Passenger", "NOVALUE" };
            RobustnessTypeOptions     = new[] { "NOVALUE", "VUT", "Target", "Environment" };

            // Must exist before RebuildFromScenario, which clears and refills it.
            MappingRows = new ObservableCollection<ChannelMappingRowViewModel>();
            // Also replaces a TypeOfTest or Subtype from the context that the scenario does not
            // allow, and loads pre-set channel selections.
            RebuildFromScenario();
        }

        /// <summary>The impact location percentage, or null when unselected.</summary>
        public int? ResolvedImpactLocationPercent => ImpactLocationPercent;

        /// <summary>
        /// Push the dialog's user choices back into the context the plugin owns.
        /// </summary>
        public void ApplyToContext()
        {
            context.Scenario              = Scenario;
            context.TypeOfTest            = TypeOfTest;
            context.Subtype               = Subtype;
            context.ImpactSide            = ImpactSide;
            context.ImpactLocationPercent = ImpactLocationPercent;
            context.NameTob2              = NameTob2;

            context.DriverState           = DriverState;
            context.LaneDepartureSide     = LaneDepartureSide;
            // A null, empty or "NOVALUE" type removes the robustness layer entirely, discarding
            // Code and Parameter with it.
            context.RobustnessLayer       = (string.IsNullOrEmpty(RobustnessType) || RobustnessType == "NOVALUE")
                ? null
                : new RobustnessLayer { Type = RobustnessType, Code = RobustnessCode, Parameter = RobustnessParameter };

            // Build the channel map: one entry per row resolved to a
            // real source. Skipped/unmapped rows are omitted.
            var pairs = new Dictionary<string, string>(StringComparer.Ordinal);
            // If a code appears in both the VUT and target lists, the later row's choice wins.
            foreach (var row in MappingRows)
            {
                if (row.IsMapped && row.SelectedSourceName != null)
                    pairs[row.IsoMmeCode] = row.SelectedSourceName;
            }
            // Replaces the whole map. Pre-set entries for codes that have no row in the current
            // scenario are lost.
            context.PreSetChannelMap = pairs;
        }

        private bool CanOK()
        {
            // Only checks for empty values. A value outside the available lists still passes.
            if (string.IsNullOrEmpty(Scenario)) return false;
            if (string.IsNullOrEmpty(TypeOfTest)) return false;
            if (string.IsNullOrEmpty(Subtype)) return false;
            // Mapping rows don't block OK.
            return true;
        }

        /// <summary>
        /// Recompute <see cref="AvailableTypes"/> and <see cref="AvailableSubtypes"/>
        /// from <see cref="IsoMmeScenarioCatalog"/>, where a pinned
        /// <see cref="IsoMmeExportContext.AllowedTypes"/> override replaces the
        /// catalog's types. Then reselect Type/Subtype if the previous choice
        /// is no longer valid, and default NameTob2 to "GVT" if it is empty.
        ///
        /// Also rebuilds <see cref="MappingRows"/> to match the new scenario's
        /// VUT channel requirements + the NameTOB2 target channels.
        /// </summary>
        private void RebuildFromScenario()
        {
            // An unrecognised scenario gives empty type and subtype lists. TypeOfTest and Subtype
            // then become null, which disables OK.
            var info = IsoMmeScenarioCatalog.Get(Scenario);
            if (info == null)
            {
                AvailableTypes    = Array.Empty<string>();
                AvailableSubtypes = Array.Empty<string>();
            }
            else
            {
                // A context AllowedTypes list replaces the catalog's types for every scenario.
                AvailableTypes    = (context.AllowedTypes?.ToList() ?? info.AllowedTypes.ToList()).ToList();
                AvailableSubtypes = info.AllowedSubtypes.ToList();
            }
            Raise(nameof(AvailableTypes));
            Raise(nameof(AvailableSubtypes));

            // Both checks are taken before either property is changed.
            bool currentTypeValid    = AvailableTypes.Contains(TypeOfTest);
            bool currentSubtypeValid = AvailableSubtypes.Contains(Subtype);
            // Keeps the previous choice when it is still allowed. Otherwise takes the first entry,
            // or null when the list is empty.
            if (!currentTypeValid)    TypeOfTest = AvailableTypes.FirstOrDefault();
            if (!currentSubtypeValid) Subtype    = AvailableSubtypes.FirstOrDefault();

            // Setting NameTob2 here already rebuilds the rows through its setter, and the call
            // below rebuilds them once more.
            if (string.IsNullOrEmpty(NameTob2)) NameTob2 = "GVT";

            RebuildMappingRows();
        }

        /// <summary>
        /// Repopulate <see cref="MappingRows"/> with one row per VUT/target
        /// channel ISO-MME mandates for the current (scenario, NameTOB2). Every
        /// row's dropdown shares <see cref="availableDropdownItems"/>. Called
        /// whenever the scenario or NameTOB2 changes (the two factors that
        /// determine the requirement set).
        /// </summary>
        private void RebuildMappingRows()
        {
            MappingRows.Clear();
            // VUT rows come first, then target rows. The grid shows them in this order.
            foreach (var code in IsoMmeScenarioCatalog.GetRequiredVutChannels(Scenario))
                MappingRows.Add(CreateRow(code));
            foreach (var code in IsoMmeScenarioCatalog.GetRequiredTargetChannels(NameTob2))
                MappingRows.Add(CreateRow(code));
            // Runs after all rows exist, so every row can take its pre-set selection.
            ApplyPreSetChannelMap();
        }

        /// <summary>
        /// Construct a mapping row for one ISO-MME code with its target
        /// unit and a friendly display name baked into the description.
        /// The dropdown is shared across all rows.
        /// </summary>
        private ChannelMappingRowViewModel CreateRow(string isoMmeCode)
        {
            // Display unit shows the *expected ISO-MME* unit, not the
            // source channel's natural unit.
            var unit = SiUnitConverter.ExpectedIsoMmeUnit(isoMmeCode) ?? "";
            // Example: with unit "m/s", the label is "description (m/s)". With "1" or no unit, it
            // is the description alone.
            var description = IsoMmeScenarioCatalog.GetChannelDescription(isoMmeCode);
            // Friendly label shows "description (target unit)" so users see
            // what they're being asked to map without leaving the dialog.
            // Channels with no unit or the implicit unit ("1") skip the
            // suffix entirely.
            var friendly = string.IsNullOrEmpty(unit) || unit == "1"
                ? description
                : description + " (" + unit + ")";
            // TargetUnit gets the raw unit, which is empty when no expected unit exists and "1"
            // where that is the expected unit.
            return new ChannelMappingRowViewModel(isoMmeCode, friendly, unit, availableDropdownItems);
        }

        /// <summary>
        /// After rows are rebuilt, walk <see cref="IsoMmeExportContext.PreSetChannelMap"/>
        /// and pre-select the matching recorder channel in each row. Rows whose
        /// ISO-MME code isn't in the pre-set map, or whose channel isn't
        /// available, are left unselected.
        /// </summary>
        private void ApplyPreSetChannelMap()
        {
            // With no pre-set map, every row stays unselected.
            if (context.PreSetChannelMap == null) return;
            foreach (var row in MappingRows)
            {
                if (!context.PreSetChannelMap.TryGetValue(row.IsoMmeCode, out var channelName)) continue;
                // Channel names match case-insensitively. If several channels differ only by case,
                // the first in list order wins.
                var match = availableChannels.FirstOrDefault(c =>
                    string.Equals(c.ChannelName, channelName, StringComparison.OrdinalIgnoreCase));
                // Setting SelectedSource also runs that row's unit validation.
                if (match != null) row.SelectedSource = match;
            }
        }

        private void Raise([CallerMemberName] string name = null)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
