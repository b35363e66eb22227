namespace QuaneniaSoftware.Text.Languages.Python.Reflection {
	/// <summary>
	/// Represents a collection of IModuleDefinition objects.
	/// </summary>
	public interface IModuleDefinitionCollection : QuaneniaSoftware.Text.Utility.IObservableCollection<IModuleDefinition> {
		/// <summary>
		/// Looks up the module whose Name matches the given string.
		/// </summary>
		IModuleDefinition this[string name] { get; }
	}
}
