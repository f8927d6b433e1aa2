/*
 * Reads delimited text from a stream as UTF-8 and returns one string array per non-blank line,
 * splitting each line with a small quote-aware state machine. Enumerating pulls lines from the
 * shared reader. It can detect the delimiter from the first non-blank line, checks that every row
 * has the same column count, and either consumes the first row as Header or invents column names
 * before it yields data rows. A second enumeration resumes at the reader's current line and treats
 * that line as a new first line. After Dispose, enumeration yields nothing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Brirotra.Io.Csv
{
	public class CsvReader : IDisposable, IEnumerable<string[]>
	{
		/// <summary>
		/// Auto lets GetEnumerator decide from the first row's contents whether that row is a
		/// header.
		/// </summary>
		public enum AutoBool
		{
			False,
			Auto,
			True
		}

		/// <summary>
		/// Not readonly: a '?' delimiter is replaced by the detected one on the first non-blank
		/// line and kept for later lines.
		/// </summary>
		private char _delimiter;
		private readonly AutoBool _hasHeader;
		private readonly bool _fixedColumnCount;
		private StreamReader _reader;
		private bool _disposedValue;

		public string[] Header { get; private set; }

		/// <summary>
		/// The bool overload maps only to True or False, so automatic header detection is reachable
		/// only through the AutoBool constructor.
		/// </summary>
		public CsvReader(Stream stream, bool hasHeader = true, char delimiter = ',', bool fixedColumnCount = true)
		{
			_reader = new StreamReader(stream, Encoding.UTF8);
			_fixedColumnCount = fixedColumnCount;
			_hasHeader = hasHeader ? AutoBool.True : AutoBool.False;
			_delimiter = delimiter;
		}

		public CsvReader(Stream stream, AutoBool hasHeader, char delimiter = ',', bool fixedColumnCount = true)
		{
			_reader = new StreamReader(stream, Encoding.UTF8);
			_fixedColumnCount = fixedColumnCount;
			_hasHeader = hasHeader;
			_delimiter = delimiter;
		}

		
		


		/// <summary>
		/// Quotes switch the parser's state and are dropped, except a doubled quote inside quoted
		/// text, which becomes one literal quote; every field is trimmed. Example: the line a, "b
		/// ""x""" ,c yields a, then b "x", then c.
		/// </summary>
		public static IEnumerable<string> SplitCsvLine(string line, char delimiter = ',')
		{
			var token = new StringBuilder();
			int state = 0;
			// States:
			// 0: Expect start of text or comma - parse basic, leadning white space
			// 1: In text
			// 2: Expect comma or in text - ended text
			foreach (var c in line)
			{
				switch (state)
				{
					case 0:
						// Expect start of text or comma - parse basic, leading white space is skipped
						if (c == delimiter)
						{
							state = 0;
							yield return token.ToString().Trim();
							token.Clear();
						}
						else if (c == '\"')
						{
							state = 1;
						}
						else
						{
							token.Append(c);
						}
						break;

					case 1:
						// In text
						if (c == '\"')
						{
							state = 2;
						}
						else
						{
							token.Append(c);
						}
						break;

					case 2:
						// Expect comma or in text - ended text
						if (c == delimiter)
						{
							state = 0;
							yield return token.ToString().Trim();
							token.Clear();
						}
						else if (c == '\"')
						{
							// A quote straight after a closing quote re-enters quoted text and
							// keeps one quote character.
							state = 1;
							token.Append(c);
						}
						else
						{
							token.Append(c);
						}
						break;
				}
			}
			// Because this is an iterator, this exception surfaces only after the fields before it
			// have already been yielded.
			if (state == 1)
			{
				throw new ArgumentException("Invalid sequence");
			}
			// The last field is always yielded, so an empty line gives one empty field and "a,"
			// gives "a" and "".
			yield return token.ToString().Trim();
		}

		

		protected virtual void Dispose(bool disposing)
		{
			if (!_disposedValue)
			{
				if (disposing)
				{
					_reader?.Dispose();
					_reader = null;
				}

				_disposedValue = true;
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		public IEnumerator<string[]> GetEnumerator()
		{
			// Dispose nulls the reader, which makes enumeration end at once.
			if (_reader == null)
			{
				yield break;
			}
			var fieldCount = 0;
			var readHeader = _hasHeader != AutoBool.False;
			// Blank lines also advance lineNumber, so the error message reports the physical line.
			for (var lineNumber = 1; ; lineNumber++)
			{
				var line = _reader.ReadLine();
				if (line == null)
				{
					break;
				}
				if (string.IsNullOrWhiteSpace(line))
					continue;

				if (_delimiter == '?')
				{
					_delimiter = DetectDelimiter(line);
				}

				var fields = SplitCsvLine(line, _delimiter).ToArray();
				// The first non-blank line, header included, sets the expected count for every
				// later row.
				if (_fixedColumnCount)
				{
					if (fieldCount == 0)
					{
						fieldCount = fields.Length;
					}
					else if (fieldCount != fields.Length)
					{
						throw new InvalidDataException($"Invalid CSV format at line {lineNumber}. Expected {fieldCount} columns, but found {fields.Length}");
					}
				}

				if (readHeader)
				{
					readHeader = false;
					if (_hasHeader == AutoBool.Auto)
					{
						// A first row counts as a header only when no field parses as a double
						// under the current culture. Example: "name,age" becomes Header, while
						// "1,x" is yielded as data.
						if (fields.All(t => !double.TryParse(t, out double n)))
						{
							Header = fields;
							continue;
						}
						else
						{
							// Synthesized names run from column1 to columnN, and this row falls
							// through to be yielded as data.
							Header = Enumerable.Range(1, fields.Length).Select(i => $"column{i}").ToArray();
						}
					}
					else
					{
						Header = fields;
						continue;
					}
				}

				yield return fields;
			}
		}


		/// <summary>
		/// Counts commas, semicolons and tabs outside quotes, and the strict comparisons settle
		/// ties. Example: a;b;"c,d" gives 2 semicolons and 0 commas, so ';' wins. One comma and one
		/// semicolon also gives ';', and a line with none of them gives a tab.
		/// </summary>
		private static char DetectDelimiter(string line)
		{
			var commaCount = 0;
			var semicolonCount = 0;
			var tabCount = 0;
			var inQuotes = false;

			foreach (char c in line)
			{
				switch (c)
				{
					case ',' when !inQuotes:
						commaCount++;
						break;
					case ';' when !inQuotes:
						semicolonCount++;
						break;
					case '\t' when !inQuotes:
						tabCount++;
						break;
					case '"':
						inQuotes = !inQuotes;
						break;
				}
			}
			if (commaCount > semicolonCount && commaCount > tabCount)
			{
				return ',';
			}
			else if (semicolonCount > tabCount)
			{
				return ';';
			}

			return '\t';
		}
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
