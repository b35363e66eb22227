namespace QuaneniaSoftware.Text.Languages.Python.Implementation {
	using QuaneniaSoftware.Windows.Controls.SyntaxEditor;
	using QuaneniaSoftware.Windows.Controls.SyntaxEditor.Implementation;
	using System;
	using System.Diagnostics.CodeAnalysis;
	
	/// <summary>
	/// Provides auto indent behavior.
	/// </summary>
	public class PythonIndentProvider : DelimiterIndentProvider {
	
		/// <summary>
		/// Initializes a new instance.
		/// </summary>
		public PythonIndentProvider() {
	
			// Square braces only get the delimiter indent behavior when this is on; curly braces
			// are handled without a flag.
			this.CanAutoIndentSquareBraces = true;
			this.CloseCurlyBraceTokenId = (Int32?)PythonTokenId.DelimiterCurlyBraceClose;
			// A close delimiter typed on its own line moves back one level from the content above
			// it.
			this.CloseDelimiterIndentLevel = 1;
			this.CloseSquareBraceTokenId = (Int32?)PythonTokenId.DelimiterSquareBraceClose;
			this.OpenCurlyBraceTokenId = (Int32?)PythonTokenId.DelimiterCurlyBraceOpen;
			this.OpenSquareBraceTokenId = (Int32?)PythonTokenId.DelimiterSquareBraceOpen;
		}
		
		/// <summary>
		/// Evaluates whether a close parenthesis is found while going backwards.
		/// </summary>
		/// <param name="reader">The <see cref="QuaneniaSoftware.Text.ITextSnapshotReader" /> to use when reading tokens.</param>
		/// <returns><c>true</c> if a close parenthesis is found while going backwards; otherwise, <c>false</c>.</returns>
		private static bool IsParenthesisCloseEncountered(QuaneniaSoftware.Text.ITextSnapshotReader reader) {
			
			if (!reader.IsAtSnapshotStart) {
				// Peeks rather than reads, so the reader only moves past comments and white space;
				// a close parenthesis is reported without consuming it.
				for (QuaneniaSoftware.Text.Lexing.IToken token = reader.PeekTokenReverse(); token != null; token = reader.PeekTokenReverse()) {
					switch (token.Id) {
						
						case (Int32)PythonTokenId.DelimiterParenthesisClose:
							return true;
						
						case (Int32)PythonTokenId.Comment:
						case (Int32)PythonTokenId.SpaceWhite:
							reader.GoToPreviousToken();
							continue;
					}
					// Any other token, including a new line, ends the search with no match.
					break;
				}
			}
			return false;
		}
		
		/// <summary>
		/// Evaluates whether a dictionary entry that starts after an open curly brace is encountered while going backwards.
		/// </summary>
		/// <param name="reader">The <see cref="QuaneniaSoftware.Text.ITextSnapshotReader" /> to use when reading tokens.</param>
		/// <returns><c>true</c> if a dictionary entry is encountered while going backwards; otherwise, <c>false</c>.</returns>
		private static bool IsDictionaryEntryEncountered(QuaneniaSoftware.Text.ITextSnapshotReader reader) {
			
			if (!reader.IsAtSnapshotStart) {
				// Tracks whether a comma has been seen since the last colon, so the walk only
				// accepts alternating "key: value," pairs back to the open brace.
				Boolean hasBeenEncountered = false;
				for (QuaneniaSoftware.Text.Lexing.IToken token = reader.PeekTokenReverse(); token != null; token = reader.PeekTokenReverse()) {
					switch (token.Id) {
						
						case (Int32)PythonTokenId.Comment:
						case (Int32)PythonTokenId.NewLine:
						case (Int32)PythonTokenId.SpaceWhite:
							reader.GoToPreviousToken();
							break;
						
						case (Int32)PythonTokenId.DelimiterCurlyBraceClose:
							return false;
						
						case (Int32)PythonTokenId.DelimiterComma:
							// Two commas with no colon between them is not a dictionary entry.
							if (hasBeenEncountered) return false;
							hasBeenEncountered = true;
							reader.GoToPreviousToken();
							break;
						
						case (Int32)PythonTokenId.DelimiterColon:
							if (hasBeenEncountered) {
								hasBeenEncountered = false;
								reader.GoToPreviousToken();
							}
							else return false;
							break;
						
						case (Int32)PythonTokenId.DelimiterCurlyBraceOpen:
							// Leaves the reader just after the brace so the caller can take the
							// column of the first entry.
							reader.Offset = token.EndOffset;
							return true;
						
						default:
							// Relies on the operator token ids being contiguous between
							// OperatorAddition and OperatorUnaryMinus; reordering the token ids
							// would change which tokens are skipped.
							if ((token.Id >= (Int32)PythonTokenId.OperatorAddition) && (token.Id <= (Int32)PythonTokenId.OperatorUnaryMinus)) {
								reader.GoToPreviousToken();
								break;
							}
							return false;
					}
				}
			}
			return false;
		}
		
		/// <summary>
		/// Evaluates whether the token is a statement token that ends a block.
		/// </summary>
		private static bool IsStatementToken(int tokenId) {
			// Only these keywords count as ending a block, so the next line is dedented one level.
			switch (tokenId) {
				case (Int32)PythonTokenId.Break:
				case (Int32)PythonTokenId.Continue:
				case (Int32)PythonTokenId.Pass:
				case (Int32)PythonTokenId.Raise:
				case (Int32)PythonTokenId.Return:
					return true;
			}
			
			return false;
		}
		
		/// <summary>
		/// Evaluates whether the line at the specified reader has a statement token that ends a block before the reader.
		/// </summary>
		/// <param name="reader">The <see cref="QuaneniaSoftware.Text.ITextSnapshotReader" /> to use when reading tokens.</param>
		/// <returns><c>true</c> if the line at the specified reader has a statement token that ends a block; otherwise, <c>false</c>.</returns>
		private static bool PerformReverseUnindent(QuaneniaSoftware.Text.ITextSnapshotReader reader) {
			
			// Read tokens back to the start of the line...
			while (!reader.IsAtSnapshotLineStart) {
				QuaneniaSoftware.Text.Lexing.IToken token = reader.PeekTokenReverse();
				// A null token means the snapshot start was reached before the line start.
				if (token == null) return false;
				
				if (IsStatementToken(token.Id)) return true;
				
				reader.ReadTokenReverse();
			}
			
			return false;
		}
		
		/// <summary>
		/// Evaluates whether a token matching the predicate is found on the current line while going backwards.
		/// </summary>
		/// <param name="reader">The <see cref="QuaneniaSoftware.Text.ITextSnapshotReader" /> to use when reading tokens.</param>
		/// <param name="predicate">A <see cref="Func&lt;QuaneniaSoftware.Text.Lexing.IToken, bool&gt;" /> predicate delegate that determines when to stop the search and return a result.</param>
		/// <returns><c>true</c> if a matching token is found while going backwards; otherwise, <c>false</c>.</returns>
		private static bool PerformUnindentCheck(QuaneniaSoftware.Text.ITextSnapshotReader reader, Func<QuaneniaSoftware.Text.Lexing.IToken, Boolean> predicate) {
			
			// Read the previous token...
			if (reader.GoToPreviousToken()) {
				// The first pass uses the token the reader is already on, so that token is tested
				// before any further reverse reads.
				for (QuaneniaSoftware.Text.Lexing.IToken token = reader.Token; token != null; token = reader.ReadTokenReverse()) {
					
					// If this is an end new line delimiter...
					if (token.Id == (Int32)PythonTokenId.NewLineEnd) return false;
					
					if (predicate(token)) return true;
				}
			}
			
			return false;
		}
		
		/// <summary>
		/// Gets whether a line is being auto indented.
		/// </summary>
		/// <param name="snapshotOffset"><see cref="QuaneniaSoftware.Text.TextSnapshotOffset" /> that indicates the current location in the current line being auto indented.</param>
		/// <param name="defaultAmount">The default indent amount for the region.</param>
		/// <returns>Number of characters to indent.</returns>
		[SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
		public override Int32 GetIndentAmount(QuaneniaSoftware.Text.TextSnapshotOffset snapshotOffset, Int32 defaultAmount) {
			
			// Sanity check
			if (snapshotOffset.IsDeleted) return defaultAmount;
			QuaneniaSoftware.Text.ICodeDocument document = snapshotOffset.Snapshot.Document as QuaneniaSoftware.Text.ICodeDocument;
			if (document == null) return defaultAmount;
			
			QuaneniaSoftware.Text.ITextSnapshotReader reader = snapshotOffset.Snapshot.GetReader(snapshotOffset.Offset);
			if (reader == null) return defaultAmount;
			
			// Read the previous token...
			if (!reader.GoToPreviousToken()) return defaultAmount;
			QuaneniaSoftware.Text.Lexing.IToken token = reader.Token;
			
			if (token != null) {
				
				// If this is a new line at the end of the line, the indentation is going to a new line so we should read token reverse and get the token before the new line
				if (token.Id == (Int32)PythonTokenId.NewLine && token.EndOffset == snapshotOffset.Offset) 
				{
					token = reader.ReadTokenReverse();
				}
				
				// Set when something other than white space, a comment or a close delimiter was
				// seen after an opener, so the new line aligns to the opener's column instead of
				// adding a tab.
				Boolean connectedStatementsActive = false;
				Boolean isNegativeIndented = false;
				Boolean unindentActive = false;
				Int32 curlyBraceCount = 0;
				Int32 parenthesisCount = 0;
				Int32 squareBraceCount = 0;
				
				// Walk backwards until a non-white-space token...
				for (; token != null; token = reader.ReadTokenReverse()) {
					switch (token.Id) {

						// Ignored formatting tokens...
						case (Int32)PythonTokenId.Comment:
						case (Int32)PythonTokenId.SpaceWhite:
							continue;
						
						// End of a logical line
						case (Int32)PythonTokenId.NewLineEnd:
							// An end of logical line inside an unclosed pair is part of the same
							// statement, so the walk keeps going backwards.
							if ((curlyBraceCount != 0) || (parenthesisCount != 0) || (squareBraceCount != 0)) {
								continue;
							}
							// Reached the previous statement without finding a delimiter or colon,
							// so the current indent is kept.
							return defaultAmount;
						
						case (Int32)PythonTokenId.OperatorUnaryMinus:
							connectedStatementsActive = true;
							continue;
						
						case (Int32)PythonTokenId.DelimiterCurlyBraceClose:
							curlyBraceCount += 1;
							continue;
						
						case (Int32)PythonTokenId.DelimiterParenthesisClose:
							parenthesisCount += 1;
							continue;
						
						case (Int32)PythonTokenId.DelimiterSquareBraceClose:
							squareBraceCount += 1;
							continue;
						
						case (Int32)PythonTokenId.DelimiterCurlyBraceOpen:
							
							// If there is no matching close curly brace...
							if (curlyBraceCount == 0) {
								
								// If tokens follow the open curly brace...
								if (connectedStatementsActive || isNegativeIndented) {
									
									// Indent relative to column
									return new TextSnapshotOffset(reader.Snapshot, token.EndOffset).Column;
								}
								else {
									
									// Opener at line end: indent one tab past the default, e.g. 4
									// + 4 = 8.
									return defaultAmount + document.TabSize;
								}
							}
							else {
								
								// Matched a close brace seen earlier; the pair is balanced.
								curlyBraceCount = Math.Max(0, curlyBraceCount - 1);
								
								if ((curlyBraceCount == 0) && (parenthesisCount == 0) && (squareBraceCount == 0)) {
									if (PerformReverseUnindent(reader)) {
										
										// A balanced bracket group on a line that ended a block
										// dedents one tab, clamped at zero, e.g. 4 - 4 = 0 and 2 -
										// 4 gives 0.
										return Math.Max(0, reader.SnapshotLine.IndentAmount - document.TabSize);
									}
									else return reader.SnapshotLine.IndentAmount;
								}
								else continue;
							}
						
						case (Int32)PythonTokenId.DelimiterParenthesisOpen:
							
							// If there is no matching close parenthesis...
							if (parenthesisCount == 0) {
								
								// If the line is a function definition, use a double indent
								if (PerformUnindentCheck(reader, t => t.Id == (Int32)PythonTokenId.Def)) {
									return defaultAmount + (2 * document.TabSize);
								}
								if (connectedStatementsActive || isNegativeIndented) {
									
									// Indent relative to column
									return new TextSnapshotOffset(reader.Snapshot, token.EndOffset).Column;
								}
								else {
									
									return defaultAmount + document.TabSize;
								}
							}
							else {
								
								parenthesisCount = Math.Max(0, parenthesisCount - 1);
								
								if ((curlyBraceCount == 0) && (parenthesisCount == 0) && (squareBraceCount == 0)) {
									if (PerformReverseUnindent(reader)) {
										
										return Math.Max(0, reader.SnapshotLine.IndentAmount - document.TabSize);
									}
									else return reader.SnapshotLine.IndentAmount + (unindentActive ? document.TabSize : 0);
								}
								else continue;
							}
						
						case (Int32)PythonTokenId.DelimiterSquareBraceOpen:
							
							// If there is no matching close square brace...
							if (squareBraceCount == 0) {
								
								// If tokens follow the open square brace...
								if (connectedStatementsActive || isNegativeIndented) {
									
									// Indent relative to column
									return new TextSnapshotOffset(reader.Snapshot, token.EndOffset).Column;
								}
								else {
									
									return defaultAmount + document.TabSize;
								}
							}
							else {
								
								squareBraceCount = Math.Max(0, squareBraceCount - 1);
								
								if ((curlyBraceCount == 0) && (parenthesisCount == 0) && (squareBraceCount == 0)) {
									if (PerformReverseUnindent(reader)) {
										
										return Math.Max(0, reader.SnapshotLine.IndentAmount - document.TabSize);
									}
									else return reader.SnapshotLine.IndentAmount;
								}
								else continue;
							}
						
						case (Int32)PythonTokenId.DelimiterColon:
							
							// If in any braces...
							if ((curlyBraceCount != 0) || (parenthesisCount != 0) || (squareBraceCount != 0)) {
								continue;
							}
							
							unindentActive = true;
							
							// Do not indent if tokens follow the colon
							if (connectedStatementsActive || isNegativeIndented) {
								// A colon followed by code on the same line does not open an
								// indented body.
								unindentActive = false;
							}
							
							if (IsParenthesisCloseEncountered(reader)) {
								
								// A parameter list precedes the colon, so the walk continues to
								// the matching open parenthesis, which adds the tab through
								// unindentActive.
								continue; // a parameter list precedes the colon
							}
							else {
								
								if (IsDictionaryEntryEncountered(reader)) {

									// Indent to the character that appears right after the open curly brace
									return new TextSnapshotOffset(reader.Snapshot, reader.Offset).Column;
								}
								else {

									// A colon at line end adds one tab, e.g. 4 + 4 = 8; with code
									// after the colon the default is kept.
									return defaultAmount + (unindentActive ? document.TabSize : 0);
								}
							}
						
						case (Int32)PythonTokenId.DelimiterComma:
							// A comma only marks later openers as having content through the code
							// below, like any other token.
							break;
					}
					
					// Only block-ending keywords seen before any opener or colon reach this point,
					// since those cases return or continue earlier.
					if (IsStatementToken(token.Id)) {
						
						// Return one level earlier
						return Math.Max(0, defaultAmount - document.TabSize);
						
					}
					else {
						
						isNegativeIndented = true;
					}
				}
			}
			
			// Maintain indentation
			return defaultAmount;
		}
		
		/// <summary>
		/// Gets the supported indent mode.
		/// </summary>
		public override IndentMode Mode {
			get { return IndentMode.Smart; }
		}
	}
}
