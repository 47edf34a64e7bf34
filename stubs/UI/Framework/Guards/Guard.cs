// Stand-in for the maker's framework: argument and state checks. A failed check raises
// GuardFailed first, then throws a GuardException: GuardArgumentNullException or
// GuardArgumentException (with the given message and parameter name) for arguments.
using System;

namespace NorveVia.UI.Framework.Guards
{
    public class GuardException : Exception
    {
        public GuardException(string message) : base(message)
        {
        }
    }

    public class GuardArgumentException : GuardException
    {
        public GuardArgumentException(string message, string paramName) : base(message)
        {
            ParamName = paramName;
        }

        public string ParamName { get; }
    }

    public class GuardArgumentNullException : GuardArgumentException
    {
        public GuardArgumentNullException(string message, string paramName) : base(message, paramName)
        {
        }
    }

    public class GuardFailedEventArgs : EventArgs
    {
        public GuardFailedEventArgs(Exception originalException)
        {
            OriginalException = originalException;
        }

        public string Message => OriginalException.Message;

        public Exception OriginalException { get; }
    }

    public static class Guard
    {
        public static event EventHandler<GuardFailedEventArgs> GuardFailed;

        public static void ArgumentIsNotNull(object value) => ArgumentIsNotNull(value, null, null);

        public static void ArgumentIsNotNull(object value, string message) => ArgumentIsNotNull(value, message, null);

        public static void ArgumentIsNotNull(object value, string message, string paramName)
        {
            if (value == null)
            {
                Fail(new GuardArgumentNullException(message ?? "Value cannot be null.", paramName));
            }
        }

        public static T EnsureArgumentIsNotNull<T>(T value)
        {
            ArgumentIsNotNull(value);
            return value;
        }

        public static void ArgumentIsNotNullOrWhiteSpace(string value) => ArgumentIsNotNullOrWhiteSpace(value, null);

        public static void ArgumentIsNotNullOrWhiteSpace(string value, string message)
        {
            ArgumentIsNotNull(value, message);
            if (string.IsNullOrWhiteSpace(value))
            {
                Fail(new GuardArgumentException(message ?? "Value cannot be white space.", null));
            }
        }

        public static void ArgumentIsNotNullOrEmpty(string value, string message)
        {
            ArgumentIsNotNull(value, message);
            if (value.Length == 0)
            {
                Fail(new GuardArgumentException(message ?? "Value cannot be empty.", null));
            }
        }

        public static void ArgumentIsInstanceOfType<T>(object value, string message, string paramName)
        {
            if (value is not T)
            {
                Fail(new GuardArgumentException(message ?? $"Value must be of type {typeof(T).FullName}.", paramName));
            }
        }

        public static void Argument(bool condition)
        {
            if (!condition)
            {
                Fail(new GuardArgumentException("Argument check failed.", null));
            }
        }

        public static void IsNotNull(object value) => IsNotNull(value, null, null);

        public static void IsNotNull(object value, string message) => IsNotNull(value, message, null);

        public static void IsNotNull(object value, string message, string paramName)
        {
            if (value == null)
            {
                Fail(new GuardException(message ?? $"{paramName ?? "Value"} must not be null."));
            }
        }

        public static void Assert(bool condition) => Assert(condition, null);

        public static void Assert(bool condition, string message)
        {
            if (!condition)
            {
                Fail(new GuardException(message ?? "Assertion failed."));
            }
        }

        private static void Fail(Exception exception)
        {
            GuardFailed?.Invoke(null, new GuardFailedEventArgs(exception));
            throw exception;
        }
    }
}
