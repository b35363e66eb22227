/*
 * Builds an IPythonContext that describes what lies at an editor offset in a Python document:
 * whether the caret is in a comment or a string, which import or name position it is in, which
 * qualifying expression it follows, and which AST node contains it. CreateContext drives the work.
 * For ContainingInvocation it first walks back over the argument list with AnalyzeArguments.
 * ProcessTargetExpression then reads the token at the reader, finds the qualifier or scans back
 * over dotted qualifiers, reparses that text with the small Parse* helpers and passes the result
 * to ProcessClosureToken, which ties it into the document's parse tree. Every step shares one
 * ITextSnapshotReader whose position the helpers keep moving, so the order of calls decides which
 * token the next step sees. Each step writes what it finds into the same Internal.PythonContext,
 * which UpdateHintLocation and ResolveTargetExpression refine at the end.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using QuaneniaSoftware.Text.Lexing;
using QuaneniaSoftware.Text.Parsing;
namespace QuaneniaSoftware.Text.Languages.Python.Implementation
{
    /// <summary>
    /// Represents a context factory for Python files.
    /// </summary>
    public partial class PythonContextFactory
    {
        /// <summary>
        /// Token id matched next to LineTerminator in ProcessTargetExpression, both for the comment
        /// check and for the tokens whose meaning is taken from the token before them.
        /// </summary>
        private const int DocumentEndTokenId = -1;

        #region AdjustNodeOffset
        /// <summary>
        /// Shifts a node and all its descendants by positionOffset, depth first. Expressions parsed
        /// from an extracted substring carry offsets that count from 0, so adding the substring's
        /// start places them in the document. For example, a node spanning 0..3 shifted by 120
        /// becomes 120..123.
        /// </summary>
        private static void AdjustNodeOffset(IAstNode node, int positionOffset)
        {
            if (node == null)
                return;

            // A missing start or end offset stays null instead of gaining a position, so a partly
            // positioned node keeps the same gaps after the shift.
            if (node.StartOffset != null)
                node.StartOffset = node.StartOffset.Value + positionOffset;

            if (node.EndOffset != null)
                node.EndOffset = node.EndOffset.Value + positionOffset;

            // Every child gets the same shift, so the subtree stays consistent with its root.
            if (node.HasChildren)
                foreach (IAstNode childNode in node.Children)
                    AdjustNodeOffset(childNode, positionOffset);
        }

        #endregion

        #region AnalyzeArguments

        /// <summary>
        /// Reads tokens backwards from the caret to find the opening bracket of the enclosing call
        /// or index list. It records the argument index, the start of the current argument and the
        /// start of the list. It returns true only when the token before that bracket can be
        /// invoked. Trace for "foo(a, b|": b is ordinary and is skipped; the comma sets
        /// ArgumentIndex to 1 and ArgumentSnapshotOffset to the end of the comma; a is skipped; "("
        /// sets ArgumentListSnapshotOffset; foo is an Identifier, so the result is true. On true,
        /// the reader is left on that preceding token.
        /// </summary>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        private static bool AnalyzeArguments(Internal.PythonContext context, ITextSnapshotReader reader)
        {
            // Start point for the distance limit below.
            int startOffset = reader.Offset;
            int keywordCount = 0;

            IToken token = reader.ReadTokenReverse();
            while (token != null)
            {
                // Before the first separator or opener is seen, the scan gives up after moving
                // more than 500 characters back. Once an argument index is known, the scan may go
                // any distance to find the opener.
                if ((context.ArgumentIndex == null) && ((startOffset - reader.Offset) > 500))
                    return false;

                switch (token.Id)
                {
                    // A closed nested group is jumped over as a whole, so separators inside it
                    // such as "f(g(1, 2), |" are not counted. If no matching opener exists, the
                    // scan fails.
                    case PythonTokenId.BraceClose:
                        if (!reader.GoToPreviousMatchingTokenById(PythonTokenId.BraceClose, PythonTokenId.BraceOpen))
                            return false;

                        break;

                    case PythonTokenId.ParenClose:
                        if (!reader.GoToPreviousMatchingTokenById(PythonTokenId.ParenClose, PythonTokenId.ParenOpen))
                            return false;

                        break;

                    case PythonTokenId.SquareBracketClose:
                        if (!reader.GoToPreviousMatchingTokenById(PythonTokenId.SquareBracketClose, PythonTokenId.SquareBracketOpen))
                            return false;

                        break;

                    // The first comma met (the one nearest the caret) fixes where the current
                    // argument starts. Each further comma only raises the index, so with two
                    // commas before the caret the index ends at 2.
                    case PythonTokenId.NodeSeparator:
                        if (context.ArgumentIndex != null)
                            context.ArgumentIndex = context.ArgumentIndex + 1;
                        else
                        {
                            context.ArgumentIndex = 1;
                            context.ArgumentSnapshotOffset = new TextSnapshotOffset(reader.Snapshot, token.EndOffset);
                        }
                        break;

                    // Only round and square openers start an argument list. A brace opener reaches
                    // the default branch, and because BraceOpen is not a statement keyword or a
                    // semicolon it is skipped.
                    case PythonTokenId.ParenOpen:
                    case PythonTokenId.SquareBracketOpen:
                        context.ArgumentListSnapshotOffset = new TextSnapshotOffset(reader.Snapshot, token.EndOffset);
                        // No comma was met, so the caret is in the first argument, which starts
                        // right after the opener.
                        if (context.ArgumentIndex == null)
                        {
                            context.ArgumentIndex = 0;
                            context.ArgumentSnapshotOffset = context.ArgumentListSnapshotOffset;
                        }

                        // The token before the bracket decides whether this is an invocation.
                        // Whitespace, comments and similar tokens are filtered out by
                        // IsIdentifierPart.
                        reader.GoToPreviousToken(t => IsIdentifierPart(t));
                        token = reader.Token;
                        if (token != null)
                        {
                            switch (token.Id)
                            {
                                // String literals count as callable targets here along with names,
                                // so a bracket after a string is also treated as an argument list.
                                case PythonTokenId.ShortString:
                                case PythonTokenId.ShortStringContinuation:
                                case PythonTokenId.LongString:
                                case PythonTokenId.LongStringContinuation:
                                case PythonTokenId.Identifier:
                                case PythonTokenId.BuiltInIdentifier:
                                    return true;
                            }
                        }
                        // Any other token before the bracket, or none at all, means the bracket is
                        // a grouping or a literal, not a call.
                        return false;

                    // Ordinary tokens are passed over. Statement keywords from
                    // IsNodeClassificationType and semicolons end the search, except that one
                    // keyword from the keyword classification is tolerated; the second one fails.
                    default:
                        if (!IsNodeClassificationType(token.Id))
                        {
                            // Allow a single keyword within the arguments
                            if (!PythonTokenId.IsKeywordClassificationType(token.Id) || (++keywordCount > 1))
                                return false;
                        }

                        break;
                }

                token = reader.ReadTokenReverse();
            }

            // The start of the snapshot was reached without finding an opening bracket.
            return false;
        }

        #endregion

        #region FindIntersectingChildNode

        /// <summary>
        /// Returns the <see cref="IAstNode"/> that contains the specified offset.
        /// </summary>
        /// <param name="node">The node to search.</param>
        /// <param name="offset">The offset within <paramref name="node"/> to locate.</param>
        /// <returns>
        /// The <see cref="IAstNode"/> that contains the specified <paramref name="offset"/>; 
        /// otherwise, a <see langword="null"/> reference if no child was found.
        /// </returns>
        public static IAstNode FindIntersectingChildNode(IAstNode node, int offset)
        {
            if (node == null)
                return null;

            // Fallback for an offset that sits exactly on a child's end, which lets a caret placed
            // directly after a node still find it. If several children end there, the last one in
            // order is kept.
            IAstNode result = null;

            foreach (IAstNode childNode in node.Children)
            {
                if (childNode != null)
                {
                    // A child that contains the offset is returned at once and is preferred over
                    // any end-touching fallback.
                    if (childNode.Contains(offset))
                        return childNode;
                    else if ((childNode.EndOffset != null) && (childNode.EndOffset.Value == offset))
                        result = childNode;
                }
            }

            return result;
        }

        #endregion

        #region FindIntersectingDescendantNode

        /// <summary>
        /// Returns the <see cref="IAstNode"/> that contains the specified offset, including its descendants.
        /// </summary>
        /// <param name="node">The node to search.</param>
        /// <param name="offset">The offset within <paramref name="node"/> to locate.</param>
        /// <returns>
        /// The <see cref="IAstNode"/> that contains the specified <paramref name="offset"/>; 
        /// otherwise, a <see langword="null"/> reference if no child was found.
        /// </returns>
        public static IAstNode FindIntersectingDescendantNode(IAstNode node, int offset)
        {
            // Descends one level at a time and returns the deepest node found. When no grandchild
            // matches, the matching child itself is the answer. The loop body returns on its first
            // pass, so it acts like an if.
            IAstNode childNode = FindIntersectingChildNode(node, offset);
            while (childNode != null)
            {
                IAstNode descendantNode = FindIntersectingDescendantNode(childNode, offset);
                return descendantNode ?? childNode;
            }
            return null;
        }

        #endregion

        #region FindQualifierToken

        /// <summary>
        /// Returns a qualifier token.
        /// </summary>
        /// <param name="reader">The snapshot reader.</param>
        /// <param name="endOffset">Returns the offset at which the qualified text ends.</param>
        /// <returns>
        /// An <see cref="IToken"/> instance that is the definite qualifier nearest to the <paramref name="reader">reader offset</paramref>, or <see langword="null"/>.
        /// </returns>
        private static IToken FindQualifierToken(ITextSnapshotReader reader, out int endOffset)
        {
            // Defaults to the caret, so a result without a dot before it covers the text up to the
            // reader offset.
            endOffset = reader.Offset;

            // Steps to the nearest meaningful token before the caret. Whitespace, comments,
            // indents, line continuations and invalid tokens are filtered out by IsIdentifierPart.
            reader.GoToPreviousToken(t => IsIdentifierPart(t));
            IToken token = reader.Token;
            if (token != null)
            {
                // An Other token whose text ends with the string-table entry is returned as its
                // own qualifier, and endOffset stays at the caret.
                if ((token.Id == PythonTokenId.Other) &&
                    reader.TokenText.EndsWith(Internal.StringTable.v5O(65462), StringComparison.Ordinal))
                {
                    return token;
                }
                else if (token.Id == PythonTokenId.Dot)
                {
                    // After a dot, the qualified text ends where the dot starts, so "a.b." yields
                    // text up to just before the last dot.
                    endOffset = token.StartOffset;
                    reader.GoToPreviousToken(t => IsIdentifierPart(t));
                    token = reader.Token;

                    // Walks left over trailing bracket groups until it reaches the token that
                    // starts the qualifier. In "foo(x)[0].", the "]" and ")" groups are skipped in
                    // turn and foo is returned.
                    while (token != null)
                    {
                        if ((token.Id != PythonTokenId.ParenClose) &&
                            (token.Id != PythonTokenId.SquareBracketClose))
                        {
                            return token;
                        }

                        // Moves the reader to the matching opener. If no balanced opener of the
                        // expected kind is found, there is no qualifier.
                        if (!GoToPreviousSeparatorOrHyphen(reader, false))
                            return null;

                        IToken openToken = reader.Token;
                        reader.GoToPreviousToken(t => IsIdentifierPart(t));
                        token = reader.Token;

                        // For a parenthesis, the token before it decides between a call and a
                        // grouping. After an operator, a separator, an opener, whitespace or an
                        // indent, the parenthesis itself is returned so that the grouped
                        // expression starts there.
                        if (openToken.Id == PythonTokenId.ParenOpen)
                        {
                            // A parenthesis that does not follow an invocable item starts a grouping
                            switch (token.Id)
                            {
                                case PythonTokenId.Invalid:
                                case PythonTokenId.LineTerminator:
                                case PythonTokenId.Whitespace:
                                case PythonTokenId.ParenOpen:
                                case PythonTokenId.SquareBracketOpen:
                                case PythonTokenId.BraceOpen:
                                case PythonTokenId.NodeSeparator:
                                case PythonTokenId.Colon:
                                case PythonTokenId.Semicolon:
                                case PythonTokenId.At:
                                case PythonTokenId.Addition:
                                case PythonTokenId.AdditionAssignment:
                                case PythonTokenId.Arrow:
                                case PythonTokenId.Assignment:
                                case PythonTokenId.AtAssignment:
                                case PythonTokenId.BitwiseAnd:
                                case PythonTokenId.BitwiseAndAssignment:
                                case PythonTokenId.BitwiseNot:
                                case PythonTokenId.BitwiseOr:
                                case PythonTokenId.BitwiseOrAssignment:
                                case PythonTokenId.Division:
                                case PythonTokenId.DivisionAssignment:
                                case PythonTokenId.Equality:
                                case PythonTokenId.ExclusiveOr:
                                case PythonTokenId.ExclusiveOrAssignment:
                                case PythonTokenId.Exponentiation:
                                case PythonTokenId.ExponentiationAssignment:
                                case PythonTokenId.FloorDivision:
                                case PythonTokenId.FloorDivisionAssignment:
                                case PythonTokenId.GreaterThan:
                                case PythonTokenId.GreaterThanEqual:
                                case PythonTokenId.Inequality:
                                case PythonTokenId.LeftShift:
                                case PythonTokenId.LeftShiftAssignment:
                                case PythonTokenId.LessThan:
                                case PythonTokenId.LessThanEqual:
                                case PythonTokenId.Modulus:
                                case PythonTokenId.ModulusAssignment:
                                case PythonTokenId.Multiplication:
                                case PythonTokenId.MultiplicationAssignment:
                                case PythonTokenId.LineContinuation:
                                case PythonTokenId.Indent:
                                    return openToken;
                            }
                        }
                    }

                    return token;
                }
            }

            return null;
        }

        #endregion

        #region GetExpressionAst

        /// <summary>
        /// Finds the AST node that should contain an expression at the given editor offset, in the
        /// coordinates of the parse data's snapshot. It returns null only when there is no parse
        /// data or no tree. Otherwise it falls back to the tree root when nothing more specific
        /// matches.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "Ast")]
        private IAstNode GetExpressionAst(IPythonParseData parseData, TextSnapshotOffset snapshotOffset)
        {
            if ((parseData == null) || (parseData.Ast == null))
                return null;

            // The caret is past the first non-whitespace character of its line, so it lies within
            // real content and the deepest node at the translated offset is used.
            if (snapshotOffset.Line.FirstNonWhitespaceCharacterOffset < snapshotOffset.Offset)
            {
                TextSnapshotOffset translatedOffset = TranslateToParseDataSnapshot(parseData, snapshotOffset);
                return FindIntersectingDescendantNode(parseData.Ast, translatedOffset.Offset) ?? parseData.Ast;
            }

            // Within leading whitespace, so move back to the end of the preceding content
            int indentAmount = snapshotOffset.Line.IndentAmount;
            // At or before the first non-whitespace character, no node covers the caret. The
            // reader steps back over whitespace, line breaks included, to the end of the previous
            // content. If only whitespace precedes the caret, the offset is left unchanged.
            ITextBufferReader bufferReader = snapshotOffset.Snapshot.GetReader(snapshotOffset.Offset).BufferReader;
            while (!bufferReader.IsAtStart)
            {
                if (char.IsWhiteSpace(bufferReader.PeekReverse()))
                    bufferReader.ReadReverse();
                else
                {
                    snapshotOffset = new TextSnapshotOffset(snapshotOffset.Snapshot, bufferReader.Offset);
                    break;
                }
            }

            TextSnapshotOffset precedingOffset = TranslateToParseDataSnapshot(parseData, snapshotOffset);
            // The deepest node at the end of the previous content is where the climb toward an
            // enclosing block starts.
            IAstNode node = FindIntersectingDescendantNode(parseData.Ast, precedingOffset.Offset);
            // Climbs parents until a Block whose first line is indented less than the caret's
            // line. For example, with the caret line at indent 4, a block starting on a line at
            // indent 8 is passed over and one starting at indent 0 stops the climb. If no block
            // stops it, node ends null.
            while (node != null)
            {
                // Stop at the block that is indented less than the original line
                if ((node.Id == PythonAstNodeId.Block) && (node.StartOffset != null))
                {
                    snapshotOffset = new TextSnapshotOffset(snapshotOffset.Snapshot, node.StartOffset.Value);
                    if (snapshotOffset.Line.IndentAmount < indentAmount)
                        break;
                }

                node = node.Parent;
            }

            // With no suitable block, the root is used as the container.
            return node ?? parseData.Ast;
        }

        #endregion

        #region IsIdentifierPart

        /// <summary>
        /// Token filter given to every GoToPreviousToken and GoToNextToken call in this class.
        /// Invalid, whitespace, comment, line continuation and indent tokens give false. Every
        /// other token, and a null token, gives true.
        /// </summary>
        private static bool IsIdentifierPart(IToken token)
        {
            if (token == null)
                return true;

            switch (token.Id)
            {
                case PythonTokenId.Invalid:
                case PythonTokenId.Whitespace:
                case PythonTokenId.Comment:
                case PythonTokenId.LineContinuation:
                case PythonTokenId.Indent:
                    return false;

                default:
                    return true;
            }
        }

        #endregion

        #region IsNodeClassificationType

        /// <summary>
        /// Returns false for statement-starting keywords and for the semicolon, and true for
        /// everything else. The argument and separator scans use a false result as a sign that the
        /// scan has run past the expression. Keywords missing from the list, such as from, count as
        /// true.
        /// </summary>
        private static bool IsNodeClassificationType(int tokenId)
        {
            switch (tokenId)
            {
                case PythonTokenId.Semicolon:
                    return false;
                
                case PythonTokenId.AsKeyword:
                case PythonTokenId.AssertKeyword:
                case PythonTokenId.BreakKeyword:
                case PythonTokenId.ClassKeyword:
                case PythonTokenId.ContinueKeyword:
                case PythonTokenId.DefKeyword:
                case PythonTokenId.DelKeyword:
                case PythonTokenId.ElifKeyword:
                case PythonTokenId.ElseKeyword:
                case PythonTokenId.ExceptKeyword:
                case PythonTokenId.FinallyKeyword:
                case PythonTokenId.ForKeyword:
                case PythonTokenId.GlobalKeyword:
                case PythonTokenId.IfKeyword:
                case PythonTokenId.ImportKeyword:
                case PythonTokenId.PassKeyword:
                case PythonTokenId.RaiseKeyword:
                case PythonTokenId.ReturnKeyword:
                case PythonTokenId.TryKeyword:
                case PythonTokenId.WhileKeyword:
                case PythonTokenId.WithKeyword:
                    return false;

                default:
                    return true;
            }
        }
        #endregion

        #region ParseImportModule

        /// <summary>
        /// Parses text as the module part of a from-import. It places the text between two
        /// string-table entries, parses the result with a new PythonParser under a fresh GUID key,
        /// and returns the module name only when the first statement is a FromImportStatement. Any
        /// other result gives null.
        /// </summary>
        [SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId = "QuaneniaSoftware.Text.Implementation.StringTextBufferReader.#ctor(System.String)")]
        private static Ast.Implementation.BoundName ParseImportModule(string text)
        {
            PythonParser parser = new PythonParser();
            // The source is built from two string-table entries around the caller's text, so the
            // parser sees more than the bare fragment.
            ITextBufferReader bufferReader = new Text.Implementation.StringTextBufferReader(Internal.StringTable.v5O(64146) + text + Internal.StringTable.v5O(65468));
            Text.Parsing.Implementation.ParseRequest request = new Text.Parsing.Implementation.ParseRequest(Guid.NewGuid().ToString(), bufferReader, parser, null);
            if (parser.Parse(request) is IPythonParseData parseData)
            {
                IAstNode node = parseData.Ast;
                if (node is Ast.Implementation.CompilationUnit compilationUnit)
                {
                    if (compilationUnit.HasStatements)
                    {
                        if (compilationUnit.Statements.FirstOrDefault() is Ast.Implementation.FromImportStatement importStatement)
                            return importStatement.ModuleName;
                    }
                }
            }

            return null;
        }
        #endregion

        #region ParseImportNames

        /// <summary>
        /// Parses text as the names part of an import. A string-table prefix is placed before it,
        /// and the first module name of the first ImportStatement is returned. An import with no
        /// names, a different first statement, or a failed parse gives null.
        /// </summary>
        [SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId = "QuaneniaSoftware.Text.Implementation.StringTextBufferReader.#ctor(System.String)")]
        private static Ast.Implementation.BoundName ParseImportNames(string text)
        {
            PythonParser parser = new PythonParser();
            ITextBufferReader bufferReader = new Text.Implementation.StringTextBufferReader(Internal.StringTable.v5O(64180) + text);
            Text.Parsing.Implementation.ParseRequest request = new Text.Parsing.Implementation.ParseRequest(Guid.NewGuid().ToString(), bufferReader, parser, null);
            if (parser.Parse(request) is IPythonParseData parseData)
            {
                IAstNode node = parseData.Ast;
                if (node is Ast.Implementation.CompilationUnit compilationUnit)
                {
                    if (compilationUnit.HasStatements)
                    {
                        if (compilationUnit.Statements.FirstOrDefault() is Ast.Implementation.ImportStatement importStatement)
                        {
                            if (importStatement.HasModuleNames)
                                return importStatement.ModuleNames.FirstOrDefault();
                        }
                    }
                }
            }

            return null;
        }

        #endregion

        #region ParseExpression

        /// <summary>
        /// Parses text as a single expression and accepts it only when the expression spans the
        /// whole string. If the parse ends early, for example at 3 of 5 characters, null is
        /// returned, so callers do not act on half an expression.
        /// </summary>
        private static Ast.Implementation.Expression ParseExpression(string text)
        {
            if (PythonParser.ParseExpression(text) is IPythonParseData parseData)
            {
                if (parseData.Ast is Ast.Implementation.Expression expression)
                {
                    if (expression.EndOffset == text.Length)
                        return expression;
                }
            }

            return null;
        }

        #endregion

        #region GoToPreviousSeparatorOrHyphen

        /// <summary>
        /// Walks backwards from the reader's current token, which must not be null, to the
        /// unmatched opening bracket that encloses it, keeping separate depth counts for braces,
        /// parentheses and square brackets. Starting on ")" it succeeds at an unmatched "(" and
        /// fails at an unmatched "[". Starting on any other token it is the other way round. For
        /// example, from the last ")" in "f(a[1], (b))", it passes one nested group of each kind
        /// and stops on the first "(" with true.
        /// </summary>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        private static bool GoToPreviousSeparatorOrHyphen(ITextSnapshotReader reader, bool forceMove)
        {
            IToken token = reader.Token;

            // Used to track open closures
            int closureBraceCount = 0;
            int closureSquareBracketCount = 0;
            int closureParenCount = 0;

            // Decides which kind of unmatched opener counts as success: a round one when starting
            // on ")", otherwise a square one.
            bool terminateOnSeparator = (token.Id == PythonTokenId.ParenClose);

            // Go to previous token
            reader.GoToPreviousToken(t => IsIdentifierPart(t));
            token = reader.Token;

            int loopCount = 0;

            while (token != null)
            {
                switch (token.Id)
                {
                    // Closing tokens
                    case PythonTokenId.BraceClose:
                        closureBraceCount += 1;
                        break;

                    case PythonTokenId.ParenClose:
                        closureParenCount += 1;
                        break;

                    case PythonTokenId.SquareBracketClose:
                        closureSquareBracketCount += 1;
                        break;

                    // Opening tokens
                    case PythonTokenId.BraceOpen:
                        // An unmatched "{" always means failure, whatever the starting token.
                        if (--closureBraceCount < 0)
                            return false;
                        break;

                    case PythonTokenId.ParenOpen:
                        if (--closureParenCount < 0)
                        {
                            // Move to the token before the opening bracket
                            if (forceMove)
                                reader.GoToPreviousToken(t => IsIdentifierPart(t));

                            return terminateOnSeparator;
                        }
                        break;

                    case PythonTokenId.SquareBracketOpen:
                        if (--closureSquareBracketCount < 0)
                        {
                            // Move to the token before the opening bracket
                            if (forceMove)
                                reader.GoToPreviousToken(t => IsIdentifierPart(t));

                            return !terminateOnSeparator;
                        }
                        break;
                }

                // Reaching the snapshot start before any unmatched opener means failure.
                if (reader.IsAtSnapshotStart)
                    break;

                // Caps the scan at about 200 tokens so long text before the caret keeps the cost
                // bounded. Exceeding it counts as failure.
                if (++loopCount > 200)
                    return false;
                
                reader.GoToPreviousToken(t => IsIdentifierPart(t));
                token = reader.Token;
            }

            return false;
        }

        #endregion

        #region GoToNextSeparatorOrHyphen

        /// <summary>
        /// Forward counterpart of GoToPreviousSeparatorOrHyphen. It starts on the reader's current
        /// token, normally an opening parenthesis, and looks for the matching unmatched closer. On
        /// success it returns true with the reader past the closer. On failure it puts the reader
        /// at the end of the last separator at the same nesting level, or at the end of the start
        /// token if there was none, so the caller knows how far the complete arguments reach.
        /// </summary>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        private static bool GoToNextSeparatorOrHyphen(ITextSnapshotReader reader)
        {
            IToken token = reader.Token;

            // Used to track open closures
            int closureBraceCount = 0;
            int closureSquareBracketCount = 0;
            int closureParenCount = 0;

            // Starting on "(" makes a closing parenthesis the success case and tracks commas at
            // parenthesis depth 0. Otherwise a closing square bracket is the success case and
            // commas are tracked at square-bracket depth 0.
            bool terminateOnSeparator = (token.Id == PythonTokenId.ParenOpen);

            // Store current offset
            int offset = token.EndOffset;

            // Go to next token
            reader.GoToNextToken(t => IsIdentifierPart(t));
            token = reader.Token;

            int loopCount = 0;

            // Stops at the snapshot end without success, and the reader falls back to the last
            // recorded offset.
            while ((token != null) && !reader.IsAtSnapshotEnd)
            {
                switch (token.Id)
                {
                    // Closing tokens
                    case PythonTokenId.BraceClose:
                        // An unmatched "}" ends the scan as a failure.
                        if (--closureBraceCount < 0)
                        {
                            reader.Offset = offset;
                            return false;
                        }
                        break;

                    case PythonTokenId.ParenClose:
                        if (--closureParenCount < 0)
                        {
                            // On success the closing parenthesis is read as well, so reader.Offset
                            // lies past the complete argument list.
                            if (terminateOnSeparator)
                                reader.ReadToken();
                            else
                                reader.Offset = offset;

                            return terminateOnSeparator;
                        }
                        break;

                    case PythonTokenId.SquareBracketClose:
                        if (--closureSquareBracketCount < 0)
                        {
                            // Mirror of the parenthesis case: success for the square-bracket mode
                            // consumes the bracket, and the other mode rewinds to the last offset.
                            if (terminateOnSeparator)
                                reader.Offset = offset;
                            else
                                reader.ReadToken();

                            return !terminateOnSeparator;
                        }
                        break;

                    // Track the offset after each separator
                    case PythonTokenId.NodeSeparator:
                        // Only commas at the tracked depth move the fallback offset. In "f(a, g(b,
                        // c), d", the commas inside g(...) are ignored and the offset ends after
                        // the comma before d.
                        if (terminateOnSeparator)
                        {
                            if (closureParenCount == 0)
                                offset = token.EndOffset;
                        }
                        else
                        {
                            if (closureSquareBracketCount == 0)
                                offset = token.EndOffset;
                        }
                        break;

                    // Opening tokens
                    case PythonTokenId.BraceOpen:
                        closureBraceCount += 1;
                        break;

                    case PythonTokenId.ParenOpen:
                        closureParenCount += 1;
                        break;

                    case PythonTokenId.SquareBracketOpen:
                        closureSquareBracketCount += 1;
                        break;

                    default:
                        // At the tracked depth, a statement keyword or semicolon means the list
                        // was never closed. For example, in "foo(a, b" followed by an if
                        // statement, the scan stops at if and rewinds to just after the comma.
                        if (terminateOnSeparator)
                        {
                            if ((closureParenCount == 0) &&
                                !IsNodeClassificationType(token.Id))
                            {
                                reader.Offset = offset;
                                return false;
                            }
                        }
                        else
                        {
                            if ((closureSquareBracketCount == 0) &&
                                !IsNodeClassificationType(token.Id))
                            {
                                reader.Offset = offset;
                                return false;
                            }
                        }
                        break;
                }

                // Same 200-token cap as the backward scan, also rewinding to the last offset.
                if (++loopCount > 200)
                {
                    reader.Offset = offset;
                    return false;
                }

                reader.GoToNextToken(t => IsIdentifierPart(t));
                token = reader.Token;
            }

            reader.Offset = offset;
            return false;
        }

        #endregion

        #region ProcessClosureToken

        /// <summary>
        /// Records targetExpression on the context and, when the document carries Python parse
        /// data, works out the containing AST node. For a non-null target it sets the node's parent
        /// to that container, moves its substring-relative offsets to the translated position, and
        /// stores that position as TargetSnapshotOffset. A null target only sets ContainingAstNode
        /// and clears TargetExpression.
        /// </summary>
        private void ProcessClosureToken(Internal.PythonContext context, Ast.Implementation.Expression targetExpression, TextSnapshotOffset snapshotOffset)
        {
            context.TargetExpression = targetExpression;

            // Translate snapshot to the parse data (it may be different than the editor snapshot)
            TextSnapshotOffset translatedOffset = snapshotOffset;

            // The editor snapshot may differ from the one that was parsed. Without parse data the
            // offset is used untranslated and ContainingAstNode is left unchanged.
            if (snapshotOffset.Snapshot.Document is ICodeDocument codeDocument)
            {
                if (codeDocument.ParseData is IPythonParseData parseData)
                {
                    context.ContainingAstNode = GetExpressionAst(parseData, snapshotOffset);

                    if (targetExpression != null)
                    {
                        // Linking the parsed fragment to its container lets later walks up the
                        // Parent chain reach the document's tree from the target.
                        targetExpression.Parent = context.ContainingAstNode;
                        translatedOffset = TranslateToParseDataSnapshot(parseData, snapshotOffset);
                    }
                }
            }

            if (targetExpression != null)
                context.TargetSnapshotOffset = translatedOffset;

            // The target was parsed from a substring starting at 0, so its offsets are shifted by
            // the translated start. For example, a target parsed from "a.b" at translated offset
            // 120 ends up spanning 120..123. A zero offset needs no shift.
            if (targetExpression != null)
            {
                // Relocate offsets
                if (translatedOffset.Offset != 0)
                    AdjustNodeOffset(targetExpression, translatedOffset.Offset);
            }
        }
        #endregion

        #region ProcessNonFromImportNamespace

        /// <summary>
        /// Sets the range later used for initialization and the default target offset from the
        /// token at the caret. Names, keywords and numbers contribute their full range. Any other
        /// token gives an empty range at the reader offset.
        /// </summary>
        private void ProcessNonFromImportNamespace(Internal.PythonContext context, ITextSnapshotReader reader, IToken token)
        {
            // Determine whether the initialization range covers the token
            bool useTokenRange = false;
            switch (token.Id)
            {
                case PythonTokenId.Identifier:
                case PythonTokenId.BuiltInIdentifier:
                    useTokenRange = true;
                    break;

                default:
                    if (PythonTokenId.IsKeywordClassificationType(token.Id) ||
                        PythonTokenId.IsNumberClassificationType(token.Id))
                    {
                        useTokenRange = true;
                    }
                    break;
            }

            // The start of this range becomes the target offset below, translated into the parse
            // data's snapshot when the document has Python parse data.
            context.InitializationSnapshotRange = new TextSnapshotRange(reader.Snapshot, useTokenRange ? token.TextRange : new TextRange(reader.Offset));
            context.TargetSnapshotOffset = new TextSnapshotOffset(reader.Snapshot, context.InitializationSnapshotRange.Value.StartOffset);

            if (reader.Snapshot.Document is ICodeDocument codeDocument)
            {
                if (codeDocument.ParseData is IPythonParseData parseData)
                    context.TargetSnapshotOffset = TranslateToParseDataSnapshot(parseData, context.TargetSnapshotOffset.Value);
            }
        }
        #endregion

        #region ProcessTargetExpression

        /// <summary>
        /// Main analysis of the token at the reader. It first decides whether the caret is in a
        /// comment or a string, and returns early if so. For SelfAndSiblings it shifts the caret
        /// onto the previous token when the current one only touches it. It then sets the default
        /// range, finds the qualifying token, and either reparses that qualifier or hands
        /// identifiers to RelocateContextToImportNamespace. Fields on the context are overwritten
        /// in this order, so later steps win.
        /// </summary>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        private void ProcessTargetExpression(Internal.PythonContext context, ITextSnapshotReader reader)
        {
            IToken token = reader.Token;
            if (token == null)
                return;

            // Check if location is in a comment or literal string
            if (token.LexicalStateId == PythonLexicalStateId.Default)
            {
                // Only tokens in the default lexical state are checked here. A caret at the start
                // of a comment or string token is not inside it and falls through to the normal
                // analysis.
                switch (token.Id)
                {
                    // At a line end or document end, a comment directly before the caret means the
                    // caret sits at the end of that comment.
                    case DocumentEndTokenId:
                    case PythonTokenId.LineTerminator:
                        {
                            IToken previousToken = reader.PeekTokenReverse();
                            if ((previousToken != null) && (previousToken.Id == PythonTokenId.Comment))
                            {
                                context.Location = PythonContextLocations.Comment;
                                return;
                            }
                            break;
                        }

                    case PythonTokenId.Comment:
                        if (!reader.IsAtTokenStart)
                        {
                            context.Location = PythonContextLocations.Comment;
                            return;
                        }
                        break;

                    case PythonTokenId.ShortString:
                    case PythonTokenId.ShortStringContinuation:
                    case PythonTokenId.LongString:
                    case PythonTokenId.LongStringContinuation:
                        if (!reader.IsAtTokenStart)
                        {
                            context.Location = PythonContextLocations.LiteralString;
                            return;
                        }
                        break;
                }
            }

            // For SelfAndSiblings, a caret at the start of punctuation, whitespace or a string is
            // taken to belong to the token on its left. For example, with "foo|(", the analysis
            // proceeds as if the caret were on foo.
            if (context.Kind == PythonContextKind.SelfAndSiblings)
            {
                // Tokens that are not part of a name are "sticky" to the left
                if ((reader.IsAtTokenStart) || (reader.IsAtSnapshotEnd))
                {
                    bool checkPreviousToken = false;
                    switch (token.Id)
                    {
                        case DocumentEndTokenId:
                        case PythonTokenId.Invalid:
                        case PythonTokenId.LineTerminator:
                        case PythonTokenId.Whitespace:
                        case PythonTokenId.ParenOpen:
                        case PythonTokenId.ParenClose:
                        case PythonTokenId.SquareBracketOpen:
                        case PythonTokenId.SquareBracketClose:
                        case PythonTokenId.BraceOpen:
                        case PythonTokenId.BraceClose:
                        case PythonTokenId.NodeSeparator:
                        case PythonTokenId.Colon:
                        case PythonTokenId.Dot:
                        case PythonTokenId.Semicolon:
                        case PythonTokenId.At:
                        case PythonTokenId.Comment:
                        case PythonTokenId.Addition:
                        case PythonTokenId.AdditionAssignment:
                        case PythonTokenId.Arrow:
                        case PythonTokenId.Assignment:
                        case PythonTokenId.AtAssignment:
                        case PythonTokenId.BitwiseAnd:
                        case PythonTokenId.BitwiseAndAssignment:
                        case PythonTokenId.BitwiseNot:
                        case PythonTokenId.BitwiseOr:
                        case PythonTokenId.BitwiseOrAssignment:
                        case PythonTokenId.Division:
                        case PythonTokenId.DivisionAssignment:
                        case PythonTokenId.Equality:
                        case PythonTokenId.ExclusiveOr:
                        case PythonTokenId.ExclusiveOrAssignment:
                        case PythonTokenId.Exponentiation:
                        case PythonTokenId.ExponentiationAssignment:
                        case PythonTokenId.FloorDivision:
                        case PythonTokenId.FloorDivisionAssignment:
                        case PythonTokenId.GreaterThan:
                        case PythonTokenId.GreaterThanEqual:
                        case PythonTokenId.Inequality:
                        case PythonTokenId.LeftShift:
                        case PythonTokenId.LeftShiftAssignment:
                        case PythonTokenId.LessThan:
                        case PythonTokenId.LessThanEqual:
                        case PythonTokenId.Modulus:
                        case PythonTokenId.ModulusAssignment:
                        case PythonTokenId.Multiplication:
                        case PythonTokenId.MultiplicationAssignment:
                        case PythonTokenId.StringEndDelimiter:
                        case PythonTokenId.StringEscapeSequence:
                        case PythonTokenId.StringStartDelimiter:
                        case PythonTokenId.ShortString:
                        case PythonTokenId.ShortStringContinuation:
                        case PythonTokenId.LongStringEndDelimiter:
                        case PythonTokenId.LongStringEscapeSequence:
                        case PythonTokenId.LongStringStartDelimiter:
                        case PythonTokenId.Other:
                        case PythonTokenId.LongString:
                        case PythonTokenId.LongStringContinuation:
                        case PythonTokenId.LineContinuation:
                        case PythonTokenId.Indent:
                            checkPreviousToken = true;
                            break;
                    }

                    if (checkPreviousToken)
                    {
                        // The token to the left decides what the caret belongs to, and only Dot,
                        // identifier tokens and tokens accepted by
                        // Internal.ValidationHelpers.IsWithinRange change anything here.
                        IToken previousToken = reader.PeekTokenReverse();
                        if (previousToken != null)
                        {
                            switch (previousToken.Id)
                            {
                                // A dot to the left may belong to a relative module in a from
                                // statement such as "from ..|". The dots are walked back to see
                                // whether from comes directly before them. In "from os.|" the walk
                                // stops at os, so this case does not apply.
                                case PythonTokenId.Dot:
                                    {
                                        // Check if in the module name of a from statement
                                        int offset = reader.Offset;

                                        // Move to the first of the leading dots
                                        reader.GoToPreviousToken(t => IsIdentifierPart(t));
                                        IToken moduleToken = reader.Token;
                                        while ((moduleToken != null) && (moduleToken.Id == PythonTokenId.Dot))
                                        {
                                            if (!reader.GoToPreviousToken(t => IsIdentifierPart(t)))
                                                break;

                                            moduleToken = reader.Token;
                                        }

                                        // The reader is restored because the dot walk above moved
                                        // it, and the later steps expect the original caret
                                        // position.
                                        reader.Offset = offset;

                                        if ((moduleToken != null) && (moduleToken.Id == PythonTokenId.FromKeyword))
                                        {
                                            context.Location = PythonContextLocations.FromImportName;

                                            // The module text runs from the end of from through
                                            // the last dot before the caret and is trimmed, for
                                            // example "..". The parsed module is placed at the
                                            // caret offset.
                                            Ast.Implementation.BoundName moduleName = ParseImportModule(reader.Snapshot.GetSubstring(new TextRange(moduleToken.EndOffset, previousToken.EndOffset)).Trim());
                                            ProcessClosureToken(context, moduleName, new TextSnapshotOffset(reader.Snapshot, offset));
                                        }
                                        break;
                                    }

                                // Moving one character back puts the reader inside the identifier,
                                // so later steps treat it as the token under the caret.
                                case PythonTokenId.Identifier:
                                case PythonTokenId.BuiltInIdentifier:
                                    // The previous token is for the next group
                                    token = previousToken;
                                    reader.ReadCharacterReverse();
                                    break;

                                default:
                                    if (Internal.ValidationHelpers.IsWithinRange(token.Id))
                                    {
                                        token = previousToken;
                                        reader.ReadCharacterReverse();
                                    }
                                    break;
                            }
                        }
                    }
                }
            }

            // Runs for every token, including the one swapped in above, so the initialization
            // range and target offset exist even when no qualifier is found.
            ProcessNonFromImportNamespace(context, reader, token);

            // Ends the qualifier text at the token's end by default, or at the reader if there is
            // no token.
            int endOffset = (token != null) ? token.EndOffset : reader.Offset;

            // For SelfAndSiblings, the token becomes the qualifier before the caret, which may be
            // null. endOffset then marks where the qualifier text ends, such as just before the
            // last dot.
            if (context.Kind == PythonContextKind.SelfAndSiblings)
                token = FindQualifierToken(reader, out endOffset);

            if (token != null)
            {
                switch (token.Id)
                {
                    // A parenthesis here means FindQualifierToken saw a grouping, so the whole
                    // text from "(" to endOffset is parsed as the target expression. For the Self
                    // kind, a parenthesis under the caret is ignored.
                    case PythonTokenId.ParenOpen:
                        if (context.Kind == PythonContextKind.SelfAndSiblings)
                            ProcessClosureToken(context, ParseExpression(reader.Snapshot.GetSubstring(new TextRange(token.StartOffset, endOffset))), new TextSnapshotOffset(reader.Snapshot, token.StartOffset));
                        break;

                    // Names are resolved by the qualifier scan, which also calls
                    // UpdateHintLocation itself, so the method returns here.
                    case PythonTokenId.Identifier:
                    case PythonTokenId.BuiltInIdentifier:
                        RelocateContextToImportNamespace(context, reader, endOffset);
                        return;

                    default:
                        // Other tokens are reparsed as an expression only when
                        // Internal.ValidationHelpers.IsWithinRange accepts their id. If
                        // ParseExpression fails, ProcessClosureToken still runs, with a null
                        // target.
                        if (Internal.ValidationHelpers.IsWithinRange(token.Id))
                            ProcessClosureToken(context, ParseExpression(reader.Snapshot.GetSubstring(new TextRange(token.StartOffset, endOffset))), new TextSnapshotOffset(reader.Snapshot, token.StartOffset));
                        break;
                }
            }

            // Reached when no name was resolved. The location is then derived from the token where
            // the reader now stands.
            UpdateHintLocation(context, reader);
        }

        /// <summary>
        /// Starting from an identifier token, builds the full dotted expression that ends at or
        /// after offset. It scans back over single dots, names and call groups, and scans forward
        /// over a following argument list. The text is parsed as an import module, import names or
        /// a plain expression, depending on the location, and passed to ProcessClosureToken. For
        /// example, at bar in "a.foo(x).bar", the scan goes back over ".", jumps the "(x)" group to
        /// foo, then over "." to a, giving "a.foo(x).bar".
        /// </summary>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        private void RelocateContextToImportNamespace(Internal.PythonContext context, ITextSnapshotReader reader, int offset)
        {
            IToken token = reader.Token;
            if (token == null)
                return;

            // The identifier's range is saved before the reader moves, because the forward
            // lookahead shifts it and the backward scan must restart from the identifier.
            TextRange tokenRange = token.TextRange;
            int startOffset = token.StartOffset;

            // Check for a following argument list
            reader.GoToNextToken(t => IsIdentifierPart(t));
            IToken nextToken = reader.Token;
            int? argumentListOffset = null;
            string closingText = string.Empty;
            // Only a "(" directly after the name counts as an argument list. Its start is kept so
            // the retry parse below can cut the text there.
            if ((nextToken != null) && (nextToken.Id == PythonTokenId.ParenOpen))
            {
                argumentListOffset = nextToken.StartOffset;
                // If the arguments are not closed, closingText is set to a string-table entry,
                // which later changes how the text is completed before parsing.
                if (!GoToNextSeparatorOrHyphen(reader))
                    closingText = Internal.StringTable.v5O(65494);

                // The expression end grows to cover the argument list, or the complete part of it,
                // but never moves before the caller's offset.
                offset = Math.Max(offset, reader.Offset);
            }

            reader.Offset = tokenRange.StartOffset;

            // Move back through the qualifiers
            bool continueScan = true;
            // Each pass needs a single dot followed by a name or a closed group. The scan stops on
            // anything else, so startOffset always marks the left end of the last accepted part.
            while (continueScan && !reader.IsAtSnapshotStart)
            {
                continueScan = false;

                reader.GoToPreviousToken(t => IsIdentifierPart(t));
                token = reader.Token;
                if ((token == null) || (token.Id != PythonTokenId.Dot))
                    break;

                // Consecutive dots are counted. More than one dot is accepted only as a relative
                // module right after from.
                int dotCount = 1;
                IToken dotToken = token;
                reader.GoToPreviousToken(t => IsIdentifierPart(t));
                token = reader.Token;
                while ((token != null) && (token.Id == PythonTokenId.Dot))
                {
                    dotCount++;
                    dotToken = token;
                    reader.GoToPreviousToken(t => IsIdentifierPart(t));
                    token = reader.Token;
                }

                // With no token before the dots, the scan ends and startOffset stays at the last
                // accepted part.
                if (token == null)
                    break;

                // Check for a relative module name in a from statement
                if (token.Id == PythonTokenId.FromKeyword)
                {
                    // For "from ..pkg", the text starts at the first dot, and the location is
                    // fixed as FromImportName before UpdateHintLocation runs.
                    startOffset = dotToken.StartOffset;
                    context.Location = PythonContextLocations.FromImportName;
                    break;
                }

                if (dotCount > 1)
                    break;

                switch (token.Id)
                {
                    case PythonTokenId.Identifier:
                    case PythonTokenId.BuiltInIdentifier:
                        // A name before the dot becomes the new start, and the loop looks for
                        // another dot before it.
                        startOffset = token.StartOffset;
                        continueScan = true;
                        break;

                    default:
                        // A token accepted by Internal.ValidationHelpers.IsWithinRange becomes the
                        // start and ends the scan.
                        if (Internal.ValidationHelpers.IsWithinRange(token.Id))
                        {
                            startOffset = token.StartOffset;
                            break;
                        }

                        // A ")" before the dot is jumped back to its matching "(", and forceMove
                        // places the reader on the token before it, which decides how the group is
                        // read.
                        if ((token.Id == PythonTokenId.ParenClose) && GoToPreviousSeparatorOrHyphen(reader, true))
                        {
                            token = reader.Token;
                            if (token != null)
                            {
                                switch (token.Id)
                                {
                                    // When an operator, separator or opener comes before the
                                    // group, the group is a parenthesized expression, so the text
                                    // starts just after that token.
                                    case PythonTokenId.ParenOpen:
                                    case PythonTokenId.SquareBracketOpen:
                                    case PythonTokenId.BraceOpen:
                                    case PythonTokenId.NodeSeparator:
                                    case PythonTokenId.Colon:
                                    case PythonTokenId.Semicolon:
                                    case PythonTokenId.Addition:
                                    case PythonTokenId.AdditionAssignment:
                                    case PythonTokenId.Arrow:
                                    case PythonTokenId.Assignment:
                                    case PythonTokenId.AtAssignment:
                                    case PythonTokenId.BitwiseAnd:
                                    case PythonTokenId.BitwiseAndAssignment:
                                    case PythonTokenId.BitwiseNot:
                                    case PythonTokenId.BitwiseOr:
                                    case PythonTokenId.BitwiseOrAssignment:
                                    case PythonTokenId.Division:
                                    case PythonTokenId.DivisionAssignment:
                                    case PythonTokenId.Equality:
                                    case PythonTokenId.ExclusiveOr:
                                    case PythonTokenId.ExclusiveOrAssignment:
                                    case PythonTokenId.Exponentiation:
                                    case PythonTokenId.ExponentiationAssignment:
                                    case PythonTokenId.FloorDivision:
                                    case PythonTokenId.FloorDivisionAssignment:
                                    case PythonTokenId.GreaterThan:
                                    case PythonTokenId.GreaterThanEqual:
                                    case PythonTokenId.Inequality:
                                    case PythonTokenId.LeftShift:
                                    case PythonTokenId.LeftShiftAssignment:
                                    case PythonTokenId.LessThan:
                                    case PythonTokenId.LessThanEqual:
                                    case PythonTokenId.Modulus:
                                    case PythonTokenId.ModulusAssignment:
                                    case PythonTokenId.Multiplication:
                                    case PythonTokenId.MultiplicationAssignment:
                                        // The expression starts after the operator
                                        startOffset = token.EndOffset;
                                        break;

                                    // When a name comes before the group, the group is a call on
                                    // that name. The start moves to the name and scanning goes on,
                                    // as with foo in "a.foo(x).bar".
                                    case PythonTokenId.Identifier:
                                        startOffset = token.StartOffset;
                                        continueScan = true;
                                        break;
                                }
                            }
                        }
                        break;
                }
            }

            // The reader now rests where the backward scan stopped, so UpdateHintLocation sees the
            // token that comes before the expression, such as import, as or a comma.
            UpdateHintLocation(context, reader);

            // The text runs from the computed start to the end offset and is trimmed.
            string text = reader.Snapshot.GetSubstring(new TextRange(startOffset, offset)).Trim();
            string expressionText = text;
            // Only for an unclosed argument list: the text to parse is completed with string-table
            // suffixes chosen by how it ends. The trimmed original is kept for the import parses
            // and the retry.
            if (closingText == Internal.StringTable.v5O(65494))
            {
                if (expressionText.EndsWith(Internal.StringTable.v5O(65502), StringComparison.Ordinal))
                    expressionText += Internal.StringTable.v5O(65508);
                else if (!expressionText.EndsWith(Internal.StringTable.v5O(65522), StringComparison.Ordinal))
                    expressionText += Internal.StringTable.v5O(65522);
            }

            Ast.Implementation.Expression expression;
            // The location set during the scan or by UpdateHintLocation decides the parse: import
            // statements use their own parsers, everything else is read as an expression.
            if (context.Location == PythonContextLocations.FromImportName)
                expression = ParseImportModule(text);
            else if (context.Location == PythonContextLocations.ImportName)
                expression = ParseImportNames(text);
            else
            {
                // If the completed text does not parse, a second try keeps only the text before
                // the argument list and adds closingText. For example, with startOffset 100 and
                // argumentListOffset 107, the first 7 characters are kept.
                expression = ParseExpression(expressionText);

                // Retry with the argument list closed directly after its start
                if ((expression == null) && (argumentListOffset != null) && !string.IsNullOrEmpty(closingText))
                    expression = ParseExpression(text.Substring(0, Math.Max(0, argumentListOffset.Value - startOffset)) + closingText);
            }

            // The position of the result is the expression's start, so its substring-relative
            // offsets are shifted from there. A null result still sets the containing node.
            ProcessClosureToken(context, expression, new TextSnapshotOffset(reader.Snapshot, startOffset));
        }
        #endregion

        #region UpdateHintLocation

        /// <summary>
        /// Derives the context location from the reader's current token, the one just before the
        /// analysed expression. A comma is first walked back over the whole name list, so in
        /// "import a, b.c as d, |" the import keyword is what decides. From and import only set a
        /// location that is still null, while as and Dot may overwrite it.
        /// </summary>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        private static void UpdateHintLocation(Internal.PythonContext context, ITextSnapshotReader reader)
        {
            IToken token = reader.Token;
            if (token == null)
                return;

            // Commas, dots, names and as are skipped until another token is found. If the snapshot
            // start is reached first, the last token read decides.
            if (token.Id == PythonTokenId.NodeSeparator)
            {
                // Move to the start of the list of names
                while (reader.GoToPreviousToken(t => IsIdentifierPart(t)))
				{
                    token = reader.Token;
                    switch (token.Id)
                    {
                        case PythonTokenId.NodeSeparator:
                        case PythonTokenId.Dot:
                        case PythonTokenId.Identifier:
                        case PythonTokenId.BuiltInIdentifier:
                        case PythonTokenId.AsKeyword:
                            // more to do
                            continue;
                    }

                    break;
                }
            }

            switch (token.Id)
            {
                // A dot before the expression makes the location Unknown for SelfAndSiblings,
                // unless a from-import module was already recognised.
                case PythonTokenId.Dot:
                    {
                        if ((context.Kind == PythonContextKind.SelfAndSiblings) && (context.Location != PythonContextLocations.FromImportName))
                            context.Location = PythonContextLocations.Unknown;
                        break;
                    }

                // A name after as is being bound, as in "import x as y".
                case PythonTokenId.AsKeyword:
                    {
                        context.Location = PythonContextLocations.BoundName;
                        break;
                    }

                case PythonTokenId.FromKeyword:
                    {
                        if (context.Location == null)
                            context.Location = PythonContextLocations.FromImportName;
                        break;
                    }

                // After import, the caret is in an import name. A backward step, with a filter
                // that skips names, dots, whitespace and invalid tokens, checks whether the
                // statement began with from, as in "from os.path import |". In that case the
                // location becomes FromImportIdentifier.
                case PythonTokenId.ImportKeyword:
                    {
                        if (context.Location == null)
                        {
                            context.Location = PythonContextLocations.ImportName;

                            // Check if in from statement
                            if ((reader.GoToPreviousToken(t => (
                                    (t != null) &&
                                    (t.Id != PythonTokenId.Identifier) &&
                                    (t.Id != PythonTokenId.BuiltInIdentifier) &&
                                    (t.Id != PythonTokenId.Dot) &&
                                    (t.Id != PythonTokenId.Invalid) &&
                                    (t.Id != PythonTokenId.Whitespace)
                                ))) &&
                                (reader.Token != null) &&
                                (reader.Token.Id == PythonTokenId.FromKeyword)
                            )
                            {
                                context.Location = PythonContextLocations.FromImportIdentifier;
                            }
                        }
                        break;
                    }
            }
        }
        #endregion

        #region ResolveTargetExpression

        /// <summary>
        /// Decides, for ContainingInvocation, whether to keep the target expression by walking up
        /// from the containing node. The first node found in either list ends the walk: the first
        /// list keeps the target, the second clears it. Reaching the top of the tree without a
        /// match keeps it.
        /// </summary>
        internal static void ResolveTargetExpression(Internal.PythonContext context)
        {
            // Check if expression should be cleared
            bool keepExpression = true;
            IAstNode node = context.ContainingAstNode;
            while (node != null)
            {
                // The node id alone decides. Any node type not in either list passes the decision
                // to its parent.
                switch (node.Id)
                {
                    // These nodes terminate further lookup
                    case PythonAstNodeId.Argument:
                    case PythonAstNodeId.AssertStatement:
                    case PythonAstNodeId.AssignmentStatement:
                    case PythonAstNodeId.AugmentedAssignmentStatement:
                    case PythonAstNodeId.AwaitExpression:
                    case PythonAstNodeId.BoundName:
                    case PythonAstNodeId.Block:
                    case PythonAstNodeId.ClassDefinition:
                    case PythonAstNodeId.ComprehensionFor:
                    case PythonAstNodeId.ContinueStatement:
                    case PythonAstNodeId.DictionaryExpression:
                    case PythonAstNodeId.DottedName:
                    case PythonAstNodeId.ElseClause:
                    case PythonAstNodeId.ExpressionStatement:
                    case PythonAstNodeId.FinallyClause:
                    case PythonAstNodeId.FromImportStatement:
                    case PythonAstNodeId.FunctionDefinition:
                    case PythonAstNodeId.GlobalStatement:
                    case PythonAstNodeId.IndexExpression:
                    case PythonAstNodeId.KeywordArgument:
                    case PythonAstNodeId.LambdaExpression:
                    case PythonAstNodeId.ListComprehension:
                    case PythonAstNodeId.ListExpression:
                    case PythonAstNodeId.NameExpression:
                    case PythonAstNodeId.Parameter:
                    case PythonAstNodeId.ParenthesizedExpression:
                    case PythonAstNodeId.PassStatement:
                    case PythonAstNodeId.RaiseStatement:
                    case PythonAstNodeId.SetComprehension:
                    case PythonAstNodeId.SliceExpression:
                    case PythonAstNodeId.StringExpression:
                    case PythonAstNodeId.SubscriptExpression:
                    case PythonAstNodeId.TryStatement:
                    case PythonAstNodeId.UnaryOperatorExpression:
                    case PythonAstNodeId.WithItem:
                    case PythonAstNodeId.WithStatement:
                    case PythonAstNodeId.YieldExpression:
                    case PythonAstNodeId.YieldFromExpression:
                        node = null;
                        break;

                    // These nodes terminate further lookup and clear the expression
                    case PythonAstNodeId.CallExpression:
                    // Reaching one of these node types first, such as a call or an import
                    // statement, means the target is dropped.
                    case PythonAstNodeId.Decorator:
                    case PythonAstNodeId.ForStatement:
                    case PythonAstNodeId.GeneratorExpression:
                    case PythonAstNodeId.ImportStatement:
                    case PythonAstNodeId.LiteralExpression:
                    case PythonAstNodeId.NonlocalStatement:
                        keepExpression = false;
                        node = null;
                        break;

                    default:
                        node = node.Parent;
                        break;
                }
            }

            // Only TargetExpression is cleared. ContainingAstNode and the offsets stay as they
            // were.
            if (!keepExpression)
                context.TargetExpression = null;
        }
        #endregion

        #region CreateContext

        /// <summary>
        /// Creates a context for the specified snapshot offset.
        /// </summary>
        /// <param name="snapshotOffset">The offset within the snapshot.</param>
        /// <returns>An <see cref="IPythonContext"/> instance.</returns>
        public IPythonContext CreateContext(TextSnapshotOffset snapshotOffset)
        {
		// Defaults to the Self kind, which analyses the token at the offset without the
		// left-leaning caret rules or the qualifier search used for SelfAndSiblings.
		return this.CreateContext(snapshotOffset, PythonContextKind.Self);
	}

	/// <summary>
	/// Creates a context for the specified snapshot offset.
	/// </summary>
	/// <param name="snapshotOffset">The offset within the snapshot.</param>
	/// <param name="kind">A <see cref="PythonContextKind" /> value.</param>
	/// <returns>An <see cref="IPythonContext"/> instance.</returns>
        public IPythonContext CreateContext(TextSnapshotOffset snapshotOffset, PythonContextKind kind)
        {
		// Only code documents are supported. Other documents, or a snapshot without a reader, give
		// null instead of an empty context.
		if (!(snapshotOffset.Snapshot.Document is ICodeDocument documentCast))
		{
			return null;
		}

		ITextSnapshotReader reader = snapshotOffset.Snapshot.GetReader(snapshotOffset.Offset);
		if (reader == null)
		{
			return null;
		}

		// The context starts out holding only the offset and kind. The analysis steps below fill
		// in the rest.
		Internal.PythonContext context = new Internal.PythonContext(snapshotOffset, kind);
		if (documentCast.Language != null)
		{
			// The project service is fetched through the language's service locator when the
			// document has a language, and otherwise left unset.
			context.Project = ((Text.Utility.IServiceLocator)documentCast.Language).GetService<Text.Languages.Python.Reflection.IProject>();
		}

		// Analyze the arguments of the containing invocation
		if ((kind == PythonContextKind.ContainingInvocation) &&
			!AnalyzeArguments(context, reader)
		)
		{
			// If no invocable bracket is found, the context returns with only the project and
			// whatever argument data AnalyzeArguments set. On success the reader rests on the
			// token before the bracket, so the next step analyses the invoked name instead of the
			// caret's own token.
			return context;
		}

		// Process target expression
		this.ProcessTargetExpression(context, reader);

		// Locate the containing node if no target was found
		if ((context.TargetExpression == null) &&
			(context.ContainingAstNode == null)
		)
		{
			// If nothing was resolved, ProcessClosureToken runs with a null target to set
			// ContainingAstNode for the original offset, so a context from this point onward
			// always has a container when parse data exists.
			this.ProcessClosureToken(context, null, new TextSnapshotOffset(reader.Snapshot, snapshotOffset.Offset));
		}

		// Perform post-processing for containing invocation tooltips
		if ((kind == PythonContextKind.ContainingInvocation) &&
			(context.TargetExpression != null))
		{
			// Only invocation contexts with a target are checked, to see whether their enclosing
			// syntax keeps the target.
			PythonContextFactory.ResolveTargetExpression(context);
		}

		return context;
	}
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="PythonContextFactory"/> class.
        /// </summary>
        public PythonContextFactory()
        {
            // Runs Internal.InternalUtilities.Initialize before any context can be created by this
            // instance.
            Internal.InternalUtilities.Initialize();
        }

    }
}
