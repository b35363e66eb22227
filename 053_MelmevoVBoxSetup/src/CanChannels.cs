using Melmevo.DataSource;

namespace Melmevo.VBox.Setup;

/// <summary>
/// This struct holds information about CAN channels for an external device, including the CAN Identifier
/// and the signals carried on it.
/// </summary>
public struct VBoxCanChannel
{
    private int identifier;
    private VBoxCanInformation[] signals;

    #region Constructors

    /// <summary>
    /// Chaining to this() sets every field to its default before the properties are assigned, which
    /// the struct needs before it can call its own property setters.
    /// </summary>
    public VBoxCanChannel(int identifier, params VBoxCanInformation[] signals) : this()
    {
        Identifier = identifier;
        // The array is copied element by element, so later changes to the caller's array do not
        // alter this channel's signals; a null array throws here.
        Signals = new VBoxCanInformation[signals.Length];

        for (int i = 0; i < Signals.Length; i++)
        {
            Signals[i] = signals[i];
        }
    }

    #endregion Constructors

    #region Public Properties

    public int Identifier
    {
        get { return this.identifier; }
        private set { this.identifier = value; }
    }

    public VBoxCanInformation[] Signals
    {
        get { return this.signals; }
        private set { this.signals = value; }
    }

    #endregion Public Properties
}

/// <summary>
/// This struct holds information about the CAN channels, including if it always exported, the signal name and description.
/// </summary>
public struct VBoxCanInformation
{
    private CanFullSignal signal;

    /// <summary>
    /// Initialises a new instance of the <see cref="VBoxCanInformation"/> struct.
    /// </summary>
    /// <param name="name">The name of the CAN signal.</param>
    /// <param name="signal">The details of the CAN signal.</param>
    /// <param name="description">An optional description of the CAN signal.</param>
    /// <param name="alwaysExport">Sets whether the signal is forcibly exported.</param>
    public VBoxCanInformation(string name, CanFullSignal signal, string description = "", bool alwaysExport = false) : this()
    {
        this.AlwaysExport = alwaysExport;
        this.DisplayName = name;
        this.Description = description;
        // The signal is cloned so this struct holds its own copy; edits to the caller's signal
        // afterwards are not seen here, and a null signal throws.
        this.signal = (CanFullSignal)signal.Clone();
    }

    /// <summary>
    /// The same, named after the signal (the form the default ADAS outputs use).
    /// </summary>
    public VBoxCanInformation(CanFullSignal signal, string description, bool alwaysExport) : this(signal.Name, signal, description, alwaysExport)
    {
    }

    #region Public Properties

    /// <summary>
    /// Only this property has a public setter, so the export flag can be changed after construction
    /// while the name, description and signal cannot.
    /// </summary>
    public bool AlwaysExport { get; set; }

    public string DisplayName { get; private set; }

    public string Description { get; private set; }

    public CanFullSignal Signal
    {
        get { return this.signal; }
        private set { this.signal = value; }
    }

    #endregion Public Properties
}
