namespace QuaneniaSoftware.Text.Languages.Python.Resolution.Implementation {
	using QuaneniaSoftware.Text.Parsing;
	using QuaneniaSoftware.Text.Languages.Python.Ast.Implementation;
	using QuaneniaSoftware.Text.Languages.Python.Reflection.Implementation;

	/// <summary>
	/// Provides a concrete default implementation for an <see cref="IResolverRequest"/>.
	/// </summary>
	public class ResolverRequest : IResolverRequest {
		private IPythonContext context;
		private Expression expression;
		private string sourceModulePath;

		/// <summary>
		/// Initializes a new instance of the <see cref="ResolverRequest"/> class.
		/// </summary>
		/// <param name="expression">The <see cref="Expression"/> being requested.</param>
		public ResolverRequest(Expression expression) {
			// A null expression is accepted; Context and SourceModulePath stay null until set.
			this.expression = expression;
		} // ResolverRequest
		
		/// <summary>
		/// Gets or sets the context where the resolver operation is taking place.
		/// </summary>
		public IPythonContext Context {
			get { return this.context; }
			set { this.context = value; }
		} // Context
		
		/// <summary>
		/// Gets the <see cref="Expression"/> on which the <see cref="IResolverRequest"/> is called.
		/// </summary>
		public Expression Expression {
			get { return this.expression; }
			// Only this assembly can swap the expression, so one request object can be reused for
			// another expression.
			internal set { this.expression = value; }
		} // Expression
		
		/// <summary>
		/// Gets or sets the source module path, used to resolve member access found within script.
		/// <para>Usually this is a path based on the current <see cref="Context"/> current <see cref="ICodeDocument"/>.</para>
		/// </summary>
		public string SourceModulePath {
			get { return this.sourceModulePath; }
			// No check is done here; a null path lets ResolverScope work out a path from the
			// context's document.
			set { this.sourceModulePath = value; }
		} // SourceModulePath
	} // ResolverRequest
} // QuaneniaSoftware.Text.Languages.Python.Resolution.Implementation
