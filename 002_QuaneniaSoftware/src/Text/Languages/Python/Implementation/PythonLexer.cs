namespace QuaneniaSoftware.Text.Languages.Python.Implementation
{
	using QuaneniaSoftware.Text;
	using QuaneniaSoftware.Text.Lexing;
	using QuaneniaSoftware.Text.Lexing.Implementation;
	using QuaneniaSoftware.Text.RegularExpressions;
	using System;
	using System.Collections.Generic;
	using System.Diagnostics.CodeAnalysis;
	using System.Globalization;

	/// <summary>
	/// Provides a lexical analyzer (lexer) implementation for the Python programming language.
	/// </summary>
	[SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId="Lexer")]
	public class PythonLexer : MergableLexerBase
	{
		// Member variables
		private LexicalStateCollection lexicalStateCollection;
		/// <summary>
		/// '\r' is not in this set. It is grouped into Whitespace tokens, and only these characters
		/// produce NewLine tokens and end comments and single-line strings.
		/// </summary>
		private char[] newLineCharacters = new char[] { '\n', '\u0085', '\u2028', '\u2029' };
		/// <summary>
		/// This dictionary is shared by every lexer instance. It maps each keyword's description
		/// text to its token id and is filled only once, by the first constructor that finds it
		/// empty.
		/// </summary>
		private static Dictionary<string, int> keywordTokenIds = new Dictionary<string, int>();
		
		/// <summary>
		/// Initializes a new instance of the <see cref="PythonLexer"/> class.
		/// </summary>
		[SuppressMessage("Microsoft.Globalization", "CA1304:SpecifyCultureInfo", MessageId = "System.String.ToLower")]
		[SuppressMessage("Microsoft.Globalization", "CA1308:NormalizeStringsToUppercase")]
		public PythonLexer()
		{
			this.KeyCore = "Python";
			this.TokenIdProviderCore = new PythonTokenId();
			this.LexicalStateIdProviderCore = new PythonLexicalStateId();
			this.lexicalStateCollection = new LexicalStateCollection(this);
			
			// The lexer has a single programmatic state, which is both the only entry in the
			// collection and the default state.
			ProgrammaticLexicalState programmaticLexicalState = new ProgrammaticLexicalState(PythonLexicalStateId.Default, "Default");
			this.LexicalStates.Add(programmaticLexicalState);
			this.DefaultLexicalStateCore = programmaticLexicalState;

			// The lock keeps two lexers built at the same time from filling the shared dictionary
			// twice or reading it half-filled.
			lock (keywordTokenIds)
			{
				if (keywordTokenIds.Count == 0)
				{
					for (int id = this.TokenIdProviderCore.MinId; id <= this.TokenIdProviderCore.MaxId; id++)
					{
						// Only ids classified as keywords are added, so the description text of
						// each keyword id must be the exact source word for lookup to find it.
						if (PythonTokenId.IsKeywordClassificationType(id))
							keywordTokenIds[this.TokenIdProviderCore.GetDescription(id)] = id;
					}
				}
			}
		}
		
		/// <summary>
		/// Determines if the characters starting at the reader's current position match the specified terminator.
		/// </summary>
		/// <param name="reader">A <see cref="ITextBufferReader" />.</param>
		/// <param name="terminator">The terminator to compare against.</param>
		/// <returns>
		/// <c>True</c> if the match succeeds; otherwise, <c>false</c>.
		/// </returns>
		private bool CompareTerminator(ITextBufferReader reader, string terminator)
		{
			// Count length read
			int length = 0;
			
			// Try to read terminator
			for (int i = 0; i < terminator.Length; i++)
			{
				if (reader.Peek() == terminator[i])
				{
					length++;
					reader.Read();
				}
			}
			
			// We've matched all of the terminator characters
			if (length == terminator.Length)
				return true;
			
			// Reset position
			while (length-- > 0)
				reader.ReadReverse();
			
			return false;
		}
		
		/// <summary>
		/// Determines if the next non-whitespace character matches one of the specified characters.
		/// </summary>
		/// <param name="reader">A <see cref="ITextBufferReader" />.</param>
		/// <param name="allowedChars">The allowed characters to compare against.</param>
		/// <returns>
		/// <c>True</c> if the next non-whitespace character is one of those in the <i>allowedChars</i> parameter;
		/// otherwise, <c>false</c>.
		/// </returns>
		private bool CompareWhiteSpaceKeyword(ITextBufferReader reader, params char[] allowedChars)
		{
			// Keep track of the original offset so we can back pedal later
			int originalOffset = reader.Offset;
			
			// Initialize with whitespace characters
			char[] nonWhitespaceChars = new char[] { ' ', '\t', '\\', '\n', '\u0085', '\u2028', '\u2029' };
			
			// Read as long as we're at whitespace
			bool matched = false;
			while (true)
			{
				// Stop if we're at the end
				if (reader.IsAtEnd)
				{
					matched = false;
					break;
				}
				
				// Try to read a character
				char ch = reader.Read();
				
				// Stop if we're at a non-whitespace character
				if (Array.IndexOf(nonWhitespaceChars, ch) == -1)
				{
					// Match if the character is in the list
					matched = (Array.IndexOf(allowedChars, ch) != -1);
					break;
				}
			}
			
			// Back up to where we originally were at
			while (reader.Offset > originalOffset)
				reader.ReadReverse();

			// Return the match result
			return matched;
		}
		
		/// <summary>
		/// Handles lexing keywords and identifiers.
		/// </summary>
		/// <param name="reader">A <see cref="ITextBufferReader" />.</param>
		/// <param name="ch">The character at the reader's current offset.</param>
		/// <returns>The lexed token id.</returns>
		[SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
		[SuppressMessage("Microsoft.Globalization", "CA1304:SpecifyCultureInfo", MessageId = "System.Char.ToLower(System.Char)")]
		private int LexIdentifierOrKeyword(ITextBufferReader reader, char ch)
		{
			// Check for a string-literal that starts with this character
			bool isString = false;
			bool isFormatString = false;
			bool isByteString = false;
			switch (ch)
			{
				#region Prefix F
				// Prefix detection must leave the reader untouched when no quote follows. Each
				// two-letter lookahead is undone with ReadReverse, so names like "fr", "rb" or
				// "url" still lex as identifiers from the first letter.
				case 'F':
				case 'f':
					if (reader.Peek() == '"' || reader.Peek() == '\'')
					{
						isString = true;
						isFormatString = true;
					}
					else if ((reader.Peek() == 'r' || reader.Peek() == 'R'))
					{
						reader.Read();
						char quote = reader.Peek();
						if (quote == '"' || quote == '\'')
						{
							isString = true;
							isFormatString = true;
						}
						else
							reader.ReadReverse();
					}
					break;
				#endregion
				#region Prefix R
				// A raw prefix alone yields an ordinary string id. "rb" marks a byte string and
				// "rf" a format string, and either letter may be upper or lower case.
				case 'R':
				case 'r':
					if (reader.Peek() == '"' || reader.Peek() == '\'')
						isString = true;
					else if (reader.Peek() == 'b' || reader.Peek() == 'B')
					{
						reader.Read();
						char quote = reader.Peek();
						if (quote == '"' || quote == '\'')
							isByteString = true;
						else
							reader.ReadReverse();
					}
					else if (reader.Peek() == 'f' || reader.Peek() == 'F')
					{
						reader.Read();
						char quote = reader.Peek();
						if (quote == '"' || quote == '\'')
						{
							isString = true;
							isFormatString = true;
						}
						else
							reader.ReadReverse();
					}
					break;
				#endregion
				#region Prefix U
				// A "u" or "ur" prefix produces a plain string. "ub" and "uf" are not recognised
				// here and lex as identifiers.
				case 'U':
				case 'u':
					if (reader.Peek() == '"' || reader.Peek() == '\'')
						isString = true;
					else if (reader.Peek() == 'r' || reader.Peek() == 'R')
					{
						reader.Read();
						char quote = reader.Peek();
						if (quote == '"' || quote == '\'')
							isString = true;
						else
							reader.ReadReverse();
					}
					break;
				#endregion
				#region Prefix B
				case 'B':
				case 'b':
					if (reader.Peek() == '"' || reader.Peek() == '\'')
						isByteString = true;
					else if (reader.Peek() == 'r' || reader.Peek() == 'R')
					{
						reader.Read();
						char quote = reader.Peek();
						if (quote == '"' || quote == '\'')
							isByteString = true;
						else
							reader.ReadReverse();
					}
					break;
				#endregion
			}
			
			// Check for strings
			if (isString || isByteString)
			{
				char quote = reader.Read();
				
				// Check for docstring (triple-quote)
				bool isDocumentationString = this.CompareTerminator(reader, (quote.ToString() + quote.ToString()));

				// Check the string
				int stringTokenId = this.LexString(reader, quote, isDocumentationString, isFormatString);
				// A byte prefix overrides whatever string id LexString returned, so b'x' and
				// rb"""x""" both become Bytes tokens.
				if (isByteString)
					return PythonTokenId.Bytes;
				return stringTokenId;
			}
			else
			{
				// Decided that any identifer that begins and ends with two underscores
				// is a keyword.  The reason for this being that there simply are too many
				// to enumerate individually.
				var isPossibleSpecialIdentifier = ((ch == '_') && (reader.Peek() == '_'));
				
				// Get the start offset
				int startOffset = reader.Offset - 1;
				
				// Read until we're at a non-identifier character
				while (!reader.IsAtEnd)
				{
					char currCh = reader.Read();
					if (!PythonLexer.IsIdentifierPartCharacter(currCh))
					{
						reader.ReadReverse();
						break;
					}
				}
				
				// Check if we are a special identifier
				if (isPossibleSpecialIdentifier && (reader.PeekReverse() == '_'))
				{
					reader.ReadReverse();
					bool isAnotherUnderscore = (reader.PeekReverse() == '_');
					reader.Read();
					
					// Check for two trailing underscores
					if (isAnotherUnderscore)
						return PythonTokenId.IdentifierSpecial;
				}
				
				// Check for a lowercase character, which is what keywords start with in Python
				if (((ch >= 'a') && (ch <= 'z')))
				{
					// Check for keywords
					int keywordId;
					var str = reader.GetSubstring(startOffset, reader.Offset - startOffset);
					if (keywordTokenIds.TryGetValue(str, out keywordId))
					{
						// Check for "soft" keywords that are only considered keywords in certain situations
						switch (keywordId)
						{
							case PythonTokenId.KeywordAs:
							case PythonTokenId.KeywordMatch:
								// The check at startOffset > 0 keeps GetSubstring from reading
								// before the start of the buffer.
								if ((startOffset > 0) && (reader.GetSubstring(startOffset - 1, 1) == "."))
									return PythonTokenId.Identifier;
								break;
						}
						return keywordId;
					}
				}
				
				// This is an identifier
				return PythonTokenId.Identifier;
			}
		}
		
		/// <summary>
		/// Handles lexing numbers.
		/// </summary>
		/// <param name="reader">A <see cref="ITextBufferReader" />.</param>
		/// <param name="ch">The character at the reader's current offset.</param>
		/// <returns>The lexed token id.</returns>
		[SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
		[SuppressMessage("Microsoft.Globalization", "CA1304:SpecifyCultureInfo", MessageId = "System.Char.ToLower(System.Char)")]
		private int LexNumberLiteral(ITextBufferReader reader, char ch)
		{
			// Default to a generic number
			int result = PythonTokenId.NumberInteger;
			
			// Handle binary and hexadecimal numbers
			if (ch == '0')
			{
				// Check for hex or bin
				char nextChar = Char.ToUpperInvariant(reader.Peek());
				// A prefix after the leading zero selects the base, and the letter is compared
				// after upper-casing. For example "0b1_0" is Binary and "0o17" is Octal.
				switch (nextChar)
				{
					case 'B':
						reader.Read();		// Consume 'B'
						// An underscore is consumed only when a valid digit follows it. With
						// "0b1_" the trailing underscore is given back and left for the next
						// token.
						while ("01_".IndexOf(reader.Peek()) != -1)
						{
							// If the '_' is the last digit, back up
							if ((nextChar = reader.Read()) == '_')
								if ("01".IndexOf(reader.Peek()) == -1)
								{
									reader.ReadReverse();
									break;
								}
						}
						result = PythonTokenId.NumberBinary;
						break;

					case 'O':
						reader.Read();		// Consume 'O'
						while ("01234567_".IndexOf(reader.Peek()) != -1)
						{
							// If the '_' is the last digit, back up
							if ((nextChar = reader.Read()) == '_')
								if ("01234567".IndexOf(reader.Peek()) == -1)
								{
									reader.ReadReverse();
									break;
								}
						}
						result = PythonTokenId.NumberOctal;
						break;

					case 'X':
						reader.Read();		// Consume 'X'
						while ("1234567890ABCDEFabcdef_".IndexOf(reader.Peek()) != -1)
						{
							// If the '_' is the last digit, back up
							if ((nextChar = reader.Read()) == '_')
								if ("1234567890ABCDEFabcdef".IndexOf(reader.Peek()) == -1)
								{
									reader.ReadReverse();
									break;
								}
						}
						result = PythonTokenId.NumberHexadecimal;
						break;

					// With "007" the leading zeros are skipped, and the decimal loop below reads
					// the rest as an Integer.
					case '0':
						// Consume all leading '0'
						while (reader.Peek() == '0')
							reader.Read();
						break;
				}
			}
			
			// Determine if we're a decimal number
			if (result == PythonTokenId.NumberInteger)
			{
				// Read while we're numbers
				if (ch != '.')
					while ("1234567890_".IndexOf(reader.Peek()) != -1)
					{
						// If the '_' is the last digit, back up
						if (reader.Read() == '_')
							if ("1234567890".IndexOf(reader.Peek()) == -1)
							{
								reader.ReadReverse();
								break;
							}
					}
				
				// Check for floats
				if ((ch == '.') || (reader.Peek() == '.'))
				{
					result = PythonTokenId.NumberFloat;
					if (ch != '.')
						reader.Read();
					if (Char.IsNumber(reader.Peek()))
					{
						// Consume the float digits
						reader.Read();
						while ("1234567890_".IndexOf(reader.Peek()) != -1)
						{
							// If the '_' is the last digit, back up
							if (reader.Read() == '_')
								if ("1234567890".IndexOf(reader.Peek()) == -1)
								{
									reader.ReadReverse();
									break;
								}
						}
					}
				}
				
				// Check for scientific notation
				if (Char.ToUpperInvariant(reader.Peek()) == 'E')
				{
					result = PythonTokenId.NumberFloat;
					reader.Read();
					if ("1234567890-+".IndexOf(reader.Peek()) != -1)
					{
						// Eat sign?
						if ("-+".IndexOf(reader.Peek()) != -1)
							reader.Read();
						
						// Must have at least one exponent
						if (Char.IsNumber(reader.Peek()))
						{
							// Consume remaining exponents
							reader.Read();
							while ("1234567890_".IndexOf(reader.Peek()) != -1)
							{
								// If the '_' is the last digit, back up
								if (reader.Read() == '_')
									if ("1234567890".IndexOf(reader.Peek()) == -1)
									{
										reader.ReadReverse();
										break;
									}
							}
						}
					}
					else
						reader.ReadReverse();
				}
			}
			
			// Possibly consume 'J' for complex numbers
			if ((result == PythonTokenId.NumberInteger) || (result == PythonTokenId.NumberFloat))
			{
				var c = Char.ToUpperInvariant(reader.Peek());
				if (c == 'J')
				{
					reader.Read();
					result = PythonTokenId.NumberComplex;
				}
			}

			// Return the result
			return result;
		}

		/// <summary>
		/// Handles lexing comments.
		/// </summary>
		/// <param name="reader">A <see cref="ITextBufferReader" />.</param>
		private int LexSingleLineComment(ITextBufferReader reader)
		{
			//Read until we hit end of file or new line
			while (!reader.IsAtEnd)
			{
				// The line break is not consumed, so it is lexed separately as a NewLine token
				// after the comment.
				if (Array.IndexOf<char>(this.newLineCharacters, reader.Peek()) != -1)
					break;
				
				reader.Read();
			}
			
			//Indicate we're a single-line comment
			return PythonTokenId.CommentSingleLine;
		}

		/// <summary>
		/// Lexes a string token. Assumes the read pointer is just passed the first quote character on entry.  Returns with
		/// the read pointer position at the end of the string.
		/// </summary>
		/// <param name="reader">A <see cref="ITextBufferReader" />.</param>
		/// <param name="quote">Char.  Either a single or double quote</param>
		/// <param name="isDocumentationString">Bool.  Is the string a triple-quoted string?</param>
		/// <param name="isFormatString">Bool.  Is the string a format string that may contain subexpressions?</param>
		private int LexString(ITextBufferReader reader, char quote, bool isDocumentationString, bool isFormatString)
		{
			// Handle format strings where we have to check for nested strings
			int subExpression;
			// In format strings, subExpression counts the open braces. A quote inside a brace
			// expression starts a nested string that is skipped, and it does not end the outer
			// string.
			if (isFormatString)
			{
				subExpression = 0;
				// When the buffer ends before a closing quote, the string token runs to the end of
				// the text.
				while (reader.Offset < reader.Length)
				{
					bool completeString = false;
					
					switch (reader.Read())
					{
						// A backslash always swallows the next character, so an escaped quote or
						// escaped line break never ends the string.
						case '\\':
							reader.Read();
							break;

						case '"':
							// If we're not reading a subexpression that means we should be at the end of the string
							// unless it's just a double quote that occurs within the doc string
							if (subExpression == 0)
							{
								completeString = (quote == '"');
								// In a triple-quoted string, a quote ends the token only when two
								// more of the same quote follow it. A lone quote or a doubled
								// quote stays inside.
								if (completeString && isDocumentationString)
									if (!this.CompareTerminator(reader, quote.ToString() + quote.ToString()))
										completeString = false;
							}
							else
							{
								// For strings within strings, we have to walk to the end of the sub-string
								if (this.CompareTerminator(reader, @""""""""))
								{
									while (reader.Offset < reader.Length)
									{
										if ((reader.Read() == '"') && this.CompareTerminator(reader, @""""""""))
											break;
									}
								}
								else
								{
									while (reader.Offset < reader.Length)
									{
										if (reader.Read() == '"')
											break;
									}
								}
							}
							break;

						case '\'':
							// If we're not reading a subexpression that means we should be at the end of the string
							// unless it's just a single quote that occurs within the doc string
							if (subExpression == 0)
							{
								completeString = (quote == '\'');
								if (completeString && isDocumentationString)
									if (!this.CompareTerminator(reader, quote.ToString() + quote.ToString()))
										completeString = false;
							}
							else
							{
								// For strings within strings, we have to walk to the end of the sub-string
								if (this.CompareTerminator(reader, @"'''"))
								{
									while (reader.Offset < reader.Length)
									{
										if ((reader.Read() == '\'') && this.CompareTerminator(reader, @"'''"))
											break;
									}
								}
								else
								{
									while (reader.Offset < reader.Length)
									{
										if (reader.Read() == '\'')
											break;
									}
								}
							}
							break;

						case '\n':
						case '\u0085':
						case '\u2028':
						case '\u2029':
							// An end of line normally means an unterminated string
							if (!isDocumentationString)
							{
								reader.ReadReverse();
								completeString = true;
							}
							break;

						case '{':
							// We can skip the subexpression counter for just {{
							if ((subExpression == 0) && (reader.Peek()) == '{')
							{
								reader.Read();
							}
							else
							{
								subExpression++;
							}
							break;

						case '}':
							// We can skip the subexpression counter for just }}
							if ((subExpression == 0) && (reader.Peek()) == '}')
							{
								reader.Read();
							}
							else
							{
								// The depth never drops below zero, so a stray '}' cannot make
								// later quotes count as nested.
								subExpression = Math.Max(0, subExpression - 1);
							}
							break;
					}

					if (completeString) break;
				}
			}
			else
			{
				while (reader.Offset < reader.Length)
				{
					bool completeString = false;
					
					switch(reader.Read())
					{
						case '\\':
							reader.Read();
							break;

						case '"':
							completeString = (quote == '"');
							if (completeString && isDocumentationString)
								if (!this.CompareTerminator(reader, quote.ToString() + quote.ToString()))
									completeString = false;
							break;

						case '\'':
							completeString = (quote == '\'');
							if (completeString && isDocumentationString)
								if (!this.CompareTerminator(reader, quote.ToString() + quote.ToString()))
									completeString = false;
							break;

						case '\n':
						case '\u0085':
						case '\u2028':
						case '\u2029':
							// An end of line normally means an unterminated string
							if (!isDocumentationString)
							{
								reader.ReadReverse();
								completeString = true;
							}
							break;
					}
					
					if (completeString) break;
				}
			}
			
			// Triple-quoted strings are reported with the RawString ids, and all others with the
			// String ids, whichever prefix was used.
			if (isDocumentationString)
				return (quote == '"' ? PythonTokenId.RawStringDouble : PythonTokenId.RawStringSingle);
			else
				return (quote == '"' ? PythonTokenId.StringDouble : PythonTokenId.StringSingle);
		}
		
		/// <summary>
		/// Returns all outgoing lexical state transitions for the lexer.
		/// </summary>
		/// <returns>
		/// An <see cref="ILexicalStateTransition" /> <see cref="IEnumerable{T}" /> that contains all outgoing
		/// lexical state transitions.
		/// </returns>
		public override IEnumerable<ILexicalStateTransition> GetAllLexicalStateTransitions()
		{
			return this.lexicalStateCollection.GetAllLexicalStateTransitions();
		}
		
		/// <summary>
		/// Retrieves the next token at the reader's current offset for the specified lexical state.
		/// </summary>
		/// <param name="reader">The <see cref="ITextBufferReader" /> to read text from.</param>
		/// <param name="lexicalState">The current <see cref="ILexicalState" />.</param>
		/// <returns>
		/// A <see cref="MergableLexerResult" /> that references the lexed data.
		/// Returns <see cref="MergableLexerResult.NoMatch" /> if no match is made.
		/// </returns>
		/// <exception cref="ArgumentNullException">
		///		<para><i>reader</i> is a <c>null</c> reference (<c>Nothing</c> in Visual Basic).</para>
		///		<para>-or-</para>
		///		<para><i>lexicalState</i> is a <c>null</c> reference (<c>Nothing</c> in Visual Basic).</para>
		///	</exception>
		[SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
		[SuppressMessage("Microsoft.Maintainability", "CA1505:AvoidUnmaintainableCode")]
		public override MergableLexerResult GetNextToken(ITextBufferReader reader, ILexicalState lexicalState)
		{
			// Check for bad parameters
			if (reader == null)
				throw new ArgumentNullException("reader");
			if (lexicalState == null)
				throw new ArgumentNullException("lexicalState");
			
			int key = PythonTokenId.None;
			// One character is always consumed before dispatch. Every path that returns NoMatch
			// must give it back.
			char ch = reader.Read();
			
			// Check if we're in the default state
			if (lexicalState.Id == PythonLexicalStateId.Default)
			{
				#region Identifiers and Keywords
				// The identifier test comes first so that string prefixes such as f, r, b and u
				// reach LexIdentifierOrKeyword, which decides between a prefixed string and a
				// name.
				if (PythonLexer.IsIdentifierStartCharacter(ch))
				{
					// Check for identifiers, keywords, and string literals
					key = this.LexIdentifierOrKeyword(reader, ch);
				}
				#endregion
				#region Whitespace
				else if ((Array.IndexOf(this.newLineCharacters, ch) == -1) && (char.IsWhiteSpace(ch)))
				{
					// Read as long as we're at whitespace
					while ((Array.IndexOf(this.newLineCharacters, reader.Peek()) == -1) && (char.IsWhiteSpace(reader.Peek())))
					{
						reader.Read();
					}
					
					// We found some whitespace
					key = PythonTokenId.Whitespace;
				}
				#endregion
				#region Operators
				else
				{
					// Start with an unrecognized token
					key = PythonTokenId.None;

					switch (ch)
					{
						#region Period

						case '.':
							// It's a number float if it is followed by a number
							char nextChar = reader.Peek();
							// A period followed by a digit starts a float such as ".5". Otherwise
							// it is a member-access operator.
							if ((nextChar >= '0') && (nextChar <= '9'))
								key = this.LexNumberLiteral(reader, ch);
							else
								key = PythonTokenId.OperatorPeriod;
							break;
						#endregion
						#region Comma

						case ',':
							key = PythonTokenId.OperatorComma;
							break;
						#endregion
						#region Parentheses

						case '(':
							key = PythonTokenId.OperatorLeftParen;
							break;

						case ')':
							key = PythonTokenId.OperatorRightParen;
							break;
						#endregion
						#region Semicolon

						case ';':
							key = PythonTokenId.OperatorSemicolon;
							break;
						#endregion
						#region New lines
						case '\n':
						case '\u0085':
						case '\u2028':
						case '\u2029':
							key = PythonTokenId.NewLine;
							break;
						#endregion
						#region braces 
						case '{':
							key = PythonTokenId.OperatorLeftBrace;
							break;

						case '}':
							key = PythonTokenId.OperatorRightBrace;
							break;

						#endregion
						#region brackets
						case '[':
							key = PythonTokenId.OperatorLeftBracket;
							break;

						case ']':
							key = PythonTokenId.OperatorRightBracket;
							break;
						#endregion
						#region single line comment
						// The comment runs from '#' up to, but not including, the line break.
						case '#':
							key = this.LexSingleLineComment(reader);
							break;
						#endregion
						#region Commercial At

						case '@':
							if (reader.Peek() == '=')
							{
								reader.Read();
								key = PythonTokenId.OperatorCommercialAtAssign;
							}
							else
							{
								key = PythonTokenId.OperatorCommercialAt;
							}
							break;
						#endregion
						#region String
						case '"':
						case '\'':
							// Check for docstring (triple-quote)
							bool isDocumentationString = this.CompareTerminator(reader, ch.ToString() + ch.ToString());
							
							// Check the string
							key = this.LexString(reader, ch, isDocumentationString, false);
							break;
						#endregion
						#region Equals

						case '=':
							if (reader.Peek() == '=')
							{
								reader.Read();
								key = PythonTokenId.OperatorEquals;
							}
							else
								key = PythonTokenId.OperatorAssign;
							break;
						#endregion
						#region Not Equals

						case '!':
							// A '!' without '=' leaves the key at None, which yields NoMatch.
							if (reader.Peek() != '=')
								break;
							else
							{
								reader.Read();
								key = PythonTokenId.OperatorNotEquals;
							}
							break;
						#endregion
						#region Colon

						case ':':
							key = PythonTokenId.OperatorColon;
							if (reader.Peek() == '=')
							{
								reader.Read();
								key = PythonTokenId.OperatorColonAssign;
							}
							break;
						#endregion
						#region Plus
						case '+':
							key = PythonTokenId.OperatorPlus;
							if (reader.Peek() == '=')
							{
								reader.Read();
								key = PythonTokenId.OperatorPlusAssign;
							}
							break;
						#endregion
						#region Minus
						case '-':
							key = PythonTokenId.OperatorMinus;
							switch (reader.Peek())
							{
								case '=':
									reader.Read();
									key = PythonTokenId.OperatorMinusAssign;
									break;

								case '>':
									reader.Read();
									key = PythonTokenId.OperatorRightArrow;
									break;
							}
							break;
						#endregion
						#region Less Than

						case '<':
							key = PythonTokenId.OperatorLessThan;
							switch (reader.Peek())
							{
								case '<':
									reader.Read();
									if (reader.Peek() == '=')
									{
										reader.Read();
										key = PythonTokenId.OperatorBitwiseLeftShiftAssign;
									}
									else
										key = PythonTokenId.OperatorBitwiseLeftShift;
									break;

								case '=':
									reader.Read();
									key = PythonTokenId.OperatorLessThanOrEqual;
									break;
							}
							break;
						#endregion
						#region Greater Than

						case '>':
							key = PythonTokenId.OperatorGreaterThan;
							switch (reader.Peek())
							{
								case '>':
									reader.Read();
									if (reader.Peek() == '=')
									{
										reader.Read();
										key = PythonTokenId.OperatorBitwiseRightShiftAssign;
									}
									else
										key = PythonTokenId.OperatorBitwiseRightShift;
									break;

								case '=':
									reader.Read();
									key = PythonTokenId.OperatorGreaterThanOrEqual;
									break;
							}
							break;
						#endregion
						#region Asterisk

						case '*':
							key = PythonTokenId.OperatorAsterisk;
							switch (reader.Peek())
							{
								case '*':
									reader.Read();
									if (reader.Peek() == '=')
									{
										reader.Read();
										key = PythonTokenId.OperatorAsteriskPower;
									}
									else
										key = PythonTokenId.OperatorPower;
									break;
								
								case '=':
									reader.Read();
									key = PythonTokenId.OperatorAsteriskAssign;
									break;
							}
							break;
						#endregion
						#region Slash
						case '/':
							key = PythonTokenId.OperatorSlash;
							switch (reader.Peek())
							{
								case '/':
									reader.Read();
									if (reader.Peek() == '=')
									{
										reader.Read();
										key = PythonTokenId.OperatorDoubleDivisionAssign;
									}
									else
										key = PythonTokenId.OperatorDoubleSlash;
									break;
								
								case '=':
									reader.Read();
									key = PythonTokenId.OperatorSlashAssign;
									break;
							}
							break;
						#endregion
						#region Modulus
						case '%':
							if (reader.Peek() == '=')
							{
								reader.Read();
								key = PythonTokenId.OperatorModulusAssign;
							}
							else
								key = PythonTokenId.OperatorModulus;
							break;
						#endregion
						#region Ampersand

						case '&':
							if (reader.Peek() == '=')
							{
								reader.Read();
								key = PythonTokenId.OperatorBitwiseAndAssign;
							}
							else
								key = PythonTokenId.OperatorBitwiseAnd;
							break;
						#endregion
						#region Pipe

						case '|':
							key = PythonTokenId.OperatorBitwiseOr;
							if (reader.Peek() == '=')
							{
								reader.Read();
								key = PythonTokenId.OperatorBitwiseOrAssign;
							}
							else
								key = PythonTokenId.OperatorBitwiseOr;
							break;
						#endregion
						#region Caret
						case '^':
							if (reader.Peek() == '=')
							{
								reader.Read();
								key = PythonTokenId.OperatorBitwiseXorAssign;
							}
							else
								key = PythonTokenId.OperatorBitwiseXor;
							break;
						#endregion
						#region Tilde

						case '~':
							key = PythonTokenId.OperatorBitwiseNotUnary;
							break;
						#endregion
						#region Backslash

						// A backslash counts as a token only when a line break follows, and that
						// break is consumed into the continuation token. A backslash anywhere else
						// yields NoMatch.
						case '\\':
							switch (reader.Peek())
							{
								#region New lines
								case '\n':
								case '\u0085':
								case '\u2028':
								case '\u2029':
									reader.Read();
									key = PythonTokenId.OperatorLineContinuation;
									break;
								#endregion
							}
							break;
						#endregion
					}

					// Check for a number
					if ((ch >= '0') && (ch <= '9'))
					{
						// Check for numeric literals
						key = this.LexNumberLiteral(reader, ch);
					}
				}
				#endregion
			}

			// Move reader back to end of actual token
			if (key == PythonTokenId.None)
			{
				reader.ReadReverse();
				return MergableLexerResult.NoMatch;
			}
			
			// Every token found is reported in the state it was lexed in, because this lexer never
			// changes state.
			return new MergableLexerResult(MatchType.ExactMatch, new LexicalStateTokenData(lexicalState,  key));
		}

		/// <summary>
		/// Determines whether the specified character is a valid identifier part character.
		/// </summary>
		/// <param name="ch">A character.</param>
		/// <returns><c>True</c> if the character is a valid identifier part character.</returns>
		[SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId="ch")]
		public static bool IsIdentifierPartCharacter(char ch)
		{
			// The part set adds digits, combining marks and connector punctuation to the start
			// set, so "a1" is valid but "1a" cannot start a name.
			switch (CharUnicodeInfo.GetUnicodeCategory(ch))
			{
				case UnicodeCategory.UppercaseLetter:
				case UnicodeCategory.LowercaseLetter:
				case UnicodeCategory.TitlecaseLetter:
				case UnicodeCategory.ModifierLetter:
				case UnicodeCategory.OtherLetter:
				case UnicodeCategory.NonSpacingMark:
				case UnicodeCategory.SpacingCombiningMark:
				case UnicodeCategory.DecimalDigitNumber:
				case UnicodeCategory.LetterNumber:
				case UnicodeCategory.ConnectorPunctuation:
					return true;
				
				default:
					// A few specific characters outside these categories are also accepted.
					return ((ch == '_')  || (ch == '\u00B7') || (ch == '\u0387') || (ch == '\u1369') || (ch == '\u1370') ||
						(ch == '\u1371') || (ch == '\u1885') || (ch == '\u1886') || (ch == '\u19DA') || (ch == '\u2118') ||
						(ch == '\u212E') || (ch == '\u309B') || (ch == '\u309C'));
			}
		}
		
		/// <summary>
		/// Determines whether the specified character is a valid identifier start character.
		/// </summary>
		/// <param name="ch">A character.</param>
		/// <returns><c>True</c> if the character is a valid identifier start character.</returns>
		[SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId="ch")]
		public static bool IsIdentifierStartCharacter(char ch)
		{
			switch (CharUnicodeInfo.GetUnicodeCategory(ch))
			{
				case UnicodeCategory.UppercaseLetter:
				case UnicodeCategory.LowercaseLetter:
				case UnicodeCategory.TitlecaseLetter:
				case UnicodeCategory.ModifierLetter:
				case UnicodeCategory.OtherLetter:
				case UnicodeCategory.LetterNumber:
					return true;
				
				default:
					// Underscore and a few specific characters are allowed to start a name in
					// addition to the letter categories.
					return ((ch == '_') || (ch == '\u1885') || (ch == '\u1886') || (ch == '\u2118') || (ch == '\u212E') ||
						(ch == '\u309B') || (ch == '\u309C'));
			}
		}
		
		/// <summary>
		/// Determines whether the specified text is a valid identifier.
		/// </summary>
		/// <param name="text">The text to check.</param>
		/// <returns>
		/// <c>True</c> if the specified text is a valid identifier.
		/// </returns>
		public static bool IsValidIdentifier(string text)
		{
			// Check start character
			if (!String.IsNullOrEmpty(text) && PythonLexer.IsIdentifierStartCharacter(text[0]))
			{
				// Check part characters
				for (int i = 1; i < text.Length; i++)
					if (!PythonLexer.IsIdentifierPartCharacter(text[i]))
						return false;
				return true;
			}
			return false;
		}
		
		/// <summary>
		/// Gets the lexical states for the lexer.
		/// </summary>
		/// <value>The lexical states.</value>
		/// <returns>
		/// An object that implements the <see cref="ILexicalStateCollection" /> interface.
		/// </returns>
		public ILexicalStateCollection LexicalStates
		{
			get
			{
				return this.lexicalStateCollection;
			}
		}
	}
}
