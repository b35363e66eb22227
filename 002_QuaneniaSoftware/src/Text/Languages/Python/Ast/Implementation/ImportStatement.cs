namespace QuaneniaSoftware.Text.Languages.Python.Ast.Implementation {
    using System.Collections.Generic;
    using QuaneniaSoftware.Text;
    using QuaneniaSoftware.Text.Parsing;

    /// <summary>
    ///	Represents an import statement.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCode("LanguageDesigner", "14.2.610.0")]
    public class ImportStatement : Statement {

        private System.Collections.Generic.IList<BoundName> fModuleNames;

        /// <summary>
        ///	Gets the unique ID of the node.
        /// </summary>
        public override int Id {
            get {
                return 14032;
            }
        }

        /// <summary>
        /// Gets the module names.
        /// </summary>
        public System.Collections.Generic.IList<BoundName> ModuleNames {
            get {
                if (this.fModuleNames == null) this.fModuleNames = new System.Collections.Generic.List<BoundName>();
                return this.fModuleNames;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the <see cref="ModuleNames"/> property contains any items.
        /// </summary>
        public bool HasModuleNames {
            get {
                return ((this.fModuleNames != null) && (this.fModuleNames.Count > 0));
            }
        }

        /// <summary>
        ///	Gets the child nodes.
        /// </summary>
        protected override System.Collections.Generic.IEnumerator<QuaneniaSoftware.Text.Parsing.IAstNode> GetChildrenEnumerator() {
            var baseEnumerator = base.GetChildrenEnumerator();
            if (baseEnumerator != null) {
                while (baseEnumerator.MoveNext()) yield return baseEnumerator.Current;
            }
            IAstNode item = this;
            do {
                var fromNode = item as ImportStatement;
                if (fromNode.fModuleNames != null) {
                    foreach (var childItem in fromNode.fModuleNames) if (childItem != null) yield return childItem;
                }
                item = null;
            }
            while (item != null);
        }

    }

}
