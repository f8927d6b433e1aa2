// Set file-level code analysis configuration
#pragma warning disable 1591


namespace QuaneniaSoftware.Text.Languages.Python.Implementation
{

	using System.CodeDom.Compiler;
	using System.ComponentModel;
	using System.Linq;

	/// <summary>
	/// Provides access to the registered token identifiers.
	/// </summary>
	[GeneratedCode("LanguageDesigner", "25.1.1.0")]
	public class PythonTokenId : QuaneniaSoftware.Text.Lexing.Implementation.TokenIdProviderBase
	{

		public const	int	Whitespace                                      = 14000;
		public const	int	LineTerminator                                  = 14001;
		public const	int	LineContinuation                                = 14002;
		public const	int	OpenParenthesis                                 = 14003;
		public const	int	CloseParenthesis                                = 14004;
		public const	int	OpenSquareBrace                                 = 14005;
		public const	int	CloseSquareBrace                                = 14006;
		public const	int	OpenCurlyBrace                                  = 14007;
		public const	int	CloseCurlyBrace                                 = 14008;
		public const	int	Comma                                           = 14009;
		public const	int	Colon                                           = 14010;
		public const	int	Dot                                             = 14011;
		public const	int	SemiColon                                       = 14012;
		public const	int	ReverseQuote                                    = 14013;
		public const	int	RightArrow                                      = 14014;

		public const	int	CommentSingleLine                               = 14015;
		public const	int	OperatorAddition                                = 14016;
		public const	int	OperatorSubtraction                             = 14017;
		public const	int	OperatorMultiplication                          = 14018;
		public const	int	OperatorMatrixMultiplication                    = 14019;
		public const	int	OperatorPower                                   = 14020;
		public const	int	OperatorDivision                                = 14021;
		public const	int	OperatorFloorDivision                           = 14022;
		public const	int	OperatorModulus                                 = 14023;
		public const	int	OperatorLeftShift                               = 14024;
		public const	int	OperatorRightShift                              = 14025;
		public const	int	OperatorBitwiseAnd                              = 14026;
		public const	int	OperatorBitwiseOr                               = 14027;
		public const	int	OperatorExclusiveOr                             = 14028;
		public const	int	OperatorOnesComplement                          = 14029;
		public const	int	OperatorLessThan                                = 14030;
		public const	int	OperatorGreaterThan                             = 14031;
		public const	int	OperatorLessThanOrEqual                         = 14032;
		public const	int	OperatorGreaterThanOrEqual                      = 14033;
		public const	int	OperatorEquality                                = 14034;
		public const	int	OperatorInequality                              = 14035;
		public const	int	OperatorAssignment                              = 14036;
		public const	int	OperatorAdditionAssignment                      = 14037;
		public const	int	OperatorSubtractionAssignment                   = 14038;
		public const	int	OperatorMultiplicationAssignment                = 14039;
		public const	int	OperatorMatrixMultiplicationAssignment          = 14040;
		public const	int	OperatorPowerAssignment                         = 14041;
		public const	int	OperatorDivisionAssignment                      = 14042;
		public const	int	OperatorFloorDivisionAssignment                 = 14043;
		public const	int	OperatorModulusAssignment                       = 14044;
		public const	int	OperatorBitwiseAndAssignment                    = 14045;
		public const	int	OperatorBitwiseOrAssignment                     = 14046;
		public const	int	OperatorExclusiveOrAssignment                   = 14047;
		public const	int	OperatorLeftShiftAssignment                     = 14048;
		public const	int	OperatorRightShiftAssignment                    = 14049;
		public const	int	OperatorWalrus                                  = 14050;
		public const	int	LiteralBytes                                    = 14051;
		public const	int	LiteralBinaryInteger                            = 14052;
		public const	int	LiteralDecimalInteger                           = 14053;
		public const	int	LiteralDoubleQuoteString                        = 14054;
		public const	int	LiteralDoubleQuoteLongString                    = 14055;
		public const	int	LiteralHexadecimalInteger                       = 14056;
		public const	int	LiteralImaginary                                = 14057;
		public const	int	LiteralOctalInteger                             = 14058;
		public const	int	LiteralReal                                     = 14059;
		public const	int	LiteralSingleQuoteString                        = 14060;
		public const	int	LiteralSingleQuoteLongString                    = 14061;
		public const	int	Identifier                                      = 14062;
		public const	int	SystemIdentifier                                = 14063;
		[Description("and")]
		public const	int	KeywordAnd                                      = 14064;
		[Description("as")]
		public const	int	KeywordAs                                       = 14065;
		[Description("assert")]
		public const	int	KeywordAssert                                   = 14066;
		[Description("async")]
		public const	int	KeywordAsync                                    = 14067;
		[Description("await")]
		public const	int	KeywordAwait                                    = 14068;
		[Description("break")]
		public const	int	KeywordBreak                                    = 14069;
		[Description("case")]
		public const	int	KeywordCase                                     = 14070;
		[Description("class")]
		public const	int	KeywordClass                                    = 14071;
		[Description("continue")]
		public const	int	KeywordContinue                                 = 14072;
		[Description("def")]
		public const	int	KeywordDef                                      = 14073;
		[Description("del")]
		public const	int	KeywordDel                                      = 14074;
		[Description("elif")]
		public const	int	KeywordElIf                                     = 14075;
		[Description("else")]
		public const	int	KeywordElse                                     = 14076;
		[Description("except")]
		public const	int	KeywordExcept                                   = 14077;
		[Description("False")]
		public const	int	KeywordFalse                                    = 14078;
		[Description("finally")]
		public const	int	KeywordFinally                                  = 14079;
		[Description("for")]
		public const	int	KeywordFor                                      = 14080;
		[Description("from")]
		public const	int	KeywordFrom                                     = 14081;
		[Description("global")]
		public const	int	KeywordGlobal                                   = 14082;
		[Description("if")]
		public const	int	KeywordIf                                       = 14083;
		[Description("import")]
		public const	int	KeywordImport                                   = 14084;
		[Description("in")]
		public const	int	KeywordIn                                       = 14085;
		[Description("is")]
		public const	int	KeywordIs                                       = 14086;
		[Description("lambda")]
		public const	int	KeywordLambda                                   = 14087;
		[Description("match")]
		public const	int	KeywordMatch                                    = 14088;
		[Description("nonlocal")]
		public const	int	KeywordNonLocal                                 = 14089;
		[Description("None")]
		public const	int	KeywordNone                                     = 14090;
		[Description("not")]
		public const	int	KeywordNot                                      = 14091;
		[Description("or")]
		public const	int	KeywordOr                                       = 14092;
		[Description("pass")]
		public const	int	KeywordPass                                     = 14093;
		[Description("raise")]
		public const	int	KeywordRaise                                    = 14094;
		[Description("return")]
		public const	int	KeywordReturn                                   = 14095;
		[Description("True")]
		public const	int	KeywordTrue                                     = 14096;
		[Description("try")]
		public const	int	KeywordTry                                      = 14097;
		[Description("while")]
		public const	int	KeywordWhile                                    = 14098;
		[Description("with")]
		public const	int	KeywordWith                                     = 14099;
		[Description("yield")]
		public const	int	KeywordYield                                    = 14100;
		public const	int	Indent                                          = 14101;
		public const	int	Dedent                                          = 14102;

