namespace QuaneniaSoftware.Internal {
	using QuaneniaSoftware.Text.Languages.Python.Reflection;
	using QuaneniaSoftware.Text.Languages.Python.Resolution;
	using QuaneniaSoftware.Text.Languages.Python.Ast.Implementation;

   /// <summary>
   /// Provides a concrete implementation for an <see cref="IResolverResultSet"/>.
   /// </summary>
   internal class ResolverResultSet : IResolverResultSet {
		private IResolverResultCollection results;
		
		/// <summary>
		/// Initializes a new instance of the <see cref="ResolverResultSet"/> class.
		/// </summary>
		public ResolverResultSet() {
			// The list is created up front, so Results is never null and callers can add to it
			// directly.
			this.results = new ResolverResultList();
		} // ResolverResultSet
		
		/// <summary>
		/// Gets the results.
		/// </summary>
		public IResolverResultCollection Results {
			get { return this.results; }
			private set { this.results = value; }
		} // Results
		
		/// <summary>
		/// Implements ToString().
		/// </summary>
		/// <returns>The string representation of the instance.</returns>
		public override string ToString() {
			// Reads Results.Count each time, so the text follows any later additions.
			return "Count = " + this.Results.Count.ToString() + " of resolver results";
		} // ToString
	} // ResolverResultSet
} // QuaneniaSoftware.Internal
