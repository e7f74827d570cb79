/*
 * Wraps the native GlobalMemoryStatus call: GetMemoryStatus fills the caller's MEMORYSTATUS by
 * reference and reports false instead of throwing when the call fails.
 */
using System;
using System.Runtime.InteropServices;

namespace SMSGateway
{
    public class MemoryInfo
    {
        public struct MEMORYSTATUS
        {
            public UInt32 dwLength;
            public UInt32 dwMemoryLoad;
            public UInt32 dwTotalPhys;
            public UInt32 dwAvailPhys;
            public UInt32 dwTotalPageFile;
            public UInt32 dwAvailPageFile;
            public UInt32 dwTotalVirtual;
            public UInt32 dwAvailVirtual;
        } 

        [DllImport("CoreDll.dll")]
        public static extern void GlobalMemoryStatus(ref MEMORYSTATUS lpBuffer);

        public bool GetMemoryStatus(ref MEMORYSTATUS memStatus)
        {
            bool ret = true;
            // 32 is the byte size of the eight four-byte fields above.
            memStatus.dwLength = 32;
            try
            {
                GlobalMemoryStatus(ref memStatus);
            }
            catch
            {
                ret = false;
            }
            return ret;
        }
    }
}
