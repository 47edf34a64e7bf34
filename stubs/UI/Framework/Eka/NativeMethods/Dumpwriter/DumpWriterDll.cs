// Plain stand-in for the maker's native dump writer, which cannot be had here: each call only
// traces what it was asked to write or raise.
using System;
using NorveVia.UI.Framework.Eka.NativeMethods.Dumpwriter.Structs;
using NorveVia.UI.Framework.Log;

namespace NorveVia.UI.Framework.Eka.NativeMethods.Dumpwriter
{
    public static class DumpWriterDll
    {
        private static readonly ComponentTracer Tracer = ComponentTracer.Get("DumpWriter");

        public static void WriteServiceDump(ref CustomErrorParams errorParams)
        {
            Tracer.TraceWarning($"Service dump requested: {errorParams.Title} (manual: {errorParams.IsManual})");
        }

        public static void RaiseCustomError(ref CustomErrorParams errorParams)
        {
            Tracer.TraceWarning($"Custom error raised: {errorParams.Title}: {errorParams.Description}");
        }

        public static void WriteFullDump()
        {
            Tracer.TraceWarning($"Full dump requested.");
        }

        public static void WriteFullDumpEx(IntPtr exceptionPointers)
        {
            Tracer.TraceWarning($"Full dump requested for exception pointers 0x{exceptionPointers.ToInt64():X}.");
        }
    }
}
