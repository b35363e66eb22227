/*
 * Holds a path and one integer field. SetIndex writes that integer and GetLength reads it back.
 */
using QuaneniaSoftware.Text.Languages.Python.Reflection;
namespace QuaneniaSoftware.Internal
{
	internal class ModuleDefinition2 : IPathProvider
	{
		private int length;

		private string path;

		[System.Runtime.CompilerServices.SpecialName]
		public int GetLength()
		{
			return this.length;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public void SetIndex(int value)
		{
			this.length = value;
		}

		public string Path
		{
			get
			{
				return this.path;
			}
			set
			{
				this.path = value;
			}
		}
	}
}
