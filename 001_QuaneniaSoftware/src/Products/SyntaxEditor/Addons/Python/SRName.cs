using System.Diagnostics.CodeAnalysis;

namespace QuaneniaSoftware.Products.SyntaxEditor.Addons.Python {

	#region SRName

	/// <summary>
	/// Contains localizable strings.
	/// </summary>
	public enum SRName {

		/// <summary>Indicates a value for the Classes button tool tip.</summary>
		[SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "Intelli")]
		IntelliPromptCompletionFilterButtonClassesToolTip,

		/// <summary>Indicates a value for the Functions button tool tip.</summary>
		[SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "Intelli")]
		IntelliPromptCompletionFilterButtonFunctionsToolTip,

		/// <summary>Indicates a value for the Keywords button tool tip.</summary>
		[SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "Intelli")]
		IntelliPromptCompletionFilterButtonKeywordsToolTip,

		/// <summary>Indicates a value for the Modules button tool tip.</summary>
		[SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "Intelli")]
		IntelliPromptCompletionFilterButtonModulesToolTip,

		/// <summary>Indicates a value for the Packages button tool tip.</summary>
		[SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "Intelli")]
		IntelliPromptCompletionFilterButtonPackagesToolTip,

		/// <summary>Indicates a value for the Variables button tool tip.</summary>
		[SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "Intelli")]
		IntelliPromptCompletionFilterButtonVariablesToolTip,

		/// <summary>Indicates a value for the All completion filter tab label.</summary>
		[SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "Intelli")]
		IntelliPromptCompletionFilterTabAllText,

		/// <summary>Indicates a value for the Public completion filter tab label.</summary>
		[SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "Intelli")]
		IntelliPromptCompletionFilterTabPublicText,

		/// <summary>Indicates a value for the ConstantPrefix string.</summary>
		[SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "Intelli")]
		IntelliPromptPopupContentConstantPrefix,

		/// <summary>Indicates a value for the ParameterPrefix string.</summary>
		[SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "Intelli")]
		IntelliPromptPopupContentParameterPrefix,

		/// <summary>Indicates a value for the VariablePrefix string.</summary>
		[SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "Intelli")]
		IntelliPromptPopupContentVariablePrefix,
	}

	#endregion

}
