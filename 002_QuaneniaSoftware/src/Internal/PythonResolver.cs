/*
 * Answers Python name, member and type queries by walking an abstract syntax tree and collecting
 * matching definitions into a ResolverScope. Resolve is the entry point: it sends the request's
 * expression through ResolveExpression, whose per-node handlers either add builtin types for
 * literals or look names up through ResolveName, which searches enclosing statements and
 * declarations and finally the builtins. Member access goes through ResolveMembers, which turns
 * the scope's first result into a type and lists fields, methods and nested types across the
 * base-type hierarchy. Imports are followed by ResolveModuleMembers and ResolveImport up to a
 * recursion cap. Many steps read the scope's FirstResult and then Reset and refill it, so the
 * order of calls matters; LoadAndResolveModule reuses the same machinery to fill in base types and
 * annotated types of a freshly loaded module.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using QuaneniaSoftware.Text;
using QuaneniaSoftware.Text.Languages.Python;
using QuaneniaSoftware.Text.Languages.Python.Ast;
using QuaneniaSoftware.Text.Languages.Python.Ast.Implementation;
using QuaneniaSoftware.Text.Languages.Python.Reflection;
using QuaneniaSoftware.Text.Languages.Python.Reflection.Implementation;
using QuaneniaSoftware.Text.Languages.Python.Resolution;
using QuaneniaSoftware.Text.Languages.Python.Resolution.Implementation;
using QuaneniaSoftware.Text.Parsing;
using QuaneniaSoftware.Text.Utility;

namespace QuaneniaSoftware.Internal;

/// <summary>
/// Represents a resolver that traverses the ast to produce results.
/// </summary>
[SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
internal class PythonResolver: 
  QuaneniaSoftware.Text.Languages.Python.Resolution.IResolver
{
  /// <summary>
  /// Lock taken by Resolve, so only one resolution runs at a time on this instance; it is created
  /// before the constructor checks its argument.
  /// </summary>
  private object syncRoot;
  /// <summary>
  /// Backing value for MaximumImportRecursionLevel; ResolveImport refuses any level above it, which
  /// stops chains or cycles of imports between modules from recursing without end.
  /// </summary>
  private int maximumImportRecursionLevel;
  private IProject project;
  /// <summary>
  /// Backing value for UnknownReturnTypeReferenceCallback; while it is null, GetUnknownReturnType
  /// yields null and ResolveEnumeratedElementType gives up at once.
  /// </summary>
  private Func<IReflectionDefinition, QuaneniaSoftware.Text.Languages.Python.Reflection.ITypeReference> unknownReturnTypeReferenceCallback;

  /// <summary>
  /// Adds a class declaration as a class-level type result when its name is present, non-empty, not
  /// the node the upward walk came from, and equal to name (a null name matches any class). The
  /// definition is taken from the project's loaded module through FindReflectionDefinition when
  /// possible, otherwise the scope's environment loads it from the AST. Returns true only when a
  /// type was added.
  /// </summary>
  private bool TryAddClass(ResolverScope scope, ClassDeclaration classDeclaration, IAstNode excludedNode, string name)
  {
    // excludedNode is the child the walk in ResolveName came up from; when that child is the
    // class's own name node, the class is not offered for itself.
    if (classDeclaration == null || classDeclaration.Name == null || (object) classDeclaration.Name == excludedNode || string.IsNullOrEmpty(classDeclaration.Name.Text))
      return false;
    if (name != null && classDeclaration.Name.Text != name)
      return false;
    // Preferring the already loaded definition keeps results the same objects as the project's
    // module, so later identity checks and member lookups see resolved base types and annotations.
    ITypeDefinition type = (this.FindReflectionDefinition(scope, classDeclaration) as ITypeDefinition) ?? scope.Environment.LoadClass(scope.SourcePath, classDeclaration);
    if (type == null)
      return false;
    // The false flag adds the class itself rather than an instance; ResolveInvocation depends on
    // this to treat a call of the class as construction.
    scope.AddType(type, null, false);
    return true;
  }

  /// <summary>
  /// Walks from the request expression's parent, or from the context's containing node when there
  /// is no expression, up to the root, adding at each ancestor the declarations visible there:
  /// earlier statements of the module or block, the enclosing class or function name, the enclosing
  /// function's parameters, and plain-name targets of for, except and with. With a name the first
  /// match ends the search, so inner definitions shadow outer ones; with a null name everything is
  /// collected. Builtins are added last. Example: a name x inside def f(x) with a module-level x
  /// finds the parameter at the function ancestor and returns before the module statements are
  /// seen.
  /// </summary>
  [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
  private bool ResolveName(ResolverScope scope, string name)
  {
    if (scope == null)
      throw new ArgumentNullException(StringTable.v5O(240));
    bool flag = false;
    IResolverRequest resolverRequest = scope.Request;
    if (resolverRequest != null)
    {
      // Becomes true once the walk passes a class or function declaration; code inside a body runs
      // after the surrounding block finishes, so classes and functions declared later in outer
      // blocks count as visible from there on.
      bool includeFollowing = false;
      IAstNode parent = resolverRequest.Expression != null ? resolverRequest.Expression.Parent : (IAstNode) null;
      IAstNode parentNode;
      if ((parentNode = parent ?? resolverRequest.Context?.ContainingAstNode) != null)
      {
        // The offset decides which statements count as earlier when the walk does not start from a
        // node inside the list; it comes from the expression's start, or from the context's target
        // snapshot offset when there is no expression.
        int? offset = resolverRequest.Expression != null ? resolverRequest.Expression.StartOffset : null;
        if (!offset.HasValue && resolverRequest.Context != null && resolverRequest.Context.TargetSnapshotOffset.HasValue)
          offset = resolverRequest.Context.TargetSnapshotOffset.Value.Offset;
        // Holds the child of parentNode on the current step; ResolveStatements uses it to find the
        // current statement's position, and the declaration branches use it to skip the node the
        // walk came from.
        IAstNode astNode = null;
        while (parentNode != null)
        {
          switch (parentNode.Id)
          {
            case 14000:
              // Module level: statements before the current one are searched, plus later classes
              // and functions once includeFollowing is set.
              CompilationUnit compilationUnit = parentNode as CompilationUnit;
              if (compilationUnit != null && compilationUnit.HasStatements)
              {
                flag |= this.ResolveStatements(scope, compilationUnit.Statements, astNode, offset, name, includeFollowing);
                if (flag && name != null)
                  return flag;
              }
              break;

            case 14007:
              // A nested block is searched the same way as the module, using the walk's child to
              // find the current position inside it.
              BlockStatement blockStatement = parentNode as BlockStatement;
              if (blockStatement != null && blockStatement.HasChildStatements)
              {
                flag |= this.ResolveStatements(scope, blockStatement.ChildStatements, astNode, offset, name, includeFollowing);
                if (flag && name != null)
                  return flag;
              }
              break;

            case 14010:
              // The enclosing class offers its own name, then later siblings in outer blocks
              // become visible.
              flag |= this.TryAddClass(scope, parentNode as ClassDeclaration, astNode, name);
              if (flag && name != null)
                return flag;
              includeFollowing = true;
              break;

            case 14025:
              ForStatement forStatement = parentNode as ForStatement;
              // Only a loop target that is a single simple name is bound; tuple targets bind
              // nothing here. The target is skipped when the walk came up from it, and the element
              // type is derived from the iterated expression.
              if (forStatement != null && forStatement.ElementExpression != null && (object) forStatement.ElementExpression != astNode && forStatement.ElementExpression.Id == 14046)
              {
                flag |= this.TryAddVariable(scope, forStatement.ElementExpression as SimpleName, name, null, forStatement.EnumerableExpression);
                if (flag && name != null)
                  return flag;
              }
              break;

            case 14027:
              // includeParameters is true here, so the enclosing function's parameters are offered
              // as well as its own name; methods are not offered by name.
              flag |= this.TryAddFunction(scope, parentNode as FunctionDeclaration, astNode, name, true);
              if (flag && name != null)
                return flag;
              includeFollowing = true;
              break;

            case 14054:
              TryStatementExceptClause statementExceptClause = parentNode as TryStatementExceptClause;
              if (statementExceptClause != null && statementExceptClause.TargetExpression != null && statementExceptClause.TargetExpression.Id == 14046)
              {
                // The except expression is resolved with typeIsInstance false, so it only counts
                // when it names a class; the bound variable then gets that class as its type.
                ITypeDefinition exceptionType = statementExceptClause.ConditionExpression != null ? this.GetExpressionType(scope, statementExceptClause.ConditionExpression, false) : null;
                flag |= this.TryAddVariable(scope, statementExceptClause.TargetExpression as SimpleName, name, exceptionType, null);
                if (flag && name != null)
                  return flag;
              }
              break;

            case 14059:
              WithStatement withStatement = parentNode as WithStatement;
              if (withStatement != null && withStatement.TargetExpression != null && (object) withStatement.TargetExpression != astNode && withStatement.TargetExpression.Id == 14046)
              {
                // A with target is bound without any type.
                flag |= this.TryAddVariable(scope, withStatement.TargetExpression as SimpleName, name, null, null);
                if (flag && name != null)
                  return flag;
              }
              break;
          }
          // Steps one level up; the node just left becomes the child for the next iteration.
          astNode = parentNode;
          parentNode = astNode.Parent;
        }
      }
      // Builtins are reached only when a request exists and no earlier step returned, so local and
      // enclosing definitions come before builtins in the result order.
      flag |= AddBuiltins(scope, name);
    }
    return flag;
  }

  /// <summary>
  /// Offers a function's parameters, its own name, or both. Methods never match by name, because a
  /// method is reached through its class rather than as a bare name. Parameters are offered only
  /// when includeParameters is set, which ResolveName does for the function enclosing the lookup.
  /// The first parameter of a non-static method is typed as the declaring type: an instance for
  /// ordinary methods and the class for class methods. Example: for def m(self, a) in class C, a
  /// lookup of self adds a parameter of type C with typeIsInstance true.
  /// </summary>
  private bool TryAddFunction(ResolverScope scope, FunctionDeclaration functionDeclaration, IAstNode excludedNode, string name, bool includeParameters)
  {
    bool result = false;
    if (functionDeclaration == null || functionDeclaration.Name == null || (object) functionDeclaration.Name == excludedNode || string.IsNullOrEmpty(functionDeclaration.Name.Text))
      return result;
    bool matchesName = false;
    if (!functionDeclaration.IsMethod)
      matchesName = name == null || functionDeclaration.Name.Text == name;
    // When neither parameters are wanted nor the name matches, the method stops before any
    // definition is looked up or loaded.
    if (!(includeParameters | matchesName))
      return result;
    // Same lookup order as TryAddClass: the project's loaded definition first, then a definition
    // loaded from the AST.
    IFunctionDefinition function = (this.FindReflectionDefinition(scope, functionDeclaration) as IFunctionDefinition) ?? scope.Environment.LoadFunction(scope.SourcePath, functionDeclaration);
    if (function == null)
      return result;
    if (includeParameters)
    {
      IParameterDefinitionCollection parameters = function.Parameters;
      if (parameters != null)
      {
        // The collection is read through the ICollection and IList views for count and index,
        // because the index decides whether a parameter is the implicit first one.
        for (int index = 0; index < ((ICollection<IParameterDefinition>) parameters).Count; ++index)
        {
          IParameterDefinition parameter = ((IList<IParameterDefinition>) parameters)[index];
          if (parameter != null && (name == null || parameter.Name == name))
          {
            result = true;
            ITypeDefinition parameterType = null;
            bool typeIsInstance = true;
            if (index == 0 && !function.IsStaticMethod)
            {
              parameterType = function.DeclaringType;
              typeIsInstance = !function.IsClassMethod;
            }
            scope.AddParameter(parameter, null, parameterType, typeIsInstance);
            // For a named lookup the first matching parameter ends the method, so a parameter
            // takes precedence over a function of the same name.
            if (name != null)
              return result;
          }
        }
      }
    }
    // Only non-method functions whose name matched get here with matchesName set, and they are
    // added as plain function references.
    if (matchesName)
    {
      result = true;
      scope.AddFunction(function, null, FunctionReferenceKind.FunctionReference, null, null);
    }
    return result;
  }

  /// <summary>
  /// Binds a simple name as a variable when its trimmed text is non-empty and matches name (null
  /// matches any). When an iterated expression is given, as for a for-loop target, the element type
  /// derived from it replaces the passed type, which may be null.
  /// </summary>
  private bool TryAddVariable(ResolverScope scope, SimpleName simpleName, string name, ITypeDefinition type, Expression enumerableExpression)
  {
    if (simpleName == null)
      return false;
    string text = simpleName.Text?.Trim();
    if (string.IsNullOrEmpty(text))
      return false;
    if (name != null && text != name)
      return false;
    // The environment creates the definition from the name node; a null result means nothing is
    // bound.
    IVariableDefinition variable = scope.Environment.CreateVariable(scope.SourcePath, simpleName);
    if (variable == null)
      return false;
    if (enumerableExpression != null)
      type = this.ResolveEnumeratedElementType(scope, enumerableExpression);
    scope.AddVariable(variable, null, type);
    return true;
  }

  /// <summary>
  /// Searches a statement list backwards from the current statement, nearest first, so for a named
  /// lookup the closest earlier definition wins. The current position is the index of currentNode
  /// in the list; when currentNode is not in the list it is the first statement whose end offset
  /// lies past the offset. Example: statements ending at 10, 20 and 30 with offset 25 give position
  /// 2, so statements 1 and then 0 are searched. With no offset the scan runs to the end and every
  /// statement is searched backwards.
  /// </summary>
  private bool ResolveStatements(ResolverScope scope, IList<Statement> statements, IAstNode currentNode, int? offset, string name, bool includeFollowing)
  {
    bool flag = false;
    if (statements != null)
    {
      int num = currentNode != null ? statements.IndexOf(currentNode as Statement) : -1;
      if (num == -1)
      {
        // Clearing currentNode makes the forward pass start at the position found by offset rather
        // than one past it, since that statement contains or follows the offset.
        currentNode = null;
        for (num = 0; num < statements.Count; ++num)
        {
          Statement statement = statements[num];
          if (statement != null && statement.EndOffset.HasValue && offset.HasValue && statement.EndOffset.Value > offset.Value)
            break;
        }
      }
      for (int index = num - 1; index >= 0; --index)
      {
        Statement statement = statements[index];
        if (statement != null)
        {
          flag |= this.ResolveStatement(scope, statement, name);
          if (flag && name != null)
            return flag;
        }
      }
      // The forward pass adds only class and function declarations after the current statement;
      // assignments and imports that come later are never visible.
      if (includeFollowing)
      {
        for (int number = num + (currentNode != null ? 1 : 0); number < statements.Count; ++number)
        {
          Statement statement = statements[number];
          if (statement != null)
          {
            switch (statement.Id)
            {
              case 14010:
                flag |= this.TryAddClass(scope, statement as ClassDeclaration, null, name);
                if (flag && name != null)
                  return flag;
                break;
              case 14027:
                flag |= this.TryAddFunction(scope, statement as FunctionDeclaration, null, name, false);
                if (flag && name != null)
                  return flag;
                break;
            }
          }
        }
      }
    }
    return flag;
  }

  /// <summary>
  /// Adds the names a single statement defines. Compound statements such as if, for, while, try and
  /// with are searched through their bodies, because those bodies share the enclosing namespace.
  /// Assignments bind plain names and names in tuple targets, imports bind modules, packages and
  /// imported members, and assert conditions can supply a narrowed type. Returns true when
  /// something was added; a named lookup returns at the first hit.
  /// </summary>
  [SuppressMessage("Microsoft.Maintainability", "CA1505:AvoidUnmaintainableCode")]
  [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
  [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
  private bool ResolveStatement(ResolverScope scope, Statement statement, string name)
  {
    bool flag = false;
    if (statement != null)
    {
      switch (statement.Id)
      {
        case 14002:
          AssertStatement assertStatement = statement as AssertStatement;
          if (assertStatement != null && assertStatement.ConditionExpression != null)
          {
            // Only named lookups can succeed here, because ResolveAssertCondition rejects an empty
            // or null name.
            flag |= this.ResolveAssertCondition(scope, assertStatement.ConditionExpression, name);
            if (flag)
              return flag;
          }
          break;

        case 14003:
          AssignmentStatement assignmentStatement = statement as AssignmentStatement;
          if (assignmentStatement != null && assignmentStatement.LeftExpression != null && assignmentStatement.RightExpression != null)
          {
            // On a named hit the matched result is still untyped; NarrowAssignedType then gives it
            // the type of the right-hand side before returning.
            flag |= this.ResolveAssignmentTarget(scope, assignmentStatement.LeftExpression, name);
            if (flag && name != null)
            {
              this.NarrowAssignedType(scope, assignmentStatement.LeftExpression, assignmentStatement.RightExpression);
              return flag;
            }
          }
          break;

        case 14007:
          BlockStatement blockStatement = statement as BlockStatement;
          if (blockStatement != null && blockStatement.HasChildStatements)
          {
            foreach (Statement childStatement in (IEnumerable<Statement>) blockStatement.ChildStatements)
            {
              flag |= this.ResolveStatement(scope, childStatement, name);
              if (flag && name != null)
                return flag;
            }
          }
          break;

        case 14010:
          flag |= this.TryAddClass(scope, statement as ClassDeclaration, null, name);
          if (flag)
            return flag;
          break;

        case 14025:
          ForStatement forStatement = statement as ForStatement;
          if (forStatement != null)
          {
            if (forStatement.ElementExpression != null && forStatement.ElementExpression.Id == 14046)
            {
              // The loop target is considered before the loop body and else clause, so it wins
              // over a later rebinding inside the body.
              flag |= this.TryAddVariable(scope, forStatement.ElementExpression as SimpleName, name, null, forStatement.EnumerableExpression);
              if (flag && name != null)
                return flag;
            }
            flag |= this.ResolveStatement(scope, forStatement.LoopStatement, name);
            if (flag && name != null)
              return flag;
            flag |= this.ResolveStatement(scope, forStatement.ElseStatement, name);
            if (flag)
              return flag;
          }
          break;

        case 14026:
        {
          // Imports are skipped entirely when the scope is disabled, so no other module is loaded.
          if (!scope.IsEnabled)
            return false;
          FromImportStatement fromImportStatement = statement as FromImportStatement;
          if (fromImportStatement != null && fromImportStatement.ModuleName != null)
          {
            // The module is resolved into a child scope, so its result only serves as a lookup and
            // does not appear in this scope's results.
            ResolverScope childScope = scope.CreateChildScope();
            // The last argument is true for an import without identifiers, which is how the
            // whole-module form is requested.
            if (ImportPathSearcher.ResolveDottedImport(childScope, this.Project, fromImportStatement.ModuleName.Original, fromImportStatement.ModuleName.Binding, false, !fromImportStatement.HasIdentifiers))
            {
              IResolverResult result = childScope.FirstResult;
              if (result != null)
              {
                IPackageResolverResult packageResult = result.Kind == ResolverResultKind.Package ? result as IPackageResolverResult : null;
                IModuleResolverResult moduleResult = result.Kind == ResolverResultKind.Module ? result as IModuleResolverResult : null;
                if (fromImportStatement.HasIdentifiers)
                {
                  foreach (BoundName identifier in (IEnumerable<BoundName>) fromImportStatement.Identifiers)
                  {
                    // Identifiers are compared by ResolvedBinding, the name the statement actually
                    // binds, so an aliased import matches by its alias.
                    if (identifier != null && (name == null || identifier.ResolvedBinding == name))
                    {
                      if (packageResult != null)
                      {
                        IPackageDefinition package = this.GetPackageDefinition(scope, packageResult.Package);
                        // A package identifier is first searched among the package's own members,
                        // and then offered as a submodule through ImportPackage when the package
                        // definition could be loaded.
                        flag |= this.ResolvePackageMembers(scope, package, identifier.Original, identifier.Binding, false, 0);
                        if (flag && name != null)
                          return flag;
                        if (package == null)
                          continue;
                        flag |= ImportPathSearcher.ImportPackage(scope, package, identifier.Original, identifier.Binding, null, false, false);
                        if (flag && name != null)
                          return flag;
                      }
                      else if (moduleResult != null && moduleResult.Module != null)
                      {
                        IModuleDefinition module = this.GetModuleDefinition(scope, moduleResult.Module);
                        if (module != null)
                        {
                          // For a module, the identifier's original name selects the member and
                          // its binding is used as the alias under which it is added.
                          flag |= this.ResolveModuleMembers(scope, null, module, identifier.Original, identifier.Binding, false, 0);
                          if (flag && name != null)
                            return flag;
                        }
                      }
                    }
                  }
                }
                else if (packageResult != null)
                {
                  IPackageDefinition package = this.GetPackageDefinition(scope, packageResult.Package);
                  // Without identifiers, every member passing the public-name filter is brought
                  // in; name still narrows the result when given.
                  flag |= this.ResolvePackageMembers(scope, package, name, null, true, 0);
                  if (flag)
                    return flag;
                }
                else if (moduleResult != null && moduleResult.Module != null)
                {
                  IModuleDefinition module = this.GetModuleDefinition(scope, moduleResult.Module);
                  if (module != null)
                  {
                    flag |= this.ResolveModuleMembers(scope, null, module, name, null, true, 0);
                    if (flag)
                      return flag;
                  }
                }
              }
            }
          }
          break;
        }

        case 14027:
          flag |= this.TryAddFunction(scope, statement as FunctionDeclaration, null, name, false);
          if (flag)
            return flag;
          break;

        case 14030:
          IfStatement ifStatement = statement as IfStatement;
          if (ifStatement != null && ifStatement.HasConditions)
          {
            foreach (IfStatementCondition condition in (IEnumerable<IfStatementCondition>) ifStatement.Conditions)
            {
              if (condition != null)
              {
                flag |= this.ResolveStatement(scope, condition.Statement, name);
                if (flag && name != null)
                  return flag;
              }
            }
            flag |= this.ResolveStatement(scope, ifStatement.ElseStatement, name);
            if (flag)
              return flag;
          }
          break;

        case 14032:
          ImportStatement importStatement = statement as ImportStatement;
          if (importStatement != null && importStatement.HasModuleNames)
          {
            foreach (BoundName moduleName in (IEnumerable<BoundName>) importStatement.ModuleNames)
            {
              if (moduleName != null)
              {
                // When enumerating, each module name is resolved by its first dotted component,
                // which is what a plain import binds.
                if (name == null)
                {
                  if (ImportPathSearcher.ResolveDottedImport(scope, this.Project, moduleName.ResolvedFirstName, moduleName.Binding, false, false))
                    flag = true;
                }
                else if (moduleName.ResolvedBinding == name)
                {
                  // With an alias the whole dotted text is resolved, so in import a.b as c the
                  // name c stands for a.b; without one only the first component is used, so import
                  // a.b binds a.
                  string url = moduleName.Binding != null ? moduleName.Original : moduleName.ResolvedFirstName;
                  if (ImportPathSearcher.ResolveDottedImport(scope, this.Project, url, moduleName.Binding, false, false))
                  {
                    flag = true;
                    return flag;
                  }
                }
              }
            }
          }
          break;

        case 14053:
          TryStatement tryStatement = statement as TryStatement;
          if (tryStatement != null)
          {
            // Try statements are searched in the order body, except clauses, else, finally.
            flag |= this.ResolveStatement(scope, tryStatement.ExecutedStatement, name);
            if (tryStatement.HasExceptClauses)
            {
              foreach (TryStatementExceptClause statementExceptClause in (IEnumerable<TryStatementExceptClause>) tryStatement.ExceptClauses)
              {
                if (statementExceptClause != null)
                {
                  flag |= this.ResolveStatement(scope, statementExceptClause.Statement, name);
                  if (flag && name != null)
                    return flag;
                }
              }
            }
            flag |= this.ResolveStatement(scope, tryStatement.ElseStatement, name);
            if (flag && name != null)
              return flag;
            flag |= this.ResolveStatement(scope, tryStatement.FinallyStatement, name);
            if (flag)
              return flag;
          }
          break;

        case 14058:
          WhileStatement whileStatement = statement as WhileStatement;
          if (whileStatement != null)
          {
            flag |= this.ResolveStatement(scope, whileStatement.LoopStatement, name);
            if (flag && name != null)
              return flag;
            flag |= this.ResolveStatement(scope, whileStatement.ElseStatement, name);
            if (flag)
              return flag;
          }
          break;

        case 14059:
          if (statement is WithStatement withStatement)
          {
            // Only the body is searched here; the with target is bound by ResolveName when the
            // walk passes through the statement.
            flag |= this.ResolveStatement(scope, withStatement.ChildStatement, name);
            if (flag)
              return flag;
          }
          break;
      }
    }
    return flag;
  }

  /// <summary>
  /// Binds the names an assignment target introduces: a plain name, or plain names that are direct
  /// items of a tuple. Attribute, subscript and nested tuple targets bind nothing. A named lookup
  /// stops at the first matching item.
  /// </summary>
  private bool ResolveAssignmentTarget(ResolverScope scope, Expression target, string name)
  {
    bool flag = false;
    if (target == null)
      return flag;
    switch (target.Id)
    {
      case 14046:
        flag |= this.TryAddVariable(scope, target as SimpleName, name, null, null);
        return flag;
      case 14055:
        TupleExpression tupleExpression = target as TupleExpression;
        if (tupleExpression != null && tupleExpression.HasItems)
        {
          foreach (Expression item in (IEnumerable<Expression>) tupleExpression.Items)
          {
            if (item != null && item.Id == 14046)
            {
              flag |= this.TryAddVariable(scope, item as SimpleName, name, null, null);
              if (flag && name != null)
                return flag;
            }
          }
        }
        return flag;
      default:
        return flag;
    }
  }

  /// <summary>
  /// Adds builtin variables from the module registry, each with its declared type. The foreach
  /// casts every element to ConstantVariableDefinition, so any other element type makes it throw.
  /// </summary>
  private static bool AddBuiltinVariables(ResolverScope scope, string name)
  {
    bool flag = false;
    foreach (ConstantVariableDefinition variable in (IEnumerable<IVariableDefinition>) ModuleLoader.GetRegistry().GetVariables())
    {
      if (name == null || variable.Name == name)
      {
        flag = true;
        scope.AddVariable(variable, null, variable.Type);
        if (name != null)
          return flag;
      }
    }
    return flag;
  }

  /// <summary>
  /// Adds builtin functions as plain function references; as above, the foreach cast requires every
  /// entry to be a ReflectionFunctionDefinition.
  /// </summary>
  private static bool AddBuiltinFunctions(ResolverScope scope, string name)
  {
    bool flag = false;
    foreach (ReflectionFunctionDefinition function in (IEnumerable<IFunctionDefinition>) ModuleLoader.GetBuiltinFunctionTable().GetFunctionDefinitions())
    {
      if (name == null || function.Name == name)
      {
        flag = true;
        scope.AddFunction(function, null, FunctionReferenceKind.FunctionReference, null, null);
        if (name != null)
          return flag;
      }
    }
    return flag;
  }

  /// <summary>
  /// Builtins are tried as types, then variables, then functions; a named lookup stops at the first
  /// category that matches, so a type shadows a function of the same name.
  /// </summary>
  private static bool AddBuiltins(ResolverScope scope, string name)
  {
    bool flag = false;
    flag |= AddBuiltinTypes(scope, name);
    if (flag && name != null)
      return flag;
    flag |= AddBuiltinVariables(scope, name);
    if (flag && name != null)
      return flag;
    flag |= AddBuiltinFunctions(scope, name);
    return flag;
  }

  /// <summary>
  /// Builtin types are added as classes, not instances, so calling one resolves to construction in
  /// ResolveInvocation.
  /// </summary>
  private static bool AddBuiltinTypes(ResolverScope scope, string name)
  {
    bool flag = false;
    foreach (ClassDefinition type in (IEnumerable<ITypeDefinition>) ModuleLoader.GetBuiltinTypes().GetAllTypes())
    {
      if (name == null || type.Name == name)
      {
        flag = true;
        scope.AddType(type, null, false);
        if (name != null)
          return flag;
      }
    }
    return flag;
  }

  /// <summary>
  /// Serves completion of identifiers in a from-import statement. Starting at the context's
  /// initialization range, the reader searches backwards for the listed token ids twice; the module
  /// name is the trimmed text between the end of the token found second and the offset found first.
  /// That module is resolved in a child scope: for a package, every submodule and every member of
  /// the package's own module is added; for a module, all its types, functions and variables are
  /// added without any public-name filter. The collected scope is returned as the result set, empty
  /// when any step fails.
  /// </summary>
  [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
  private IResolverResultSet ResolveFromImportIdentifiers(ResolverScope scope)
  {
    if (scope.Request != null && scope.Request.Context != null && scope.Request.Context.InitializationSnapshotRange.HasValue)
    {
      ITextSnapshotReader reader = scope.Request.Context.InitializationSnapshotRange.Value.Snapshot.GetReader(scope.Request.Context.InitializationSnapshotRange.Value.StartOffset);
      if (reader.GoToPreviousTokenWithId(new int[] { 14083, 14001 }))
      {
        int endOffset = reader.Offset;
        if (reader.GoToPreviousTokenWithId(new int[] { 14080, 14001 }))
        {
          int startOffset = reader.Token.EndOffset;
          // The text is read only when the second token ends before the first, which rules out an
          // empty or reversed range.
          if (startOffset < endOffset)
          {
            string moduleName = reader.BufferReader.GetSubstring(startOffset, endOffset - startOffset).Trim();
            if (!string.IsNullOrEmpty(moduleName))
            {
              ResolverScope childScope = scope.CreateChildScope();
              if (ImportPathSearcher.ResolveDottedImport(childScope, this.Project, moduleName, null, false, false))
              {
                IResolverResult result = childScope.FirstResult;
                if (result != null)
                {
                  switch (result.Kind)
                  {
                    case ResolverResultKind.Package:
                      IPackageResolverResult packageResult = result as IPackageResolverResult;
                      if (packageResult != null && packageResult.Package != null)
                      {
                        ImportPathSearcher.ImportPackage(scope, packageResult.Package, null, null, null, false, false);
                        IPackageDefinition package = this.GetPackageDefinition(scope, packageResult.Package);
                        this.ResolvePackageMembers(scope, package, null, null, false, 0);
                      }
                      break;

                    case ResolverResultKind.Module:
                      IModuleResolverResult moduleResult = result as IModuleResolverResult;
                      if (moduleResult != null && moduleResult.Module != null)
                      {
                        IModuleDefinition module = this.GetModuleDefinition(scope, moduleResult.Module);
                        if (module != null)
                        {
                          if (module.Types != null)
                          {
                            foreach (ITypeDefinition type in (IEnumerable<ITypeDefinition>) module.Types)
                            {
                              if (type != null)
                                scope.AddType(type, null, false);
                            }
                          }
                          if (module.Functions != null)
                          {
                            foreach (IFunctionDefinition function in (IEnumerable<IFunctionDefinition>) module.Functions)
                            {
                              if (function != null)
                                scope.AddFunction(function, null, FunctionReferenceKind.FunctionReference, null, null);
                            }
                          }
                          if (module.Variables != null)
                          {
                            foreach (IVariableDefinition variable in (IEnumerable<IVariableDefinition>) module.Variables)
                            {
                              if (variable != null)
                                scope.AddVariable(variable, null, null);
                            }
                          }
                        }
                      }
                      break;
                  }
                }
              }
            }
          }
        }
      }
    }
    return scope.ToResultSet();
  }

  /// <summary>
  /// Serves completion of the module name in an import statement by adding everything reachable
  /// from the project's search paths.
  /// </summary>
  private IResolverResultSet ResolveImportNames(ResolverScope scope)
  {
    ImportPathSearcher.ImportProjectSearchPaths(scope, this.Project);
    return scope.ToResultSet();
  }

  /// <summary>
  /// Enumerates every name visible at the request by calling ResolveName with a null name, then
  /// removes the results the context location does not allow. The removal runs from the last index
  /// down so RemoveAt does not shift items that have not been checked yet.
  /// </summary>
  private IResolverResultSet ResolveAllowedNames(ResolverScope scope)
  {
    this.ResolveName(scope, null);
    IResolverResultSet resultSet = scope.ToResultSet();
    IPythonContextLocation location = scope.Request != null && scope.Request.Context != null ? scope.Request.Context.Location : null;
    if (location != null)
    {
      for (int index = resultSet.Results.Count - 1; index >= 0; --index)
      {
        if (!location.IsAllowed(resultSet.Results[index]))
          resultSet.Results.RemoveAt(index);
      }
    }
    return resultSet;
  }

  /// <summary>
  /// Chooses the completion source from the context location: module names for import positions,
  /// module members for from-import identifiers, and otherwise every name visible at the position.
  /// </summary>
  private IResolverResultSet ResolveContext(ResolverScope scope)
  {
    if (scope.Request == null || scope.Request.Context == null || scope.Request.Context.Location == null)
      return this.ResolveAllowedNames(scope);
    IPythonContextLocation location = scope.Request.Context.Location;
    if (location == PythonContextLocations.ImportName || location == PythonContextLocations.FromImportName)
      return this.ResolveImportNames(scope);
    if (location == PythonContextLocations.FromImportIdentifier)
      return this.ResolveFromImportIdentifiers(scope);
    return this.ResolveAllowedNames(scope);
  }

  /// <summary>
  /// Maps a class or function declaration in the AST to its definition in the project's loaded
  /// module. It climbs from the node to the root collecting declaration names, innermost first, and
  /// gives up on any ancestor other than the compilation unit, a class, a function, or a block
  /// whose parent is a class or function. Definitions nested in other statements such as if or for
  /// therefore return null and get loaded from the AST by the caller. Example: method m of class C
  /// gives names [m, C]; C is found among the module's types and m among C's methods.
  /// </summary>
  [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
  private IReflectionDefinition FindReflectionDefinition(ResolverScope scope, IAstNode node)
  {
    if (!string.IsNullOrEmpty(scope.SourcePath) && this.Project.ActiveModules != null)
    {
      // The scope's own module wins; otherwise the module is looked up in the project's active
      // modules by the scope's source path.
      IModuleDefinition module = scope.ModuleDefinition ?? ((IKeyedObservableCollection<IModuleDefinition>) this.Project.ActiveModules)[scope.SourcePath];
      if (module != null)
      {
        List<string> names = new List<string>();
        while (node != null)
        {
          switch (node.Id)
          {
            case 14000:
              break;
            case 14007:
              IAstNode parent = node.Parent;
              if (parent == null || (parent.Id != 14010 && parent.Id != 14027))
                return null;
              break;
            case 14010:
              ClassDeclaration classDeclaration = node as ClassDeclaration;
              if (classDeclaration == null || classDeclaration.Name == null || string.IsNullOrEmpty(classDeclaration.Name.Text))
                return null;
              names.Add(classDeclaration.Name.Text);
              break;
            case 14027:
              FunctionDeclaration functionDeclaration = node as FunctionDeclaration;
              if (functionDeclaration == null || functionDeclaration.Name == null || string.IsNullOrEmpty(functionDeclaration.Name.Text))
                return null;
              names.Add(functionDeclaration.Name.Text);
              break;
            default:
              return null;
          }
          node = node.Parent;
        }
        if (names.Count > 0)
        {
          // The outermost name is tried as a function first, then as a type; each inner name is
          // tried as a method of the current type, then as a nested type.
          IFunctionDefinition function = module.Functions[names[names.Count - 1]];
          ITypeDefinition type = function == null ? module.Types[names[names.Count - 1]] : null;
          for (int index = names.Count - 2; index >= 0; --index)
          {
            // A function found anywhere but the innermost position leaves type null, so names
            // declared inside functions never map to a loaded definition.
            if (type == null)
              return null;
            function = type.Methods[names[index]];
            type = function == null ? type.NestedTypes[names[index]] : null;
          }
          if (function != null)
            return function;
          return type;
        }
      }
    }
    return null;
  }

  /// <summary>
  /// Supplies the type an assert condition gives to a name, used when a named lookup meets an
  /// assert statement. The narrowed result is computed once per name with TypeNarrowingResolver and
  /// stored in scope.TypeResults, so later asserts seen for the same name reuse the first result.
  /// The type is added as an instance.
  /// </summary>
  private bool ResolveAssertCondition(ResolverScope scope, Expression condition, string name)
  {
    if (condition == null || string.IsNullOrEmpty(name))
      return false;
    ITypeResolverResult result;
    if (scope.TypeResults.ContainsKey(name))
    {
      if (!scope.TypeResults.TryGetValue(name, out result))
        return false;
    }
    else
    {
      result = new TypeNarrowingResolver(this, condition, name).Resolve(scope);
      if (result == null)
        return false;
      scope.TypeResults[name] = result;
    }
    scope.AddType(result.Type, null, true);
    return true;
  }

  /// <summary>
  /// Tells whether a simple name is a parameter of the nearest enclosing function. The climb stops
  /// with false at a class or the module before any function is met, and otherwise compares the
  /// name's text with the nearest function's parameter names.
  /// </summary>
  internal static bool IsFunctionParameterName(SimpleName simpleName)
  {
    if (simpleName == null || string.IsNullOrEmpty(simpleName.Text))
      return false;
    for (IAstNode node = simpleName.Parent; node != null; node = node.Parent)
    {
      switch (node.Id)
      {
        case 14000:
        case 14010:
          return false;
        case 14027:
          FunctionDeclaration functionDeclaration = node as FunctionDeclaration;
          if (functionDeclaration == null || !functionDeclaration.HasParameters)
            return false;
          return ((IEnumerable<Parameter>) functionDeclaration.Parameters).Any<Parameter>(parameter => parameter != null && parameter.Name != null && parameter.Name.Text == simpleName.Text);
      }
    }
    return false;
  }

  /// <summary>
  /// Resolves the target of a.b into the scope first, then lets ResolveMembers replace that result
  /// with the members of the target's type that carry the attribute name.
  /// </summary>
  private bool ResolveAttributeReference(ResolverScope scope, AttributeReferenceExpression attributeReference)
  {
    if (attributeReference.TargetExpression == null || !this.ResolveExpression(scope, attributeReference.TargetExpression))
      return false;
    if (attributeReference.Name == null || string.IsNullOrEmpty(attributeReference.Name.Text))
      return false;
    return this.ResolveMembers(scope, attributeReference.Name.Text, 0);
  }

  /// <summary>
  /// Gives arithmetic and comparison expressions a builtin type. For arithmetic both operands must
  /// resolve to instance types: str plus str gives str, bytes plus bytes gives bytes, and mixed
  /// int, float and complex operands give the wider of the two. Example: int times float takes the
  /// second branch and yields float, while str times int matches no branch and yields nothing.
  /// Comparisons, membership tests and the conditional and/or operators always yield bool without
  /// looking at the operands.
  /// </summary>
  [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
  private bool ResolveBinaryOperator(ResolverScope scope, BinaryOperatorExpression binaryExpression)
  {
    if (binaryExpression != null)
    {
      switch (binaryExpression.Operator)
      {
        case OperatorKind.Addition:
        case OperatorKind.Subtraction:
        case OperatorKind.Multiplication:
        case OperatorKind.Power:
        case OperatorKind.Division:
        case OperatorKind.FloorDivision:
        case OperatorKind.Modulus:
        case OperatorKind.BitwiseAnd:
        case OperatorKind.BitwiseOr:
        case OperatorKind.ExclusiveOr:
        case OperatorKind.LeftShift:
        case OperatorKind.RightShift:
        case OperatorKind.MatrixMultiplication:
          if (binaryExpression.LeftExpression != null)
          {
            ITypeDefinition leftType = this.GetExpressionType(scope, binaryExpression.LeftExpression, true);
            if (leftType != null && binaryExpression.RightExpression != null)
            {
              ITypeDefinition rightType = this.GetExpressionType(scope, binaryExpression.RightExpression, true);
              if (rightType != null)
              {
                // Types are compared by reference against the instances ModuleLoader returns, so a
                // type that is equal but a different object does not match.
                if (leftType == ModuleLoader.GetBuiltinTypes().GetStringType() && rightType == ModuleLoader.GetBuiltinTypes().GetStringType())
                {
                  if (binaryExpression.Operator == OperatorKind.Addition)
                  {
                    scope.AddType(ModuleLoader.GetBuiltinTypes().GetStringType(), null, true);
                    return true;
                  }
                }
                else if (leftType == ModuleLoader.GetBuiltinTypes().GetBytesType() && rightType == ModuleLoader.GetBuiltinTypes().GetBytesType())
                {
                  if (binaryExpression.Operator == OperatorKind.Addition)
                  {
                    scope.AddType(ModuleLoader.GetBuiltinTypes().GetBytesType(), null, true);
                    return true;
                  }
                }
                else if (leftType == ModuleLoader.GetBuiltinTypes().GetIntegerType())
                {
                  // When the left side is int, the right type is the result whenever it is int,
                  // float or complex, which is the wider or equal type.
                  if (rightType == ModuleLoader.GetBuiltinTypes().GetIntegerType() || rightType == ModuleLoader.GetBuiltinTypes().GetFloatType() || rightType == ModuleLoader.GetBuiltinTypes().GetComplexType())
                  {
                    scope.AddType(rightType, null, true);
                    return true;
                  }
                }
                else if (rightType == ModuleLoader.GetBuiltinTypes().GetIntegerType())
                {
                  if (leftType == ModuleLoader.GetBuiltinTypes().GetIntegerType() || leftType == ModuleLoader.GetBuiltinTypes().GetFloatType() || leftType == ModuleLoader.GetBuiltinTypes().GetComplexType())
                  {
                    scope.AddType(leftType, null, true);
                    return true;
                  }
                }
                else if (leftType == ModuleLoader.GetBuiltinTypes().GetFloatType())
                {
                  if (rightType == ModuleLoader.GetBuiltinTypes().GetFloatType() || rightType == ModuleLoader.GetBuiltinTypes().GetComplexType())
                  {
                    scope.AddType(rightType, null, true);
                    return true;
                  }
                }
                else if (rightType == ModuleLoader.GetBuiltinTypes().GetFloatType())
                {
                  if (leftType == ModuleLoader.GetBuiltinTypes().GetFloatType() || leftType == ModuleLoader.GetBuiltinTypes().GetComplexType())
                  {
                    scope.AddType(leftType, null, true);
                    return true;
                  }
                }
                else if (leftType == ModuleLoader.GetBuiltinTypes().GetComplexType() && rightType == ModuleLoader.GetBuiltinTypes().GetComplexType())
                {
                  scope.AddType(ModuleLoader.GetBuiltinTypes().GetComplexType(), null, true);
                  return true;
                }
              }
            }
          }
          break;

        case OperatorKind.LessThan:
        case OperatorKind.GreaterThan:
        case OperatorKind.ValueEquality:
        case OperatorKind.ValueInequality:
        case OperatorKind.ReferenceEquality:
        case OperatorKind.ReferenceInequality:
        case OperatorKind.LessThanOrEqual:
        case OperatorKind.GreaterThanOrEqual:
        case OperatorKind.ConditionalOr:
        case OperatorKind.ConditionalAnd:
        case OperatorKind.In:
        case OperatorKind.NotIn:
          scope.AddType(ModuleLoader.GetBuiltinTypes().GetBoolType(), null, true);
          return true;
      }
    }
    return false;
  }

  /// <summary>
  /// A bound name in an import is resolved as a dotted import with the within-import flag set, so
  /// ResolveMembers will not expand its members.
  /// </summary>
  private bool ResolveBoundName(ResolverScope scope, BoundName boundName)
  {
    if (boundName == null || string.IsNullOrEmpty(boundName.Original))
      return false;
    return ImportPathSearcher.ResolveDottedImport(scope, this.Project, boundName.Original, boundName.Binding, true, false);
  }

  /// <summary>
  /// Only the true branch decides the type of a conditional expression; the false branch is never
  /// looked at.
  /// </summary>
  private bool ResolveConditional(ResolverScope scope, ConditionalExpression conditionalExpression)
  {
    if (conditionalExpression != null)
    {
      Expression trueExpression = conditionalExpression.TrueExpression;
      if (trueExpression != null)
        return this.ResolveExpression(scope, trueExpression);
    }
    return false;
  }

  [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic")]
  private bool ResolveDictionary(ResolverScope scope, DictionaryExpression dictionaryExpression)
  {
    if (dictionaryExpression != null)
    {
      scope.AddType(ModuleLoader.GetBuiltinTypes().GetDictType(), null, true);
      return true;
    }
    return false;
  }

  /// <summary>
  /// Dispatches on the node id to the handler for that expression kind; kinds not listed produce no
  /// result and return false.
  /// </summary>
  [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
  private bool ResolveExpression(ResolverScope scope, Expression expression)
  {
    if (expression == null)
      return false;
    switch (expression.Id)
    {
      case 14004:
        return this.ResolveAttributeReference(scope, expression as AttributeReferenceExpression);
      case 14006:
        return this.ResolveBinaryOperator(scope, expression as BinaryOperatorExpression);
      case 14008:
        return this.ResolveBoundName(scope, expression as BoundName);
      case 14015:
        return this.ResolveConditional(scope, expression as ConditionalExpression);
      case 14020:
        return this.ResolveDictionary(scope, expression as DictionaryExpression);
      case 14033:
        return this.ResolveInvocation(scope, expression as InvocationExpression);
      case 14035:
        return this.ResolveLambda(scope, expression as LambdaExpression);
      case 14036:
        return this.ResolveList(scope, expression as ListExpression);
      case 14037:
        return this.ResolveLiteral(scope, expression as LiteralExpression);
      case 14040:
        return this.ResolveParenthesized(scope, expression as ParenthesizedExpression);
      case 14045:
        return this.ResolveSet(scope, expression as SetExpression);
      case 14046:
        return this.ResolveSimpleName(scope, expression as SimpleName);
      case 14049:
        return this.ResolveStar(scope, expression as StarExpression);
      case 14051:
        return this.ResolveStringConversion(scope, expression as StringConversionExpression);
      case 14052:
        return this.ResolveSubscription(scope, expression as SubscriptionExpression);
      case 14055:
        return this.ResolveTuple(scope, expression as TupleExpression);
      case 14056:
        return this.ResolveTypeAnnotation(scope, expression as TypeAnnotationExpression);
      case 14057:
        return this.ResolveUnaryOperator(scope, expression as UnaryOperatorExpression);
      case 14060:
        return this.ResolveYield(scope, expression as YieldExpression);
      default:
        return false;
    }
  }

  /// <summary>
  /// Resolves the callee, then replaces the scope's results with what calling it yields. A function
  /// or method reference becomes an invocation carrying its return type, where the object fallback
  /// is first sent through ResolveUnknownType; a None annotation there yields null and nothing is
  /// added. Calling a class, or a parameter typed as a class, yields every method on the type named
  /// by StringTable.v5O(676) as a method invocation returning the type itself; when the type has
  /// none, a synthetic method with that name and one standard parameter is added instead. Any other
  /// first result clears the scope and returns false.
  /// </summary>
  [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
  private bool ResolveInvocation(ResolverScope scope, InvocationExpression invocationExpression)
  {
    bool flag = false;
    if (this.ResolveExpression(scope, invocationExpression.TargetExpression))
    {
      IResolverResultSet resolverResultSet;
      IResolverResult resolverResult;
      if ((resolverResultSet = scope.ToResultSet()) != null && (resolverResult = resolverResultSet.Results.FirstOrDefault<IResolverResult>()) != null)
      {
        switch (resolverResult.Kind)
        {
          case ResolverResultKind.Function:
            // The first result is already held in a local, so the scope can be cleared before the
            // invocation result is added.
            scope.Reset();
            if (resolverResult is IFunctionResolverResult functionResult && functionResult.Function != null)
            {
              switch (functionResult.ReferenceKind)
              {
                case FunctionReferenceKind.FunctionReference:
                  ITypeDefinition returnType = this.ResolveUnknownType(scope, functionResult.Type ?? ModuleLoader.GetBuiltinTypes().GetObjectType(), functionResult.Function, invocationExpression.Arguments);
                  if (returnType == null)
                    break;
                  scope.AddFunction(functionResult.Function, null, FunctionReferenceKind.FunctionInvocation, returnType, invocationExpression.Arguments);
                  flag = true;
                  break;
                case FunctionReferenceKind.MethodReference:
                  ITypeDefinition methodReturnType = this.ResolveUnknownType(scope, functionResult.Type ?? ModuleLoader.GetBuiltinTypes().GetObjectType(), functionResult.Function, invocationExpression.Arguments);
                  if (methodReturnType == null)
                    break;
                  scope.AddFunction(functionResult.Function, null, FunctionReferenceKind.MethodInvocation, methodReturnType, invocationExpression.Arguments);
                  flag = true;
                  break;
              }
            }
            break;

          case ResolverResultKind.Type:
          case ResolverResultKind.Parameter:
            scope.Reset();
            ITypeDefinition type = null;
            if (resolverResult.Kind == ResolverResultKind.Type)
            {
              ITypeResolverResult typeResult = resolverResult as ITypeResolverResult;
              type = typeResult != null ? typeResult.Type : null;
            }
            else if (resolverResult.Kind == ResolverResultKind.Parameter)
            {
              IParameterResolverResult parameterResult = resolverResult as IParameterResolverResult;
              // A parameter whose type is an instance cannot be called as a constructor, so it
              // only counts when its TypeIsInstance is false.
              type = parameterResult != null && !parameterResult.TypeIsInstance ? parameterResult.Type : null;
            }
            if (type == null)
              break;
            IEnumerable<IFunctionDefinition> source = ((IEnumerable<IFunctionDefinition>) type.Methods).Where<IFunctionDefinition>(method => method.Name == StringTable.v5O(676));
            if (source != null && source.Any<IFunctionDefinition>())
            {
              foreach (IFunctionDefinition functionDefinition in source)
              {
                if (functionDefinition != null)
                {
                  scope.AddFunction(functionDefinition, null, FunctionReferenceKind.MethodInvocation, type, invocationExpression.Arguments);
                  flag = true;
                }
              }
            }
            // The synthetic method guarantees that constructing any class resolves, even when no
            // such method is declared anywhere.
            if (!flag)
            {
              scope.AddFunction(new ReflectionFunctionDefinition(StringTable.v5O(676), (string) null, type, new IParameterDefinition[1]
              {
                ParameterDefinition.Standard
              }), null, FunctionReferenceKind.MethodInvocation, type, invocationExpression.Arguments);
              flag = true;
            }
            break;

          default:
            scope.Reset();
            break;
        }
      }
    }
    return flag;
  }

  /// <summary>
  /// A lambda takes the type of its body expression.
  /// </summary>
  private bool ResolveLambda(ResolverScope scope, LambdaExpression lambdaExpression)
  {
    if (lambdaExpression != null)
    {
      Expression childExpression = lambdaExpression.ChildExpression;
      if (childExpression != null)
        return this.ResolveExpression(scope, childExpression);
    }
    return false;
  }

  /// <summary>
  /// A list display always resolves to the builtin list type as an instance; its items are not
  /// examined. The set, dict and tuple handlers behave the same way.
  /// </summary>
  [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic")]
  private bool ResolveList(ResolverScope scope, ListExpression listExpression)
  {
    if (listExpression != null)
    {
      scope.AddType(ModuleLoader.GetBuiltinTypes().GetListType(), null, true);
      return true;
    }
    return false;
  }

  /// <summary>
  /// Maps numeric, bytes and string literal kinds to the matching builtin instance types; any other
  /// kind adds nothing.
  /// </summary>
  [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic")]
  private bool ResolveLiteral(ResolverScope scope, LiteralExpression literalExpression)
  {
    if (literalExpression != null)
    {
      switch (literalExpression.Kind)
      {
        case LiteralExpressionKind.BinaryInteger:
        case LiteralExpressionKind.DecimalInteger:
        case LiteralExpressionKind.HexadecimalInteger:
        case LiteralExpressionKind.OctalInteger:
          scope.AddType(ModuleLoader.GetBuiltinTypes().GetIntegerType(), null, true);
          return true;
        case LiteralExpressionKind.Bytes:
          scope.AddType(ModuleLoader.GetBuiltinTypes().GetBytesType(), null, true);
          return true;
        case LiteralExpressionKind.DoubleQuoteString:
        case LiteralExpressionKind.DoubleQuoteLongString:
        case LiteralExpressionKind.SingleQuoteString:
        case LiteralExpressionKind.SingleQuoteLongString:
        case LiteralExpressionKind.ConcatenatedString:
          scope.AddType(ModuleLoader.GetBuiltinTypes().GetStringType(), null, true);
          return true;
        case LiteralExpressionKind.Real:
          scope.AddType(ModuleLoader.GetBuiltinTypes().GetFloatType(), null, true);
          return true;
        case LiteralExpressionKind.Imaginary:
          scope.AddType(ModuleLoader.GetBuiltinTypes().GetComplexType(), null, true);
          return true;
      }
    }
    return false;
  }

  private bool ResolveParenthesized(ResolverScope scope, ParenthesizedExpression parenthesizedExpression)
  {
    if (parenthesizedExpression != null)
    {
      Expression childExpression;
      if ((childExpression = parenthesizedExpression.ChildExpression) != null)
        return this.ResolveExpression(scope, childExpression);
    }
    return false;
  }

  [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic")]
  private bool ResolveSet(ResolverScope scope, SetExpression setExpression)
  {
    if (setExpression != null)
    {
      scope.AddType(ModuleLoader.GetBuiltinTypes().GetSetType(), null, true);
      return true;
    }
    return false;
  }

  private bool ResolveSimpleName(ResolverScope scope, SimpleName simpleName)
  {
    if (simpleName != null && !string.IsNullOrEmpty(simpleName.Text) && this.ResolveName(scope, simpleName.Text))
      return true;
    return false;
  }

  /// <summary>
  /// A starred expression takes the type of its operand.
  /// </summary>
  private bool ResolveStar(ResolverScope scope, StarExpression starExpression)
  {
    if (starExpression != null)
    {
      Expression childExpression;
      if ((childExpression = starExpression.ChildExpression) != null)
        return this.ResolveExpression(scope, childExpression);
    }
    return false;
  }

  [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic")]
  private bool ResolveStringConversion(ResolverScope scope, StringConversionExpression stringConversionExpression)
  {
    if (stringConversionExpression != null)
    {
      scope.AddType(ModuleLoader.GetBuiltinTypes().GetStringType(), null, true);
      return true;
    }
    return false;
  }

  /// <summary>
  /// Resolves the target, then looks on its type for the method named by one of two StringTable
  /// entries, chosen by whether the target is an instance or a class. The first such method
  /// replaces the results as a method invocation with the index expression as its single argument,
  /// so the element type comes out later as that method's return type.
  /// </summary>
  [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic")]
  private bool ResolveSubscription(ResolverScope scope, SubscriptionExpression subscriptionExpression)
  {
    if (subscriptionExpression != null)
    {
      Expression targetExpression = subscriptionExpression.TargetExpression;
      if (targetExpression != null && this.ResolveExpression(scope, targetExpression))
      {
        IResolverResultSet resolverResultSet;
        IResolverResult resolverResult;
        if ((resolverResultSet = scope.ToResultSet()) != null && (resolverResult = resolverResultSet.Results.FirstOrDefault<IResolverResult>()) != null && resolverResult.Type != null)
        {
          string expectedFunctionName = resolverResult.TypeIsInstance ? StringTable.v5O(734) : StringTable.v5O(696);
          IEnumerable<IFunctionDefinition> source = ((IEnumerable<IFunctionDefinition>) resolverResult.Type.Methods).Where<IFunctionDefinition>(method => method.Name == expectedFunctionName);
          if (source != null && source.Any<IFunctionDefinition>())
          {
            foreach (IFunctionDefinition functionDefinition in source)
            {
              if (functionDefinition != null)
              {
                scope.Reset();
                List<Argument> argumentList = new List<Argument>();
                argumentList.Add(new Argument()
                {
                  Expression = subscriptionExpression.IndexExpression
                });
                scope.AddFunction(functionDefinition, null, FunctionReferenceKind.MethodInvocation, resolverResult.Type, argumentList);
                return true;
              }
            }
          }
        }
      }
    }
    return false;
  }

  [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic")]
  private bool ResolveTuple(ResolverScope scope, TupleExpression tupleExpression)
  {
    if (tupleExpression != null)
    {
      scope.AddType(ModuleLoader.GetBuiltinTypes().Tuple, null, true);
      return true;
    }
    return false;
  }

  /// <summary>
  /// For the four operator codes listed the result is the operand's type; every other operator
  /// yields nothing.
  /// </summary>
  private bool ResolveUnaryOperator(ResolverScope scope, UnaryOperatorExpression unaryExpression)
  {
    if (unaryExpression != null)
    {
      switch ((int) unaryExpression.Operator)
      {
        case 1:
        case 2:
        case 11:
        case 12:
          if (unaryExpression.ChildExpression != null)
            return this.ResolveExpression(scope, unaryExpression.ChildExpression);
          break;
      }
    }
    return false;
  }

  /// <summary>
  /// A yield takes the type of its operand, but a yield that delegates to a subiterator yields
  /// nothing.
  /// </summary>
  private bool ResolveYield(ResolverScope scope, YieldExpression yieldExpression)
  {
    if (yieldExpression != null && !yieldExpression.UseSubiterator && yieldExpression.ChildExpression != null)
      return this.ResolveExpression(scope, yieldExpression.ChildExpression);
    return false;
  }

  /// <summary>
  /// Resolves what an annotation names: an attribute reference or a simple name. The two names
  /// given by StringTable entries 760 and 772 both resolve straight to the builtin None type
  /// instead of being looked up.
  /// </summary>
  [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
  private bool ResolveTypeAnnotationTarget(ResolverScope scope, Expression expression)
  {
    if (expression == null)
      return false;
    switch (expression.Id)
    {
      case 14004:
        return this.ResolveAttributeReference(scope, expression as AttributeReferenceExpression);
      case 14046:
        SimpleName simpleName = expression as SimpleName;
        if (simpleName == null)
          return false;
        string text = simpleName.Text;
        if (text == StringTable.v5O(760) || text == StringTable.v5O(772))
        {
          scope.Reset();
          scope.AddType(ModuleLoader.GetBuiltinTypes().None, null, true);
          return true;
        }
        return this.ResolveSimpleName(scope, simpleName);
      default:
        return false;
    }
  }

  /// <summary>
  /// Accepts an annotation only when it resolves to a Type result, and re-adds that type as an
  /// instance, because an annotation names the class of the value rather than the class object.
  /// </summary>
  [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic")]
  private bool ResolveTypeAnnotation(ResolverScope scope, TypeAnnotationExpression typeAnnotation)
  {
    bool flag = false;
    if (typeAnnotation == null)
      return flag;
    Expression childExpression = typeAnnotation.ChildExpression;
    if (childExpression == null || !this.ResolveTypeAnnotationTarget(scope, childExpression))
      return flag;
    IResolverResultSet resolverResultSet = scope.ToResultSet();
    if (resolverResultSet == null)
      return flag;
    IResolverResult resolverResult = resolverResultSet.Results.FirstOrDefault<IResolverResult>();
    if (resolverResult != null && resolverResult.Kind == ResolverResultKind.Type && resolverResult.Type != null)
    {
      scope.Reset();
      scope.AddType(resolverResult.Type, null, true);
      flag = true;
    }
    return flag;
  }

  /// <summary>
  /// The recursion limit starts at 10 import levels; the callback starts unset.
  /// </summary>
  public PythonResolver(IProject project)
  {
    this.syncRoot = new object();
    if (project == null)
      throw new ArgumentNullException(StringTable.v5O(340));
    this.Project = project;
    this.MaximumImportRecursionLevel = 10;
  }

  /// <summary>
  /// Adds a module's types, functions and variables that match name, optionally limited to the
  /// module's public names, then follows the module's own imports one level deeper and, for a
  /// package, its submodules. TryBeginScope and CommitScope bracket the work by module path and a
  /// key, so a module already being resolved, or already resolved for the same key, is not searched
  /// again and false is returned. A null module throws.
  /// </summary>
  [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
  private bool ResolveModuleMembers(
    ResolverScope scope,
    IPackageDefinition package,
    IModuleDefinition module,
    string name,
    string alias,
    bool filterByPublicNames,
    int level)
  {
    if (module == null)
      throw new ArgumentNullException(StringTable.v5O(792));
    // A named lookup builds its key from the module path, the name and the filter flag joined by
    // the StringTable separator; an enumeration passes a null key.
    string scopeKey = !string.IsNullOrEmpty(name) ? ((IModuleReference) module).Path + StringTable.v5O(814) + name + StringTable.v5O(814) + filterByPublicNames.ToString() : null;
    if (!scope.TryBeginScope(((IModuleReference) module).Path, scopeKey))
      return false;
    bool flag = false;
    // A null public-name set means no filtering, which is also what a module without public names
    // gives.
    IEnumerable<string> publicNames = filterByPublicNames ? this.GetPublicNames(scope, module, null) : null;
    if (module.Types != null)
    {
      foreach (ITypeDefinition type in (IEnumerable<ITypeDefinition>) module.Types)
      {
        if (type != null)
        {
          if (name != null && type.Name != name)
            continue;
          if (publicNames == null || publicNames.Contains<string>(type.Name))
          {
            scope.AddType(type, alias, false);
            flag = true;
          }
        }
      }
    }
    if (module.Functions != null)
    {
      foreach (IFunctionDefinition function in (IEnumerable<IFunctionDefinition>) module.Functions)
      {
        if (function != null && (name == null || function.Name == name))
        {
          if (publicNames == null || publicNames.Contains<string>(function.Name))
          {
            scope.AddFunction(function, alias, FunctionReferenceKind.FunctionReference, null, null);
            flag = true;
          }
        }
      }
    }
    if (module.Variables != null)
    {
      foreach (IVariableDefinition variable in (IEnumerable<IVariableDefinition>) module.Variables)
      {
        if (variable != null && (name == null || variable.Name == name))
        {
          if (publicNames == null || publicNames.Contains<string>(variable.Name))
          {
            scope.AddVariable(variable, alias, null);
            flag = true;
          }
        }
      }
    }
    if (module.Imports != null)
    {
      foreach (IImportDefinition import in (IEnumerable<IImportDefinition>) module.Imports)
      {
        // Each import is followed at level + 1, so chains of re-exports stop at
        // MaximumImportRecursionLevel.
        if (import != null)
          flag |= this.ResolveImport(scope, ((IModuleReference) module).Path, import, name, alias, publicNames, level + 1);
      }
    }
    // For a package, its submodules are offered too, using the same public-name filter.
    if (package != null)
      flag |= ImportPathSearcher.ImportPackage(scope, package, name, alias, publicNames, false, filterByPublicNames);
    // The first argument records whether this was a full enumeration rather than a named lookup.
    scope.CommitScope(name == null, scopeKey, flag);
    return flag;
  }

  /// <summary>
  /// Follows one import of a module on behalf of ResolveModuleMembers. A from-import, which has
  /// merged names, is followed when enumerating, when it is the star form, or when some merged
  /// name's alias or text equals name; its target's members are then added under the aliases the
  /// import declares. A plain import adds the imported module or package itself under its alias.
  /// The target is resolved in a child scope whose source path is the importing module, so relative
  /// imports resolve from there. Nothing happens above the recursion limit or for an empty source.
  /// </summary>
  [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
  private bool ResolveImport(
    ResolverScope scope,
    string modulePath,
    IImportDefinition import,
    string name,
    string alias,
    IEnumerable<string> allowedNames,
    int level)
  {
    bool flag = false;
    if (level <= this.MaximumImportRecursionLevel && !string.IsNullOrEmpty(modulePath) && import != null && import.Source != null && !string.IsNullOrEmpty(import.Source.Text))
    {
      if (import.MergedNames != null && ((ICollection<IAliasedText>) import.MergedNames).Count > 0)
      {
        // The star form is detected as any merged name whose text equals StringTable entry 1406.
        bool isStarImport = ((IEnumerable<IAliasedText>) import.MergedNames).Any<IAliasedText>(mergedName => mergedName != null && mergedName.Text == StringTable.v5O(1406));
        bool matches = name == null | isStarImport;
        if (!matches)
        {
          foreach (IAliasedText mergedName in (IEnumerable<IAliasedText>) import.MergedNames)
          {
            // A name is imported under its alias when there is one, so the lookup compares against
            // the alias first.
            if (mergedName != null && (mergedName.Alias ?? mergedName.Text) == name)
            {
              matches = true;
              break;
            }
          }
        }
        if (matches)
        {
          ResolverScope childScope = scope.CreateChildScope();
          childScope.SourcePath = modulePath;
          if (ImportPathSearcher.ResolveDottedImport(childScope, this.Project, import.Source.Text, import.Source.Alias, true, isStarImport))
          {
            IResolverResult result = childScope.FirstResult;
            if (result != null)
            {
              Dictionary<string, string> aliases = null;
              if (!isStarImport)
              {
                IEnumerable<IAliasedText> mergedNames = import.MergedNames;
                if (allowedNames != null)
                  mergedNames = mergedNames.Where<IAliasedText>(item => allowedNames.Contains<string>(item.Alias ?? item.Text));
                // Maps each imported name to its alias, keeping only the first entry per name so
                // duplicates do not make ToDictionary throw. Example: from m import a as b, c
                // gives {a: b, c: null}; with allowedNames only names the outer public filter
                // allows are kept.
                aliases = new Dictionary<string, string>(mergedNames.GroupBy<IAliasedText, GroupKey<string>>(item => new GroupKey<string>(item.Text)).Select<IGrouping<GroupKey<string>, IAliasedText>, IAliasedText>(group => group.First<IAliasedText>()).ToDictionary<IAliasedText, string, string>(item => item.Text, item => item.Alias));
              }
              else if (allowedNames != null)
              {
                // For a star import under an outer public filter, each allowed name maps to itself
                // without an alias.
                aliases = new Dictionary<string, string>(allowedNames.ToDictionary<string, string, string>(allowedName => allowedName, allowedName => (string) null));
              }
              // The aliases apply only while this import's members are added and are removed by
              // ClearTopAliases afterwards.
              scope.SetAliases(aliases);
              switch (result.Kind)
              {
                case ResolverResultKind.Module:
                  if (result is IModuleResolverResult moduleResolverResult)
                  {
                    IModuleDefinition module = this.GetModuleDefinition(scope, moduleResolverResult.Module);
                    if (module != null)
                      flag |= this.ResolveModuleMembers(scope, null, module, name, alias, isStarImport, level);
                  }
                  break;
                case ResolverResultKind.Package:
                  if (result is IPackageResolverResult packageResolverResult)
                  {
                    IPackageDefinition package = this.GetPackageDefinition(scope, packageResolverResult.Package);
                    if (package != null)
                      flag |= this.ResolvePackageMembers(scope, package, name, alias, isStarImport, level);
                  }
                  break;
              }
              scope.ClearTopAliases();
            }
          }
        }
      }
      else
      {
        // A plain import binds its alias when present, otherwise its full text.
        string text = import.Source.Alias ?? import.Source.Text;
        if (name == null || text == name)
        {
          ResolverScope childScope = scope.CreateChildScope();
          childScope.SourcePath = modulePath;
          if (ImportPathSearcher.ResolveDottedImport(childScope, this.Project, import.Source.Text, import.Source.Alias, true, false))
          {
            IResolverResult result = childScope.FirstResult;
            if (result != null)
            {
              switch (result.Kind)
              {
                case ResolverResultKind.Module:
                  IModuleResolverResult moduleResult = result as IModuleResolverResult;
                  if (moduleResult != null)
                  {
                    // The result is rebuilt under the caller's alias or the import's own alias,
                    // and outside any import statement, so its members can be expanded later.
                    moduleResult = new ModuleResolverResult(moduleResult.Module, alias ?? import.Source.Alias, false, false);
                    if ((name == null || moduleResult.Name == name) && (allowedNames == null || allowedNames.Contains<string>(moduleResult.Name)))
                    {
                      scope.AddExistingResult(moduleResult);
                      flag = true;
                    }
                    // When the import is aliased, the importing path ends with the StringTable
                    // suffix, and there is no outer filter, the module is also offered under its
                    // own name.
                    if (moduleResult.Name != moduleResult.Module.Name && modulePath.EndsWith(StringTable.v5O(290), StringComparison.OrdinalIgnoreCase) && (name == null || moduleResult.Module.Name == name) && allowedNames == null)
                    {
                      moduleResult = new ModuleResolverResult(moduleResult.Module, null, false, false);
                      scope.AddExistingResult(moduleResult);
                      flag = true;
                    }
                  }
                  break;
                case ResolverResultKind.Package:
                  IPackageResolverResult packageResult = result as IPackageResolverResult;
                  if (packageResult != null)
                  {
                    packageResult = new PackageResolverResult(packageResult.Package, alias ?? import.Source.Alias, false, false);
                    if ((name == null || packageResult.Name == name) && (allowedNames == null || allowedNames.Contains<string>(packageResult.Name)))
                    {
                      scope.AddExistingResult(packageResult);
                      flag = true;
                    }
                  }
                  break;
              }
            }
          }
        }
      }
    }
    return flag;
  }

  /// <summary>
  /// A package's members are those of its module named by StringTable entry 676; the package is
  /// passed on so ResolveModuleMembers also offers its submodules. A package without that module
  /// adds nothing.
  /// </summary>
  private bool ResolvePackageMembers(
    ResolverScope scope,
    IPackageDefinition package,
    string name,
    string alias,
    bool filterByPublicNames,
    int level)
  {
    if (package != null)
    {
      IModuleDefinition module = package.Modules[StringTable.v5O(676)];
      if (module != null)
        return this.ResolveModuleMembers(scope, package, module, name, alias, filterByPublicNames, level);
    }
    return false;
  }

  /// <summary>
  /// Used for the containing-invocation context: decides whether the resolved expression counts as
  /// something being called and turns the result into its invocation form. Fields, parameters and
  /// variables are kept as they are. Function and method references become invocations with their
  /// stored type. A class-level type is replaced by its instance but false is returned, so Resolve
  /// returns an empty set; any other kind clears the scope.
  /// </summary>
  private static bool ResolveContainingInvocation(ResolverScope scope)
  {
    IResolverResultSet resolverResultSet = scope.ToResultSet();
    if (resolverResultSet == null)
      return false;
    IResolverResult resolverResult = resolverResultSet.Results.FirstOrDefault<IResolverResult>();
    if (resolverResult == null)
      return false;
    switch (resolverResult.Kind)
    {
      case ResolverResultKind.Field:
      case ResolverResultKind.Parameter:
      case ResolverResultKind.Variable:
        return true;

      case ResolverResultKind.Function:
        IFunctionResolverResult functionResult = resolverResult as IFunctionResolverResult;
        if (functionResult == null || functionResult.Function == null)
        {
          scope.Reset();
          return false;
        }
        switch (functionResult.ReferenceKind)
        {
          case FunctionReferenceKind.FunctionReference:
            scope.Reset();
            scope.AddFunction(functionResult.Function, null, FunctionReferenceKind.FunctionInvocation, functionResult.Type, null);
            return true;
          case FunctionReferenceKind.MethodReference:
            scope.Reset();
            scope.AddFunction(functionResult.Function, null, FunctionReferenceKind.MethodInvocation, functionResult.Type, null);
            return true;
          default:
            return true;
        }

      case ResolverResultKind.Type:
        ITypeResolverResult typeResult = resolverResult as ITypeResolverResult;
        if (typeResult == null || typeResult.Type == null)
          return false;
        if (typeResult.TypeIsInstance)
          return true;
        scope.Reset();
        scope.AddType(typeResult.Type, null, true);
        return false;

      default:
        scope.Reset();
        return false;
    }
  }

  /// <summary>
  /// Asks UnknownReturnTypeReferenceCallback for the type of a definition. A returned reference
  /// that is already a definition is used directly; otherwise the name is looked up in the types of
  /// its declaring module, or in the builtin types when it has no module. Returns null when there
  /// is no callback or nothing matches.
  /// </summary>
  private ITypeDefinition GetUnknownReturnType(ResolverScope scope, IReflectionDefinition definition)
  {
    if (this.UnknownReturnTypeReferenceCallback != null)
    {
      QuaneniaSoftware.Text.Languages.Python.Reflection.ITypeReference typeReference = this.UnknownReturnTypeReferenceCallback(definition);
      ITypeDefinition typeDefinition = typeReference as ITypeDefinition;
      if (typeDefinition == null && typeReference != null)
      {
        if (typeReference.DeclaringModule != null)
        {
          IModuleDefinition module = this.GetModuleDefinition(scope, typeReference.DeclaringModule);
          if (module != null)
            typeDefinition = module.Types[typeReference.Name];
        }
        else
          typeDefinition = ModuleLoader.GetBuiltinTypes().GetAllTypes()[typeReference.Name];
      }
      return typeDefinition;
    }
    return null;
  }

  /// <summary>
  /// Another file's path is parsed through FileBasedPackageRepository; the request's own module, or
  /// an empty path, uses the root of the request expression's tree.
  /// </summary>
  private CompilationUnit GetCompilationUnit(ResolverScope scope, string path)
  {
    if (!string.IsNullOrEmpty(path) && path != scope.Request?.SourceModulePath)
      return FileBasedPackageRepository.ParseCompilationUnit(this.Project, path);
    Expression expression;
    return ((expression = scope.Request.Expression) != null ? expression.Root : (IAstNode) null) as CompilationUnit;
  }

  /// <summary>
  /// Lists a type and its base types depth first, each once, then appends the builtin sequence type
  /// when it is missing, so every lookup also sees that type's members last. Example: C(B) with
  /// B(A) gives [C, B, A, sequence].
  /// </summary>
  private IEnumerable<ITypeDefinition> GetTypeHierarchy(ResolverScope scope, ITypeDefinition type)
  {
    List<ITypeDefinition> generatedList = new List<ITypeDefinition>();
    this.CollectTypeHierarchy(scope, generatedList, type);
    if (!generatedList.Contains(ModuleLoader.GetBuiltinTypes().GetSequenceType()))
      generatedList.Add(ModuleLoader.GetBuiltinTypes().GetSequenceType());
    return (IEnumerable<ITypeDefinition>) generatedList;
  }

  /// <summary>
  /// The Contains check skips types already listed, which also ends cycles in the base-type graph.
  /// Base references that are not definitions are looked up by name in their declaring module, and
  /// those that cannot be found are skipped.
  /// </summary>
  private void CollectTypeHierarchy(ResolverScope scope, List<ITypeDefinition> types, ITypeDefinition type)
  {
    if (type == null || types.Contains(type))
      return;
    types.Add(type);
    if (type.BaseTypes == null || ((ICollection<QuaneniaSoftware.Text.Languages.Python.Reflection.ITypeReference>) type.BaseTypes).Count <= 0)
      return;
    foreach (QuaneniaSoftware.Text.Languages.Python.Reflection.ITypeReference baseType in (IEnumerable<QuaneniaSoftware.Text.Languages.Python.Reflection.ITypeReference>) type.BaseTypes)
    {
      ITypeDefinition reflectionDefinition;
      IModuleDefinition module;
      if ((reflectionDefinition = baseType as ITypeDefinition) == null && baseType != null && baseType.DeclaringModule != null && !string.IsNullOrEmpty(baseType.Name) && (module = this.GetModuleDefinition(scope, baseType.DeclaringModule)) != null)
        reflectionDefinition = module.Types[baseType.Name];
      if (reflectionDefinition != null)
        this.CollectTypeHierarchy(scope, types, reflectionDefinition);
    }
  }

  /// <summary>
  /// Gives the names a module exports. Without external public-name references or a package path
  /// this is just module.PublicNames, which may be null and then means no filter. Otherwise each
  /// referenced module is resolved from the module's own path, its public names are gathered
  /// recursively, and the union with the module's own names is returned. visitedPaths holds modules
  /// already on the recursion path, and a revisited module contributes null, which ends cycles.
  /// </summary>
  private IEnumerable<string> GetPublicNames(ResolverScope scope, IModuleDefinition module, HashSet<string> visitedPaths)
  {
    if (visitedPaths != null && visitedPaths.Contains(((IModuleReference) module).Path))
      return (IEnumerable<string>) null;
    if (module.ExternalPublicNameReferences == null || string.IsNullOrEmpty(((IModuleReference) module).PackagePath) || !module.ExternalPublicNameReferences.Any<string>())
      return module.PublicNames;
    HashSet<string> collection = new HashSet<string>();
    ResolverScope residence = scope.CreateChildScope();
    residence.SourcePath = ((IModuleReference) module).Path;
    foreach (string externalPublicNameReference in module.ExternalPublicNameReferences)
    {
      if (ImportPathSearcher.ResolveDottedImport(residence, this.Project, externalPublicNameReference, (string) null, true, true))
      {
        IResolverResult result = residence.FirstResult;
        if (result != null)
        {
          IModuleDefinition moduleDefinition = null;
          switch (result.Kind)
          {
            case ResolverResultKind.Module:
              if (result is IModuleResolverResult moduleResult)
                moduleDefinition = this.GetModuleDefinition(residence, moduleResult.Module);
              break;
            case ResolverResultKind.Package:
              if (result is IPackageResolverResult packageResult)
              {
                IPackageDefinition package = this.GetPackageDefinition(residence, packageResult.Package);
                if (package != null)
                  moduleDefinition = package.Modules[StringTable.v5O(676)];
              }
              break;
          }
          if (moduleDefinition != null)
          {
            if (visitedPaths == null)
              visitedPaths = new HashSet<string>();
            visitedPaths.Add(((IModuleReference) module).Path);
            IEnumerable<string> publicNames = this.GetPublicNames(residence, moduleDefinition, visitedPaths);
            if (publicNames != null)
            {
              foreach (string str in publicNames)
                collection.Add(str);
            }
          }
          // The child scope is cleared after each reference so the next reference's FirstResult is
          // not the previous one.
          residence.Reset();
        }
      }
    }
    if (module.PublicNames != null)
    {
      foreach (string publicName in (IEnumerable<string>) module.PublicNames)
        collection.Add(publicName);
    }
    return (IEnumerable<string>) collection;
  }

  /// <summary>
  /// Refines the object type, which stands for an unknown type, into a real one; any other type, or
  /// a disabled scope, is returned unchanged. It finds the annotation range recorded on the
  /// function, field or variable, finds the node at that offset in the declaring module's tree, and
  /// resolves the widest expression starting there as a new request. A None result yields null,
  /// which callers read as no value; failing that, the callback is asked, and the sequence type is
  /// the last fallback. Example: def f() -&gt; int with an object return type and a recorded range
  /// resolves the text int to the builtin int type.
  /// </summary>
  private ITypeDefinition ResolveUnknownType(
    ResolverScope scope,
    ITypeDefinition type,
    IReflectionDefinition definition,
    IList<Argument> arguments)
  {
    if (type != ModuleLoader.GetBuiltinTypes().GetObjectType() || !scope.IsEnabled)
      return type;
    string str = null;
    TextRange textRange = TextRange.Deleted;
    if (definition is IFunctionDefinition functionDefinition)
    {
      str = functionDefinition.DeclaringModule?.Path;
      textRange = functionDefinition.ReturnTypeExpressionTextRange;
    }
    else if (definition is IFieldDefinition fieldDefinition)
    {
      str = fieldDefinition.DeclaringModule?.Path;
      textRange = fieldDefinition.TypeExpressionTextRange;
    }
    else if (definition is IVariableDefinition variableDefinition)
    {
      str = variableDefinition.DeclaringModule?.Path;
      textRange = variableDefinition.TypeExpressionTextRange;
    }
    // A definition without a declaring module path is taken to live in the scope's source file.
    if (string.IsNullOrEmpty(str))
      str = scope.SourcePath;
    if (!string.IsNullOrEmpty(str) && !textRange.IsDeleted)
    {
      Expression startNode = this.GetCompilationUnit(scope, str)?.FindDescendantNode(textRange.FirstOffset) as Expression;
      if (startNode != null)
      {
        // Climbs while the parent starts at the same offset, so an annotation like a.b is resolved
        // as a whole rather than as a alone.
        while (startNode != null && startNode.Parent?.StartOffset == startNode.StartOffset)
          startNode = startNode.Parent as Expression;
        if (startNode != null)
        {
          ResolverRequest resolverRequest = new ResolverRequest(startNode);
          resolverRequest.SourceModulePath = str;
          // Resolve takes the same lock again on the same thread, which a C# lock permits.
          IResolverResultSet resolverResultSet = this.Resolve((IResolverRequest) resolverRequest);
          if (resolverResultSet.Results.Count > 0)
          {
            ITypeDefinition resolvedType = resolverResultSet.Results[0].Type;
            if (resolvedType != null)
            {
              if (resolvedType == ModuleLoader.GetBuiltinTypes().None)
                return (ITypeDefinition) null;
              return resolvedType;
            }
          }
        }
      }
    }
    type = this.GetUnknownReturnType(scope, definition);
    if (type != null)
      return type;
    return ModuleLoader.GetBuiltinTypes().GetSequenceType();
  }

  /// <summary>
  /// Gives a for-loop variable the element type of the iterated expression. A synthetic function
  /// named by StringTable entry 820 is declared on the iterable's type and the callback is asked
  /// for its return type. Without a callback, or when the iterable's type is unknown or object, the
  /// variable stays untyped.
  /// </summary>
  private ITypeDefinition ResolveEnumeratedElementType(ResolverScope scope, Expression enumerableExpression)
  {
    if (enumerableExpression == null || this.UnknownReturnTypeReferenceCallback == null)
      return (ITypeDefinition) null;
    ITypeDefinition enumerableType = this.GetExpressionType(scope, enumerableExpression, true);
    if (enumerableType == null || enumerableType == ModuleLoader.GetBuiltinTypes().GetObjectType())
      return (ITypeDefinition) null;
    FunctionDefinition function = new FunctionDefinition()
    {
      moduleReference = enumerableType.DeclaringModule,
      declaringType = enumerableType,
      name = StringTable.v5O(820)
    };
    return this.GetUnknownReturnType(scope, function);
  }

  /// <summary>
  /// Turns a module reference into a loaded definition: builtins come from ModuleLoader, project
  /// files from the project's active modules by path, and everything else from the ambient package
  /// repository by package path, then by module name inside the package. A disabled scope or a null
  /// reference yields null, which stops every lookup that crosses modules.
  /// </summary>
  private IModuleDefinition GetModuleDefinition(ResolverScope scope, IModuleReference moduleReference)
  {
    if (!scope.IsEnabled || moduleReference == null)
      return (IModuleDefinition) null;
    if (moduleReference.IsBuiltin)
      return ModuleLoader.LoadModule(this, moduleReference);
    if (!string.IsNullOrEmpty(moduleReference.Path) && this.Project.ActiveModules != null)
    {
      IModuleDefinition module = ((IKeyedObservableCollection<IModuleDefinition>) this.Project.ActiveModules)[moduleReference.Path];
      if (module != null)
        return module;
    }
    if (AmbientPackageRepositoryProvider.Repository == null || string.IsNullOrEmpty(moduleReference.PackagePath) || string.IsNullOrEmpty(moduleReference.Name))
      return (IModuleDefinition) null;
    IPackageDefinition packageDefinition = this.GetPackageDefinitionByPath(scope, moduleReference.PackagePath);
    if (packageDefinition == null)
      return (IModuleDefinition) null;
    return ((IEnumerable<IModuleDefinition>) packageDefinition.Modules).FirstOrDefault<IModuleDefinition>(module => ((IReflectionDefinition) module).Name == moduleReference.Name);
  }

  /// <summary>
  /// A reference that is already a package definition is returned as is; otherwise the package is
  /// looked up by path.
  /// </summary>
  private IPackageDefinition GetPackageDefinition(ResolverScope scope, IPackageReference packageReference)
  {
    if (packageReference == null)
      return (IPackageDefinition) null;
    IPackageDefinition package;
    return (package = packageReference as IPackageDefinition) != null ? package : this.GetPackageDefinitionByPath(scope, packageReference.Path);
  }

  /// <summary>
  /// Caches package lookups in the scope under the upper-cased path, so paths differing only in
  /// case share an entry. Null results from the repository are cached too, so a missing package is
  /// asked for only once per scope.
  /// </summary>
  private IPackageDefinition GetPackageDefinitionByPath(ResolverScope scope, string path)
  {
    if (string.IsNullOrEmpty(path))
      return (IPackageDefinition) null;
    string upperInvariant = path.ToUpperInvariant();
    IPackageDefinition packageIfTracked;
    if (scope.Packages.TryGetValue(upperInvariant, out packageIfTracked))
      return packageIfTracked;
    if (AmbientPackageRepositoryProvider.Repository == null)
      return (IPackageDefinition) null;
    packageIfTracked = AmbientPackageRepositoryProvider.Repository.GetPackageDefinition(path);
    scope.Packages[upperInvariant] = packageIfTracked;
    return packageIfTracked;
  }

  /// <summary>
  /// Resolves an expression in a child scope and returns its type, or null. The first result's
  /// TypeIsInstance must match the flag, so with false only expressions naming a class succeed; a
  /// matching result without a type becomes object. Results are cached per expression in
  /// scope.ExpressionTypes, and a null placeholder is stored first, so a recursive request for the
  /// same expression, as in x = x + 1, returns null instead of recursing. A failure leaves that
  /// null cached, and later calls return it without retrying.
  /// </summary>
  internal ITypeDefinition GetExpressionType(ResolverScope scope, Expression expression, bool typeIsInstance = true)
  {
    if (expression == null)
      return (ITypeDefinition) null;
    ITypeDefinition typeDefinition;
    if (scope.ExpressionTypes.TryGetValue(expression, out typeDefinition))
      return typeDefinition;
    scope.ExpressionTypes[expression] = (ITypeDefinition) null;
    ResolverScope childScope = scope.CreateChildScope();
    if (!this.ResolveExpression(childScope, expression))
      return (ITypeDefinition) null;
    if (childScope.FirstResult == null || childScope.FirstResult.TypeIsInstance != typeIsInstance)
      return (ITypeDefinition) null;
    typeDefinition = childScope.FirstResult.Type ?? ModuleLoader.GetBuiltinTypes().GetObjectType();
    scope.ExpressionTypes[expression] = typeDefinition;
    return typeDefinition;
  }

  /// <summary>
  /// After an assignment matched a named lookup, gives the untyped first result the type of the
  /// right-hand side; a tuple target gets the sequence type instead. The type is computed lazily
  /// through func, so the right side is resolved only when a result actually needs it. Results that
  /// already have a type are left alone, and nothing changes when no type comes out.
  /// </summary>
  [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
  private void NarrowAssignedType(ResolverScope scope, Expression target, Expression value)
  {
    if (scope.FirstResult == null)
      return;
    Func<ITypeDefinition> func = () => target != null && target.Id == 14055 ? ModuleLoader.GetBuiltinTypes().GetSequenceType() : this.GetExpressionType(scope, value, true);
    switch (scope.FirstResult.Kind)
    {
      case ResolverResultKind.Field:
        IFieldResolverResult fieldResult = scope.FirstResult as IFieldResolverResult;
        if (fieldResult == null || fieldResult.Type != null)
          return;
        ITypeDefinition fieldType = func();
        if (fieldType == null)
          return;
        scope.Reset();
        scope.AddField(fieldResult.Field, null, fieldType);
        return;

      case ResolverResultKind.Function:
        IFunctionResolverResult functionResult = scope.FirstResult as IFunctionResolverResult;
        if (functionResult == null || functionResult.Type != null)
          return;
        ITypeDefinition functionType = func();
        if (functionType == null)
          return;
        scope.Reset();
        scope.AddFunction(functionResult.Function, null, functionResult.ReferenceKind, functionType, null);
        return;

      case ResolverResultKind.Parameter:
        IParameterResolverResult parameterResult = scope.FirstResult as IParameterResolverResult;
        if (parameterResult == null || parameterResult.Type != null)
          return;
        ITypeDefinition parameterType = func();
        if (parameterType == null)
          return;
        scope.Reset();
        scope.AddParameter(parameterResult.Parameter, null, parameterType, true);
        return;

      case ResolverResultKind.Variable:
        if (scope.FirstResult is IVariableResolverResult variableResult && variableResult.Type == null)
        {
          if (variableResult.Variable is ReflectedVariable variable)
          {
            TextRange typeExpressionTextRange = variable.TypeExpressionTextRange;
            // A reflected variable without a recorded type range gets the range of the right-hand
            // side, so ResolveUnknownType can later resolve that expression for it.
            if (typeExpressionTextRange.IsDeleted && value != null && value.StartOffset.HasValue && value.EndOffset.HasValue)
              variable.typeExpressionRange = new TextRange(value.StartOffset.Value, value.EndOffset.Value);
          }
          ITypeDefinition variableType = func();
          if (variableType != null)
          {
            scope.Reset();
            scope.AddVariable(variableResult.Variable, null, variableType);
          }
        }
        return;
    }
  }

  /// <summary>
  /// Turns the scope's first result into a type and lists its members matching name, replacing the
  /// scope's results. Fields, parameters and variables recurse with their type; a function recurses
  /// with the instance returned by calling it, where the constructor named by StringTable entry 676
  /// returns its declaring type. Modules and packages outside import statements list their members.
  /// A type walks its hierarchy from GetTypeHierarchy, so base-class members follow the type's own,
  /// and ends the recursion. Example: for x = C(); x.m the variable x becomes an instance of C, and
  /// C's methods named m are added as method references.
  /// </summary>
  [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
  private bool ResolveMembers(ResolverScope scope, string name, int depth = 0)
  {
    bool flag = false;
    IResolverResult result = scope.FirstResult;
    if (result != null)
    {
      // The first result is held in a local, so clearing here lets each branch fill the scope with
      // the replacement result.
      scope.Reset();
      switch (result.Kind)
      {
        case ResolverResultKind.Field:
          if (result is IFieldResolverResult fieldResult)
          {
            ITypeDefinition type;
            if ((type = this.ResolveUnknownType(scope, fieldResult.Type ?? ModuleLoader.GetBuiltinTypes().GetObjectType(), fieldResult.Field, (IList<Argument>) null)) != null)
            {
              scope.AddType(type, null, fieldResult.TypeIsInstance);
              flag |= this.ResolveMembers(scope, name, 0);
            }
          }
          break;

        case ResolverResultKind.Function:
          if (result is IFunctionResolverResult functionResult && functionResult.Function != null)
          {
            if (functionResult.Name == StringTable.v5O(676) && functionResult.Function.DeclaringType != null)
            {
              scope.AddType(functionResult.Function.DeclaringType, null, true);
              flag |= this.ResolveMembers(scope, name, depth + 1);
            }
            else
            {
              // After the first step a named lookup only follows a function that itself carries
              // the name.
              if (depth != 0 && name != null && functionResult.Function.Name != name)
                break;
              ITypeDefinition type;
              if ((type = this.ResolveUnknownType(scope, functionResult.Function.ReturnType ?? ModuleLoader.GetBuiltinTypes().GetObjectType(), functionResult.Function, functionResult.InvocationArguments)) != null)
              {
                scope.AddType(type, null, true);
                flag |= this.ResolveMembers(scope, name, depth + 1);
              }
            }
          }
          break;

        case ResolverResultKind.Module:
          if (result is IModuleResolverResult moduleResult && moduleResult.Module != null && !moduleResult.IsWithinImportStatement)
          {
            IModuleDefinition module;
            if ((module = this.GetModuleDefinition(scope, moduleResult.Module)) != null)
              flag |= this.ResolveModuleMembers(scope, null, module, name, null, moduleResult.FilterByPublicNames, 0);
          }
          break;

        case ResolverResultKind.Package:
          if (result is IPackageResolverResult packageResult && packageResult.Package != null)
          {
            if (!packageResult.IsWithinImportStatement)
            {
              IPackageDefinition subpackage = this.GetPackageDefinition(scope, packageResult.Package);
              flag |= this.ResolvePackageMembers(scope, subpackage, name, null, packageResult.FilterByPublicNames, 0);
            }
            // Submodules of a package are always offered, inside or outside an import statement,
            // with the package's own filter setting.
            flag |= ImportPathSearcher.ImportPackage(scope, packageResult.Package, name, null, null, packageResult.IsWithinImportStatement, packageResult.FilterByPublicNames);
          }
          break;

        case ResolverResultKind.Parameter:
          if (result is IParameterResolverResult parameterResult)
          {
            ITypeDefinition type;
            if ((type = this.ResolveUnknownType(scope, parameterResult.Type ?? ModuleLoader.GetBuiltinTypes().GetObjectType(), parameterResult.Parameter, (IList<Argument>) null)) != null)
            {
              scope.AddType(type, null, parameterResult.TypeIsInstance);
              flag |= this.ResolveMembers(scope, name, 0);
            }
          }
          break;

        case ResolverResultKind.Type:
          if (result is ITypeResolverResult typeResult && typeResult.Type != null)
          {
            foreach (ITypeDefinition mro in this.GetTypeHierarchy(scope, typeResult.Type))
            {
              foreach (IFieldDefinition field in (IEnumerable<IFieldDefinition>) mro.Fields)
              {
                // Class-level access only sees static fields; instance access sees all fields.
                if (field != null && (name == null || field.Name == name) && (typeResult.TypeIsInstance || field.IsStatic))
                {
                  scope.AddField(field, null, null);
                  flag = true;
                }
              }
              foreach (IFunctionDefinition method in (IEnumerable<IFunctionDefinition>) mro.Methods)
              {
                if (method != null && (name == null || method.Name == name))
                {
                  // A method is bound when reached through an instance or when it is a class
                  // method, unless it is static; a bound method becomes a method reference,
                  // otherwise a plain function reference.
                  scope.AddFunction(method, null, (typeResult.TypeIsInstance || method.IsClassMethod) && !method.IsStaticMethod ? FunctionReferenceKind.MethodReference : FunctionReferenceKind.FunctionReference, null, null);
                  flag = true;
                }
              }
              foreach (ITypeDefinition nestedType in (IEnumerable<ITypeDefinition>) mro.NestedTypes)
              {
                if (nestedType != null && (name == null || nestedType.Name == name))
                {
                  // Nested types are added as classes, not instances.
                  scope.AddType(nestedType, null, false);
                  flag = true;
                }
              }
            }
          }
          break;

        case ResolverResultKind.Variable:
          if (result is IVariableResolverResult variableResult)
          {
            ITypeDefinition type;
            if ((type = this.ResolveUnknownType(scope, variableResult.Type ?? ModuleLoader.GetBuiltinTypes().GetObjectType(), variableResult.Variable, (IList<Argument>) null)) != null)
            {
              scope.AddType(type, null, variableResult.TypeIsInstance);
              flag |= this.ResolveMembers(scope, name, 0);
            }
          }
          break;
      }
    }
    return flag;
  }

  /// <summary>
  /// Loads a module from a compilation unit with AstModuleLoader, which also returns the base-class
  /// expressions of each type and the annotation expression of each definition. Base-class
  /// expressions are resolved as classes and stored as the type's base types; annotation
  /// expressions are resolved as instances and stored, with their text range, on the function,
  /// parameter, field or variable they annotate. A single request and scope are shared by every
  /// expression, with the request's expression swapped each time, so the scope's expression-type
  /// cache carries over between them. Returns null when loading gives no module.
  /// </summary>
  [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
  [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
  public IModuleDefinition LoadAndResolveModule(
    string sourcePath,
    CompilationUnit compilationUnit,
    bool isEnabled)
  {
    AstModuleLoader loader = new AstModuleLoader();
    Tuple<IModuleDefinition, IDictionary<TypeDefinition, IList<Expression>>, IDictionary<IReflectionDefinition, Expression>> tupleLoad = loader.Load(sourcePath, compilationUnit);
    if (tupleLoad != null)
    {
      IModuleDefinition module = tupleLoad.Item1;
      if (module != null)
      {
        ResolverRequest resolverRequest = null;
        ResolverScope residence = null;
        IDictionary<TypeDefinition, IList<Expression>> baseTypeExpressions = tupleLoad.Item2;
        if (baseTypeExpressions != null)
        {
          // The loop walks a copied array of the entries, so the dictionary can change while
          // resolution runs without breaking the enumeration.
          foreach (KeyValuePair<TypeDefinition, IList<Expression>> keyValuePair in Enumerable.ToArray<KeyValuePair<TypeDefinition, IList<Expression>>>((IEnumerable<KeyValuePair<TypeDefinition, IList<Expression>>>) baseTypeExpressions))
          {
            TypeDefinition key = keyValuePair.Key;
            IList<Expression> expressionList = keyValuePair.Value;
            if (expressionList != null && expressionList.Count > 0)
            {
              List<QuaneniaSoftware.Text.Languages.Python.Reflection.ITypeReference> typeReferenceList = null;
              foreach (Expression startNode in (IEnumerable<Expression>) expressionList)
              {
                if (startNode != null)
                {
                  if (resolverRequest != null)
                  {
                    resolverRequest.Expression = startNode;
                  }
                  else
                  {
                    resolverRequest = new ResolverRequest(startNode);
                    resolverRequest.SourceModulePath = sourcePath;
                  }
                  if (residence == null)
                  {
                    // The scope is created once, on the first expression, around the module being
                    // built; isEnabled false keeps every lookup inside this file and the builtins.
                    residence = new ResolverScope((IResolverRequest) resolverRequest, loader, module, sourcePath, 0);
                    residence.IsEnabled = isEnabled;
                  }
                  // Base classes must resolve to classes, so typeIsInstance is false here.
                  QuaneniaSoftware.Text.Languages.Python.Reflection.ITypeReference typeReference = this.GetExpressionType(residence, startNode, false);
                  // A base like mod.Name that does not resolve gets a type reference built from
                  // text: the module mod is resolved on its own, and when it has a path the
                  // reference points at Name in that module.
                  if (typeReference == null && startNode is AttributeReferenceExpression assertedAttributeRef && assertedAttributeRef.TargetExpression != null && assertedAttributeRef.TargetExpression.Id == 14046 && assertedAttributeRef.Name != null && assertedAttributeRef.Name.Id == 14046)
                  {
                    SimpleName assertedTargetNode = assertedAttributeRef.TargetExpression as SimpleName;
                    SimpleName assertedNameNode = assertedAttributeRef.Name;
                    if (assertedTargetNode != null && !string.IsNullOrEmpty(assertedTargetNode.Text) && assertedNameNode != null && !string.IsNullOrEmpty(assertedNameNode.Text))
                    {
                      string targetText = assertedTargetNode.Text;
                      IModuleResolverResult moduleResult = this.Resolve((IResolverRequest) new ResolverRequest((Expression) assertedTargetNode)
                      {
                        SourceModulePath = residence.Request?.SourceModulePath
                      }).Results.FirstOrDefault<IResolverResult>() as IModuleResolverResult;
                      if (moduleResult != null)
                      {
                        string path = moduleResult.Module?.Path;
                        if (!string.IsNullOrEmpty(path))
                          typeReference = new QuaneniaSoftware.Text.Languages.Python.Reflection.Implementation.TypeReference(path, assertedNameNode.Text);
                      }
                      if (typeReference == null)
                        typeReference = new QuaneniaSoftware.Text.Languages.Python.Reflection.Implementation.TypeReference(((IModuleReference) module).PackagePath + StringTable.v5O(840) + targetText + StringTable.v5O(268), assertedNameNode.Text);
                    }
                  }
                  if (typeReference != null)
                  {
                    if (typeReferenceList == null)
                      typeReferenceList = new List<QuaneniaSoftware.Text.Languages.Python.Reflection.ITypeReference>();
                    typeReferenceList.Add(typeReference);
                  }
                }
              }
              if (typeReferenceList != null)
                key.baseTypes = TypeReferenceCollection.Create(typeReferenceList);
            }
          }
        }
        IDictionary<IReflectionDefinition, Expression> dictionary = tupleLoad.Item3;
        if (dictionary != null)
        {
          foreach (KeyValuePair<IReflectionDefinition, Expression> keyValuePair in Enumerable.ToArray<KeyValuePair<IReflectionDefinition, Expression>>((IEnumerable<KeyValuePair<IReflectionDefinition, Expression>>) dictionary))
          {
            IReflectionDefinition key = keyValuePair.Key;
            if (key != null)
            {
              Expression expression = keyValuePair.Value;
              if (expression != null)
              {
                if (resolverRequest != null)
                {
                  resolverRequest.Expression = expression;
                }
                else
                {
                  resolverRequest = new ResolverRequest(expression);
                  resolverRequest.SourceModulePath = sourcePath;
                }
                if (residence == null)
                {
                  residence = new ResolverScope((IResolverRequest) resolverRequest, loader, module, sourcePath, 0);
                  residence.IsEnabled = isEnabled;
                }
                // An annotation that does not resolve falls back to object, which
                // ResolveUnknownType later refines using the range stored below.
                ITypeDefinition typeDefinition = this.GetExpressionType(residence, expression, true) ?? ModuleLoader.GetBuiltinTypes().GetObjectType();
                TextRange textRange = TextRange.Deleted;
                // A range is stored only when both offsets exist; otherwise it stays Deleted,
                // which ResolveUnknownType treats as no annotation.
                int? startOffset = expression.StartOffset;
                if (startOffset.HasValue)
                {
                  startOffset = expression.EndOffset;
                  if (startOffset.HasValue)
                  {
                    startOffset = expression.StartOffset;
                    int start = startOffset.Value;
                    startOffset = expression.EndOffset;
                    int end = startOffset.Value;
                    textRange = new TextRange(start, end);
                  }
                }
                if (key is FunctionDefinition functionDefinition)
                {
                  functionDefinition.returnType = typeDefinition;
                  functionDefinition.returnTypeExpressionRange = textRange;
                }
                else if (key is ParameterDefinition parameterDefinition)
                {
                  parameterDefinition.typeDefinition = typeDefinition;
                  parameterDefinition.typeExpressionRange = textRange;
                }
                else if (key is FieldDefinition fieldDefinition)
                {
                  fieldDefinition.type = typeDefinition;
                  fieldDefinition.typeExpressionRange = textRange;
                }
                else if (key is ReflectedVariable reflectedVariable)
                {
                  reflectedVariable.type = typeDefinition;
                  reflectedVariable.typeExpressionRange = textRange;
                }
              }
            }
          }
        }
        return module;
      }
    }
    return (IModuleDefinition) null;
  }

  /// <summary>
  /// Deepest import level ResolveImport will follow; the constructor sets 10.
  /// </summary>
  public int MaximumImportRecursionLevel
  {
    get
    {
      return this.maximumImportRecursionLevel;
    }
    set
    {
      this.maximumImportRecursionLevel = value;
    }
  }

  /// <summary>
  /// The project whose active modules and search paths every lookup uses; set once, by the
  /// constructor.
  /// </summary>
  public IProject Project
  {
    get
    {
      return this.project;
    }
    private set
    {
      this.project = value;
    }
  }

  /// <summary>
  /// Answers a request under the instance lock, with a fresh scope each time. With an expression,
  /// the expression is resolved and then: a SelfAndSiblings context lists the members of the
  /// result, as after a dot; a ContainingInvocation context turns it into its invocation form; any
  /// other context returns the raw result. Without an expression only a SelfAndSiblings context is
  /// served, through ResolveContext. A null request throws, and every other failure yields an empty
  /// result set rather than null.
  /// </summary>
  public IResolverResultSet Resolve(IResolverRequest request)
  {
    if (request == null)
      throw new ArgumentNullException(StringTable.v5O(846));
    IResolverResultSet resultSet = null;
    lock (this.syncRoot)
    {
      ResolverScope scope = new ResolverScope(request, new AstModuleLoader(), (IModuleDefinition) null, request.SourceModulePath, 0);
      if (request.Expression != null)
      {
        if (this.ResolveExpression(scope, request.Expression))
        {
          if (request.Context != null && request.Context.Kind == PythonContextKind.SelfAndSiblings)
          {
            this.ResolveMembers(scope, null, 0);
            resultSet = scope.ToResultSet();
          }
          else if (request.Context != null && request.Context.Kind == PythonContextKind.ContainingInvocation)
          {
            if (ResolveContainingInvocation(scope))
              resultSet = scope.ToResultSet();
          }
          else
          {
            resultSet = scope.ToResultSet();
          }
        }
      }
      else if (request.Context != null && request.Context.Kind == PythonContextKind.SelfAndSiblings)
        resultSet = this.ResolveContext(scope);
    }
    if (resultSet == null)
      resultSet = new ResolverResultSet();
    return resultSet;
  }

  /// <summary>
  /// Optional hook that supplies type references for definitions with unknown types; it is read by
  /// GetUnknownReturnType and ResolveEnumeratedElementType.
  /// </summary>
  public Func<IReflectionDefinition, QuaneniaSoftware.Text.Languages.Python.Reflection.ITypeReference> UnknownReturnTypeReferenceCallback
  {
    get
    {
      return this.unknownReturnTypeReferenceCallback;
    }
    set
    {
      this.unknownReturnTypeReferenceCallback = value;
    }
  }
}
