#define CODE_ANALYSIS

namespace QuaneniaSoftware.Text.Languages.Python.Implementation;


/// <summary>
/// Represents a collection of grammar options.
/// </summary>
public class PythonGrammarOptions : IPythonGrammarOptions
{
	#region Constructor

	/// <summary>
	/// Initializes a new instance of the <see cref="PythonGrammarOptions"/> class.
	/// </summary>
	public PythonGrammarOptions()
		: base()
	{
		// The constructor is the only place a default is set; without this line the backing field
		// would hold the enum's zero value, which the shown code does not tie to CompilationUnit.
		this.RootNonTerminal = PythonGrammarRootNonTerminal.CompilationUnit;
	}

	#endregion
	
	#region Public Properties

	private PythonGrammarRootNonTerminal _rootNonTerminal;

	/// <summary>
	/// Gets or sets the <see cref="PythonGrammarRootNonTerminal"/> to parse from.
	/// </summary>
	[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1702:CompoundWordsShouldBeCasedCorrectly", MessageId = "NonTerminal")]
	public PythonGrammarRootNonTerminal RootNonTerminal
	{
		get => _rootNonTerminal;

		// Any value is stored unchecked.
		set => _rootNonTerminal = value;
	}

	#endregion

}
