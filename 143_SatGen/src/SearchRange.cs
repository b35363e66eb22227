/// <summary>
/// Holds a start and end integer pair plus an inclusivity flag that defaults to false, exposed
/// read-only.
/// </summary>
internal class SearchRange
{
    private int start;
    private int end;
    private bool isInclusive;

    public SearchRange(int start, int end, bool isInclusive = false)
    {
        this.start = start;
        this.end = end;
        this.isInclusive = isInclusive;
    }

    public int Start => this.start;

    public int End => this.end;

    public bool IsInclusive => this.isInclusive;
}
