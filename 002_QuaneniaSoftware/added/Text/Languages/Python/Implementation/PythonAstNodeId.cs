// The AST node ids under the names that the context factory and the editor parts use. A name for a node class of this tree has that class's id; the kinds that no node class of this tree makes have ids that no node has.
using System;
using System.Collections.Generic;
using QuaneniaSoftware.Text.Languages.Python.Ast.Implementation;

namespace QuaneniaSoftware.Text.Languages.Python.Implementation
{
    public static class PythonAstNodeId
    {
        public const int CompilationUnit = PyNodeId.CompilationUnit;
        public const int Argument = PyNodeId.Argument;
        public const int AssertStatement = PyNodeId.AssertStatement;
        public const int AssignmentStatement = PyNodeId.AssignmentStatement;
        public const int AwaitExpression = PyNodeId.AwaitExpression;
        public const int Block = PyNodeId.BlockStatement;
        public const int BoundName = PyNodeId.BoundName;
        public const int CallExpression = PyNodeId.InvocationExpression;
        public const int ClassDeclaration = PyNodeId.ClassDeclaration;
        public const int ClassDefinition = PyNodeId.ClassDeclaration;
        public const int ComprehensionFor = PyNodeId.ComprehensionFor;
        public const int ContinueStatement = PyNodeId.ContinueStatement;
        public const int Decorator = PyNodeId.Decorator;
        public const int DictionaryExpression = PyNodeId.DictionaryExpression;
        public const int ExpressionStatement = PyNodeId.ExpressionStatement;
        public const int ForStatement = PyNodeId.ForStatement;
        public const int FromImportStatement = PyNodeId.FromImportStatement;
        public const int FunctionDeclaration = PyNodeId.FunctionDeclaration;
        public const int FunctionDefinition = PyNodeId.FunctionDeclaration;
        public const int GeneratorExpression = PyNodeId.GeneratorExpression;
        public const int GlobalStatement = PyNodeId.GlobalStatement;
        public const int ImportStatement = PyNodeId.ImportStatement;
        public const int LambdaExpression = PyNodeId.LambdaExpression;
        public const int ListExpression = PyNodeId.ListExpression;
        public const int LiteralExpression = PyNodeId.LiteralExpression;
        public const int NameExpression = PyNodeId.SimpleName;
        public const int NonlocalStatement = PyNodeId.NonLocalStatement;
        public const int Parameter = PyNodeId.Parameter;
        public const int ParenthesizedExpression = PyNodeId.ParenthesizedExpression;
        public const int SliceExpression = PyNodeId.SliceExpression;
        public const int SubscriptExpression = PyNodeId.SubscriptionExpression;
        public const int TryStatement = PyNodeId.TryStatement;
        public const int UnaryOperatorExpression = PyNodeId.UnaryOperatorExpression;
        public const int WithStatement = PyNodeId.WithStatement;
        public const int YieldExpression = PyNodeId.YieldExpression;

        // Kinds that no node class of this tree makes.
        public const int PassStatement = 14041;
        public const int RaiseStatement = 14043;
        public const int AugmentedAssignmentStatement = 14101;
        public const int DottedName = 14102;
        public const int ElseClause = 14103;
        public const int FinallyClause = 14104;
        public const int IndexExpression = 14105;
        public const int KeywordArgument = 14106;
        public const int ListComprehension = 14107;
        public const int SetComprehension = 14108;
        public const int StringExpression = 14109;
        public const int WithItem = 14110;
        public const int YieldFromExpression = 14111;
    }
}
