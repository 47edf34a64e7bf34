// Stand-in for the maker's framework: CRC-32 of a text's UTF-8 bytes, through System.IO.Hashing.
using System.Text;

namespace NorveVia.UI.Core.Services
{
    public static class Crc32
    {
        public static uint ComputeHash(string text)
        {
            return System.IO.Hashing.Crc32.HashToUInt32(Encoding.UTF8.GetBytes(text));
        }
    }
}
