/// <summary>
/// Immutable pair of a double ratio and a decimal amount, both set once in the constructor.
/// </summary>
internal readonly struct Measurement
{
    private readonly double ratio;
    private readonly decimal amount;
    public Measurement(double ratio, decimal amount)
    {
        this.ratio = ratio;
        this.amount = amount;
    }
    public double Ratio => ratio;
    public decimal Amount => amount;
}
