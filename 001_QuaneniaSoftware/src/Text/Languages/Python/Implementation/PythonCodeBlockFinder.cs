using System.CodeDom.Compiler;
using QuaneniaSoftware.Text.Analysis.Implementation;

namespace QuaneniaSoftware.Text.Languages.Python.Implementation {
	/// <summary>
	/// Represents an object that can find a code block at a specific source location using an LLRootNode.
	/// </summary>
	public class PythonCodeBlockFinder : LLParseDataCodeBlockFinder {

		/// <summary>
		/// Initializes a new instance of the PythonCodeBlockFinder class.
		/// </summary>
		public PythonCodeBlockFinder() {
			
			// Set default filter
			this.Filter = (astNode) => {
					if (astNode != null) switch (astNode.Id) {
						case 14006:
							// A node with this Id is kept only when it is top-level or its parent
							// has a different Id, so directly nested runs collapse into the
							// outermost one.
							return (astNode.Parent == null) || (astNode.Parent.Id != 14006);
						case 14046:
							return true;
						default:
							// Any other node is rejected when its parent has one of these Ids; a
							// null node passes.
							if (astNode.Parent != null) switch (astNode.Parent.Id) {
								case 14004:
								case 14033:
								case 14057:
									return false;
								}
							break;
						}
					return true;
				};
		}
		
	}

}
