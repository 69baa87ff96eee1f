/*
 * Drives the sample Account type through the invoker's exported entry points the way a host would.
 * Assemblies, objects and generators are made and addressed by ulong handles. Arguments go in as
 * serialized stream arrays, and results come back through pointers that the HostCalls helpers read
 * back into argument lists. Each test checks a status code, where 1 is success and a negative
 * number names the failure, together with the values read back. Handles from one call feed the
 * next, so a handle that has been destroyed and is then reused gives -1.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using DotNetCoreInvoker.Argument;
using DotNetCoreInvoker.Argument.Serialize;
using PowerBuilder;
using Sample;
using Xunit;
using static DotNetCoreInvoker.Tests.HostCalls;
using Invoker = DotNetCoreInvoker.Context.DotNetCoreInvoker;

namespace DotNetCoreInvoker.Tests
{
    /// <summary>
    /// Counts as generic for the type nested in it, whose own name has no arity suffix.
    /// </summary>
    public class Shelf<T>
    {
        public class A { }
    }

    /// <summary>
    /// One test a job of ../shared/JOBS.md, through the _Extern entry points on example/Sample.
    /// </summary>
    public class JobTests
    {
        /// <summary>
        /// Path of the sample assembly on disk. Loads use it, and ObjectInformation expects the
        /// invoker to report the same string back.
        /// </summary>
        private static readonly string m_strSamplePath = typeof(Account).Assembly.Location;

        [Fact]
        public void LoadAnAssembly()
        {
            ulong ulAssembly = Invoker.DotNetAssembly_Create_Extern();
            // A file that is not there gives -2, and the error text kept on the assembly handle
            // names that file.
            Assert.Equal(-2, Invoker.DotNetAssembly_LoadWithNETCore_Extern(ulAssembly, Text("NoSuch.dll")));
            IntPtr pErrorText = IntPtr.Zero;
            Invoker.DotNetAssembly_GetErrorText_Extern(ulAssembly, ref pErrorText);
            // The error text arrives as a stream pointer, so it is read like any returned list,
            // and its first argument holds the message.
            Assert.Contains("NoSuch.dll", (string)Read(pErrorText).GetArgument(0).GetValue());

            Assert.Equal(1, Invoker.DotNetAssembly_LoadWithNETCore_Extern(ulAssembly, Text(m_strSamplePath)));
            // After a successful load the handle can build objects. Once it is destroyed, the same
            // handle number gives -1 instead of an object.
            Assert.Equal(1, New(ulAssembly, "Sample.Account", out _, Value("Ann")));
            Invoker.DotNetAssembly_Destroy_Extern(ulAssembly);
            Assert.Equal(-1, New(ulAssembly, "Sample.Account", out _, Value("Ann")));
        }

        [Fact]
        public void CreateAnObject()
        {
            // The type name matches without regard to case, so "sample.ACCOUNT" finds
            // Sample.Account. Balance reads back as the int 250 even though the host sent a long.
            Assert.Equal(1, New(Load(m_strSamplePath), "sample.ACCOUNT", out ulong ulObject, Value("Bob"), Value(250L)));
            Assert.Equal("Bob", Get(ulObject, "Owner").GetValue());
            Assert.Equal(250, Get(ulObject, "Balance").GetValue());
        }

        [Fact]
        public void InvokeAMethod()
        {
            ulong ulObject = New<Account>(Value("Ann"));
            // TryWithdraw gets 30 and a by-ref slot starting at 0. The out list echoes 30 and
            // carries 70 in the ref slot, the balance left after taking 30.
            Assert.Equal(1, Invoke(ulObject, "TryWithdraw", out ICSArgumentList csOutList, out ICSValue csReturn, Value(30), Value(0, true)));
            Assert.Equal(true, csReturn.GetValue());
            Assert.Equal(new object[] { 30, 70 }, csOutList.ToArray());

            // Both arguments go by ref, so the swap shows in the out list. A method with no return
            // value gives a null return.
            Assert.Equal(1, Invoke(ulObject, "Swap", out csOutList, out csReturn, Value("a", true), Value("b", true)));
            Assert.Equal(new object[] { "b", "a" }, csOutList.ToArray());
            Assert.True(csReturn.IsNull());
        }

        [Fact]
        public void GetAndSetAProperty()
        {
            ulong ulObject = New<Account>(Value("Ann"));
            // Property names also match without regard to case: "owner" reaches Owner.
            Assert.Equal(1, Set(ulObject, "owner", Value("Annie")));
            Assert.Equal("Annie", Get(ulObject, "Owner").GetValue());
        }

        [Fact]
        public void GetAndSetAnElementOfAOneDimensionalArrayProperty()
        {
            ulong ulObject = New<Account>(Value("Ann"));
            // The value to store goes in as a one-argument stream. Index 2 is one-based, so 99
            // replaces the middle element and the whole array reads {10, 99, 30}.
            CSArgumentListSerialize serialize = Stream(Value(99));
            Assert.Equal(1, Invoker.DotNetObject_SetOneDimensionalArrayProperty_Extern(ulObject, Text("History"), 2, serialize.GetStreamArray()));
            // Keeps serialize reachable until the call that reads its stream array has returned.
            GC.KeepAlive(serialize);
            IntPtr pReturn = IntPtr.Zero;
            Assert.Equal(1, Invoker.DotNetObject_GetOneDimensionalArrayProperty_Extern(ulObject, Text("History"), 2, ref pReturn));
            Assert.Equal(99, Read(pReturn).GetArgument(0).GetValue());
            Assert.Equal(new int?[] { 10, 99, 30 }, Get(ulObject, "History").GetValue());
        }

        [Fact]
        public void GetAndSetAnElementOfATwoDimensionalArrayProperty()
        {
            ulong ulObject = New<Account>(Value("Ann"));
            CSArgumentListSerialize serialize = Stream(Value(7.25));
            // Indexes (2, 3) are one-based row and column, so the value lands at [1, 2] of the
            // zero-based C# array.
            Assert.Equal(1, Invoker.DotNetObject_SetTwoDimensionalArrayProperty_Extern(ulObject, Text("Rates"), 2, 3, serialize.GetStreamArray()));
            GC.KeepAlive(serialize);
            IntPtr pReturn = IntPtr.Zero;
            Assert.Equal(1, Invoker.DotNetObject_GetTwoDimensionalArrayProperty_Extern(ulObject, Text("Rates"), 2, 3, ref pReturn));
            Assert.Equal(7.25, Read(pReturn).GetArgument(0).GetValue());
            Assert.Equal(7.25, ((double?[,])Get(ulObject, "Rates").GetValue())[1, 2]);
        }

        [Fact]
        public void ObjectInformation()
        {
            ulong ulObject = New<Account>(Value("Ann"));
            string strClassName = null, strAssemblyPath = null;
            // Class name and assembly path come back as strings through ref parameters rather than
            // through stream pointers.
            Invoker.DotNetObject_GetClassName_Extern(ulObject, ref strClassName);
            Invoker.DotNetObject_GetAssemblyPath_Extern(ulObject, ref strAssemblyPath);
            Assert.Equal("Sample.Account", strClassName);
            Assert.Equal(m_strSamplePath, strAssemblyPath);

            // An exception thrown inside the method becomes -10, and its message is kept on the
            // object handle for ErrorText to read.
            Assert.Equal(-10, Invoke(ulObject, "Freeze", out _, out _, Value("audit")));
            Assert.Equal("Account Ann is frozen: audit.", ErrorText(ulObject));
            Invoker.DotNetObject_Destroy_Extern(ulObject);
            Assert.Equal(-1, Invoke(ulObject, "Deposit", out _, out _, Value(1)));
        }

        [Fact]
        public void DotNetObjectsTravelAsHandles()
        {
            ulong ulAnn = New<Account>(Value("Ann"));
            IntPtr pOut = IntPtr.Zero, pReturn = IntPtr.Zero;
            CSArgumentListSerialize serialize = Stream(Value("Dan"));
            Assert.Equal(1, Invoker.DotNetObject_InvokeMethod_Extern(ulAnn, Text("Open"), serialize.GetStreamArray(), ref pOut, ref pReturn));
            GC.KeepAlive(serialize);

            // The host reads the handle from the frame's body: "[DotNetObject |0|0|LEN|" then digits.
            byte[] pFrame = new byte[100];
            // The second pointer-sized slot of the returned stream array points at the frame. 100
            // bytes cover the header and the handle digits.
            Marshal.Copy(Marshal.ReadIntPtr(pReturn, IntPtr.Size), pFrame, 0, pFrame.Length);
            Assert.Equal("DotNetObject", Encoding.Unicode.GetString(pFrame, 2, 24));
            // In UTF-16 each char takes two bytes. After "[", the 13-char type field and "|0|0|",
            // the length field starts at char 19 (byte 38) and spans 10 chars (20 bytes). The
            // digits start after the next "|", at char 30 (byte 60), and that length is the number
            // of bytes of them to decode.
            ulong ulDan = ulong.Parse(Encoding.Unicode.GetString(pFrame, 60, int.Parse(Encoding.Unicode.GetString(pFrame, 38, 20))));
            // Read on the same pointer yields the Account object itself, so the test holds both
            // the host's handle and the guest object for the new account.
            Account dan = (Account)Read(pReturn).GetArgument(0).GetValue();

            Assert.Equal(1, Invoke(ulDan, "Deposit", out _, out ICSValue csReturn, Value(5)));
            Assert.Equal(5, csReturn.GetValue());
            // The Account object passed as a value reaches Transfer as the same account behind
            // ulDan, so the 20 lands on top of Dan's 5.
            Assert.Equal(1, Invoke(ulAnn, "Transfer", out _, out csReturn, Value(dan), Value(20)));
            Assert.Equal(25, Get(ulDan, "Balance").GetValue());
            Assert.Equal(80, Get(ulAnn, "Balance").GetValue());
        }

        [Fact]
        public void ValuesOfTheHostTypesCrossBothWays()
        {
            ulong ulObject = New<Account>(Value("Ann"));
            // Null elements of a char array cross as nulls, which Spell's result shows as '_'.
            Assert.Equal(1, Invoke(ulObject, "Spell", out _, out ICSValue csReturn, Value(new char?[] { 'h', null, 'y' })));
            Assert.Equal("h_y", csReturn.GetValue());

            ICSValue csBlob = new CSValue();
            // The true flag sends the blob by ref, which is why the reversed bytes come back in
            // the out list.
            csBlob.InitWithBlob(new byte?[] { 1, 2, 255 }, true);
            Assert.Equal(1, Invoke(ulObject, "Reverse", out ICSArgumentList csOutList, out _, csBlob));
            Assert.Equal(new byte?[] { 255, 2, 1 }, csOutList.GetArgument(0).GetValue());

            // The average of {1.5, null, 4.5} is 3.0, so the null element is not counted as a
            // value.
            Assert.Equal(1, Invoke(ulObject, "Average", out _, out csReturn, Value(new double?[] { 1.5, null, 4.5 })));
            Assert.Equal(3.0, csReturn.GetValue());
        }

        [Fact]
        public void EventsReachTheHostAndBringItsReplyBack()
        {
            ulong ulObject = New<Account>(Value("Ann"));
            // Registers the object with 4711 and the name "job-events". Notify, TriggerEvent and
            // UnRegisterObject then address it by the name alone.
            Assert.Equal(1, Invoker.DotNetObject_RegisterObject_Extern(ulObject, 4711, Text("job-events")));
            // Notify's return shows the event reached the registration as ue_notify, with the
            // message as its argument.
            Assert.Equal(1, Invoke(ulObject, "Notify", out _, out ICSValue csReturn, Value("job-events"), Value("balance low")));
            Assert.Equal("1 ue_notify(balance low)", csReturn.GetValue());

            string strReply = null;
            // Each TriggerEvent overload, with or without an argument and with or without a ref
            // reply, gives 1 while the name is registered. The reply echoes the event name with
            // its argument in parentheses, a non-ASCII one included.
            Assert.Equal(1, RegisteredObject.TriggerEvent("job-events", "ping"));
            Assert.Equal(1, RegisteredObject.TriggerEvent("job-events", "ping", "x"));
            Assert.Equal(1, RegisteredObject.TriggerEvent("job-events", "ping", ref strReply));
            Assert.Equal("ping()", strReply);
            Assert.Equal(1, RegisteredObject.TriggerEvent("job-events", "ping", "ü", ref strReply));
            Assert.Equal("ping(ü)", strReply);

            Assert.Equal(1, Invoker.DotNetObject_UnRegisterObject_Extern(Text("job-events")));
            // Once the name is unregistered, triggering by that name gives -52.
            Assert.Equal(-52, RegisteredObject.TriggerEvent("job-events", "ping", ref strReply));
        }

        [Fact]
        public void DescribeAnAssembly()
        {
            ulong ulGenerator = Invoker.DotNetGenerator_Create_Extern();
            // The generator loads an assembly only to describe it. Its XML lists types by FullName
            // and members by Name.
            Assert.Equal(1, Invoker.DotNetGenerator_Load_Extern(ulGenerator, Text(m_strSamplePath)));
            string strXml = Invoker.DotNetGenerator_GetAssemblyInfo_Extern(ulGenerator);
            Invoker.DotNetGenerator_Destroy_Extern(ulGenerator);

            Assert.Contains("<FullName>Sample.Account</FullName>", strXml);
            Assert.Contains("<Name>TryWithdraw</Name>", strXml);
            Assert.Contains("<Name>History</Name>", strXml);
            Assert.Contains("<Name>BalanceChanged</Name>", strXml);

            ulGenerator = Invoker.DotNetGenerator_Create_Extern();
            // The test assembly holds Shelf<T>. The nested A is reported as A<T>, escaped in the
            // XML as A&lt;T&gt;.
            Assert.Equal(1, Invoker.DotNetGenerator_Load_Extern(ulGenerator, Text(typeof(Shelf<>).Assembly.Location)));
            strXml = Invoker.DotNetGenerator_GetAssemblyInfo_Extern(ulGenerator);
            Invoker.DotNetGenerator_Destroy_Extern(ulGenerator);
            Assert.Contains("<Name>A&lt;T&gt;</Name>", strXml);
        }

        [Fact]
        public void ReturnedStreamStaysValidUntilTheNextOfItsKind()
        {
            ulong ulObject = New<Account>(Value("Ann"));
            IntPtr pOwner = IntPtr.Zero;
            // pOwner is read only after a SetProperty call, which shows that a returned stream
            // survives a call of another kind.
            Assert.Equal(1, Invoker.DotNetObject_GetProperty_Extern(ulObject, Text("Owner"), ref pOwner));
            Assert.Equal(1, Set(ulObject, "Balance", Value(5)));
            Assert.Equal("Ann", Read(pOwner).GetArgument(0).GetValue());

            // The object handle still works after Reset: Balance, set to 5 before the reset, reads
            // back 5.
            Invoker.DotNetCoreInvoker_Reset_Extern();
            Assert.Equal(5, Get(ulObject, "Balance").GetValue());
        }
    }
}
