using System;
using System.Runtime.InteropServices;

namespace DotNetCoreInvoker.Common
{
    //
    // Summary:
    //     交互格式协议
    public class SerializeProtocol
    {
        //
        // Summary:
        //     流大小（1048576字节）
        public const int STREAM_SIZE = 1048576;
        //
        // Summary:
        //     分割符大小（2字节）
        public const int SEPARATOR_SIZE = 2;
        //
        // Summary:
        //     类型大小（26字节）
        public const int TYPE_SIZE = 26;
        //
        // Summary:
        //     引用符大小（2字节）
        public const int REF_SIZE = 2;
        //
        // Summary:
        //     空值符大小（2字节）
        public const int NULL_SIZE = 2;
        //
        // Summary:
        //     数据长度大小（20字节）
        public const int LEN_SIZE = 20;
    }

    //
    // Summary:
    //     kernel32引入类
    class Kernel32Dll
    {
        //
        // Summary:
        //     设置线程错误编号
        [DllImport("kernel32", EntryPoint = "SetLastError")]
        public static extern void SetLastError(Int32 dwErrCode);
    }
}
