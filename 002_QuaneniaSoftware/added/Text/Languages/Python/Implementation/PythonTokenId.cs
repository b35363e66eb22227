// The token ids of the Python lexer and their descriptions; the lexer, the context factory and the editor parts name the
// same tokens in three ways, so each token has one value under all its names. The grammar's literal ids agree for
// the brackets, separators and statement starts it names (NewLine 14001, ( ) [ ] { } , : . 14003-14011, 'from' 14080,
// 'import' 14083); the keywords run in alphabetical order, and a keyword's description is its source word, which the
// lexer looks keywords up by.
using System;
using System.Collections.Generic;
using QuaneniaSoftware.Text.Lexing;

namespace QuaneniaSoftware.Text.Languages.Python.Implementation
{
    public class PythonTokenId : ITokenIdProvider
    {
        /// <summary>No token (the lexer's value before it has found one).</summary>
        public const int None = 0;

        public const int Invalid = 14000;
        public const int NewLine = 14001;
        public const int LineTerminator = NewLine;
        public const int NewLineEnd = NewLine;
        public const int Whitespace = 14002;
        public const int SpaceWhite = Whitespace;
        public const int OperatorLeftBracket = 14003;
        public const int SquareBracketOpen = OperatorLeftBracket;
        public const int DelimiterSquareBraceOpen = OperatorLeftBracket;
        public const int OperatorRightBracket = 14004;
        public const int SquareBracketClose = OperatorRightBracket;
        public const int DelimiterSquareBraceClose = OperatorRightBracket;
        public const int OperatorLeftBrace = 14005;
        public const int BraceOpen = OperatorLeftBrace;
        public const int DelimiterCurlyBraceOpen = OperatorLeftBrace;
        public const int OperatorRightBrace = 14006;
        public const int BraceClose = OperatorRightBrace;
        public const int DelimiterCurlyBraceClose = OperatorRightBrace;
        public const int OperatorLeftParen = 14007;
        public const int ParenOpen = OperatorLeftParen;
        public const int DelimiterParenthesisOpen = OperatorLeftParen;
        public const int OperatorRightParen = 14008;
        public const int ParenClose = OperatorRightParen;
        public const int DelimiterParenthesisClose = OperatorRightParen;
        public const int OperatorComma = 14009;
        public const int NodeSeparator = OperatorComma;
        public const int DelimiterComma = OperatorComma;
        public const int OperatorColon = 14010;
        public const int Colon = OperatorColon;
        public const int DelimiterColon = OperatorColon;
        public const int OperatorPeriod = 14011;
        public const int Dot = OperatorPeriod;
        public const int OperatorSemicolon = 14012;
        public const int Semicolon = OperatorSemicolon;
        public const int CommentSingleLine = 14013;
        public const int Comment = CommentSingleLine;
        public const int OperatorLineContinuation = 14014;
        public const int LineContinuation = OperatorLineContinuation;
        public const int Indent = 14015;
        public const int Identifier = 14016;
        public const int IdentifierSpecial = 14017;
        public const int BuiltInIdentifier = 14018;
        public const int Other = 14019;
        public const int NumberInteger = 14020;
        public const int NumberFloat = 14021;
        public const int NumberBinary = 14022;
        public const int NumberOctal = 14023;
        public const int NumberHexadecimal = 14024;
        public const int NumberComplex = 14025;
        public const int OperatorAddition = 14026;
        public const int OperatorPlus = OperatorAddition;
        public const int Addition = OperatorAddition;
        public const int OperatorPlusAssign = 14027;
        public const int AdditionAssignment = OperatorPlusAssign;
        public const int OperatorMinus = 14028;
        public const int OperatorMinusAssign = 14029;
        public const int OperatorAsterisk = 14030;
        public const int Multiplication = OperatorAsterisk;
        public const int OperatorAsteriskAssign = 14031;
        public const int MultiplicationAssignment = OperatorAsteriskAssign;
        public const int OperatorPower = 14032;
        public const int Exponentiation = OperatorPower;
        public const int OperatorAsteriskPower = 14033;
        public const int ExponentiationAssignment = OperatorAsteriskPower;
        public const int OperatorSlash = 14034;
        public const int Division = OperatorSlash;
        public const int OperatorSlashAssign = 14035;
        public const int DivisionAssignment = OperatorSlashAssign;
        public const int OperatorDoubleSlash = 14036;
        public const int FloorDivision = OperatorDoubleSlash;
        public const int OperatorDoubleDivisionAssign = 14037;
        public const int FloorDivisionAssignment = OperatorDoubleDivisionAssign;
        public const int OperatorModulus = 14038;
        public const int Modulus = OperatorModulus;
        public const int OperatorModulusAssign = 14039;
        public const int ModulusAssignment = OperatorModulusAssign;
        public const int OperatorCommercialAt = 14040;
        public const int At = OperatorCommercialAt;
        public const int OperatorCommercialAtAssign = 14041;
        public const int AtAssignment = OperatorCommercialAtAssign;
        public const int OperatorBitwiseAnd = 14042;
        public const int BitwiseAnd = OperatorBitwiseAnd;
        public const int OperatorBitwiseAndAssign = 14043;
        public const int BitwiseAndAssignment = OperatorBitwiseAndAssign;
        public const int OperatorBitwiseOr = 14044;
        public const int BitwiseOr = OperatorBitwiseOr;
        public const int OperatorBitwiseOrAssign = 14045;
        public const int BitwiseOrAssignment = OperatorBitwiseOrAssign;
        public const int OperatorBitwiseXor = 14046;
        public const int ExclusiveOr = OperatorBitwiseXor;
        public const int OperatorBitwiseXorAssign = 14047;
        public const int ExclusiveOrAssignment = OperatorBitwiseXorAssign;
        public const int OperatorBitwiseNotUnary = 14048;
        public const int BitwiseNot = OperatorBitwiseNotUnary;
        public const int OperatorBitwiseLeftShift = 14049;
        public const int LeftShift = OperatorBitwiseLeftShift;
        public const int OperatorBitwiseLeftShiftAssign = 14050;
        public const int LeftShiftAssignment = OperatorBitwiseLeftShiftAssign;
        public const int OperatorBitwiseRightShift = 14051;
        public const int OperatorBitwiseRightShiftAssign = 14052;
        public const int OperatorLessThan = 14053;
        public const int LessThan = OperatorLessThan;
        public const int OperatorLessThanOrEqual = 14054;
        public const int LessThanEqual = OperatorLessThanOrEqual;
        public const int OperatorGreaterThan = 14055;
        public const int GreaterThan = OperatorGreaterThan;
        public const int OperatorGreaterThanOrEqual = 14056;
        public const int GreaterThanEqual = OperatorGreaterThanOrEqual;
        public const int OperatorEquals = 14057;
        public const int Equality = OperatorEquals;
        public const int OperatorNotEquals = 14058;
        public const int Inequality = OperatorNotEquals;
        public const int OperatorAssign = 14059;
        public const int Assignment = OperatorAssign;
        public const int OperatorColonAssign = 14060;
        public const int OperatorRightArrow = 14061;
        public const int Arrow = OperatorRightArrow;
        public const int OperatorUnaryMinus = 14062;
        public const int StringSingle = 14063;
        public const int StringDouble = 14064;

