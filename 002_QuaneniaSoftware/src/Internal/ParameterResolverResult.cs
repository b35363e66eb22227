/*
 * Records that a name resolved to a parameter definition, along with the type supplied for it and
 * whether that type stands for an instance. Fields are assigned only in the constructor, so an
 * instance does not change once built.
 */
namespace QuaneniaSoftware.Internal
{
	using QuaneniaSoftware.Text.Languages.Python.Reflection;
	using QuaneniaSoftware.Text.Languages.Python.Resolution;
	using System;

	/// <summary>
	/// An implementation of a <see cref="IParameterResolverResult"/>.
	/// </summary>
	internal class ParameterResolverResult : ResolverResultBase, IParameterResolverResult, IResolverResult
	{
		private string name; // = null
		private ITypeDefinition type; // = null
		private bool typeIsInstance; // = false
		private IParameterDefinition parameter; // = null

		/// <summary>
		/// A null name falls back to the parameter's own name. The parameter must not be null and
		/// throws otherwise; type may be null.
		/// </summary>
		public ParameterResolverResult(IParameterDefinition parameter, string name, ITypeDefinition type, bool typeIsInstance)
		{
			if (parameter == null)
			{
				throw new ArgumentNullException(StringTable.GetString(592));
			}
			Parameter = parameter;
			this.name = (name ?? parameter.Name);
			this.type = type;
			this.typeIsInstance = typeIsInstance;
		}

		/// <summary>
		/// A null name keeps the current Name; the parameter, type and instance flag carry over.
		/// </summary>
		public override IResolverResult Clone(string name)
		{
			return new ParameterResolverResult(Parameter, name ?? Name, Type, TypeIsInstance);
		}

		public override ResolverResultKind Kind
		{
			get
			{
				return ResolverResultKind.Parameter;
			}
		}

		public override string Name
		{
			get
			{
				return name;
			}
		}

		public IParameterDefinition Parameter
		{
			get
			{
				return parameter;
			}
			private set
			{
				parameter = value;
			}
		}

		public override string ToString()
		{
			return StringTable.GetString(614) + Name + StringTable.GetString(234);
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
