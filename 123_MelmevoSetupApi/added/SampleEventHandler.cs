namespace Melmevo.SetupApi
{
    /// <summary>
    /// The user function (declared beside the older SampleEventArgs in VBoxSetupApiEvent.cs, which is
    /// left out of the build).
    /// </summary>
    public delegate void SampleEventHandler(object obj, ISampleEventArgs e);
}
