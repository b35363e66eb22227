/// <summary>
/// A node of a decoding tree: a leaf holds a symbol, an inner node its two branches for bits 0 and 1.
/// </summary>
internal sealed class HuffmanNode
{
    internal HuffmanNode Zero { get; set; }

    internal HuffmanNode One { get; set; }

    internal int Symbol { get; set; }

    internal bool IsLeaf => Zero == null && One == null;
}
