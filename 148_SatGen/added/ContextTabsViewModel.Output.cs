using System.Windows;
using Melmevo.SatGen;
using Melmevo.SatGen.Core;

internal partial class ContextTabsViewModel
{
    /// <summary>
    /// A live output that started gets its page (NMEA serial, TunnelSat, LabSat real time), and the tabs switch
    /// to the output context with that page selected; OutputModule_OutputEnded undoes it. File outputs have no
    /// live page and leave the tabs as they are.
    /// </summary>
    private void OutputModule_OutputStarted(object sender, OutputStartedEventArgs e)
    {
        if (!e.Success || LiveOutputViewModel != null)
        {
            return;
        }

        Application.Current.Dispatcher.Invoke(() =>
        {
            LiveOutputViewModel = outputModule.ActiveOutput switch
            {
                NMEASerialOutput => new NMEALiveOutputViewModel(simulation, outputModule),
                Melmevo.SatGen.Core.TunnelSatOutput => new TunnelSatLiveOutputViewModel(simulation, outputModule),
                LabSatRealTimeOutput => new LabSatRTLiveOutputViewModel(),
                _ => null
            };

            if (LiveOutputViewModel != null)
            {
                Context = Context.Output;
            }
        });
    }
}
