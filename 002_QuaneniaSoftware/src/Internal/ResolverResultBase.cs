using System;
using QuaneniaSoftware.Text;
using QuaneniaSoftware.Text.Parsing;
using QuaneniaSoftware.Text.Languages.Python.Reflection;
using QuaneniaSoftware.Text.Languages.Python.Resolution;
using QuaneniaSoftware.Text.Languages.Python.Resolution.Implementation;
using QuaneniaSoftware.Text.Languages.Python.Reflection.Implementation;
using QuaneniaSoftware.Text.Languages.Python.Ast;
using QuaneniaSoftware.Text.Languages.Python.Ast.Implementation;

namespace QuaneniaSoftware.Internal {
   /// <summary>
   /// Provides a base implementation for an <see cref="IResolverResult"/>.
   /// </summary>
   internal abstract class ResolverResultBase : IResolverResult {
      /// <summary>
      /// Clones the result with the reference to the specified name.
      /// </summary>
      /// <param name="name">The updated indentifier.</param>
      /// <returns>A new <see cref="IResolverResult"/>.</returns>
      public abstract IResolverResult Clone(string name);

      /// <summary>
      /// Gets a <see cref="ResolverResultKind"/>.
      /// </summary>
      public abstract ResolverResultKind Kind { get; }

      /// <summary>
      /// Gets the name.
      /// </summary>
      public abstract string Name { get; }

      /// <summary>
      /// Gets the <see cref="ITypeDefinition"/>.
      /// </summary>
      public abstract ITypeDefinition Type { get; }

      /// <summary>
      /// Gets a value indicating whether the <see cref="IResolverResult"/> instance is an instance of <see cref="Type"/>.
      /// </summary>
      public abstract bool TypeIsInstance { get; }
   } // ResolverResultBase
} // QuaneniaSoftware.Internal
