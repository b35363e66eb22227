namespace VBOXTestSuite.Dialogs
{
	/// <summary>
	/// Holds one dependency's name, author, license name and addresses. The constructor sets every
	/// value once and checks nothing, so nulls are kept as given.
	/// </summary>
	public class DependencyItem
	{

		#region Constructors 

		public DependencyItem(string name, string licenseName, string licenseAddress, string sourceCodeAddress, string author)
		{
			Name = name;
			LicenseName = licenseName;
			LicenseAddress = licenseAddress;
			SourceCodeAddress = sourceCodeAddress;
			Author = author;
		}

		#endregion

		#region Public properties

		/// <summary>
		/// Gets the dependency name (which dependency is it?)
		/// </summary>
		public string Name { get; private set; }

		/// <summary>
		/// Gets the dependency author
		/// </summary>
		public string Author { get; private set; }

		/// <summary>
		/// Gets the dependency license name
		/// </summary>
		public string LicenseName { get; private set; }

		/// <summary>
		/// Gets the license webpage address
		/// </summary>
		public string LicenseAddress { get; private set; }

		/// <summary>
		/// Gets the dependency source code webpage address
		/// </summary>
		public string SourceCodeAddress { get; private set; }


		#endregion
	}
}
