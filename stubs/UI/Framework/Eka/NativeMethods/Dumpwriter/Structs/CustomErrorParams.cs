// Stand-in for the maker's framework: the parameters of a custom error report of the native dump writer.
namespace NorveVia.UI.Framework.Eka.NativeMethods.Dumpwriter.Structs
{
    public struct CustomErrorParams
    {
        public string Title;
        public string Description;
        public bool IsManual;
    }
}
