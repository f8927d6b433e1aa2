#define CODE_ANALYSIS

namespace QuaneniaSoftware.Text.Languages.Python.Implementation
{
	using System;
	using System.Diagnostics.CodeAnalysis;

	/// <summary>
	/// An <see cref="IndentProvider"/> that provides indentation generation for Python source code.
	/// </summary>
	public class PythonIndentProvider : QuaneniaSoftware.Windows.Controls.SyntaxEditor.Implementation.DelimiterIndentProvider
	{
		private const int OpenParenthesisId = 14003;
		private const int CloseParenthesisId = 14004;
		private const int OpenSquareBraceId = 14005;
		private const int CloseSquareBraceId = 14006;
		private const int OpenCurlyBraceId = 14007;
		private const int CloseCurlyBraceId = 14008;
		private const int CommaId = 14009;
		private const int ColonId = 14010;
		private const int DefKeywordId = 14073;

		/// <summary>
		/// Initializes a new instance of the <see cref="PythonIndentProvider"/> class.
		/// </summary>
		public PythonIndentProvider()
		{
			// Square-brace lines take the delimiter indenting, and a closing delimiter sits one
			// level out from the lines it closed.
			this.CanAutoIndentSquareBraces = true;
			this.CloseCurlyBraceTokenId = CloseCurlyBraceId;
			this.CloseDelimiterIndentLevel = 1;
			this.CloseSquareBraceTokenId = CloseSquareBraceId;
			this.OpenCurlyBraceTokenId = OpenCurlyBraceId;
			this.OpenSquareBraceTokenId = OpenSquareBraceId;
		}

		/// <summary>
		/// Returns whether the token before the reader, skipping ignorable tokens, is a close parenthesis.
		/// </summary>
		private static bool IsAtContinuationOfStatement(Text.ITextSnapshotReader reader)
		{
			// With nothing before the reader there is no statement to continue.
			if (reader.IsAtSnapshotStart)
				return false;

			var token = reader.PeekTokenReverse();
			while (token != null)
			{
				switch (token.Id)
				{
					case CloseParenthesisId:
						return true;
					// Whitespace and line-continuation tokens are passed over, so a close parenthesis several of
					// them back still counts.
					case PythonTokenId.Whitespace:
					case PythonTokenId.LineContinuation:
						// This call moves the caller's reader; the walk in GetIndentAmount carries
						// on from wherever this stops.
						reader.GoToPreviousToken();
						break;
					default:
						return false;
				}
				token = reader.PeekTokenReverse();
			}
			return false;
		}

		/// <summary>
		/// Returns whether the specified token reader is at a data structure member, in which case the reader is moved after the open curly brace.
		/// </summary>
		private static bool IsAtDataStructureMember(QuaneniaSoftware.Text.ITextSnapshotReader reader)
		{
			if (reader.IsAtSnapshotStart)
				return false;

			// Walking backward, a dictionary member is read as value, then colon, then key, then
			// comma; a comma sets this and the next colon clears it, so two commas or two colons
			// in a row end the match.
			var isExpectingColon = false;
			Text.Lexing.IToken token = reader.PeekTokenReverse();
			while (token != null)
			{
				switch (token.Id)
				{
					case PythonTokenId.Whitespace:
					case PythonTokenId.LineContinuation:
					case PythonTokenId.CommentSingleLine:
						break;
					case CloseCurlyBraceId:
						return false;
					case CommaId:
						if (isExpectingColon)
							return false;
						isExpectingColon = true;
						break;
					case ColonId:
						if (!isExpectingColon)
							return false;
						isExpectingColon = false;
						break;
					case OpenCurlyBraceId:
						// This leaves the reader just past the open curly brace, so the caller's
						// column is taken from the first member position.
						reader.Offset = token.EndOffset;
						return true;
					default:
						// Tokens with ids from LiteralBytes through Identifier can appear in a member; any
						// other id ends the match.
						if ((token.Id < PythonTokenId.LiteralBytes) || (token.Id > PythonTokenId.Identifier))
							return false;
						break;
				}
				reader.GoToPreviousToken();
				token = reader.PeekTokenReverse();
			}
			return false;
		}

