/*
 * Shared helpers for the tree list box: a process-wide id counter and a tracer named
 * "TreeListBox".
 */
using NorveVia.UI.Framework.Log;
using System.Threading;







namespace NorveVia.Pure.RestoreTool.Visuals.Controls.TreeListBox.Core
{
  internal static class Utils
  {
    private static int _idCounter;

    /// <summary>
    /// Interlocked gives concurrent callers distinct ids. The first id is 1, and after int.MaxValue
    /// the counter wraps to int.MinValue.
    /// </summary>
    public static int GetNextId()
    {
      return Interlocked.Increment( ref _idCounter );
    }

    public static readonly ComponentTracer Tracer = ComponentTracer.Get( "TreeListBox" );
  }
}
