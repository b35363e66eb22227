/*
 * Declares the IDispatch event interface named as VBoxSetupApi's COM event source, carrying
 * OnNewSampleCOM.
 */
using System.Runtime.InteropServices;

namespace Melmevo.SetupApi
{
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    internal interface IEventsToCOM
    {
        [DispId(1)]
        void OnNewSampleCOM(object sender, ISampleEventArgs e);
    }
}
