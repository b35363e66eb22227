namespace QuaneniaSoftware.Internal {
   using System.Collections.Generic;
   using QuaneniaSoftware.Text;
   using QuaneniaSoftware.Text.Parsing;
   using QuaneniaSoftware.Text.Languages.Python.Reflection;
   using QuaneniaSoftware.Text.Languages.Python.Resolution;

   /// <summary>
   /// Provides a concrete implementation for an <see cref="IResolverResultCollection"/>.
   /// </summary>
   internal class ResolverResultList : List<IResolverResult>, IResolverResultCollection {} // ResolverResultList
} // QuaneniaSoftware.Internal