        // Keywords: the description of each is the word as written in Python.
        public const int KeywordAnd = 14065;
        public const int KeywordAs = 14066;
        public const int AsKeyword = KeywordAs;
        public const int AssertKeyword = 14067;
        public const int KeywordAsync = 14068;
        public const int KeywordAwait = 14069;
        public const int BreakKeyword = 14070;
        public const int Break = BreakKeyword;
        public const int ClassKeyword = 14071;
        public const int ContinueKeyword = 14072;
        public const int Continue = ContinueKeyword;
        public const int DefKeyword = 14073;
        public const int Def = DefKeyword;
        public const int DelKeyword = 14074;
        public const int ElifKeyword = 14075;
        public const int ElseKeyword = 14076;
        public const int ExceptKeyword = 14077;
        public const int FinallyKeyword = 14078;
        public const int ForKeyword = 14079;
        public const int FromKeyword = 14080;
        public const int GlobalKeyword = 14081;
        public const int IfKeyword = 14082;
        public const int ImportKeyword = 14083;
        public const int KeywordIn = 14084;
        public const int KeywordIs = 14085;
        public const int KeywordLambda = 14086;
        public const int KeywordMatch = 14087;
        public const int KeywordNonlocal = 14088;
        public const int KeywordNot = 14089;
        public const int KeywordOr = 14090;
        public const int PassKeyword = 14091;
        public const int Pass = PassKeyword;
        public const int RaiseKeyword = 14092;
        public const int Raise = RaiseKeyword;
        public const int ReturnKeyword = 14093;
        public const int Return = ReturnKeyword;
        public const int TryKeyword = 14094;
        public const int WhileKeyword = 14095;
        public const int WithKeyword = 14096;
        public const int Yield = 14097;
        public const int NoneKeyword = 14098;

