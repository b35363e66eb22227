// Stand-in for the QuaneniaSoftware text framework's AST node enumerator: a node class may walk its base's child enumerator with foreach.
using System;
using System.Collections.Generic;

namespace QuaneniaSoftware.Text.Parsing
{
    public static class AstNodeEnumeratorExtensions
    {
        public static IEnumerator<IAstNode> GetEnumerator(this IEnumerator<IAstNode> enumerator)
        {
            return enumerator;
        }
    }
}
