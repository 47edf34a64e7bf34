// Stand-in for the maker's framework: the driver-blockings log, which a host hands in.
using System.Collections.Generic;

namespace NorveVia.Platform.NativeInterop.Eka.Bl.DriverBlocking
{
    public interface IDriverBlockingsLog
    {
        IList<BlockingOperaton.DriverBlocking> GetLastBlockings();
    }
}
