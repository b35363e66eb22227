/// <summary>
/// Bundles a byte order with four integers, all set at construction, never reassigned, and exposed
/// through read-only properties. Default builds one shared instance on first access, with every
/// field taken from the same constant. It returns that same instance on every later access, because
/// the ??= assignment keeps whatever was stored first.
/// </summary>
internal sealed class ReceiverConfig
{
    private ByteOrder format;
    private int firstValue;
    private int secondValue;
    private int thirdValue;
    private int fourthValue;
    private static ReceiverConfig? defaultConfig;

    public ReceiverConfig(ByteOrder format, int firstValue, int secondValue, int thirdValue, int fourthValue)
    {
        this.format = format;
        this.firstValue = firstValue;
        this.secondValue = secondValue;
        this.thirdValue = thirdValue;
        this.fourthValue = fourthValue;
    }

    public ByteOrder Format => this.format;

    public int FirstValue => this.firstValue;

    public int SecondValue => this.secondValue;

    public int ThirdValue => this.thirdValue;

    public int FourthValue => this.fourthValue;

    public static ReceiverConfig Default => defaultConfig ??= new ReceiverConfig(
        (ByteOrder)IntConstants.ewj(2),
        IntConstants.ewj(2),
        IntConstants.ewj(2),
        IntConstants.ewj(2),
        IntConstants.ewj(2));
}
