// An AST node for a dotted name that an import binds, with its alias.
using System;
using System.Collections.Generic;
using QuaneniaSoftware.Text.Parsing;

namespace QuaneniaSoftware.Text.Languages.Python.Ast.Implementation
{
    /// <summary>Represents a name in an import statement (<c>a.b.c</c> or <c>x as y</c>).</summary>
    public class BoundName : Expression
    {
        public override int Id => PyNodeId.BoundName;

        /// <summary>Gets or sets the name as written (a dotted name, with any leading dots of a relative import).</summary>
        public string Original { get; set; }

        /// <summary>Gets or sets the alias given with <c>as</c>, or <see langword="null"/>.</summary>
        public string Binding { get; set; }

        /// <summary>Gets the first part of the dotted name, without leading dots: the name that <c>import a.b</c> binds.</summary>
        public string ResolvedFirstName
        {
            get
            {
                if (this.Original == null)
                    return null;
                string name = this.Original.TrimStart('.');
                int dot = name.IndexOf('.');
                return (dot >= 0) ? name.Substring(0, dot) : name;
            }
        }

        /// <summary>Gets the name that the import binds in the scope: the alias, else the first part of the name.</summary>
        public string ResolvedBinding => this.Binding ?? this.ResolvedFirstName;

        public override string ToString() => (this.Binding != null) ? this.Original + " as " + this.Binding : this.Original;

        public override string Value => string.Format(System.Globalization.CultureInfo.CurrentCulture, @"{0} ({1})", this.GetType().Name, this.ToString());
    }
}
