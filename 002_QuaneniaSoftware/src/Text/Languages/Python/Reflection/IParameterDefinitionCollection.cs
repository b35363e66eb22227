namespace QuaneniaSoftware.Text.Languages.Python.Reflection {
	/// <summary>
	/// Represents a collection of IParameterDefinition objects.
	/// </summary>
	public interface IParameterDefinitionCollection : QuaneniaSoftware.Text.Utility.IObservableCollection<IParameterDefinition> {
		/// <summary>
		/// Looks up the parameter whose Name matches the given string.
		/// </summary>
		IParameterDefinition this[string name] { get; }
	}
}
