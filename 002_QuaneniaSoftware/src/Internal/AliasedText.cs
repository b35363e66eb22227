namespace QuaneniaSoftware.Internal;

using System.Text;
using QuaneniaSoftware.Text.Languages.Python.Reflection;
using QuaneniaSoftware.Text.Utility;

/// <summary>
/// Implements base behavior for an aliased text in a document.
/// </summary>
internal class AliasedText : IAliasedText
{
	/// <summary>
	/// The default aliased text instance.
	/// </summary>
	public static readonly IAliasedText Default = new AliasedText("");

	/// <summary>
	/// Initializes a new instance of the <see cref="AliasedText"/> class.
	/// </summary>
	/// <param name="text">The text.</param>
	/// <param name="alias">The (optional) alias for the text.</param>
	public AliasedText(string text, string alias = null) {
		// Text is stored as given and may be null; Default uses an empty string.
		this.Text = text;
		this.Alias = alias;
	}

	/// <summary>
	/// Gets the alias for the text or <see langword="null"/> if no alias is present.
	/// </summary>
	public string Alias {
		get => this.alias;
		private set => this.alias = value;
	}

	/// <summary>
	/// Gets the raw text without considering any alias.
	/// </summary>
	public string Text {
		get => this.text;
		private set => this.text = value;
	}

	/// <summary>
	/// Returns a <see cref="System.String"/> that represents this instance.
	/// </summary>
	/// <returns>A <see cref="System.String"/> that represents this instance.</returns>
	public override string ToString() {
		var builder = new StringBuilder();
		builder.Append(this.Text);
		// An alias that is null or empty is omitted, so "os" with alias "o" renders as "os as o"
		// and without an alias as just "os".
		if (!string.IsNullOrEmpty(this.Alias)) {
			builder.Append(" as ");
			builder.Append(this.Alias);
		}

		return builder.ToString();
	}

	private string alias;
	private string text;
}
