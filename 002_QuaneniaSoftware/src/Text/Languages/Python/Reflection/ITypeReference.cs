namespace QuaneniaSoftware.Text.Languages.Python.Reflection {
	/// <summary>
	/// Represents a type.
	/// </summary>
	public interface ITypeReference : IReflectionDefinition {
		/// <summary>
		/// Module where the type is declared, for finding its full definition.
		/// </summary>
		IModuleReference DeclaringModule { get; }
	}
}
