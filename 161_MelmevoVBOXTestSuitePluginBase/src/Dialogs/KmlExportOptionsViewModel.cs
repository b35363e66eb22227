/*
 * Holds two KML export choices, whether to include gates and whether to include the brake trigger.
 * Both start false and notify bindings only on a real change. A read-only HasGates flag is fixed
 * when the object is built. OK and Cancel are always enabled and close the dialog through the
 * dialog service with a true or false result.
 */
using System.ComponentModel;
using Melmevo.Core.Win;
using Melmevo.Utilities;
using Melmevo.WPF.Utilities;

namespace Melmevo.VBOXTestSuite.PluginBase.Dialogs
{
    [DialogView(typeof(KmlExportOptionsDialog))]
    internal class KmlExportOptionsViewModel : INotifyPropertyChanged
    {
        private bool includeGates;
        private bool includeBrakeTrigger;
        /// <summary>
        /// Set once in the constructor and exposed read-only through HasGates.
        /// </summary>
        private readonly bool hasGates;
        public event PropertyChangedEventHandler PropertyChanged;

        public KmlExportOptionsViewModel(bool hasGates)
        {
            this.hasGates = hasGates;
        }

        public bool IncludeGates
        {
            get => includeGates;
            set
            {
                if (includeGates != value)
                {
                    includeGates = value;
                    PropertyChanged.Raise(this, nameof(IncludeGates));
                }
            }
        }

        public bool IncludeBrakeTrigger
        {
            get => includeBrakeTrigger;
            set
            {
                if (includeBrakeTrigger != value)
                {
                    includeBrakeTrigger = value;
                    PropertyChanged.Raise(this, nameof(IncludeBrakeTrigger));
                }
            }
        }

        public bool HasGates => hasGates;


        private Melmevo.Core.MelmevoCommand okCommand;

        /// <summary>
        /// Created on first access and cached, so each binding gets the same command.
        /// </summary>
        public Melmevo.Core.MelmevoCommand OKCommand => okCommand ??= new MelmevoCommand(OnOK, CanOK);

        /// <summary>
        /// OK has no precondition, so any combination of the two choices is accepted, including
        /// both false.
        /// </summary>
        private bool CanOK(object parameter) => true;

        private void OnOK(object parameter)
        {
            DialogService.MyInstance.CloseDialog(this, true);
        }

        private Melmevo.Core.MelmevoCommand cancelCommand;

        public Melmevo.Core.MelmevoCommand CancelCommand => cancelCommand ??= new MelmevoCommand(OnCancel, CanCancel);

        private bool CanCancel(object parameter) => true;

        /// <summary>
        /// Closes with a false result, whatever the current choices are.
        /// </summary>
        private void OnCancel(object parameter)
        {
            DialogService.MyInstance.CloseDialog(this, false);
        }
    }
}
