using System.Threading.Tasks;
using System.Windows;
using GalaSoft.MvvmLight.Messaging;
using Melmevo.MVVM;
using Melmevo.VBox.Setup;
using static Melmevo.FileRoutines.MelmevoDataFile.VbbFile;

namespace Melmevo.SetupUI.VBOX4
{
    /// <summary>
    /// The VBOX 4's set-up view (module 091, unit types 27489 to 27493). The view is not in the tree:
    /// this is its plainest form, exported for the module's unit types so that ModuleSetup.View finds
    /// it, with the members the UI's pages call on it: the module shown, the page shown, the preview
    /// request and the ADAS and CAN hub writes.
    /// </summary>
    [MelmevoModuleUI(UnitType = new short[] { 27489, 27490, 27491, 27492, 27493 })]
    public partial class View : GenericEditControl
    {
        private static PageId currentPage;

        public View()
        {
            this.InitializeComponent();
            Messenger.Default.Register<PageId>(this, id => CurrentPage = id);
            this.DataContextChanged += this.OnDataContextChanged;
        }

        /// <summary>
        /// The module of the latest view's ModuleSetup (static: the pages reach it without the view);
        /// null when the data context is no ModuleSetup with an API module.
        /// </summary>
        internal static IVBoxApi VBox { get; private set; }

        /// <summary>The unit's name in the UI's messages.</summary>
        internal static string UnitDescription => Properties.Resources.UnitDescription;

        /// <summary>
        /// The page shown. Leaving the CAN page writes the CAN hub's settings when the hub asks for it.
        /// </summary>
        public static PageId CurrentPage
        {
            get => currentPage;
            private set
            {
                if (currentPage != value)
                {
                    if (currentPage == PageId.Can)
                    {
                        Task.Factory.StartNew(() => CheckForCanHubChanges());
                    }

                    currentPage = value;
                }
            }
        }

        /// <summary>
        /// Writes the ADAS settings on a worker task when they changed (and no write is running);
        /// changed settings without an ADAS mode are a settings error and are not written.
        /// </summary>
        internal static void CheckForAdasChanges(out bool adasChanged, out bool settingsError)
        {
            adasChanged = false;
            settingsError = false;

            if (VBox is IMelmevoModule module && !module.IsWritingToUnit && VBox is IAdasV2 adasV2 && ((IAdas)adasV2).Adas.HasChanged)
            {
                if (adasV2.AdasV2Mode == AdasMode_t.Modes.None)
                {
                    settingsError = true;
                }
                else
                {
                    adasChanged = true;
                    Task.Factory.StartNew(() => adasV2.WriteSettingsToUnit(true, null));
                }
            }
        }

        /// <summary>Writes the CAN hub's settings when the hub reports that a write is required.</summary>
        internal static void CheckForCanHubChanges()
        {
            if (VBox is ICanHubV2 canHubV2 && canHubV2.IsWriteCanHubSettingsToVboxRequired)
            {
                canHubV2.WriteSettingsToUnit();
            }
        }

        /// <summary>Asks the module to preview the given module's data in the given mode.</summary>
        public static void SetPreviewModule(RecordId id, ApiPreviewMode mode)
        {
            Messenger.Default.Send((id, mode));
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            VBox = (e.NewValue as ModuleSetup)?.Module as IVBoxApi;
        }
    }
}
