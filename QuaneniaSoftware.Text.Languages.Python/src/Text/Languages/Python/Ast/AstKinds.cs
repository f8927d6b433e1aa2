namespace QuaneniaSoftware.Text.Languages.Python.Ast {

	/// <summary>
	/// Identifies the operator of a unary or binary operator expression.
	/// </summary>
	public enum OperatorKind {
		None,
		Addition,
		BitwiseAnd,
		BitwiseOr,
		ConditionalAnd,
		ConditionalOr,
		Division,
		ExclusiveOr,
		FloorDivision,
		GreaterThan,
		GreaterThanOrEqual,
		In,
		LeftShift,
		LessThan,
		LessThanOrEqual,
		MatrixMultiplication,
		Modulus,
		Multiplication,
		Negation,
		NotIn,
		OnesComplement,
		Power,
		ReferenceEquality,
		ReferenceInequality,
		RightShift,
		Subtraction,
		ValueEquality,
		ValueInequality,
	}

	/// <summary>
	/// Identifies the kind of a literal expression.
	/// </summary>
	public enum LiteralExpressionKind {
		Null,
		Boolean,
		Integer,
		BinaryInteger,
		OctalInteger,
		DecimalInteger,
		HexadecimalInteger,
		LongInteger,
		Float,
		Real,
		Imaginary,
		String,
		UnicodeString,
		LongString,
		LongUnicodeString,
		SingleQuoteString,
		DoubleQuoteString,
		SingleQuoteLongString,
		DoubleQuoteLongString,
		ConcatenatedString,
		MultiString,
		Bytes,
		Underscore,
	}

	/// <summary>
	/// Identifies the kind of an invocation argument.
	/// </summary>
	public enum ArgumentKind {
		Normal,
		Keyword,
		List,
		Dictionary,
	}

	/// <summary>
	/// Identifies the kind of a function parameter.
	/// </summary>
	public enum ParameterKind {
		Normal,
		Keyword,
		List,
		Tuple,
		Dictionary,
	}
}
