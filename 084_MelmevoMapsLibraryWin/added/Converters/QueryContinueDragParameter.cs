namespace Melmevo.MapsLibrary.Win.Converters
{
    /// <summary>
    /// The answer to a drag's continue query: whether the drag is to be cancelled.
    /// </summary>
    public class QueryContinueDragParameter
    {
        public QueryContinueDragParameter(bool cancelDrag)
        {
            CancelDrag = cancelDrag;
        }

        /// <summary>Gets a value indicating whether the drag is to be cancelled.</summary>
        public bool CancelDrag { get; }
    }
}
