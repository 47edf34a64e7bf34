// Stand-in for the maker's framework: names of the trace components.
namespace NorveVia.UI.Core.Log
{
    public static class CoreTraceComponents
    {
        public const string Exception = "Exception";
        public const string PersistentStorage = "PersistentStorage";
        public const string Controls = "Controls";
        public const string Drawing = "Drawing";
    }
}
