// The ids of the Python AST node kinds. They are the ids that the node classes of this tree return (CompilationUnit 14000, then the node classes in alphabetical order); the grammar's own checks agree (FunctionDeclaration 14027, BlockStatement 14007).
using System;
using System.Collections.Generic;

namespace QuaneniaSoftware.Text.Languages.Python.Ast.Implementation
{
    public static class PyNodeId
    {
        public const int CompilationUnit = 14000;
        public const int Argument = 14001;
        public const int AssertStatement = 14002;
        public const int AssignmentStatement = 14003;
        public const int AttributeReferenceExpression = 14004;
        public const int AwaitExpression = 14005;
        public const int BinaryOperatorExpression = 14006;
        public const int BlockStatement = 14007;
        public const int BoundName = 14008;
        public const int ClassDeclaration = 14010;
        public const int ComprehensionFor = 14013;
        public const int ContinueStatement = 14016;
        public const int Decorator = 14018;
        public const int DictionaryExpression = 14020;
        public const int ExpressionStatement = 14024;
        public const int ForStatement = 14025;
        public const int FromImportStatement = 14026;
        public const int FunctionDeclaration = 14027;
        public const int GeneratorExpression = 14028;
        public const int GlobalStatement = 14029;
        public const int IfStatement = 14030;
        public const int ImportStatement = 14032;
        public const int InvocationExpression = 14033;
        public const int LambdaExpression = 14035;
        public const int ListExpression = 14036;
        public const int LiteralExpression = 14037;
        public const int NonLocalStatement = 14038;
        public const int Parameter = 14039;
        public const int ParenthesizedExpression = 14040;
        public const int ReturnStatement = 14044;
        public const int SimpleName = 14046;
        public const int SliceExpression = 14047;
        public const int SubscriptionExpression = 14052;
        public const int TryStatement = 14053;
        public const int TupleExpression = 14055;
        public const int UnaryOperatorExpression = 14057;
        public const int WhileStatement = 14058;
        public const int WithStatement = 14059;
        public const int YieldExpression = 14060;
    }
}
