using System;
using System.Windows;

namespace Melmevo.VBOXTestSuite.MiningCornerAnalysis
{
    /// <summary>
    /// How a settings table column's cells are aligned; the settings view right-aligns (with one
    /// decimal place) the columns of properties that carry the Right alignment.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class AlignmentAttribute : Attribute
    {
        public AlignmentAttribute(TextAlignment alignment)
        {
            Alignment = alignment;
        }

        public TextAlignment Alignment { get; }
    }
}