		/// <summary>
		/// Gets the minimum id value.
		/// </summary>
		/// <value>
		/// The minimum id value.
		/// </value>
		public override int MinId
		{
			get
			{
				return PythonTokenId.Whitespace;
			}
		}

		/// <summary>
		/// Gets the maximum id value.
		/// </summary>
		/// <value>
		/// The maximum id value.
		/// </value>
		public override int MaxId
		{
			get
			{
				return PythonTokenId.Dedent;
			}
		}

		/// <summary>
		/// Returns a value indicating if the provider contains an id with the specified value.
		/// </summary>
		/// <param name="id">The integer value of the id to check.</param>
		/// <returns>
		/// <see langword="true"/> if the provider contains the specified id; otherwise, <see langword="false"/>.
		/// </returns>
		public override bool ContainsId(int id)
		{
			if (id >= this.MinId)
				return id <= this.MaxId;
			return false;
		}

		/// <summary>
		/// Gets all registered token identifier field information.
		/// </summary>
		/// <returns>
		/// An enumerable collection of all registered token identifier field information.
		/// </returns>
		private static System.Reflection.FieldInfo[] GetFields()
		{
			return typeof(PythonTokenId).GetFields(System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public);
		}

		/// <summary>
		/// Gets the description of a token matching the specified identifier.
		/// </summary>
		/// <param name="id">The identifier of the token to retrieve.</param>
		/// <returns>
		/// The description corresponding to the specified identifier.
		/// </returns>
		/// <remarks>
		/// Returns <see langword="null"/> if no tokens match the specified identifier.
		/// </remarks>
		public override string GetDescription(int id)
		{
			var fields = GetFields();
			for (var i = 0; i < fields.Length; i++)
			{
				var fieldInfo = fields[i];
				if (id.Equals(fieldInfo.GetValue(null)))
				{
					var descriptionAttribute = fieldInfo.GetCustomAttributes(typeof(DescriptionAttribute), false).FirstOrDefault();
					return descriptionAttribute != null ? ((DescriptionAttribute)descriptionAttribute).Description : fieldInfo.Name;
				}
			}
			return null;
		}

		/// <summary>
		/// Gets the key of a token matching the specified identifier.
		/// </summary>
		/// <param name="id">The identifier of the token to retrieve.</param>
		/// <returns>
		/// The key corresponding to the specified identifier.
		/// </returns>
		/// <remarks>
		/// Returns <see langword="null"/> if no tokens match the specified identifier.
		/// </remarks>
		public override string GetKey(int id)
		{
			var fields = GetFields();
			for (var i = 0; i < fields.Length; i++)
			{
				var fieldInfo = fields[i];
				if (id.Equals(fieldInfo.GetValue(null)))
					return fieldInfo.Name;
			}
			return null;
		}

