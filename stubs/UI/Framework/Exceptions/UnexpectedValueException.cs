// Stand-in for the maker's framework: the exception thrown for an unexpected value.
using System;

namespace NorveVia.UI.Framework.Exceptions
{
    public class UnexpectedValueException : ArgumentException
    {
        public UnexpectedValueException(object value) : this(value, null)
        {
        }

        public UnexpectedValueException(object value, string paramName)
            : base($"Unexpected value '{value}' of type {value?.GetType().FullName ?? "null"}.", paramName)
        {
        }
    }
}
