/*
 * Provides a handle-based call surface over assembly, object and generator instances. Each
 * *_Create stores a new instance in RealInstanceManager and returns its ulong key, and every other
 * plain method looks that key up, casts the instance and forwards the call. The _Extern variants
 * take native pointers. They read names with Marshal.PtrToStringUni, turn argument streams into
 * lists through a shared static deserializer, call the plain variant, then write out-arguments and
 * return values into stream pointers through shared static serializers. Status 1 means success,
 * and -1 from a plain method means the handle was not found. Other deserializer or serializer
 * statuses are passed back to the caller unchanged.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using DotNetCoreInvoker.Common;
using DotNetCoreInvoker.Argument;
using DotNetCoreInvoker.Argument.Serialize;
using DotNetCoreInvoker.Argument.Deserialize;

using DotNetCoreInvoker.DotNetObject;
using DotNetCoreInvoker.DotNetAssembly;
using DotNetCoreInvoker.DotNetGenerator;

namespace DotNetCoreInvoker.Context
{
    //20220124 引入对象，使得.net环境在PB有常驻实体对象
    public partial class DotNetCoreInvoker
    {
        /// <summary>
        /// Registers a fresh assembly wrapper. The returned key is the handle that every
        /// DotNetAssembly_* call takes, and 0 means RealInstanceManager could not issue a key.
        /// </summary>
        public static ulong DotNetAssembly_Create()
        {
            DotNetAssemblyReal dotNetAssembly = new DotNetAssemblyReal();

            return RealInstanceManager.Add(dotNetAssembly);
        }

        public static ulong DotNetAssembly_Create_Extern()
        {
            return DotNetAssembly_Create();
        }

        /// <summary>
        /// Dropping the key removes the registry's reference. Later calls with this handle find
        /// nothing and return -1 or do nothing, and removing an unknown key has no effect.
        /// </summary>
        public static void DotNetAssembly_Destroy(ulong ulHandle)
        {
            RealInstanceManager.Remove(ulHandle);
        }

        public static void DotNetAssembly_Destroy_Extern(ulong ulHandle)
        {
            DotNetAssembly_Destroy(ulHandle);
        }

        public static int DotNetAssembly_LoadWithNETCore(ulong ulHandle, string strLibraryPath)
        {
            int nRet = -1;
            // A missing key yields null, and casting null gives null, which leads to -1. A key
            // registered for another wrapper type makes the cast throw InvalidCastException
            // instead.
            DotNetAssemblyReal dotNetAssembly = (DotNetAssemblyReal)RealInstanceManager.Get(ulHandle);
            if (dotNetAssembly != null)
            {
                nRet = dotNetAssembly.Load(strLibraryPath);
            }

            return nRet;
        }

        public static int DotNetAssembly_LoadWithNETCore_Extern(ulong ulHandle, IntPtr pLibraryPath)
        {
            // Reads a null-terminated UTF-16 string from native memory. IntPtr.Zero yields null,
            // which is passed on to Load.
            string strLibraryPath = Marshal.PtrToStringUni(pLibraryPath);
            return DotNetAssembly_LoadWithNETCore(ulHandle, strLibraryPath);
        }

        public static int DotNetAssembly_CreateInstance(ulong ulHandle, string strClassName, ulong ulObjectHandle, ICSArgumentList inArgumentList)
        {
            int nRet = -1;
            DotNetAssemblyReal dotNetAssembly = (DotNetAssemblyReal)RealInstanceManager.Get(ulHandle);
            // Both handles must resolve, so the caller must already have an object handle from
            // DotNetObject_Create. The object wrapper is handed to CreateInstance together with
            // the class name and arguments.
            DotNetObjectReal dotNetObject = (DotNetObjectReal)RealInstanceManager.Get(ulObjectHandle);
            if (dotNetAssembly != null && dotNetObject != null)
            {
                nRet = dotNetAssembly.CreateInstance(strClassName, dotNetObject, inArgumentList);                
            }

            return nRet;
        }

        //20220116 外部函数
        public static int DotNetAssembly_CreateInstance_Extern(ulong ulHandle, IntPtr pClassName, ulong ulObjectHandle, IntPtr pArgList)
        {
            int nResult = 1;
            string strClassName = null;
            ICSArgumentList inArgumentList = null;
            // 1、获取类名
            strClassName = Marshal.PtrToStringUni(pClassName);
            // 2、获取指针上维护的参数列表
            m_csArgumentListDeserialize.SetStreamArray(pArgList);

            // 3、反射解序列化
            nResult = m_csArgumentListDeserialize.Execute();
            // A deserialization status other than 1 is returned as is, before the reset below. The
            // shared deserializer keeps this stream until the next call or
            // DotNetCoreInvoker_Reset_Extern clears it.
            if (1 != nResult)
            {
                return nResult;
            }

            // 4、传递参数列表内容
            inArgumentList = m_csArgumentListDeserialize.GetArgumentList();
            // The caller receives the creation status. The cleanup below runs whether creation
            // succeeded or not.
            nResult = DotNetAssembly_CreateInstance(ulHandle, strClassName, ulObjectHandle, inArgumentList);

            // 5、资源回收
            m_csArgumentListDeserialize.Reset();
            DotNetCoreInvoker_GarbageCollection(pArgList);

            return nResult;
        }

        public static void DotNetAssembly_GetErrorText(ulong ulHandle, ref string strErrorText)
        {
            DotNetAssemblyReal dotNetAssembly = (DotNetAssemblyReal)RealInstanceManager.Get(ulHandle);
            if (dotNetAssembly != null)
            {
                dotNetAssembly.GetErrorText(ref strErrorText);
            }
        }

        /// <summary>
        /// The error text is not returned as a plain string. It is wrapped in the shared
        /// m_csReturnValue, placed as the only element of the shared return list and serialized,
        /// and pErrorText receives the stream pointer. If the handle is unknown, the null text is
        /// serialized as is, and the Execute status is not checked.
        /// </summary>
        public static void DotNetAssembly_GetErrorText_Extern(ulong ulHandle, ref IntPtr pErrorText)
        {
            string strErrorText = null;
            DotNetAssembly_GetErrorText(ulHandle, ref strErrorText);
            // 执行反射结果返回给外部函数
            m_csReturnValue.SetValue(strErrorText);

            // Resetting first makes the stream hold exactly one element, so nothing from an
            // earlier call is carried along.
            m_csReturnValueList.Reset();
            m_csReturnValueList.AddArgument(m_csReturnValue);

            m_csReturnValueSerialize.Reset();
            m_csReturnValueSerialize.SetArgumentList(m_csReturnValueList);
            m_csReturnValueSerialize.Execute();
            pErrorText = m_csReturnValueSerialize.GetStreamArray();
        }

        public static ulong DotNetObject_Create()
        {
            DotNetObjectReal dotNetObject = new DotNetObjectReal();

            return RealInstanceManager.Add(dotNetObject);
        }

        public static ulong DotNetObject_Create_Extern()
        {
            return DotNetObject_Create();
        }

        public static void DotNetObject_Destroy(ulong ulHandle)
        {
            RealInstanceManager.Remove(ulHandle);
        }

        public static void DotNetObject_Destroy_Extern(ulong ulHandle)
        {
            DotNetObject_Destroy(ulHandle);
        }

        public static int DotNetObject_InvokeMethod(ulong ulHandle, string strMethodName, ICSArgumentList inArgumentList, ref ICSArgumentList outArgumentList, ref ICSValue csReturnValue)
        {
            int nRet = -1;
            // Returns -1 for an unknown handle. Otherwise it returns InvokeMethod's status, with
            // outArgumentList and csReturnValue filled through the ref parameters.
            DotNetObjectReal dotNetObject = (DotNetObjectReal)RealInstanceManager.Get(ulHandle);
            if (dotNetObject != null)
            {
                nRet = dotNetObject.InvokeMethod(strMethodName, inArgumentList, ref outArgumentList, ref csReturnValue);
            }

            return nRet;
        }

        public static int DotNetObject_InvokeMethod_Extern(ulong ulHandle, IntPtr methodName, IntPtr inArgListMemory, ref IntPtr outArgListMemory, ref IntPtr pReturnValue)
        {
            // Steps run in a fixed order: deserialize the inputs, invoke, release the inputs,
            // serialize the out-arguments into outArgListMemory, then serialize the return value
            // into pReturnValue. A step that does not return 1 ends the call, and later
            // out-pointers are left unassigned.
            int nResult = -1;
            string strMethodName = null;
            ICSArgumentList inArgumentList = null;
            ICSArgumentList outArgumentList = null;
            ICSValue csReturnValue = null;
            // 1、获取方法名
            strMethodName = Marshal.PtrToStringUni(methodName);
            // 2、获取指针上维护的参数列表
            m_csArgumentListDeserialize.SetStreamArray(inArgListMemory);

            // 3、反射解序列化
            nResult = m_csArgumentListDeserialize.Execute();
            if (1 != nResult)
            {
                return nResult;
            }

            // 4、传递参数列表内容
            inArgumentList = m_csArgumentListDeserialize.GetArgumentList();
            nResult = DotNetObject_InvokeMethod(ulHandle, strMethodName, inArgumentList, ref outArgumentList, ref csReturnValue);

            // 5、资源回收
            m_csArgumentListDeserialize.Reset();
            DotNetCoreInvoker_GarbageCollection(inArgListMemory);

            // The input cleanup has already run, so a failed invocation still resets the
            // deserializer. Neither outArgListMemory nor pReturnValue is written in this case.
            if (1 != nResult)
            {
                return nResult;
            }

            // 6、执行反射结果序列化：修改入参
            m_csArgumentListSerialize.Reset();
            m_csArgumentListSerialize.SetArgumentList(outArgumentList);
            nResult = m_csArgumentListSerialize.Execute();
            if (1 != nResult)
            {
                return nResult;
            }

            // Out-arguments come back in a separate stream from the return value, so one call
            // gives the native side two pointers to decode.
            outArgListMemory = m_csArgumentListSerialize.GetStreamArray();            

            // 7、资源回收
            if (outArgumentList != null)
            {
                // The list is reset only after its stream has been produced, and the reset is
                // skipped when the invocation left the list null.
                outArgumentList.Reset();
            }

            // The same pointer just handed to the caller through outArgListMemory is passed to
            // DotNetCoreInvoker_GarbageCollection.
            DotNetCoreInvoker_GarbageCollection(outArgListMemory);

            // 8、执行反射结果序列化：返回值
            m_csReturnValueList.Reset();
            // The return value is sent as a one-element argument list, so the native side decodes
            // it in the same list format as ordinary arguments and reads element 0.
            m_csReturnValueList.AddArgument(csReturnValue);

            m_csReturnValueSerialize.Reset();
            m_csReturnValueSerialize.SetArgumentList(m_csReturnValueList);
            nResult = m_csReturnValueSerialize.Execute();
            if (1 != nResult)
            {
                return nResult;
            }
            pReturnValue = m_csReturnValueSerialize.GetStreamArray();

            // 9、资源回收
            m_csReturnValueList.Reset();
            DotNetCoreInvoker_GarbageCollection(pReturnValue);

            return nResult;
        }

        //20220328
        public static int DotNetObject_RegisterObject(ulong ulHandle, ulong nNativeObject, string strRegisterID)
        {
            int nRet = -1;
            DotNetObjectReal dotNetObject = (DotNetObjectReal)RealInstanceManager.Get(ulHandle);
            if (dotNetObject != null)
            {
                // Returns -1 when the handle is unknown. The handle itself is also forwarded to
                // RegisterEventHandler along with nNativeObject and the registration ID.
                nRet = dotNetObject.RegisterEventHandler(ulHandle, nNativeObject, strRegisterID);
            }

            return nRet;
        }

        public static int DotNetObject_RegisterObject_Extern(ulong ulHandle, ulong nNativeObject, IntPtr lpRegisterID)
        {
            string strRegisterID = Marshal.PtrToStringUni(lpRegisterID);
            return DotNetObject_RegisterObject(ulHandle, nNativeObject, strRegisterID);
        }

        public static int DotNetObject_UnRegisterObject(string strRegisterID)
        {
            // No object handle is involved. The registration ID alone selects what to remove, and
            // a new PBEventHandler is created for each call.
            PBEventHandler pbEventHandler = new PBEventHandler();            
            return pbEventHandler.UnRegisterObject(strRegisterID);
        }

        public static int DotNetObject_UnRegisterObject_Extern(IntPtr lpRegisterID)
        {            
            return DotNetObject_UnRegisterObject(Marshal.PtrToStringUni(lpRegisterID));
        }

        public static int DotNetObject_SetProperty(ulong ulHandle, string strPropertyName, ICSValue csValue)
        {
            int nRet = -1;
            DotNetObjectReal dotNetObject = (DotNetObjectReal)RealInstanceManager.Get(ulHandle);
            if (dotNetObject != null)
            {
                nRet = dotNetObject.SetProperty(strPropertyName, csValue);
            }

            return nRet;
        }

        public static int DotNetObject_SetProperty_Extern(ulong ulHandle, IntPtr pPropertyName, IntPtr pValue)
        {
            int nResult = -1;
            string strPropertyName = null;
            ICSValue csValue = null;

            // 1、获取属性名
            strPropertyName = Marshal.PtrToStringUni(pPropertyName);

            // 2、获取指针上维护的参数列表
            m_csArgumentListDeserialize.Reset();
            // The value arrives as a serialized argument list. Unlike CreateInstance_Extern and
            // InvokeMethod_Extern, the deserializer is reset before the stream is attached.
            m_csArgumentListDeserialize.SetStreamArray(pValue);

            // 3、反射解序列化
            nResult = m_csArgumentListDeserialize.Execute();
            if (1 != nResult)
            {
                return nResult;
            }

            // 4、传递参数列表内容
            csValue = m_csArgumentListDeserialize.GetArgumentList().GetArgument(0);
            nResult = DotNetObject_SetProperty(ulHandle, strPropertyName, csValue);

            // 5、资源回收
            m_csArgumentListDeserialize.Reset();            
            DotNetCoreInvoker_GarbageCollection(pValue);

            return nResult;
        }

        public static int DotNetObject_GetProperty(ulong ulHandle, string strPropertyName, ref ICSValue csValue)
        {
            int nRet = -1;
            DotNetObjectReal dotNetObject = (DotNetObjectReal)RealInstanceManager.Get(ulHandle);
            if (dotNetObject != null)
            {
                nRet = dotNetObject.GetProperty(strPropertyName, ref csValue);
            }

            return nRet;
        }

        public static int DotNetObject_GetProperty_Extern(ulong ulHandle, IntPtr pPropertyName, ref IntPtr pReturnValue)
        {
            int nResult = -1;
            string strPropertyName = null;
            ICSValue csValue = null;

            // 1、获取属性名
            strPropertyName = Marshal.PtrToStringUni(pPropertyName);
            
            // Nothing is deserialized here. Only a read status of 1 goes on to serialization,
            // after which the serializer's status is returned and pReturnValue is assigned even
            // when that status is not 1.
            nResult = DotNetObject_GetProperty(ulHandle, strPropertyName, ref csValue);
            if (1 != nResult)
            {
                return nResult;
            }

            // 3、执行反射结果序列化：返回值
            m_csReturnValueList.Reset();
            m_csReturnValueList.AddArgument(csValue);

            m_csReturnValueSerialize.Reset();
            m_csReturnValueSerialize.SetArgumentList(m_csReturnValueList);
            nResult = m_csReturnValueSerialize.Execute();
            pReturnValue = m_csReturnValueSerialize.GetStreamArray();

            // 4、资源回收
            m_csReturnValueList.Reset();
            DotNetCoreInvoker_GarbageCollection(pReturnValue);

            return nResult;
        }

        public static int DotNetObject_SetOneDimensionalArrayProperty(ulong ulHandle, string strPropertyName, int nIndex, ICSValue csValue)
        {
            int nRet = -1;
            DotNetObjectReal dotNetObject = (DotNetObjectReal)RealInstanceManager.Get(ulHandle);
            if (dotNetObject != null)
            {
                // nIndex is forwarded to the wrapper without any range check here.
                nRet = dotNetObject.SetOneDimensionalArrayProperty(strPropertyName, nIndex, csValue);
            }

            return nRet;
        }

        public static int DotNetObject_SetOneDimensionalArrayProperty_Extern(ulong ulHandle, IntPtr pPropertyName, int nIndex, IntPtr pValue)
        {
            int nResult = -1;
            string strPropertyName = null;
            ICSValue csValue = null;

            // 1、获取属性名
            strPropertyName = Marshal.PtrToStringUni(pPropertyName);

            // 2、获取指针上维护的参数列表
            m_csArgumentListDeserialize.Reset();
            m_csArgumentListDeserialize.SetStreamArray(pValue);

            // 3、反射解序列化
            nResult = m_csArgumentListDeserialize.Execute();
            if (1 != nResult)
            {
                return nResult;
            }

            // 4、传递参数列表内容
            csValue = m_csArgumentListDeserialize.GetArgumentList().GetArgument(0);
            nResult = DotNetObject_SetOneDimensionalArrayProperty(ulHandle, strPropertyName, nIndex, csValue);

            // 5、资源回收
            m_csArgumentListDeserialize.Reset();            
            DotNetCoreInvoker_GarbageCollection(pValue);

            return nResult;
        }

        public static int DotNetObject_GetOneDimensionalArrayProperty(ulong ulHandle, string strPropertyName, int nIndex, ref ICSValue csReturnValue)
        {
            int nRet = -1;
            DotNetObjectReal dotNetObject = (DotNetObjectReal)RealInstanceManager.Get(ulHandle);
            if (dotNetObject != null)
            {
                nRet = dotNetObject.GetOneDimensionalArrayProperty(strPropertyName, nIndex, ref csReturnValue);
            }

            return nRet;
        }

        public static int DotNetObject_GetOneDimensionalArrayProperty_Extern(ulong ulHandle, IntPtr pPropertyName, int nIndex, ref IntPtr pReturnValue)
        {
            int nResult = -1;
            string strPropertyName = null;
            ICSValue csValue = null;

            // 1、获取属性名
            strPropertyName = Marshal.PtrToStringUni(pPropertyName);

            // Same pattern as DotNetObject_GetProperty_Extern: the element is read first, and then
            // only a status of 1 is serialized into pReturnValue.
            nResult = DotNetObject_GetOneDimensionalArrayProperty(ulHandle, strPropertyName, nIndex, ref csValue);
            if (1 != nResult)
            {
                return nResult;
            }

            // 3、执行反射结果序列化：返回值
            m_csReturnValueList.Reset();
            m_csReturnValueList.AddArgument(csValue);

            m_csReturnValueSerialize.Reset();
            m_csReturnValueSerialize.SetArgumentList(m_csReturnValueList);
            nResult = m_csReturnValueSerialize.Execute();
            pReturnValue = m_csReturnValueSerialize.GetStreamArray();

            // 4、资源回收
            m_csReturnValueList.Reset();
            DotNetCoreInvoker_GarbageCollection(pReturnValue);

            return nResult;
        }

        public static int DotNetObject_SetTwoDimensionalArrayProperty(ulong ulHandle, string strPropertyName, int nFirstIndex, int nSecondIndex, ICSValue csValue)
        {
            int nRet = -1;
            DotNetObjectReal dotNetObject = (DotNetObjectReal)RealInstanceManager.Get(ulHandle);
            if (dotNetObject != null)
            {
                // Both indices are forwarded to the wrapper unchecked, first index before second.
                nRet = dotNetObject.SetTwoDimensionalArrayProperty(strPropertyName, nFirstIndex, nSecondIndex, csValue);
            }

            return nRet;
        }

        public static int DotNetObject_SetTwoDimensionalArrayProperty_Extern(ulong ulHandle, IntPtr pPropertyName, int nFirstIndex, int nSecondIndex, IntPtr pValue)
        {
            int nResult = -1;
            string strPropertyName = null;
            ICSValue csValue = null;

            // 1、获取属性名
            strPropertyName = Marshal.PtrToStringUni(pPropertyName);

            // 2、获取指针上维护的参数列表
            m_csArgumentListDeserialize.Reset();
            m_csArgumentListDeserialize.SetStreamArray(pValue);

            // 3、反射解序列化
            nResult = m_csArgumentListDeserialize.Execute();
            if (1 != nResult)
            {
                return nResult;
            }

            // 4、传递参数列表内容
            csValue = m_csArgumentListDeserialize.GetArgumentList().GetArgument(0);
            nResult = DotNetObject_SetTwoDimensionalArrayProperty(ulHandle, strPropertyName, nFirstIndex, nSecondIndex, csValue);

            // 5、资源回收
            m_csArgumentListDeserialize.Reset();            
            DotNetCoreInvoker_GarbageCollection(pValue);

            return nResult;
        }

        public static int DotNetObject_GetTwoDimensionalArrayProperty(ulong ulHandle, string strPropertyName, int nFirstIndex, int nSecondIndex, ref ICSValue csReturnValue)
        {
            int nRet = -1;
            DotNetObjectReal dotNetObject = (DotNetObjectReal)RealInstanceManager.Get(ulHandle);
            if (dotNetObject != null)
            {
                nRet = dotNetObject.GetTwoDimensionalArrayProperty(strPropertyName, nFirstIndex, nSecondIndex, ref csReturnValue);
            }

            return nRet;
        }

        public static int DotNetObject_GetTwoDimensionalArrayProperty_Extern(ulong ulHandle, IntPtr pPropertyName, int nFirstIndex, int nSecondIndex, ref IntPtr pReturnValue)
        {
            int nResult = -1;
            string strPropertyName = null;
            ICSValue csValue = null;

            // 1、获取属性名
            strPropertyName = Marshal.PtrToStringUni(pPropertyName);

            // Returns early without touching pReturnValue when the read fails. Otherwise the
            // element is serialized as a one-element list.
            nResult = DotNetObject_GetTwoDimensionalArrayProperty(ulHandle, strPropertyName, nFirstIndex, nSecondIndex, ref csValue);
            if (1 != nResult)
            {
                return nResult;
            }

            // 3、执行反射结果序列化：返回值
            m_csReturnValueList.Reset();
            m_csReturnValueList.AddArgument(csValue);

            m_csReturnValueSerialize.Reset();
            m_csReturnValueSerialize.SetArgumentList(m_csReturnValueList);
            nResult = m_csReturnValueSerialize.Execute();
            pReturnValue = m_csReturnValueSerialize.GetStreamArray();

            // 4、资源回收
            m_csReturnValueList.Reset();
            DotNetCoreInvoker_GarbageCollection(pReturnValue);

            return nResult;
        }

        public static void DotNetObject_GetErrorText(ulong ulHandle, ref string strErrorText)
        {
            DotNetObjectReal dotNetObject = (DotNetObjectReal)RealInstanceManager.Get(ulHandle);
            if (dotNetObject != null)
            {
                dotNetObject.GetErrorText(ref strErrorText);
            }
        }

        public static void DotNetObject_GetErrorText_Extern(ulong ulHandle, [MarshalAs(UnmanagedType.LPWStr)] ref string strErrorText)
        {            
            // The LPWStr marshalling of the ref string converts the text for the native caller
            // directly, so no serializer stream is involved, unlike
            // DotNetAssembly_GetErrorText_Extern. An unknown handle leaves the caller's string as
            // it was passed in.
            DotNetObject_GetErrorText(ulHandle, ref strErrorText);            
        }

        public static void DotNetObject_GetAssemblyPath(ulong ulHandle, ref string strAssemblyPath)
        {
            DotNetObjectReal dotNetObject = (DotNetObjectReal)RealInstanceManager.Get(ulHandle);
            if (dotNetObject != null)
            {
                dotNetObject.GetAssemblyPath(ref strAssemblyPath);
            }
        }

        public static void DotNetObject_GetAssemblyPath_Extern(ulong ulHandle, [MarshalAs(UnmanagedType.LPWStr)] ref string strAssemblyPath)
        {
            // Marshalled like DotNetObject_GetErrorText_Extern: the path comes back through the
            // LPWStr ref string, and an unknown handle leaves it unchanged.
            DotNetObject_GetAssemblyPath(ulHandle, ref strAssemblyPath);            
        }

        public static void DotNetObject_GetClassName(ulong ulHandle, ref string strClassName)
        {
            DotNetObjectReal dotNetObject = (DotNetObjectReal)RealInstanceManager.Get(ulHandle);
            if (dotNetObject != null)
            {
                dotNetObject.GetClassName(ref strClassName);
            }
        }

        public static void DotNetObject_GetClassName_Extern(ulong ulHandle, [MarshalAs(UnmanagedType.LPWStr)] ref string strClassName)
        {           
            DotNetObject_GetClassName(ulHandle, ref strClassName);
        }

        //20220221
        //解决C#外部函数传递字符串参数内存会泄漏问题
        public static void DotNetCoreInvoker_Reset_Extern()
        {
            // Clears the four shared holders, so state left by an early return in any _Extern
            // method does not reach the next call. m_csReturnValue is not reset here; its next
            // SetValue overwrites it.
            m_csArgumentListSerialize.Reset();
            m_csArgumentListDeserialize.Reset();
            m_csReturnValueSerialize.Reset();
            m_csReturnValueList.Reset();
        }

        /// <summary>
        /// These holders are static and shared by every _Extern method, so a stream or list is
        /// valid only until the next call resets it. The serializers start with no list and the
        /// deserializer with IntPtr.Zero, and each call supplies its own.
        /// </summary>
        private static CSArgumentListSerialize m_csArgumentListSerialize = new CSArgumentListSerialize(null);
        private static CSArgumentListDeserialize m_csArgumentListDeserialize = new CSArgumentListDeserialize(IntPtr.Zero);

        private static CSArgumentListSerialize m_csReturnValueSerialize = new CSArgumentListSerialize(null);
        /// <summary>
        /// Every method that returns a single value reuses m_csReturnValueList, and only
        /// DotNetAssembly_GetErrorText_Extern fills m_csReturnValue.
        /// </summary>
        private static ICSArgumentList m_csReturnValueList = new CSArgumentList();
        private static ICSValue m_csReturnValue = new CSValue();

        public static ulong DotNetGenerator_Create()
        {
            DotNetGeneratorReal dotNetGenerator = new DotNetGeneratorReal();

            // Generator keys come from the same RealInstanceManager counter as assembly and object
            // keys, so a handle of one kind never equals a live handle of another kind.
            return RealInstanceManager.Add(dotNetGenerator);
        }

        public static ulong DotNetGenerator_Create_Extern()
        {
            return DotNetGenerator_Create();
        }

        public static void DotNetGenerator_Destroy(ulong ulHandle)
        {
            RealInstanceManager.Remove(ulHandle);
        }

        public static void DotNetGenerator_Destroy_Extern(ulong ulHandle)
        {
            DotNetGenerator_Destroy(ulHandle);
        }

        public static int DotNetGenerator_Load(ulong ulHandle, string strAssemblyPath)
        {
            // Returns -1 for an unknown handle, otherwise Load's status.
            DotNetGeneratorReal dotNetGenerator = (DotNetGeneratorReal)RealInstanceManager.Get(ulHandle);
            if (dotNetGenerator != null)
            {
                return dotNetGenerator.Load(strAssemblyPath);
            }

            return -1;
        }

        public static int DotNetGenerator_Load_Extern(ulong ulHandle, IntPtr pAssemblyPath)
        {
            string strAssemblyPath = Marshal.PtrToStringUni(pAssemblyPath);
            
            return DotNetGenerator_Load(ulHandle, strAssemblyPath);
        }

        public static string DotNetGenerator_GetAssemblyInfo(ulong ulHandle)
        {
            DotNetGeneratorReal dotNetGenerator = (DotNetGeneratorReal)RealInstanceManager.Get(ulHandle);
            if (dotNetGenerator != null)
            {
                return dotNetGenerator.GetAssemblyInfo();
            }

            // An unknown handle yields an empty string rather than null, so the native caller
            // still receives a string.
            return "";
        }

        /// <summary>
        /// The LPWStr return attribute makes the marshaller hand the string to the native side as
        /// UTF-16, so generator results skip the serializer streams.
        /// </summary>
        [return: MarshalAs(UnmanagedType.LPWStr)]
        public static string DotNetGenerator_GetAssemblyInfo_Extern(ulong ulHandle)
        {
            return DotNetGenerator_GetAssemblyInfo(ulHandle);
        }

        public static string DotNetGenerator_GetErrorText(ulong ulHandle)
        {
            DotNetGeneratorReal dotNetGenerator = (DotNetGeneratorReal)RealInstanceManager.Get(ulHandle);
            if (dotNetGenerator != null)
            {
                return dotNetGenerator.GetErrorText();
            }

            return "";
        }

        [return: MarshalAs(UnmanagedType.LPWStr)]
        public static string DotNetGenerator_GetErrorText_Extern(ulong ulHandle)
        {
            return DotNetGenerator_GetErrorText(ulHandle);
        }

    }
}
