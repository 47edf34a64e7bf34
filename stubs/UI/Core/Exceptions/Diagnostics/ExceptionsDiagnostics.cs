// Stand-in for the maker's framework: writes what is known of an exception to the trace.
using System;
using NorveVia.UI.Core.Log;
using NorveVia.UI.Framework.Log;

namespace NorveVia.UI.Core.Exceptions.Diagnostics
{
    public static class ExceptionsDiagnostics
    {
        private static readonly ComponentTracer Tracer = ComponentTracer.Get(CoreTraceComponents.Exception);

        /// <summary>Writes the exception and its inner exceptions to the trace.</summary>
        public static void TryWriteInfoForException(Exception exception)
        {
            for (var current = exception; current != null; current = current.InnerException)
            {
                Tracer.TraceInformation($"Exception info: {current.GetType().FullName}: {current.Message}");
            }
        }
    }
}
