using System.Collections.Generic;
using QuaneniaSoftware.Text;
using QuaneniaSoftware.Text.Implementation;
using QuaneniaSoftware.Text.Languages.Python.Implementation;
using QuaneniaSoftware.Text.Lexing;
using Xunit;

namespace Melmevo.Tests.PythonLanguage
{
    public class PythonLanguageTests
    {
        // A document whose language holds the Python lexer, as the editor sets it up.
        private static CodeDocument CreateDocument(string text)
        {
            SyntaxLanguage language = new SyntaxLanguage("Python");
            language.RegisterService<ILexer>(new PythonLexer());
            CodeDocument document = new CodeDocument { Language = language };
            document.SetText(text);
            return document;
        }

        [Fact]
        public void Lexer_LinesOfPython_GiveTheirTokens()
        {
            ITextSnapshotReader reader = CreateDocument("def f(x):\n    return x ** 2  # sq\n").CurrentSnapshot.GetReader(0);
            List<string> tokens = new List<string>();
            while (!reader.IsAtSnapshotEnd)
            {
                string text = reader.TokenText;
                IToken token = reader.ReadToken();
                tokens.Add(token.Id + ":" + text);
            }

            Assert.Equal(new[]
            {
                PythonTokenId.DefKeyword + ":def", PythonTokenId.Whitespace + ": ", PythonTokenId.Identifier + ":f",
                PythonTokenId.OperatorLeftParen + ":(", PythonTokenId.Identifier + ":x", PythonTokenId.OperatorRightParen + ":)",
                PythonTokenId.OperatorColon + "::", PythonTokenId.NewLine + ":\n",
                PythonTokenId.Whitespace + ":    ", PythonTokenId.ReturnKeyword + ":return", PythonTokenId.Whitespace + ": ",
                PythonTokenId.Identifier + ":x", PythonTokenId.Whitespace + ": ", PythonTokenId.OperatorPower + ":**",
                PythonTokenId.Whitespace + ": ", PythonTokenId.NumberInteger + ":2", PythonTokenId.Whitespace + ":  ",
                PythonTokenId.CommentSingleLine + ":# sq", PythonTokenId.NewLine + ":\n",
            }, tokens);
        }

        [Fact]
        public void Lexer_LowerCaseHexNumber_IsOneToken()
        {
            ITextSnapshotReader reader = CreateDocument("x = 0xff\n").CurrentSnapshot.GetReader(4);
            string text = reader.TokenText;
            IToken token = reader.ReadToken();

            Assert.Equal(PythonTokenId.NumberHexadecimal + ":0xff", token.Id + ":" + text);
        }

        [Fact]
        public void IndentProvider_AfterYield_KeepsTheLevel()
        {
            ITextSnapshot afterYield = CreateDocument("def g():\n    yield 1\n").CurrentSnapshot;

            // A yield does not end the generator's body, so the next line stays inside it.
            Assert.Equal(4, new PythonIndentProvider().GetIndentAmount(new TextSnapshotOffset(afterYield, afterYield.Length), 4));
        }

        [Fact]
        public void IndentProvider_AfterReturnOrColon_MovesOneLevel()
        {
            PythonIndentProvider provider = new PythonIndentProvider();
            ITextSnapshot afterReturn = CreateDocument("def f(x):\n    return x\n").CurrentSnapshot;
            ITextSnapshot afterColon = CreateDocument("if x:\n").CurrentSnapshot;

            // The line after a return drops one tab size; the line after a block's colon gains one.
            Assert.Equal(0, provider.GetIndentAmount(new TextSnapshotOffset(afterReturn, afterReturn.Length), 4));
            Assert.Equal(4, provider.GetIndentAmount(new TextSnapshotOffset(afterColon, afterColon.Length), 0));
        }
    }
}
