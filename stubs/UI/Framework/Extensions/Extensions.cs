// Stand-in for the maker's framework: the exception thrown for an unexpected value, tolerant
// comparisons of doubles, a Contains with a predicate, and exception helpers (critical
// exceptions, flattening, unwrapping, tracing a suppressed exception).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using NorveVia.UI.Framework.Log;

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

namespace NorveVia.UI.Framework.Extensions.Doubles
{
    public static class DoubleExtensions
    {
        /// <summary>Tolerance of the comparisons that take none.</summary>
        private const double DefaultEpsilon = 1e-6;

        public static bool NearlyEqual(this double a, double b) => NearlyEqual(a, b, DefaultEpsilon);

        public static bool NearlyZero(this double a, double epsilon) => NearlyEqual(a, 0, epsilon);

        public static bool LesserOrNearlyEqual(this double a, double b) => LesserOrNearlyEqual(a, b, DefaultEpsilon);

        public static bool LesserOrNearlyEqual(this double a, double b, double epsilon) => a < b || NearlyEqual(a, b, epsilon);

        public static bool LargerOrNearlyEqual(this double a, double b) => a > b || NearlyEqual(a, b, DefaultEpsilon);

        private static bool NearlyEqual(double a, double b, double epsilon) => a.Equals(b) || Math.Abs(a - b) <= epsilon;
    }
}

namespace NorveVia.UI.Framework.Extensions.Enumerables
{
    public static class EnumerableExtensions
    {
        public static bool Contains<T>(this IEnumerable<T> source, Func<T, bool> predicate) => source.Any(predicate);
    }
}

namespace NorveVia.UI.Framework.Extensions.Exceptions
{
    public static class ExceptionExtensions
    {
        private static readonly ComponentTracer Tracer = ComponentTracer.Get("Exception");

        /// <summary>Exceptions after which the process state cannot be trusted.</summary>
        public static bool IsCritical(this Exception exception)
        {
            return exception is OutOfMemoryException or StackOverflowException or AccessViolationException
                       or ThreadAbortException or SEHException or InvalidProgramException or BadImageFormatException;
        }

        public static void ReThrowIfCritical(this Exception exception)
        {
            if (exception.IsCritical())
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(exception).Throw();
            }
        }

        /// <summary>The exception and all it wraps: inner exceptions and the members of aggregates.</summary>
        public static IEnumerable<Exception> GetFlattenExceptionList(this Exception exception)
        {
            if (exception == null)
            {
                yield break;
            }

            yield return exception;
            var inner = exception is AggregateException aggregate ? aggregate.InnerExceptions : (IEnumerable<Exception>)new[] { exception.InnerException };
            foreach (var nested in inner.SelectMany(GetFlattenExceptionList))
            {
                yield return nested;
            }
        }

        /// <summary>The real failure behind reflection's and aggregates' wrappers.</summary>
        public static Exception UnwrapExceptionIfNecessary(this Exception exception)
        {
            while (exception is TargetInvocationException or AggregateException { InnerExceptions.Count: 1 } && exception.InnerException != null)
            {
                exception = exception.InnerException;
            }

            return exception;
        }

        public static void TraceExceptionSuppressed(this Exception exception)
        {
            Tracer.TraceWarning($"Exception suppressed: {exception}");
        }
    }
}