		/// <summary>
		/// Returns whether the specified token id is a keyword that ends a block.
		/// </summary>
		private static bool IsBlockExitKeyword(int tokenId)
		{
			switch (tokenId)
			{
				case PythonTokenId.KeywordBreak:
				case PythonTokenId.KeywordContinue:
				case PythonTokenId.KeywordPass:
				case PythonTokenId.KeywordRaise:
				case PythonTokenId.KeywordReturn:
				case PythonTokenId.KeywordYield:
					return true;
				default:
					return false;
			}
		}

		/// <summary>
		/// Returns whether a keyword that ends a block precedes the reader on its line.
		/// </summary>
		private static bool HasBlockExitKeywordOnLine(Text.ITextSnapshotReader reader)
		{
			// The check stops at the start of the line, so a block-ending keyword on an earlier
			// line does not count.
			while (!reader.IsAtSnapshotLineStart)
			{
				var token = reader.PeekTokenReverse();
				if (token == null)
					return false;
				if (IsBlockExitKeyword(token.Id))
					return true;
				reader.ReadTokenReverse();
			}
			return false;
		}

		/// <summary>
		/// Returns whether a token matching the specified function precedes the open brace within the same statement.
		/// </summary>
		private static bool BackOutOfOpenBrace(QuaneniaSoftware.Text.ITextSnapshotReader reader, Func<Lexing.IToken, bool> func)
		{
			if (reader.GoToPreviousToken())
			{
				var token = reader.Token;
				while (token != null)
				{
					// Reaching a line terminator before the match ends the search with false.
					if (token.Id == PythonTokenId.LineTerminator)
						return false;
					if (func(token))
						return true;
					token = reader.ReadTokenReverse();
				}
			}
			return false;
		}

