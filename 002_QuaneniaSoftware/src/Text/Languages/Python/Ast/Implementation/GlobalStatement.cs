namespace QuaneniaSoftware.Text.Languages.Python.Ast.Implementation {
    using System.Collections.Generic;
    using QuaneniaSoftware.Text;
    using QuaneniaSoftware.Text.Parsing;

    /// <summary>
    ///	Represents a global statement.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCode("LanguageDesigner", "14.2.610.0")]
    public class GlobalStatement : Statement {

        private System.Collections.Generic.IList<SimpleName> fNames;

        /// <summary>
        ///	Gets the unique ID of the node.
        /// </summary>
        public override int Id {
            get {
                return 14029;
            }
        }

        /// <summary>
        /// Gets the list of identifier names.
        /// </summary>
        public System.Collections.Generic.IList<SimpleName> Names {
            get {
                if (this.fNames == null) this.fNames = new System.Collections.Generic.List<SimpleName>();
                return this.fNames;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the <see cref="Names"/> property contains any items.
        /// </summary>
        public bool HasNames {
            get {
                return ((this.fNames != null) && (this.fNames.Count > 0));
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
                var fromNode = item as GlobalStatement;
                if (fromNode.fNames != null) {
                    foreach (var childItem in fromNode.fNames) if (childItem != null) yield return childItem;
                }
                item = null;
            }
            while (item != null);
        }

    }

}
