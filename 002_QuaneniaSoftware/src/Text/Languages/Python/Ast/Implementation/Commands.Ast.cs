namespace QuaneniaSoftware.Text.Languages.Python.Ast.Implementation {
    using System.Collections.Generic;
    using System.CodeDom.Compiler;
    using QuaneniaSoftware.Text.Languages.Python.Ast;
    using QuaneniaSoftware.Text.Parsing;
    using QuaneniaSoftware.Text.Parsing.Implementation;


    /// <summary>
    /// Represents a subscription expression.
    /// </summary>
    [GeneratedCode("LanguageDesigner", "14.2.610.0")]
    public class SubscriptionExpression : global::QuaneniaSoftware.Text.Languages.Python.Ast.Implementation.Expression {
        
        private global::QuaneniaSoftware.Text.Languages.Python.Ast.Implementation.Expression indexExpression;
        
        private global::QuaneniaSoftware.Text.Languages.Python.Ast.Implementation.Expression targetExpression;
        
        /// <summary>
        /// Gets the AST node ID.
        /// </summary>
        public override int Id {
            get {
                return 14052;
            }
        }
        
        /// <summary>
        /// Gets or sets the index expression.
        /// </summary>
        public global::QuaneniaSoftware.Text.Languages.Python.Ast.Implementation.Expression IndexExpression {
            get {
                return this.indexExpression;
            }
            set {
                this.indexExpression = value;
            }
        }
        
        /// <summary>
        /// Gets or sets the target expression.
        /// </summary>
        public global::QuaneniaSoftware.Text.Languages.Python.Ast.Implementation.Expression TargetExpression {
            get {
                return this.targetExpression;
            }
            set {
                this.targetExpression = value;
            }
        }
        
        /// <summary>
        /// Gets an IEnumerator used to iterate through the child AstNode instances.
        /// </summary>
        /// <returns>An IEnumerator instance.</returns>
        protected override IEnumerator<IAstNode> GetChildrenEnumerator() {
            IEnumerator<IAstNode> ___baseEnumerator = base.GetChildrenEnumerator();
            if ((___baseEnumerator != null)) {
                while (___baseEnumerator.MoveNext()) {
                    yield return ___baseEnumerator.Current;
                }
            }
            if ((this.TargetExpression != null)) {
                yield return this.TargetExpression;
            }
            if ((this.IndexExpression != null)) {
                yield return this.IndexExpression;
            }
        }
    }

    
    /// <summary>
    /// Represents a try statement.
    /// </summary>
    [GeneratedCode("LanguageDesigner", "14.2.610.0")]
    public class TryStatement : global::QuaneniaSoftware.Text.Languages.Python.Ast.Implementation.Statement {
        
        private global::QuaneniaSoftware.Text.Languages.Python.Ast.Implementation.Statement elseStatement;
        
        private System.Collections.Generic.IList<global::QuaneniaSoftware.Text.Languages.Python.Ast.Implementation.TryStatementExceptClause> exceptClauses;
        
        private global::QuaneniaSoftware.Text.Languages.Python.Ast.Implementation.Statement executedStatement;
        
        private global::QuaneniaSoftware.Text.Languages.Python.Ast.Implementation.Statement finallyStatement;
        
        /// <summary>
        /// Gets the AST node ID.
        /// </summary>
        public override int Id {
            get {
                return 14053;
            }
        }
        
        /// <summary>
        /// Gets or sets the else statement.
        /// </summary>
        public global::QuaneniaSoftware.Text.Languages.Python.Ast.Implementation.Statement ElseStatement {
            get {
                return this.elseStatement;
            }
            set {
                this.elseStatement = value;
            }
        }
        
        /// <summary>
        /// Gets the list of exception clauses.
        /// </summary>
        public System.Collections.Generic.IList<global::QuaneniaSoftware.Text.Languages.Python.Ast.Implementation.TryStatementExceptClause> ExceptClauses {
            get {
                if ((exceptClauses == null)) {
                    this.exceptClauses = new List<TryStatementExceptClause>();
                }
                return this.exceptClauses;
            }
        }
        
        /// <summary>
        /// Gets a value indicating whether there are any except clauses.
        /// </summary>
        public bool HasExceptClauses {
            get {
                if ((exceptClauses != null)) {
                    return (exceptClauses.Count > 0);
                }
                else {
                    return false;
                }
            }
        }
        
        /// <summary>
        /// Gets or sets the executed statement.
        /// </summary>
        public global::QuaneniaSoftware.Text.Languages.Python.Ast.Implementation.Statement ExecutedStatement {
            get {
                return this.executedStatement;
            }
            set {
                this.executedStatement = value;
            }
        }
        
        /// <summary>
        /// Gets or sets the finally statement.
        /// </summary>
        public global::QuaneniaSoftware.Text.Languages.Python.Ast.Implementation.Statement FinallyStatement {
            get {
                return this.finallyStatement;
            }
            set {
                this.finallyStatement = value;
            }
        }
        
        /// <summary>
        /// Gets an IEnumerator used to iterate through the child AstNode instances.
        /// </summary>
        /// <returns>An IEnumerator instance.</returns>
        protected override IEnumerator<IAstNode> GetChildrenEnumerator() {
            IEnumerator<IAstNode> ___baseEnumerator = base.GetChildrenEnumerator();
            if ((___baseEnumerator != null)) {
                while (___baseEnumerator.MoveNext()) {
                    yield return ___baseEnumerator.Current;
                }
            }
            if ((this.ExecutedStatement != null)) {
                yield return this.ExecutedStatement;
            }
            if ((exceptClauses!= null)) {
                foreach (global::QuaneniaSoftware.Text.Languages.Python.Ast.Implementation.TryStatementExceptClause ___childNode in exceptClauses) {
                    if ((___childNode != null)) {
                        yield return ___childNode;
                    }
                }
            }
            if ((this.ElseStatement != null)) {
                yield return this.ElseStatement;
            }
            if ((this.FinallyStatement != null)) {
                yield return this.FinallyStatement;
            }
        }
    }

    
    /// <summary>
    /// Represents an exception clause in a try statement.
    /// </summary>
    [GeneratedCode("LanguageDesigner", "14.2.610.0")]
    public class TryStatementExceptClause : global::QuaneniaSoftware.Text.Parsing.Implementation.AstNodeBase {
        
        private global::QuaneniaSoftware.Text.Languages.Python.Ast.Implementation.Expression conditionExpression;
        
        private global::QuaneniaSoftware.Text.Languages.Python.Ast.Implementation.Statement statement;
        
        private global::QuaneniaSoftware.Text.Languages.Python.Ast.Implementation.Expression targetExpression;
        
        /// <summary>
        /// Gets the AST node ID.
        /// </summary>
        public override int Id {
            get {
                return 14054;
            }
        }
        
        /// <summary>
        /// Gets or sets the condition expression.
        /// </summary>
        public global::QuaneniaSoftware.Text.Languages.Python.Ast.Implementation.Expression ConditionExpression {
            get {
                return this.conditionExpression;
            }
            set {
                this.conditionExpression = value;
            }
        }
        
        /// <summary>
        /// Gets or sets the statement.
        /// </summary>
        public global::QuaneniaSoftware.Text.Languages.Python.Ast.Implementation.Statement Statement {
            get {
                return this.statement;
            }
            set {
                this.statement = value;
            }
        }
        
        /// <summary>
        /// Gets or sets the target expression.
        /// </summary>
        public global::QuaneniaSoftware.Text.Languages.Python.Ast.Implementation.Expression TargetExpression {
            get {
                return this.targetExpression;
            }
            set {
                this.targetExpression = value;
            }
        }
        
        /// <summary>
        /// Gets an IEnumerator used to iterate through the child AstNode instances.
        /// </summary>
        /// <returns>An IEnumerator instance.</returns>
        protected override IEnumerator<IAstNode> GetChildrenEnumerator() {
            IEnumerator<IAstNode> ___baseEnumerator = base.GetChildrenEnumerator();
            if ((___baseEnumerator != null)) {
                while (___baseEnumerator.MoveNext()) {
                    yield return ___baseEnumerator.Current;
                }
            }
            if ((this.ConditionExpression != null)) {
                yield return this.ConditionExpression;
            }
            if ((this.TargetExpression != null)) {
                yield return this.TargetExpression;
            }
            if ((this.Statement != null)) {
                yield return this.Statement;
            }
        }
    }

    
    /// <summary>
    /// Represents a tuple expression.
    /// </summary>
    [GeneratedCode("LanguageDesigner", "14.2.610.0")]
    public class TupleExpression : global::QuaneniaSoftware.Text.Languages.Python.Ast.Implementation.Expression {
        
        private System.Collections.Generic.IList<global::QuaneniaSoftware.Text.Languages.Python.Ast.Implementation.Expression> items;
        
        /// <summary>
        /// Gets the AST node ID.
        /// </summary>
        public override int Id {
            get {
                return 14055;
            }
        }
        
        /// <summary>
        /// Gets the list of items.
        /// </summary>
        public System.Collections.Generic.IList<global::QuaneniaSoftware.Text.Languages.Python.Ast.Implementation.Expression> Items {
            get {
                if ((items == null)) {
                    this.items = new List<Expression>();
                }
                return this.items;
            }
        }
        
        /// <summary>
        /// Gets a value indicating whether there are any items.
        /// </summary>
        public bool HasItems {
            get {
                if (((items != null) 
                            && (items.Count > 0))) {
                    return true;
                }
                else {
                    return false;
                }
            }
        }
        
        /// <summary>
        /// Gets an IEnumerator used to iterate through the child AstNode instances.
        /// </summary>
        /// <returns>An IEnumerator instance.</returns>
        protected override IEnumerator<IAstNode> GetChildrenEnumerator() {
            IEnumerator<IAstNode> ___baseEnumerator = base.GetChildrenEnumerator();
            if ((___baseEnumerator != null)) {
                while (___baseEnumerator.MoveNext()) {
                    yield return ___baseEnumerator.Current;
                }
            }
            if ((items!= null)) {
                foreach (global::QuaneniaSoftware.Text.Languages.Python.Ast.Implementation.Expression ___childNode in items) {
                    if ((___childNode != null)) {
                        yield return ___childNode;
                    }
                }
            }
        }
    }

    
    /// <summary>
    /// Represents a type annotation expression.
    /// </summary>
    [GeneratedCode("LanguageDesigner", "23.1.4.0")]
    public class TypeAnnotationExpression : global::QuaneniaSoftware.Text.Languages.Python.Ast.Implementation.Expression {
        
        private global::QuaneniaSoftware.Text.Languages.Python.Ast.Implementation.Expression childExpression;
        
        /// <summary>
        /// Gets the AST node ID.
        /// </summary>
        public override int Id {
            get {
                return 14056;
            }
        }
        
        /// <summary>
        /// Gets or sets the child expression.
        /// </summary>
        public global::QuaneniaSoftware.Text.Languages.Python.Ast.Implementation.Expression ChildExpression {
            get {
                return this.childExpression;
            }
            set {
                this.childExpression = value;
            }
        }
        
        /// <summary>
        /// Gets an IEnumerator used to iterate through the child AstNode instances.
        /// </summary>
        /// <returns>An IEnumerator instance.</returns>
        protected override IEnumerator<IAstNode> GetChildrenEnumerator() {
            IEnumerator<IAstNode> ___baseEnumerator = base.GetChildrenEnumerator();
            if ((___baseEnumerator != null)) {
                while (___baseEnumerator.MoveNext()) {
                    yield return ___baseEnumerator.Current;
                }
            }
            if ((this.ChildExpression != null)) {
                yield return this.ChildExpression;
            }
        }
    }
}
