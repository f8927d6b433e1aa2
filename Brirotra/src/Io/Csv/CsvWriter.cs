using System;
using System.IO;
using System.Text;
using System.Globalization;
using System.Collections.Generic;
using System.Linq;

namespace Brirotra.Io.Csv
{
    /// <summary>
    /// Simplified writing to a CSV file
    /// </summary>
    /// <remarks>
    /// Only handles strings, everything will be processed through Convert.ToString() and the format provider. A custom delimiter can be set, which defaults to a comma.
    /// </remarks>
    public class CsvWriter : IDisposable
    {
        /// <summary>
        /// Write to a CSV file using a FileStream (can be a buffered stream)
        /// </summary>
        /// <param name="stream">A generalized stream to use for the writer</param>
        /// <param name="delimiter">Delimiter to use in CSV file (use ';' when Excel)</param>
        /// <param name="formatProvider">The format provider to use when converting non-CSV objects, or CultureInfo.InvariantCulture by default</param>
        public CsvWriter(Stream stream, char delimiter = ',', IFormatProvider formatProvider = null)
        {
            // Null falls back to the invariant culture, so numbers written with the default
            // provider use '.' as decimal separator and parse back with the invariant-culture
            // reader.
            _formatProvider = formatProvider ?? System.Globalization.CultureInfo.InvariantCulture;
            // UTF-8 without a byte order mark, so the first header cell is not prefixed with BOM
            // bytes when read back.
            _writer = new StreamWriter(stream, new UTF8Encoding(encoderShouldEmitUTF8Identifier: false));
            Delimiter = delimiter;
        }

        /// <summary>
        /// Get the delimiter
        /// </summary>
        public char Delimiter { get; }

        /// <summary>
        /// The StreamWriter that is used underneath
        /// </summary>
        StreamWriter _writer;

        /// <summary>
        /// Format provider
        /// </summary>
        readonly IFormatProvider _formatProvider;

        /// <summary>
        /// Write a CSV line from a token list
        /// </summary>
        /// <param name="tokens">List of tokens on the line - these will be converted with the invariant culture provider and written out in order</param>
        public void WriteLine(params object[] tokens) => WriteLine(tokens.Select(x => (x is double && double.IsNaN((double)x)) ||
                                                                                   (x is float && float.IsNaN((float)x)) ? "" : Convert.ToString(x, _formatProvider)).ToArray());

        /// <summary>
        /// Write a CSV line from a token list
        /// </summary>
        /// <param name="tokens">List of tokens on the line - these will be converted with the invariant culture provider and written out in order</param>
        public void WriteLine(params double[] tokens) => WriteLine(tokens.Select(x => double.IsNaN(x) ? "" : Convert.ToString(x, _formatProvider)).ToArray());

        /// <summary>
        /// Write a CSV line from a token list
        /// </summary>
        /// <param name="tokens">List of tokens on the line in order</param>
        public void WriteLine(params string[] tokens)
        {
            for (var i = 0; i < tokens.Length; i++)
            {
                // Null tokens become empty cells, and surrounding whitespace is stripped before
                // quoting, so leading or trailing spaces never survive.
                var token = (tokens[i] ?? string.Empty).Trim();

                // Only quotes and the delimiter trigger quoting; a token containing a newline is
                // written unquoted and would split the record.
                if (token.Contains('"') || token.Contains(Delimiter))
                {
                    // Embedded quotes are doubled inside the enclosing quotes, e.g. a"b becomes
                    // "a""b".
                    token = "\"" + token.Replace("\"", "\"\"") + "\"";
                }

                _writer.Write(token);
                // No delimiter after the last token, so an empty token list writes just a line
                // break.
                if (i != tokens.Length - 1)
                {
                    _writer.Write(this.Delimiter);
                }
            }
            // Lines end with a bare '\n' regardless of platform.
            _writer.Write('\n');
        }

        #region IDisposable Support

        bool _disposedValue = false;

        protected virtual void Dispose(bool disposing)
        {
            // Repeated Dispose calls are ignored after the first.
            if (!_disposedValue)
            {
                if (disposing)
                {
                    // Disposing the StreamWriter flushes it and also closes the caller's stream.
                    _writer?.Dispose();
                    _writer = null;
                }

                _disposedValue = true;
            }
        }

        /// <summary>
        /// Dispose of the objects
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
