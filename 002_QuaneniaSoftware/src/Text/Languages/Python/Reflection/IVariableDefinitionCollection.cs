namespace QuaneniaSoftware.Text.Languages.Python.Reflection {
	/// <summary>
	/// Represents a collection of IVariableDefinition objects.
	/// </summary>
	public interface IVariableDefinitionCollection : QuaneniaSoftware.Text.Utility.IObservableCollection<IVariableDefinition> {
		/// <summary>
		/// Looks up the variable whose Name matches the given string.
		/// </summary>
		IVariableDefinition this[string name] { get; }
	}
}
