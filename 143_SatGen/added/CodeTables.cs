/// <summary>
/// The decoding trees of one compressed block: literals and lengths, and distances.
/// </summary>
internal sealed class CodeTables
{
    internal HuffmanNode LiteralTree { get; set; }

    internal HuffmanNode DistanceTree { get; set; }
}
