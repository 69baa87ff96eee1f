/*
 * Wraps the host calls for tests: each helper serializes its arguments with
 * CSArgumentListSerialize, passes that stream and UTF-16 names to an _Extern entry point, and
 * decodes any returned stream with CSArgumentListDeserialize. Load and New return the handles that
 * Invoke, Get, Set and ErrorText take afterwards.
 */
using System;
using System.Runtime.InteropServices;
using DotNetCoreInvoker.Argument;
using DotNetCoreInvoker.Argument.Deserialize;
using DotNetCoreInvoker.Argument.Serialize;
using Xunit;
using Invoker = DotNetCoreInvoker.Context.DotNetCoreInvoker;

// The entry points share static serializers, as they do for the single-threaded host.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DotNetCoreInvoker.Tests
{
    /// <summary>
    /// Calls the _Extern entry points as the host does: names as native UTF-16 strings, values as
    /// stream arrays written by CSArgumentListSerialize and read by CSArgumentListDeserialize.
    /// </summary>
    internal static class HostCalls
    {
        internal static IntPtr Text(string strText)
        {
            return Marshal.StringToHGlobalUni(strText);
        }

        internal static ICSValue Value(object objValue, bool bIsRef = false)
        {
            ICSValue csValue = new CSValue();
            csValue.SetValue(objValue);
            csValue.SetRef(bIsRef);
            return csValue;
        }

        /// <summary>
        /// The returned serializer holds the stream's blocks, so callers keep it until the entry
        /// point has returned.
        /// </summary>
        internal static CSArgumentListSerialize Stream(params ICSValue[] arrValues)
        {
            ICSArgumentList csList = new CSArgumentList();
            foreach (ICSValue csValue in arrValues)
            {
                csList.AddArgument(csValue);
            }
            CSArgumentListSerialize serialize = new CSArgumentListSerialize(csList);
            Assert.Equal(1, serialize.Execute());
            return serialize;
        }

        /// <summary>
        /// Asserts that every frame was read and returns the deserializer's list.
        /// </summary>
        internal static ICSArgumentList Read(IntPtr pStreamArray)
        {
            CSArgumentListDeserialize deserialize = new CSArgumentListDeserialize(pStreamArray);
            Assert.Equal(1, deserialize.Execute());
            return deserialize.GetArgumentList();
        }

        internal static ulong Load(string strPath)
        {
            ulong ulAssembly = Invoker.DotNetAssembly_Create_Extern();
            Assert.Equal(1, Invoker.DotNetAssembly_LoadWithNETCore_Extern(ulAssembly, Text(strPath)));
            return ulAssembly;
        }

        /// <summary>
        /// Returns the status instead of asserting, so tests can check failing constructors; the
        /// object handle is made before construction is tried.
        /// </summary>
        internal static int New(ulong ulAssembly, string strClassName, out ulong ulObject, params ICSValue[] arrArguments)
        {
            ulObject = Invoker.DotNetObject_Create_Extern();
            CSArgumentListSerialize serialize = Stream(arrArguments);
            int nResult = Invoker.DotNetAssembly_CreateInstance_Extern(ulAssembly, Text(strClassName), ulObject, serialize.GetStreamArray());
            // Keeps the serializer, which holds the argument blocks, reachable until the call has
            // returned.
            GC.KeepAlive(serialize);
            return nResult;
        }

        internal static ulong New<T>(params ICSValue[] arrArguments)
        {
            // Loads the assembly of T from its file on each call and creates an instance of T's
            // full name.
            Assert.Equal(1, New(Load(typeof(T).Assembly.Location), typeof(T).FullName, out ulong ulObject, arrArguments));
            return ulObject;
        }

        /// <summary>
        /// Out-argument list and return value are null when the call did not succeed.
        /// </summary>
        internal static int Invoke(ulong ulObject, string strMethod, out ICSArgumentList csOutList, out ICSValue csReturn, params ICSValue[] arrArguments)
        {
            IntPtr pOut = IntPtr.Zero;
            IntPtr pReturn = IntPtr.Zero;
            CSArgumentListSerialize serialize = Stream(arrArguments);
            int nResult = Invoker.DotNetObject_InvokeMethod_Extern(ulObject, Text(strMethod), serialize.GetStreamArray(), ref pOut, ref pReturn);
            GC.KeepAlive(serialize);
            csOutList = (1 == nResult ? Read(pOut) : null);
            // The return stream holds a single value, taken as its first argument.
            csReturn = (1 == nResult ? Read(pReturn).GetArgument(0) : null);
            return nResult;
        }

        internal static ICSValue Get(ulong ulObject, string strProperty)
        {
            IntPtr pReturn = IntPtr.Zero;
            Assert.Equal(1, Invoker.DotNetObject_GetProperty_Extern(ulObject, Text(strProperty), ref pReturn));
            return Read(pReturn).GetArgument(0);
        }

        internal static int Set(ulong ulObject, string strProperty, ICSValue csValue)
        {
            CSArgumentListSerialize serialize = Stream(csValue);
            int nResult = Invoker.DotNetObject_SetProperty_Extern(ulObject, Text(strProperty), serialize.GetStreamArray());
            GC.KeepAlive(serialize);
            return nResult;
        }

        internal static string ErrorText(ulong ulObject)
        {
            string strErrorText = null;
            // The error text comes back through the ref string, for checks after a call that
            // failed.
            Invoker.DotNetObject_GetErrorText_Extern(ulObject, ref strErrorText);
            return strErrorText;
        }
    }
}
