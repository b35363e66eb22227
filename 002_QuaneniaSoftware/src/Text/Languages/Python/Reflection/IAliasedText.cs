using QuaneniaSoftware.Text.Utility;

namespace QuaneniaSoftware.Text.Languages.Python.Reflection {
	/// <summary>
	/// Represents text with an optional alias.
	/// </summary>
	public interface IAliasedText {
		/// <summary>
		/// The alias is optional, so callers should fall back to Text.
		/// </summary>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1716:IdentifiersShouldNotMatchKeywords", MessageId = "Alias")]
		string Alias { get; }
		string Text { get; }
	}
}
