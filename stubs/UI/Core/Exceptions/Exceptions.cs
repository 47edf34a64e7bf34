// Stand-in for the maker's framework: the exception-signatures configuration a host hands in, the common exception
// policy that logs what it is given, and the exception type for code in a development state.
using System;
using NorveVia.UI.Core.Exceptions.Enums;
using NorveVia.UI.Core.Log;
using NorveVia.UI.Framework.Log;

namespace NorveVia.UI.Core.Exceptions
{
    /// <summary>Which exceptions and stacks are excluded from dumps; the host implements it.</summary>
    public interface IExceptionSignaturesConfig
    {
        bool IsGeneratingBsodEventRequired { get; }

        bool IsCustomSkinRollbackOnFailSupported { get; }

        bool IsExceptionScopeExcludedFromDumps(ExceptionConfigScope scope, string stackTrace);

        bool IsExceptionExcludedFromDumps(Exception exception, string stackTrace);

        bool IsExceptionWin7Specific(Exception exception, string stackTrace);

        bool IsFirstChanceExceptionExcludedFromDumpsByType(Exception exception);
    }

    public static class CommonExceptionPolicy
    {
        private static readonly ComponentTracer Tracer = ComponentTracer.Get(CoreTraceComponents.Exception);

        public static void ProcessExceptionInEventHandler(Exception exception)
        {
            LowLevelProcessException(exception, "Exception in event handler");
        }

        /// <summary>Logs the exception with the caller's message.</summary>
        public static void LowLevelProcessException(Exception exception, string message)
        {
            Tracer.TraceError($"{message ?? "Exception"}: {exception}");
        }
    }

    public class DevelopmentStateException : Exception
    {
    }
}
