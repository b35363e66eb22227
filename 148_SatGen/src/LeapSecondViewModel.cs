/*
 * Wraps a leap second's date, total and value as properties that notify the UI, and can rebuild a
 * leap second from them. The first constructor unpacks a LeapSecond and chains to the second one.
 * The read-only flag is fixed at construction, defaults to true, and is only exposed for reading.
 */
using Melmevo.SatGen;

/// <summary>
/// View model to represent a leap second
/// </summary>
internal class LeapSecondViewModel : BaseViewModel
{
    #region Private Members

    private readonly bool readOnly;
    private System.DateTime date;
    private int total;
    /// <summary>
    /// This field shares its name with a setter's implicit parameter, so the Value setter must
    /// write it as this.value.
    /// </summary>
    private int value;

    #endregion
    
    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="LeapSecondViewModel"/> class.
    /// </summary>
    public LeapSecondViewModel(Melmevo.Geodetics.LeapSecond leapSecond, bool isReadOnly = true) : this(leapSecond.Date, leapSecond.Total, leapSecond.Value, isReadOnly)
    {            
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="LeapSecondViewModel"/> class.
    /// </summary>
    public LeapSecondViewModel(System.DateTime date, int total, int value, bool isReadOnly = true)
    {
        this.date = date;
        this.total = total;
        this.value = value;
        readOnly = isReadOnly;
    }

    #endregion

    #region Properties

    public System.DateTime Date 
    {
        get => date; 
        set
        {
            date = value;

            OnPropertyChangedUI(nameof(Date));
        }
    }
    
    public int Total 
    {
        get => total; 
        set
        {
            total = value;

            OnPropertyChangedUI(nameof(Total));
        }
    }
    
    public int Value 
    {
        // A getter has no implicit value parameter, so here the name refers to the field.
        get => value; 
        set
        {
            this.value = value;

            OnPropertyChangedUI(nameof(Value));
        }
    }
    
    public bool ReadOnly => readOnly;

    #endregion

    /// <summary>
    /// Builds a new LeapSecond from the current property values, so any edits made through the
    /// setters are included.
    /// </summary>
    public Melmevo.Geodetics.LeapSecond ToLeapSecond() => new Melmevo.Geodetics.LeapSecond(Date, Total, Value);
}
