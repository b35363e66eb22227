/// <summary>
/// One symbol's code: its length in bits, and the code once assigned.
/// </summary>
internal struct CodeEntry
{
    internal int Length;

    internal int Code;
}
