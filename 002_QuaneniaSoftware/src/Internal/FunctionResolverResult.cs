/*
 * Holds the outcome of resolving a name to a function: the function definition, the name it was
 * reached under, how it was referenced, the type it was found on, whether that type stands for an
 * instance, and the arguments of an invocation. Only the constructor assigns the fields and every
 * setter is private, so an instance does not change once built. Clone makes a new instance rather
 * than renaming this one.
 */
namespace QuaneniaSoftware.Internal
{
	using QuaneniaSoftware.Text.Languages.Python.Ast.Implementation;
	using QuaneniaSoftware.Text.Languages.Python.Reflection;
	using QuaneniaSoftware.Text.Languages.Python.Resolution;
	using System;
	using System.Collections.Generic;

	/// <summary>
	/// An implementation of a <see cref="IFunctionResolverResult"/>.
	/// </summary>
	internal class FunctionResolverResult : ResolverResultBase, IFunctionResolverResult, IResolverResult
	{
		private string name; // = null
		private ITypeDefinition type; // = null
		private bool typeIsInstance; // = false
		private IFunctionDefinition function; // = null
		private IList<Argument> invocationArguments; // = null
		private FunctionReferenceKind referenceKind; // = 0

		/// <summary>
		/// A null name falls back to the function's own name. The function itself must not be null
		/// and throws otherwise; type and invocationArguments may be null.
		/// </summary>
		public FunctionResolverResult(IFunctionDefinition function, string name, FunctionReferenceKind referenceKind, ITypeDefinition type, bool typeIsInstance, IList<Argument> invocationArguments)
		{
			if (function == null)
			{
				throw new ArgumentNullException(StringTable.GetString(364));
			}
			Function = function;
			this.name = (name ?? function.Name);
			ReferenceKind = referenceKind;
			this.type = type;
			this.typeIsInstance = typeIsInstance;
			InvocationArguments = invocationArguments;
		}

		/// <summary>
		/// A null name keeps the current Name. Every other value is carried over as is, so the
		/// clone shares the same argument list object rather than a copy.
		/// </summary>
		public override IResolverResult Clone(string name)
		{
			return new FunctionResolverResult(Function, name ?? Name, ReferenceKind, Type, TypeIsInstance, InvocationArguments);
		}

		public IFunctionDefinition Function
		{
			get
			{
				return function;
			}
			private set
			{
				if (function != value)
				{
					function = value;
				}
			}
		}

		public IList<Argument> InvocationArguments
		{
			get
			{
				return invocationArguments;
			}
			private set
			{
				invocationArguments = value;
			}
		}

		public override ResolverResultKind Kind
		{
			get
			{
				return ResolverResultKind.Function;
			}
		}

		public override string Name
		{
			get
			{
				return name;
			}
		}

		public FunctionReferenceKind ReferenceKind
		{
			get
			{
				return referenceKind;
			}
			private set
			{
				if (referenceKind != value)
				{
					referenceKind = value;
				}
			}
		}

		public override string ToString()
		{
			return StringTable.GetString(384) + Name + StringTable.GetString(234);
		}

		public override ITypeDefinition Type
		{
			get
			{
				return type;
			}
		}

		public override bool TypeIsInstance
		{
			get
			{
				return typeIsInstance;
			}
		}
	}
}