		/// <summary>
		/// Gets a value indicating if the specified identifier is associated with comment classification.
		/// </summary>
		/// <param name="id">The token identifier to be checked.</param>
		/// <returns>
		/// <see langword="true" /> if the specified identifier is associated with comment classification; otherwise, <see langword="false" />.
		/// </returns>
		public static bool IsCommentClassificationType(int id)
		{
			return id == PythonTokenId.CommentSingleLine;
		}

		/// <summary>
		/// Gets a value indicating if the specified identifier is associated with identifier classification.
		/// </summary>
		/// <param name="id">The token identifier to be checked.</param>
		/// <returns>
		/// <see langword="true" /> if the specified identifier is associated with identifier classification; otherwise, <see langword="false" />.
		/// </returns>
		public static bool IsIdentifierClassificationType(int id)
		{
			return id == PythonTokenId.Identifier;
		}

		/// <summary>
		/// Gets a value indicating if the specified identifier is associated with keyword classification.
		/// </summary>
		/// <param name="id">The token identifier to be checked.</param>
		/// <returns>
		/// <see langword="true" /> if the specified identifier is associated with keyword classification; otherwise, <see langword="false" />.
		/// </returns>
		public static bool IsKeywordClassificationType(int id)
		{
			return (id >= PythonTokenId.KeywordAnd) && (id <= PythonTokenId.KeywordYield);
		}

		/// <summary>
		/// Gets a value indicating if the specified identifier is associated with number classification.
		/// </summary>
		/// <param name="id">The token identifier to be checked.</param>
		/// <returns>
		/// <see langword="true" /> if the specified identifier is associated with number classification; otherwise, <see langword="false" />.
		/// </returns>
		public static bool IsNumberClassificationType(int id)
		{
			// LiteralBinaryInteger (14052) ~ LiteralDecimalInteger (14053)
			// LiteralHexadecimalInteger (14056) ~ LiteralReal (14059)
			return ((id >= PythonTokenId.LiteralBinaryInteger) && (id <= PythonTokenId.LiteralDecimalInteger)) || ((id >= PythonTokenId.LiteralHexadecimalInteger) && (id <= PythonTokenId.LiteralReal));
		}

		/// <summary>
		/// Gets a value indicating if the specified identifier is associated with operator classification.
		/// </summary>
		/// <param name="id">The token identifier to be checked.</param>
		/// <returns>
		/// <see langword="true" /> if the specified identifier is associated with operator classification; otherwise, <see langword="false" />.
		/// </returns>
		public static bool IsOperatorClassificationType(int id)
		{
			return (id >= PythonTokenId.OperatorAddition) && (id <= PythonTokenId.OperatorWalrus);
		}

		/// <summary>
		/// Gets a value indicating if the specified identifier is associated with punctuation classification.
		/// </summary>
		/// <param name="id">The token identifier to be checked.</param>
		/// <returns>
		/// <see langword="true" /> if the specified identifier is associated with punctuation classification; otherwise, <see langword="false" />.
		/// </returns>
		public static bool IsPunctuationClassificationType(int id)
		{
			// OpenParenthesis (14003) ~ RightArrow (14014)
			return (id >= PythonTokenId.OpenParenthesis) && (id <= PythonTokenId.RightArrow);
		}

		/// <summary>
		/// Gets a value indicating if the specified identifier is associated with system identifier classification.
		/// </summary>
		/// <param name="id">The token identifier to be checked.</param>
		/// <returns>
		/// <see langword="true" /> if the specified identifier is associated with system identifier classification; otherwise, <see langword="false" />.
		/// </returns>
		public static bool IsPythonSystemIdentifierClassificationType(int id)
		{
			return id == PythonTokenId.SystemIdentifier;
		}

		/// <summary>
		/// Gets a value indicating if the specified identifier is associated with string classification.
		/// </summary>
		/// <param name="id">The token identifier to be checked.</param>
		/// <returns>
		/// <see langword="true" /> if the specified identifier is associated with string classification; otherwise, <see langword="false" />.
		/// </returns>
		public static bool IsStringClassificationType(int id)
		{
			return (
				// LiteralBytes (14051)
				// LiteralDoubleQuoteString (14054) ~ LiteralDoubleQuoteLongString (14055)
				// LiteralSingleQuoteString (14060) ~ LiteralSingleQuoteLongString (14061)
				(id == PythonTokenId.LiteralBytes) || ((id >= PythonTokenId.LiteralDoubleQuoteString) && (id <= PythonTokenId.LiteralDoubleQuoteLongString)) || ((id >= PythonTokenId.LiteralSingleQuoteString) && (id <= PythonTokenId.LiteralSingleQuoteLongString)));
		}
	}
}
