/*
 * Defines an exception with only a parameterless constructor, so it carries no custom message or
 * inner exception.
 */
using System;

namespace MiveLia.Modules.DataConversion.Api
{
    public class NothingToConvertException : Exception
    {
        public NothingToConvertException() : base()
        {
        }
    }
}
