/*
 * One row of a channel-mapping grid: an ISO-MME code with its display name, its required unit and
 * the list of source channels to choose from. Choosing a source sets the selection, raises change
 * events for the selection and its derived flags, and then reruns the unit check. The check asks
 * SiUnitConverter how the source's units relate to the ISO-MME code. It stores the result as a
 * level, a short status message and a tooltip. Rows with no real source, whether unchosen or
 * explicitly skipped, always show the Ok level with no message.
 */
using Melmevo.VBOXTestSuite.PluginBase.IsoMmeExport;
using Melmevo.WPF.Controls;
namespace Melmevo.VBOXTestSuite.PluginBase.Dialogs.IsoMmeExport
{
    /// <summary>
    /// A single row in the dialog's channel-mapping DataGrid: one VUT or target
    /// channel that ISO-MME mandates, with the available source options and
    /// a computed compatibility verdict.
    /// </summary>
    public class ChannelMappingRowViewModel : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Null means nothing has been chosen yet. A ChannelInfo whose IsEmpty is true means the
        /// user chose to skip this row. Any other value is a real mapping.
        /// </summary>
        private ChannelInfo _selectedSource;

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        public ChannelMappingRowViewModel(
            string isoMmeCode,
            string friendlyName,
            string targetUnit,
            System.Collections.Generic.IReadOnlyList<IChannelDropDownItem> availableSources)
        {
            IsoMmeCode = isoMmeCode;
            FriendlyName = friendlyName;
            TargetUnit = targetUnit;
            AvailableSources = availableSources;
        }

        /// <summary>The ISO-MME channel code this row maps.</summary>
        public string IsoMmeCode { get; }

        /// <summary>Display description, with the target unit appended where it has one.</summary>
        public string FriendlyName { get; }

        /// <summary>ISO-MME-mandated unit, e.g. "m/s", "m/s^2", "%", "deg", "m", "-".</summary>
        public string TargetUnit { get; }

        /// <summary>
        /// Channels offered in the dropdown.
        /// </summary>
        public System.Collections.Generic.IReadOnlyList<IChannelDropDownItem> AvailableSources { get; }

        public ChannelInfo SelectedSource
        {
            get => _selectedSource;
            set
            {
                // Uses reference equality, so picking the same object again raises nothing. A
                // different object with an equal name still counts as a change.
                if (!ReferenceEquals(_selectedSource, value))
                {
                    _selectedSource = value;
                    // The selection is raised first and its derived flags next, and validation
                    // runs last. This order means the level and message are recomputed from the
                    // new source before the method returns.
                    Raise();
                    Raise(nameof(IsMapped));
                    Raise(nameof(IsSkipped));
                    Raise(nameof(SelectedSourceName));
                    UpdateValidation();
                }
            }
        }

        /// <summary>True if a real source has been chosen (not blank, not skip).</summary>
        public bool IsMapped => _selectedSource != null && !_selectedSource.IsEmpty;

        /// <summary>True if the user has explicitly chosen the empty (skip) entry.</summary>
        public bool IsSkipped => _selectedSource != null && _selectedSource.IsEmpty;

        /// <summary>The chosen source channel name, or null if skipping/unmapped.</summary>
        public string SelectedSourceName => IsMapped ? _selectedSource.ChannelName : null;

        private string _validationMessage;
        public string ValidationMessage
        {
            get => _validationMessage;
            private set
            {
                // Strings compare by value, so setting identical text raises no event.
                if (_validationMessage != value)
                {
                    _validationMessage = value;
                    Raise();
                }
            }
        }

        private UnitCompatibility _validationLevel;
        public UnitCompatibility ValidationLevel
        {
            get => _validationLevel;
            private set
            {
                if (_validationLevel != value)
                {
                    _validationLevel = value;
                    Raise();
                }
            }
        }

        private void UpdateValidation()
        {
            // Covers both the null and the skip cases. The level is reset to Ok with no text, so
            // an unmapped row never shows a warning.
            if (!IsMapped)
            {
                ValidationLevel = UnitCompatibility.Ok;
                ValidationMessage = null;
                ValidationTooltip = null;
                return;
            }

            // The check is keyed on the ISO-MME code rather than on TargetUnit, which is used here
            // only for the wording. For example, if the converter returns OkWithConversion for
            // source units "km/h", the tooltip says that 'km/h' will be converted to the row's
            // TargetUnit.
            var compat = SiUnitConverter.GetCompatibility(_selectedSource.Units, IsoMmeCode);
            ValidationLevel = compat;

            switch (compat)
            {
                case UnitCompatibility.Ok:
                    ValidationMessage = "✓ Unit matches";
                    ValidationTooltip = $"Source unit '{_selectedSource.Units}' matches the required {TargetUnit}.";
                    break;
                case UnitCompatibility.OkWithConversion:
                    ValidationMessage = "↻ Converting";
                    ValidationTooltip = $"Source unit '{_selectedSource.Units}' will be converted to {TargetUnit} automatically.";
                    break;
                case UnitCompatibility.SourceEmpty:
                    ValidationMessage = "⚠ No unit";
                    ValidationTooltip = "Channel has no unit — assuming " + TargetUnit + ", no conversion applied.";
                    break;
                case UnitCompatibility.Incompatible:
                    ValidationMessage = "✗ Incompatible";
                    ValidationTooltip = $"Source unit '{_selectedSource.Units}' is incompatible with required {TargetUnit}.";
                    break;
                // Any other UnitCompatibility value keeps the level as returned but clears both
                // texts.
                default:
                    ValidationMessage = null;
                    ValidationTooltip = null;
                    break;
            }
            // ValidationTooltip's setter raises nothing, so its single change event is raised
            // here, after the switch has set it.
            Raise(nameof(ValidationTooltip));
        }

        public string ValidationTooltip { get; private set; }

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so a bare Raise() inside a setter
        /// reports that property. If no handler is attached, the null-conditional call does
        /// nothing.
        /// </summary>
        private void Raise([System.Runtime.CompilerServices.CallerMemberName] string name = null)
            => PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(name));
    }
}
