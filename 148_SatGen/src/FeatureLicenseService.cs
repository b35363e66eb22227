using Melmevo.SatGen;

/// <summary>
/// Service for managing product features.
/// </summary>
internal sealed class FeatureLicenseService : Melmevo.SatGen.Core.BaseService
{
    #region Fields

    /// <summary>
    /// USB device watcher.
    /// </summary>
    private readonly Melmevo.Utilities.USBDeviceWatcher watcher;

    /// <summary>
    /// Current state.
    /// </summary>
    private volatile int state;

    /// <summary>
    /// The features.
    /// </summary>
    private Feature[] features = Array.Empty<Feature>();

    #endregion

    #region Events

    /// <summary>
    /// Event raised when <see cref="Features"/> is changed.
    /// </summary>
    internal static event EventHandler<Melmevo.Utilities.EventArgs<Feature[]>>? FeaturesChanged;

    #endregion

    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="FeatureLicenseService"/> class.
    /// </summary>
    public FeatureLicenseService()
    {
        // The watcher is subscribed before the first refresh, so an insertion or removal reported
        // while that refresh runs still schedules another pass.
        this.watcher = new Melmevo.Utilities.USBDeviceWatcher();
        this.watcher.DeviceInserted += this.OnDeviceChanged;
        this.watcher.DeviceRemoved += this.OnDeviceChanged;

        this.RefreshFeatures();
    }

    #endregion

    #region Properties

    /// <summary>
    /// Gets the features.
    /// </summary>
    internal Feature[] Features
    {
        get
        {
            return this.features;
        }

        private set
        {
            this.features = value;
            // The static event fires on every assignment, even when the new array lists the same
            // features. The sender is null, and handlers run on the thread that called
            // RefreshFeatures: the constructor's thread or a thread-pool continuation.
            FeaturesChanged?.Invoke(null, new Melmevo.Utilities.EventArgs<Feature[]>(value));
        }
    }

    #endregion

    #region Methods

    /// <summary>
    /// Refresh the list of <see cref="Features"/>.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
    internal void RefreshFeatures()
    {
        List<Feature> features = new List<Feature>();
        // Each enum value other than default(Feature) costs one dongle login, and the zero value
        // is never reported as present.
        foreach (Feature feature in Enum.GetValues(typeof(Feature)).Cast<Feature>().Where(this.IsFeaturePresent))
        {
            features.Add(feature);
        }

        // Add in subfeatures if they exist
        if (features.Contains(Feature.RP1500SL2) && !features.Contains(Feature.RP1500SL2Lite))
        {
            // RP1500SL2 implies RP1500SL2Lite. The Contains check keeps the lite feature from
            // being listed twice when the dongle also grants it directly.
            features.Add(Feature.RP1500SL2Lite);
        }

        this.Features = features.ToArray();
    }

    /// <summary>
    /// Check whether he device has the given attribute.
    /// </summary>
    /// <param name="feature">The feature.</param>
    /// <returns>Whether the feature is present.</returns>
    private bool HasFeature(int feature)
    {
        using Aladdin.HASP.Hasp hasp = new Aladdin.HASP.Hasp(Aladdin.HASP.HaspFeature.FromFeature(feature));
        // Only the login status matters, so the session is closed at once. Any status other than
        // StatusOk, including no dongle plugged in, counts as absent.
        Aladdin.HASP.HaspStatus status = hasp.Login(this.VendorCode());
        hasp.Logout();
        return status == Aladdin.HASP.HaspStatus.StatusOk;
    }

    /// <summary>
    /// Gets the vendor code.
    /// </summary>
    /// <returns>The vendor code.</returns>
    private string VendorCode()
    {
        return "V4pHy20BsQ1UkR6eR9JDnuUFqXAiryLM2HObsIoszWOwMfIJX7rJ";
    }

    /// <summary>
    /// Handles device insertion and removal.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The event arguments.</param>
    private void OnDeviceChanged(object? sender, Melmevo.Utilities.USBDeviceEventArgs e)
    {
        // Only events whose parent device property contains "DEV_B1C0" trigger a refresh; all
        // other USB events are ignored.
        if (e.DeviceProperties.TryGetValue("DEVPKEY_Device_Parent", out string? value))
        {
            if (value.Contains("DEV_B1C0"))
            {
                // The compare-exchange allows one pending refresh. A burst of events within the
                // 500 ms delay schedules a single refresh.
                if (Interlocked.CompareExchange(ref this.state, 1, 0) == 0)
                {
                    Task.Delay(500).ContinueWith(this.RefreshDevices);
                }
            }
        }
    }

    /// <inheritdoc/>
    protected override void DisposeService()
    {
        this.watcher.DeviceInserted -= this.OnDeviceChanged;
        this.watcher.DeviceRemoved -= this.OnDeviceChanged;
        this.watcher.Dispose();
    }

    /// <summary>
    /// Checks whether the given feature is present.
    /// </summary>
    /// <param name="feature">The feature.</param>
    /// <returns>Whether the feature is present.</returns>
    private bool IsFeaturePresent(Feature feature)
    {
        if (feature != default)
        {
            return this.HasFeature((int)feature);
        }

        return false;
    }

    /// <summary>
    /// Refreshes the current device state.
    /// </summary>
    /// <param name="task">The task.</param>
    private void RefreshDevices(Task task)
    {
        // The state is reset before refreshing, so an event arriving during the refresh schedules
        // another pass. RefreshFeatures is Synchronized, so overlapping passes run one after the
        // other.
        this.state = 0;
        this.RefreshFeatures();
    }

    #endregion
}
