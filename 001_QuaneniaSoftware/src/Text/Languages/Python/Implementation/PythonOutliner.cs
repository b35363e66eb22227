namespace QuaneniaSoftware.Text.Languages.Python.Implementation
{
	using Outlining = QuaneniaSoftware.Windows.Controls.SyntaxEditor.Outlining;
	using AST = QuaneniaSoftware.Text.Languages.Python.Ast.Implementation;

	/// <summary>
	/// Provides outlining for a Python parse data object.
	/// </summary>
	public class PythonOutliner : QuaneniaSoftware.Windows.Controls.SyntaxEditor.Outlining.IOutliner
	{
		/// <summary>
		/// Gets the Python outlining source for the specified snapshot.
		/// </summary>
		/// <param name="snapshot">The snapshot to return outlining information for.</param>
		/// <returns>
		/// An <see cref="Outlining.IOutliningSource" /> for the specified snapshot.
		/// </returns>
		public Outlining.IOutliningSource GetOutliningSource(QuaneniaSoftware.Text.ITextSnapshot snapshot)
		{
			// Sanity checks
			if (snapshot == null)
				return null;
			
			QuaneniaSoftware.Text.ICodeDocument document = snapshot.Document as QuaneniaSoftware.Text.ICodeDocument;
			if (document == null)
				return null;

			// Retrieve the parse data
			QuaneniaSoftware.Text.Languages.Python.IPythonParseData parseData = document.ParseData as QuaneniaSoftware.Text.Languages.Python.IPythonParseData;
			if (parseData == null)
				return null;

			// The source is built against the snapshot that was parsed, which may be older than
			// the requested one.
			PythonOutliningSource pythonOutliningSource = new PythonOutliningSource(parseData.Snapshot);

			pythonOutliningSource.AddNodesFromParseData(parseData);

			// Maps the regions forward to the requested snapshot so they match the current text.
			pythonOutliningSource.TranslateTo(snapshot);

			return pythonOutliningSource;
		}

		/// <summary>
		/// Gets the automatic outlining tagging update trigger.
		/// </summary>
		/// <remarks>Outline regions are only updated when the document is parsed to avoid flashing as the user types.</remarks>
		public Outlining.AutomaticOutliningUpdateTrigger UpdateTrigger
		{
			// Regions refresh only when new parse data arrives, not on each key press.
			get { return Outlining.AutomaticOutliningUpdateTrigger.ParseDataChanged; }
		}
	}
}
