using System.Collections.Generic;
using Drarelix.Natrix.Utils;

namespace Drarelix.Natrix.Lexer
{
    /// <summary>
    ///    Symbols common for the TranquilScript reader
    /// </summary>
    public static class Symbols
    {
        /// <summary>
        ///     Valid identifier symbols
        /// </summary>
        public static readonly ICollection<char> Identifier = CollectionUtils.OptimizeContains("_abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789");

        /// <summary>
        ///     Quote characters, single and double
        /// </summary>
        public static readonly ICollection<char> Quotes = CollectionUtils.OptimizeContains('\'', '"');

        /// <summary>
        ///     White space characters, space, tab and carriage return
        /// </summary>
        public static readonly ICollection<char> WhiteSpace = CollectionUtils.OptimizeContains(' ', '\t', '\r');
    }
}
