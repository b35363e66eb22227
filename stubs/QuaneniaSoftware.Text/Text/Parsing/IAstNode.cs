// Stand-in for the QuaneniaSoftware text framework's IAstNode: a node of an abstract syntax tree.
using System;
using System.Collections.Generic;

namespace QuaneniaSoftware.Text.Parsing
{
    public interface IAstNode
    {
        int Id { get; }
        string Value { get; }
        int? StartOffset { get; set; }
        int? EndOffset { get; set; }
        int Length { get; }
    IAstNode Root { get; }
    bool Contains(int offset);
        IAstNode Parent { get; set; }
        IList<IAstNode> Children { get; }
        bool HasChildren { get; }
        IAstNode FindDescendantNode(int offset);
    }
}