        public const int RawStringSingle = 14099;
        public const int RawStringDouble = 14100;
        public const int Bytes = 14101;
        public const int ShortString = 14102;
        public const int ShortStringContinuation = 14103;
        public const int LongString = 14104;
        public const int LongStringContinuation = 14105;
        public const int StringStartDelimiter = 14106;
        public const int StringEndDelimiter = 14107;
        public const int StringEscapeSequence = 14108;
        public const int LongStringStartDelimiter = 14109;
        public const int LongStringEndDelimiter = 14110;
        public const int LongStringEscapeSequence = 14111;

        private const int FirstKeyword = KeywordAnd;
        private const int LastKeyword = NoneKeyword;

        private static readonly Dictionary<int, string> descriptions = new Dictionary<int, string>
        {
            { Invalid, "Invalid" },
            { NewLine, "NewLine" },
            { Whitespace, "Whitespace" },
            { OperatorLeftBracket, "OperatorLeftBracket" },
            { OperatorRightBracket, "OperatorRightBracket" },
            { OperatorLeftBrace, "OperatorLeftBrace" },
            { OperatorRightBrace, "OperatorRightBrace" },
            { OperatorLeftParen, "OperatorLeftParen" },
            { OperatorRightParen, "OperatorRightParen" },
            { OperatorComma, "OperatorComma" },
            { OperatorColon, "OperatorColon" },
            { OperatorPeriod, "OperatorPeriod" },
            { OperatorSemicolon, "OperatorSemicolon" },
            { CommentSingleLine, "CommentSingleLine" },
            { OperatorLineContinuation, "OperatorLineContinuation" },
            { Indent, "Indent" },
            { Identifier, "Identifier" },
            { IdentifierSpecial, "IdentifierSpecial" },
            { BuiltInIdentifier, "BuiltInIdentifier" },
            { Other, "Other" },
            { NumberInteger, "NumberInteger" },
            { NumberFloat, "NumberFloat" },
            { NumberBinary, "NumberBinary" },
            { NumberOctal, "NumberOctal" },
            { NumberHexadecimal, "NumberHexadecimal" },
            { NumberComplex, "NumberComplex" },
            { OperatorAddition, "OperatorAddition" },
            { OperatorPlusAssign, "OperatorPlusAssign" },
            { OperatorMinus, "OperatorMinus" },
            { OperatorMinusAssign, "OperatorMinusAssign" },
            { OperatorAsterisk, "OperatorAsterisk" },
            { OperatorAsteriskAssign, "OperatorAsteriskAssign" },
            { OperatorPower, "OperatorPower" },
            { OperatorAsteriskPower, "OperatorAsteriskPower" },
            { OperatorSlash, "OperatorSlash" },
            { OperatorSlashAssign, "OperatorSlashAssign" },
            { OperatorDoubleSlash, "OperatorDoubleSlash" },
            { OperatorDoubleDivisionAssign, "OperatorDoubleDivisionAssign" },
            { OperatorModulus, "OperatorModulus" },
            { OperatorModulusAssign, "OperatorModulusAssign" },
            { OperatorCommercialAt, "OperatorCommercialAt" },
            { OperatorCommercialAtAssign, "OperatorCommercialAtAssign" },
            { OperatorBitwiseAnd, "OperatorBitwiseAnd" },
            { OperatorBitwiseAndAssign, "OperatorBitwiseAndAssign" },
            { OperatorBitwiseOr, "OperatorBitwiseOr" },
            { OperatorBitwiseOrAssign, "OperatorBitwiseOrAssign" },
            { OperatorBitwiseXor, "OperatorBitwiseXor" },
            { OperatorBitwiseXorAssign, "OperatorBitwiseXorAssign" },
            { OperatorBitwiseNotUnary, "OperatorBitwiseNotUnary" },
            { OperatorBitwiseLeftShift, "OperatorBitwiseLeftShift" },
            { OperatorBitwiseLeftShiftAssign, "OperatorBitwiseLeftShiftAssign" },
            { OperatorBitwiseRightShift, "OperatorBitwiseRightShift" },
            { OperatorBitwiseRightShiftAssign, "OperatorBitwiseRightShiftAssign" },
            { OperatorLessThan, "OperatorLessThan" },
            { OperatorLessThanOrEqual, "OperatorLessThanOrEqual" },
            { OperatorGreaterThan, "OperatorGreaterThan" },
            { OperatorGreaterThanOrEqual, "OperatorGreaterThanOrEqual" },
            { OperatorEquals, "OperatorEquals" },
            { OperatorNotEquals, "OperatorNotEquals" },
            { OperatorAssign, "OperatorAssign" },
            { OperatorColonAssign, "OperatorColonAssign" },
            { OperatorRightArrow, "OperatorRightArrow" },
            { OperatorUnaryMinus, "OperatorUnaryMinus" },
            { StringSingle, "StringSingle" },
            { StringDouble, "StringDouble" },
            { RawStringSingle, "RawStringSingle" },
            { RawStringDouble, "RawStringDouble" },
            { Bytes, "Bytes" },
            { ShortString, "ShortString" },
            { ShortStringContinuation, "ShortStringContinuation" },
            { LongString, "LongString" },
            { LongStringContinuation, "LongStringContinuation" },
            { StringStartDelimiter, "StringStartDelimiter" },
            { StringEndDelimiter, "StringEndDelimiter" },
            { StringEscapeSequence, "StringEscapeSequence" },
            { LongStringStartDelimiter, "LongStringStartDelimiter" },
            { LongStringEndDelimiter, "LongStringEndDelimiter" },
            { LongStringEscapeSequence, "LongStringEscapeSequence" },
            { KeywordAnd, "and" },
            { KeywordAs, "as" },
            { AssertKeyword, "assert" },
            { KeywordAsync, "async" },
            { KeywordAwait, "await" },
            { BreakKeyword, "break" },
            { ClassKeyword, "class" },
            { ContinueKeyword, "continue" },
            { DefKeyword, "def" },
            { DelKeyword, "del" },
            { ElifKeyword, "elif" },
            { ElseKeyword, "else" },
            { ExceptKeyword, "except" },
            { FinallyKeyword, "finally" },
            { ForKeyword, "for" },
            { FromKeyword, "from" },
            { GlobalKeyword, "global" },
            { IfKeyword, "if" },
            { ImportKeyword, "import" },
            { KeywordIn, "in" },
            { KeywordIs, "is" },
            { KeywordLambda, "lambda" },
            { KeywordMatch, "match" },
            { KeywordNonlocal, "nonlocal" },
            { KeywordNot, "not" },
            { KeywordOr, "or" },
            { PassKeyword, "pass" },
            { RaiseKeyword, "raise" },
            { ReturnKeyword, "return" },
            { TryKeyword, "try" },
            { WhileKeyword, "while" },
            { WithKeyword, "with" },
            { Yield, "yield" },
            { NoneKeyword, "None" },
        };

        public int MinId { get { return Invalid; } }

        public int MaxId { get { return LongStringEscapeSequence; } }

        /// <summary>The keyword as written for a keyword id; the token's name for the others; <see langword="null"/> for an unknown id.</summary>
        public string GetDescription(int id)
        {
            string description;
            return descriptions.TryGetValue(id, out description) ? description : null;
        }

        /// <summary>Whether the id is a keyword's.</summary>
        public static bool IsKeywordClassificationType(int id) { return (id >= FirstKeyword) && (id <= LastKeyword); }

        /// <summary>Whether the id is a number literal's.</summary>
        public static bool IsNumberClassificationType(int id) { return (id >= NumberInteger) && (id <= NumberComplex); }
    }
}
