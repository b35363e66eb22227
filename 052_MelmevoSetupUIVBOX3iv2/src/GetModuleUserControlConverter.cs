/*
 * Chooses the control to show inside an expanded module-channels expander. A DSP03 module gets one
 * shared MfdControl whose DataContext is changed to the module's Dsp03. Any other module gets a
 * fresh ModuleChannelsControl, built from the edited module, the VBox setup and the advanced flag.
 * Both controls live in static fields, so every instance of this converter shares them. The
 * converter gives null when the page is not ModuleChannels, the expander is detached or collapsed,
 * or an input has the wrong type.
 */
using System;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Data;
using static Melmevo.FileRoutines.MelmevoDataFile.VbbFile;
using Melmevo.VBox.Setup;

namespace Melmevo.SetupUI.VBOX3iv2
{
    class GetModuleUserControlConverter : IMultiValueConverter
    {
        /// <summary>
        /// Static fields hold the last control handed out, so only one ModuleChannelsControl is
        /// alive at a time and the MFD control is reused across calls.
        /// </summary>
        private static ModuleChannelsControl CurrentModuleControl;
        private static MfdControl CurrentMfdControl;

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // The page id is read from values[5] and the expander from values[0]; the setup and
            // the advanced flag are read from values[3] and values[4] further down.
            if ((values[5] is PageId module) && (module == PageId.ModuleChannels) && (values[0] is ChannelsExpander channelExpander))
            {
                // When the expander's DataContext is the disconnected source, the expander is
                // disposed and the call gives null. Only the local variable is set to null; the
                // expander object itself is still referenced elsewhere.
                if (channelExpander.DataContext == BindingOperations.DisconnectedSource)
                {
                    // This is a workaround fix for changes to mfd channels being apparent in a closed module
                    channelExpander.Dispose();
                    channelExpander = null;
                }
                else if (channelExpander.IsExpanded)
                {
                    if (channelExpander.DataContext is VBoxApiModuleBase editedModule
                        && values[3] is ModuleSetup vbox
                        && values[4] is bool showAdvanced)
                    {
                        // The DSP03 test comes before the general case, so an object that is both
                        // a VBoxApiModuleBase and a VBoxApiDsp03 always gets the MFD control.
                        if (channelExpander.DataContext is VBoxApiDsp03 mfdModule)
                        {
                            // Built once, pointed at the current DSP03 module and returned on later calls.
                            if (CurrentMfdControl == null)
                                CurrentMfdControl = new MfdControl();
                            CurrentMfdControl.DataContext = mfdModule.Dsp03;

                            return CurrentMfdControl;
                        }
                        else
                        {
                            // The previous module control is disposed before it is replaced, so
                            // the one handed out earlier must no longer be in use when the
                            // expander is converted again.
                            CurrentModuleControl?.Dispose();
                            CurrentModuleControl = new ModuleChannelsControl
                            {
                                EditedModule = editedModule,
                                VBox = vbox,
                                ShowAdvanced = showAdvanced
                            };
                            return CurrentModuleControl;
                        }
                    }
                }
            }

            return null;
        }
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
