// The collapsible ranges of a Python document: each class and function declaration of the parse data's syntax tree, at any depth.
using System;
using System.Collections.Generic;
using QuaneniaSoftware.Text.Parsing;
using QuaneniaSoftware.Windows.Controls.SyntaxEditor.Outlining.Implementation;

namespace QuaneniaSoftware.Text.Languages.Python.Implementation
{
    public class PythonOutliningSource : RangeOutliningSourceBase
    {
        public PythonOutliningSource(ITextSnapshot snapshot) : base(snapshot)
        {
        }

        /// <summary>Adds a range for each class and function declaration of the syntax tree.</summary>
        public void AddNodesFromParseData(IPythonParseData parseData)
        {
            if ((parseData != null) && (parseData.Ast != null))
                this.AddNodes(parseData.Ast);
        }

        private void AddNodes(IAstNode node)
        {
            if ((node is Ast.Implementation.DeclarationBase) && node.StartOffset.HasValue && node.EndOffset.HasValue && (node.EndOffset.Value > node.StartOffset.Value))
                this.AddNode(new TextRange(node.StartOffset.Value, node.EndOffset.Value));
            foreach (IAstNode child in node.Children)
                this.AddNodes(child);
        }
    }
}
