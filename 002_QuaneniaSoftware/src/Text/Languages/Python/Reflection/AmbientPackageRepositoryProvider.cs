namespace QuaneniaSoftware.Text.Languages.Python.Reflection;

/// <summary>
/// Provides a global <see cref="IPackageRepository"/>.
/// </summary>
public static class AmbientPackageRepositoryProvider
{
	/// <summary>
	/// Gets or sets the global <see cref="IPackageRepository"/>.
	/// </summary>
	public static IPackageRepository Repository { get; set; }
}
