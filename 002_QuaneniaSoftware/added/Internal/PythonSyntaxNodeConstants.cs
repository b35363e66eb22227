// The AST node ids under the names that the auto-complete walker uses (the node classes' own ids).
using System;
using System.Collections.Generic;
using QuaneniaSoftware.Text.Languages.Python.Ast.Implementation;

namespace QuaneniaSoftware.Internal
{
    internal static class PythonSyntaxNodeConstants
    {
        public const int AssignmentStatement = PyNodeId.AssignmentStatement;
        public const int AttributeReferenceExpression = PyNodeId.AttributeReferenceExpression;
        public const int BinaryOperatorExpression = PyNodeId.BinaryOperatorExpression;
        public const int BlockStatement = PyNodeId.BlockStatement;
        public const int ClassDeclaration = PyNodeId.ClassDeclaration;
        public const int ExpressionStatement = PyNodeId.ExpressionStatement;
        public const int ForStatement = PyNodeId.ForStatement;
        public const int FromImportStatement = PyNodeId.FromImportStatement;
        public const int FunctionDeclaration = PyNodeId.FunctionDeclaration;
        public const int IfStatement = PyNodeId.IfStatement;
        public const int ImportStatement = PyNodeId.ImportStatement;
        public const int InvocationExpression = PyNodeId.InvocationExpression;
        public const int ListExpression = PyNodeId.ListExpression;
        public const int LiteralExpression = PyNodeId.LiteralExpression;
        public const int ParenthesizedExpression = PyNodeId.ParenthesizedExpression;
        public const int ReturnStatement = PyNodeId.ReturnStatement;
        public const int SimpleName = PyNodeId.SimpleName;
        public const int TryStatement = PyNodeId.TryStatement;
        public const int TupleExpression = PyNodeId.TupleExpression;
        public const int WhileStatement = PyNodeId.WhileStatement;
        public const int WithStatement = PyNodeId.WithStatement;
    }
}
