using System;

namespace DotNetCoreInvoker.Context
{
    public partial class DotNetCoreInvoker
    {
        /// <summary>
        /// Reclaims the managed memory that the Reset before it released. The stream itself is
        /// never freed here: the host owns input streams, and the serializers own the output
        /// streams until their next Reset or DotNetCoreInvoker_Reset_Extern.
        /// </summary>
        private static void DotNetCoreInvoker_GarbageCollection(IntPtr pStreamArray)
        {
            GC.Collect();
        }
    }
}
