// Stand-in for the QuaneniaSoftware SyntaxEditor's DelimiterIndentProvider: the base of a smart indent provider that knows a language's bracket tokens.
using System;
using System.Collections.Generic;

namespace QuaneniaSoftware.Windows.Controls.SyntaxEditor.Implementation
{
    public class DelimiterIndentProvider
    {
        public bool CanAutoIndentSquareBraces { get; set; }
        public int? OpenCurlyBraceTokenId { get; set; }
        public int? CloseCurlyBraceTokenId { get; set; }
        public int? OpenSquareBraceTokenId { get; set; }
        public int? CloseSquareBraceTokenId { get; set; }
        public int CloseDelimiterIndentLevel { get; set; }

        /// <summary>The indent of a new line at the offset: here the default amount (a language works it out).</summary>
        public virtual int GetIndentAmount(QuaneniaSoftware.Text.TextSnapshotOffset snapshotOffset, int defaultAmount)
        {
            return defaultAmount;
        }

        public virtual IndentMode Mode { get { return IndentMode.Block; } }
    }
}
