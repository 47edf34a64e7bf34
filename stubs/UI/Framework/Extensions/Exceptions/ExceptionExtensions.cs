// Stand-in for the maker's framework: exception helpers: critical exceptions, flattening, unwrapping and
// tracing a suppressed exception.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using NorveVia.UI.Framework.Log;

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