		/// <summary>
		/// Returns the indent amount for the line at the specified snapshot offset.
		/// </summary>
		[SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
		public override int GetIndentAmount(QuaneniaSoftware.Text.TextSnapshotOffset snapshotOffset, int defaultAmount)
		{
			// Ensure a valid snapshot offset was provided
			if (snapshotOffset.IsDeleted)
				return defaultAmount;

			var document = snapshotOffset.Snapshot.Document as Text.ICodeDocument;
			if (document == null)
				return defaultAmount;

			// Get a reader
			var reader = snapshotOffset.Snapshot.GetReader(snapshotOffset.Offset);
			if (reader == null)
				return defaultAmount;

			// If no token comes before the offset there is nothing to base an indent on.
			if (!reader.GoToPreviousToken())
				return defaultAmount;

			Text.Lexing.IToken token = reader.Token;
			// A trailing single-line comment that ends exactly at the caret is skipped so that it does not
			// count as content after a colon or brace.
			if ((token != null) && (token.Id == PythonTokenId.CommentSingleLine) && (token.EndOffset == snapshotOffset.Offset))
				token = reader.ReadTokenReverse();

			var isIndentRequested = false;
			var hasTrailingSpecialToken = false;
			var hasTrailingToken = false;
			// The walk runs backward, so close delimiters add to these counters and the matching
			// open delimiters take away; a colon or open delimiter only decides the result while
			// all three are zero.
			var curlyBraceCounter = 0;
			var parenCounter = 0;
			var squareBraceCounter = 0;
			while (token != null)
			{
				switch (token.Id)
				{
					case CloseParenthesisId:
						parenCounter++;
						break;
					case ColonId:
						if ((curlyBraceCounter == 0) && (parenCounter == 0) && (squareBraceCounter == 0))
						{
							// The extra indent applies only when the colon ends the line.
							isIndentRequested = !(hasTrailingSpecialToken || hasTrailingToken);
							if (!IsAtContinuationOfStatement(reader))
							{
								if (IsAtDataStructureMember(reader))
									return new Text.TextSnapshotOffset(reader.Snapshot, reader.Offset).Column;
								// Example: with defaultAmount 4 and TabSize 4, a line ending in a
								// colon gives 8, and a colon followed by more tokens gives 4.
								return defaultAmount + (isIndentRequested ? document.TabSize : 0);
							}
						}
						break;
					case CloseCurlyBraceId:
						curlyBraceCounter++;
						break;
					case PythonTokenId.Whitespace:
					case PythonTokenId.LineContinuation:
						break;
					case CloseSquareBraceId:
						squareBraceCounter++;
						break;
					case PythonTokenId.LineTerminator:
						if ((curlyBraceCounter == 0) && (parenCounter == 0) && (squareBraceCounter == 0))
							return defaultAmount;
						break;
					case OpenCurlyBraceId:
						if (curlyBraceCounter != 0)
						{
							// This closes a brace pair already passed; when all counters are back
							// to zero, the line holding the open brace gives the base indent.
							curlyBraceCounter = Math.Max(0, curlyBraceCounter - 1);
							if ((curlyBraceCounter == 0) && (parenCounter == 0) && (squareBraceCounter == 0))
							{
								if (HasBlockExitKeywordOnLine(reader))
									return Math.Max(0, reader.SnapshotLine.IndentAmount - document.TabSize);
								return reader.SnapshotLine.IndentAmount;
							}
						}
						else if (!(hasTrailingSpecialToken || hasTrailingToken))
							return defaultAmount + document.TabSize;
						else
							return new Text.TextSnapshotOffset(reader.Snapshot, token.EndOffset).Column;
						break;
					case OpenParenthesisId:
						if (parenCounter != 0)
						{
							parenCounter = Math.Max(0, parenCounter - 1);
							if ((curlyBraceCounter == 0) && (parenCounter == 0) && (squareBraceCounter == 0))
							{
								if (HasBlockExitKeywordOnLine(reader))
									return Math.Max(0, reader.SnapshotLine.IndentAmount - document.TabSize);
								// A colon seen earlier, after the closing parenthesis, adds a
								// level; this covers a multi-line header that ends in a colon.
								return reader.SnapshotLine.IndentAmount + (isIndentRequested ? document.TabSize : 0);
							}
						}
						else if (BackOutOfOpenBrace(reader, (t) => { return t.Id == DefKeywordId; }))
							return defaultAmount + 2 * document.TabSize;
						else if (!(hasTrailingSpecialToken || hasTrailingToken))
							return defaultAmount + document.TabSize;
						else
							return new Text.TextSnapshotOffset(reader.Snapshot, token.EndOffset).Column;
						break;
					case OpenSquareBraceId:
						if (squareBraceCounter != 0)
						{
							squareBraceCounter = Math.Max(0, squareBraceCounter - 1);
							if ((curlyBraceCounter == 0) && (parenCounter == 0) && (squareBraceCounter == 0))
							{
								if (HasBlockExitKeywordOnLine(reader))
									return Math.Max(0, reader.SnapshotLine.IndentAmount - document.TabSize);
								return reader.SnapshotLine.IndentAmount;
							}
						}
						else if (!(hasTrailingSpecialToken || hasTrailingToken))
							return defaultAmount + document.TabSize;
						else
							return new Text.TextSnapshotOffset(reader.Snapshot, token.EndOffset).Column;
						break;
					default:
						// An identifier is noted but leaves the block-ending keyword check for later
						// tokens.
						if (token.Id == PythonTokenId.Identifier)
							hasTrailingSpecialToken = true;
						else if (IsBlockExitKeyword(token.Id))
							return System.Math.Max(0, defaultAmount - document.TabSize);
						else
							hasTrailingToken = true;
						break;
				}

				token = reader.ReadTokenReverse();
			}
			// A walk that reaches the start of the text without deciding keeps the default indent.
			return defaultAmount;
		}

		/// <summary>
		/// Gets the indent mode used by the provider.
		/// </summary>
		/// <value>An <see cref="IndentMode"/> enumeration value indicating the indent mode used by the provider.</value>
		public override Windows.Controls.SyntaxEditor.IndentMode Mode
		{
			get
			{
				return Windows.Controls.SyntaxEditor.IndentMode.Smart;
			}
		}
	}
}
