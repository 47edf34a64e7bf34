// Stand-in for the maker's framework: builds the text that describes an exception in a dump
// report (its type, message and the stack of its innermost failure).
using System;

namespace NorveVia.UI.Core.Eka
{
    public static class DumpWriterService
    {
        public static string CreateDumpDescription(Exception exception)
        {
            return $"{exception.GetType().FullName}: {exception.Message}{Environment.NewLine}{exception.StackTrace}";
        }
    }
}
