namespace QuaneniaSoftware.Text.Languages.Python.Resolution {
	/// <summary>
	/// Represents a set of resolver results.
	/// </summary>
	public interface IResolverResultSet {
		/// <summary>
		/// Gets the collection of resolver results.
		/// </summary>
		IResolverResultCollection Results { get; }
	}
}
