/*
 * Frees what the closed player left behind (decoded logos, lists and buffers) once its page has
 * been cleared, so a long session does not keep growing.
 */
using System;

namespace BelreRen.Library
{
    public static class Library
    {
        public static void TryRefresh()
        {
            try
            {
                GC.Collect();
                GC.WaitForPendingFinalizers();
                GC.Collect();
            }
            catch
            {
                // ignore
            }
        }
    }
}
