namespace QuaneniaSoftware.Text.Languages.Python {

	#region PythonDocstringDisplayMode
	
	/// <summary>
	/// Represents how docstring contents are displayed.
	/// </summary>
	[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "Docstring")]
	public enum PythonDocstringDisplayMode {

		/// <summary>
		/// Only display the summary.
		/// </summary>
		Summary = 0,

		/// <summary>
		/// Display all content.
		/// </summary>
		All = 1
	}

	#endregion
	
}
