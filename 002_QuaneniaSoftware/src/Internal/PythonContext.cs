/*
 * Carries what is known about a position in a Python text snapshot. The offset and kind are fixed
 * when the context is made. Optional details such as the containing AST node, argument position,
 * target expression and project are set later by code in the same assembly through internal
 * setters. Resolve turns the context into a request to the project's resolver, tagged with the
 * file name of the snapshot's document. Equals and GetHashCode let contexts act as keys: an
 * initialization range, when present, decides identity, and otherwise the offset and kind do.
 */
using QuaneniaSoftware.Text;
using QuaneniaSoftware.Text.Languages.Python;
using QuaneniaSoftware.Text.Languages.Python.Ast.Implementation;
using QuaneniaSoftware.Text.Languages.Python.Reflection;
using QuaneniaSoftware.Text.Languages.Python.Resolution;
using QuaneniaSoftware.Text.Languages.Python.Resolution.Implementation;
using QuaneniaSoftware.Text.Parsing;
using System;

namespace QuaneniaSoftware.Internal
{
	internal class PythonContext : IPythonContext
	{
		private IAstNode containingAstNode;

		private Nullable<int> argumentIndex;

		private Nullable<TextSnapshotOffset> argumentListSnapshotOffset;

		private Nullable<TextSnapshotOffset> argumentSnapshotOffset;

		private Nullable<TextSnapshotRange> initializationSnapshotRange;

		/// <summary>
		/// Kind and SnapshotOffset have private setters, so they change only in the constructor.
		/// </summary>
		private PythonContextKind kind;

		private IPythonContextLocation location;

		private IProject project;

		private TextSnapshotOffset snapshotOffset;

		private Expression targetExpression;

		private Nullable<TextSnapshotOffset> targetSnapshotOffset;

		public Nullable<int> ArgumentIndex
		{
			get
			{
				return this.argumentIndex;
			}
			internal set
			{
				this.argumentIndex = value;
			}
		}

		public Nullable<TextSnapshotOffset> ArgumentListSnapshotOffset
		{
			get
			{
				return this.argumentListSnapshotOffset;
			}
			internal set
			{
				this.argumentListSnapshotOffset = value;
			}
		}

		public Nullable<TextSnapshotOffset> ArgumentSnapshotOffset
		{
			get
			{
				return this.argumentSnapshotOffset;
			}
			internal set
			{
				this.argumentSnapshotOffset = value;
			}
		}

		public IAstNode ContainingAstNode
		{
			get
			{
				return this.containingAstNode;
			}
			internal set
			{
				this.containingAstNode = value;
			}
		}

		public Nullable<TextSnapshotRange> InitializationSnapshotRange
		{
			get
			{
				return this.initializationSnapshotRange;
			}
			internal set
			{
				this.initializationSnapshotRange = value;
			}
		}

		public PythonContextKind Kind
		{
			get
			{
				return this.kind;
			}
			private set
			{
				this.kind = value;
			}
		}

		public IPythonContextLocation Location
		{
			get
			{
				return this.location;
			}
			internal set
			{
				this.location = value;
			}
		}

		public IProject Project
		{
			get
			{
				return this.project;
			}
			internal set
			{
				this.project = value;
			}
		}

		public Nullable<TextSnapshotOffset> TargetSnapshotOffset
		{
			get
			{
				return this.targetSnapshotOffset;
			}
			internal set
			{
				this.targetSnapshotOffset = value;
			}
		}

		public TextSnapshotOffset SnapshotOffset
		{
			get
			{
				return this.snapshotOffset;
			}
			private set
			{
				this.snapshotOffset = value;
			}
		}

		public Expression TargetExpression
		{
			get
			{
				return this.targetExpression;
			}
			internal set
			{
				this.targetExpression = value;
			}
		}

		public PythonContext(TextSnapshotOffset snapshotOffset, PythonContextKind kind)
		{
			// A deleted offset is refused, so every context refers to a live position in a
			// snapshot.
			if (snapshotOffset.IsDeleted)
			{
				throw new ArgumentNullException(StringTable.v5O(65430));
			}
			this.SnapshotOffset = snapshotOffset;
			this.Kind = kind;
		}

		/// <summary>
		/// Equality looks at the initialization range; two contexts with no range are equal
		/// only when their offsets and kinds match.
		/// </summary>
		public override bool Equals(object obj)
		{
			PythonContext other = obj as PythonContext;
			if (other == null)
			{
				return false;
			}
			Nullable<TextSnapshotRange> initializationSnapshotRange = other.InitializationSnapshotRange;
			Nullable<TextSnapshotRange> nullable = this.InitializationSnapshotRange;
			// A context with a range never equals one without a range, even at the same offset and
			// of the same kind.
			if (!(initializationSnapshotRange.HasValue == nullable.HasValue))
			{
				return false;
			}
			if (!initializationSnapshotRange.HasValue)
			{
				return this.SnapshotOffset.Equals(other.SnapshotOffset) && this.Kind == other.Kind;
			}
			// When both have ranges, offsets and kinds are not compared, so two contexts of
			// different kinds over the same range are equal.
			return initializationSnapshotRange.GetValueOrDefault() == nullable.GetValueOrDefault();
		}

		/// <summary>
		/// Hashes the initialization range, which Equals compares when there is one; otherwise the offset.
		/// </summary>
		public override int GetHashCode()
		{
			Nullable<TextSnapshotRange> initializationSnapshotRange = this.InitializationSnapshotRange;
			if (initializationSnapshotRange.HasValue)
			{
				return initializationSnapshotRange.GetValueOrDefault().GetHashCode();
			}
			TextSnapshotOffset snapshotOffset = this.SnapshotOffset;
			// Kind is left out of the hash; contexts that Equals matches on offset and kind still
			// hash alike because they share the offset.
			return snapshotOffset.GetHashCode();
		}

		public IResolverResultSet Resolve()
		{
			// A missing project or resolver yields null rather than an empty result set, so
			// callers must check for null.
			if (this.Project == null)
			{
				return null;
			}
			IResolver resolver = this.Project.Resolver;
			if (resolver == null)
			{
				return null;
			}
			// The request carries this context along with the target expression, which stays null
			// if it was never set.
			ResolverRequest resolverRequest = new ResolverRequest(this.TargetExpression)
			{
				Context = this
			};
			TextSnapshotOffset snapshotOffset = this.SnapshotOffset;
			ResolverRequest resolverRequest1 = resolverRequest;
			ITextSnapshot snapshot = snapshotOffset.Snapshot;
			string fileName;
			// A missing snapshot or document leaves SourceModulePath null instead of throwing.
			if (snapshot != null)
			{
				ITextDocument document = snapshot.Document;
				if (document != null)
				{
					fileName = document.FileName;
				}
				else
				{
					fileName = null;
				}
			}
			else
			{
				fileName = null;
			}
			resolverRequest1.SourceModulePath = fileName;
			return resolver.Resolve(resolverRequest);
		}
	}
}
