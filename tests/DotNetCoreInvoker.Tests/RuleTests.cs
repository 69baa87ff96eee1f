/*
 * Pins down how the invoker picks overloads and constructors, converts host numbers into narrower
 * parameter types, fills optional parameters, returns ref values and maps failures to error codes.
 * RuleGuest offers pairs of overloads whose return text or Made value names the one chosen. Call
 * and the theories send values through the HostCalls helpers and compare the invariant-culture
 * text of what comes back. FailingCalls pairs each failing call, wrapped as a delegate, with its
 * expected code so that one theory checks them all.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using DotNetCoreInvoker.Argument;
using Sample;
using Xunit;
using static DotNetCoreInvoker.Tests.HostCalls;
using Invoker = DotNetCoreInvoker.Context.DotNetCoreInvoker;

namespace DotNetCoreInvoker.Tests
{
    /// <summary>
    /// Guest type whose overloads differ only in parameter type, so each result string or Made
    /// value tells which one the invoker chose.
    /// </summary>
    public class RuleGuest
    {
        public RuleGuest(double d) { Made = "double"; }
        public RuleGuest(int i) { Made = "int"; }
        public string Made { get; set; }
        public string Pick(double d) { return "double"; }
        public string Pick(int i) { return "int"; }
        public string Describe(string s) { return "string " + s; }
        public string Describe(object o) { return "object " + o; }
        public string Day(DayOfWeek d) { return d.ToString(); }
        public string Day(object o) { return "object " + o; }
        public short Small(short s) { return s; }
        public int Narrow(ushort u) { return u; }
        public uint Unsigned(uint u) { return u; }
        public float Real(float f) { return f; }
        public decimal Money(decimal d) { return d; }
        public string Opt(int a, string s = null) { return a + (s ?? "-"); }
        public int Add(int a, int b = 7) { return a + b; }
        public void Twice(ref short n) { n *= 2; }
        public void NextDay(ref DayOfWeek d) { d = d + 1; }
        public void Fill(ref string s) { s = "filled"; }
    }

    /// <summary>
    /// The rules that the jobs rest on, through the _Extern entry points.
    /// </summary>
    public class RuleTests
    {
        /// <summary>
        /// Builds a fresh RuleGuest for each call. Value(0) is an int and so takes the int
        /// constructor.
        /// </summary>
        private static string Call(string strMethod, params ICSValue[] arrArguments)
        {
            Assert.Equal(1, Invoke(New<RuleGuest>(Value(0)), strMethod, out ICSArgumentList csOutList, out ICSValue csReturn, arrArguments));
            // The out-argument list holds one value per argument the host sent.
            Assert.Equal(arrArguments.Length, csOutList.GetCount());
            // The invariant culture keeps numbers such as 3.4028235E+38 in one form whatever the
            // machine's culture.
            return Convert.ToString(csReturn.GetValue(), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// An exact type match wins. 5 picks Pick(int) and 5.0 picks Pick(double). 2L has no long
        /// overload, so it falls to DayOfWeek and becomes Tuesday.
        /// </summary>
        [Theory]
        [InlineData("Pick", 5, "int")]
        [InlineData("Pick", 5.0, "double")]
        [InlineData("Describe", "x", "string x")]
        // A number matches an object parameter, not a string one.
        [InlineData("Describe", 7, "object 7")]
        // A number of another width becomes the enum's member; a string passes the enum over.
        [InlineData("Day", 2L, "Tuesday")]
        [InlineData("Day", "x", "object x")]
        public void OverloadsMatchExactBeforeFuzzy(string strMethod, object objArgument, string strExpected)
        {
            Assert.Equal(strExpected, Call(strMethod, Value(objArgument)));
        }

        /// <summary>
        /// A short has no exact constructor, and the fuzzy match lands on the double one rather
        /// than the int one.
        /// </summary>
        [Theory]
        [InlineData(5, "int")]
        [InlineData(5.0, "double")]
        [InlineData((short)5, "double")]
        public void ConstructorsMatchExactBeforeFuzzy(object objArgument, string strExpected)
        {
            Assert.Equal(strExpected, Get(New<RuleGuest>(Value(objArgument)), "Made").GetValue());
        }

        /// <summary>
        /// Out-of-range values clamp to the target type's limits instead of wrapping. 70000 into a
        /// short gives 32767, -5 into a uint gives 0, 1e39 into a float gives float.MaxValue, and
        /// -1e30 into a decimal gives decimal.MinValue.
        /// </summary>
        [Theory]
        [InlineData("Small", 70000L, "32767")]
        // A negative host int clamps to 0 for a ushort parameter.
        [InlineData("Narrow", (short)-1, "0")]
        [InlineData("Unsigned", -5L, "0")]
        [InlineData("Real", 1e39, "3.4028235E+38")]
        [InlineData("Money", -1e30, "-79228162514264337593543950335")]
        public void NumbersNarrowWithClamps(string strMethod, object objArgument, string strExpected)
        {
            Assert.Equal(strExpected, Call(strMethod, Value(objArgument)));
        }

        [Theory]
        // Defaults padded in after the host's argument stay out of the out-argument list.
        [InlineData("Opt", "5-")]
        [InlineData("Add", "12")]
        public void OptionalParametersTakeDefaults(string strMethod, string strExpected)
        {
            // Opt(5) gets s = null and prints "-". Add(5) gets b = 7 and returns 12.
            Assert.Equal(strExpected, Call(strMethod, Value(5)));
        }

        /// <summary>
        /// A ref value comes back in the type the host sent, not the parameter's type. 21 goes into
        /// a short and returns 42 as an int, and 1.0 goes through DayOfWeek and returns 2 as a
        /// double.
        /// </summary>
        [Theory]
        [InlineData("Twice", 21, "42")]
        [InlineData("NextDay", 1, "2")]
        [InlineData("NextDay", 1.0, "2")]
        [InlineData("Fill", null, "filled")]
        public void RefValuesComeBackAsTheHostSentThem(string strMethod, object objArgument, string strExpected)
        {
            Assert.Equal(1, Invoke(New<RuleGuest>(Value(0)), strMethod, out ICSArgumentList csOutList, out _, Value(objArgument, true)));
            Assert.Equal(strExpected, Convert.ToString(csOutList.GetArgument(0).GetValue(), CultureInfo.InvariantCulture));
            // For a null argument the expected type falls back to string, which matches Fill's
            // reply.
            Assert.Equal((objArgument ?? "").GetType(), csOutList.GetArgument(0).GetValue().GetType());
        }

        /// <summary>
        /// Each exception type has its own code, and its message stays on the object handle for
        /// ErrorText.
        /// </summary>
        [Theory]
        [InlineData("Share", 0, -14, "Attempted to divide by zero.")]
        [InlineData("NameLength", null, -15, "Object reference not set to an instance of an object.")]
        [InlineData("Entry", 7, -16, "Index was outside the bounds of the array.")]
        [InlineData("Freeze", "audit", -10, "Account Ann is frozen: audit.")]
        public void ExceptionsGiveTheirCodeAndMessage(string strMethod, object objArgument, int nCode, string strMessage)
        {
            ulong ulObject = New<Account>(Value("Ann"));
            Assert.Equal(nCode, Invoke(ulObject, strMethod, out _, out _, Value(objArgument)));
            Assert.Equal(strMessage, ErrorText(ulObject));
        }

        /// <summary>
        /// Each entry pairs an expected code with a delegate, so the calls run inside the theory
        /// and not while xUnit enumerates the data.
        /// </summary>
        public static IEnumerable<object[]> FailingCalls()
        {
            string strSample = typeof(Account).Assembly.Location;
            // Loading a .deps.json path instead of an assembly gives -3.
            yield return new object[] { -3, (Func<int>)(() => Invoker.DotNetAssembly_LoadWithNETCore_Extern(Invoker.DotNetAssembly_Create_Extern(), Text(Path.ChangeExtension(typeof(RuleTests).Assembly.Location, ".deps.json")))) };
            yield return new object[] { -6, (Func<int>)(() => New(Load(strSample), "Sample.Nobody", out _)) };
            yield return new object[] { -9, (Func<int>)(() => Invoke(New<Account>(Value("Ann")), "Withdraw", out _, out _, Value(5))) };
            yield return new object[] { -11, (Func<int>)(() => Set(New<Account>(Value("Ann")), "Colour", Value("red"))) };
            yield return new object[] { -18, (Func<int>)(() => Set(New<Account>(Value("Ann")), "Number", Value("X"))) };
            yield return new object[] { -12, (Func<int>)(() =>
            {
                ulong ulObject = New<Account>(Value("Ann"));
                ICSValue csNoArray = new CSValue();
                // A value with a type but no data sets History to null, so reading an element of
                // it gives -12.
                csNoArray.SetCSType(typeof(int?[]));
                Assert.Equal(1, Set(ulObject, "History", csNoArray));
                IntPtr pReturn = IntPtr.Zero;
                return Invoker.DotNetObject_GetOneDimensionalArrayProperty_Extern(ulObject, Text("History"), 1, ref pReturn);
            }) };
            yield return new object[] { -51, (Func<int>)(() =>
            {
                // The first registration under "twice" succeeds. A second object under the same
                // name gives -51.
                Assert.Equal(1, Invoker.DotNetObject_RegisterObject_Extern(New<Account>(Value("Ann")), 1, Text("twice")));
                return Invoker.DotNetObject_RegisterObject_Extern(New<Account>(Value("Bob")), 2, Text("twice"));
            }) };
            yield return new object[] { -52, (Func<int>)(() => Invoker.DotNetObject_UnRegisterObject_Extern(Text("never registered"))) };
        }

        [Theory]
        [MemberData(nameof(FailingCalls))]
        public void FailingCallsGiveTheirErrorCode(int nCode, Func<int> call)
        {
            Assert.Equal(nCode, call());
        }

        /// <summary>
        /// Indexes are one-based. History[1] is 10 and History[3] is 30, index 0 fails with -13,
        /// and Rates(2, 1) is 4.5.
        /// </summary>
        [Theory]
        [InlineData(1, 0, "10")]
        [InlineData(3, 0, "30")]
        [InlineData(0, 0, "-13")]
        [InlineData(2, 1, "4.5")]
        [InlineData(1, 3, "3.5")]
        public void ArrayIndexesStartAtOne(int nFirstIndex, int nSecondIndex, string strExpected)
        {
            ulong ulObject = New<Account>(Value("Ann"));
            IntPtr pReturn = IntPtr.Zero;
            int nResult = (0 == nSecondIndex)
                ? Invoker.DotNetObject_GetOneDimensionalArrayProperty_Extern(ulObject, Text("History"), nFirstIndex, ref pReturn)
                : Invoker.DotNetObject_GetTwoDimensionalArrayProperty_Extern(ulObject, Text("Rates"), nFirstIndex, nSecondIndex, ref pReturn);
            // A failure code is turned into text as well, so one string comparison covers both the
            // values read and the -13.
            Assert.Equal(strExpected, 1 == nResult ? Convert.ToString(Read(pReturn).GetArgument(0).GetValue(), CultureInfo.InvariantCulture) : nResult.ToString());
        }

        [Fact]
        public void FailedGeneratorLoadGivesMinusOneAndItsMessage()
        {
            ulong ulGenerator = Invoker.DotNetGenerator_Create_Extern();
            // A generator load that fails gives -1. The generator keeps the message and leaves the
            // assembly info empty.
            Assert.Equal(-1, Invoker.DotNetGenerator_Load_Extern(ulGenerator, Text("/nowhere/NoSuch.dll")));
            Assert.Contains("NoSuch.dll", Invoker.DotNetGenerator_GetErrorText_Extern(ulGenerator));
            Assert.Equal("", Invoker.DotNetGenerator_GetAssemblyInfo_Extern(ulGenerator));
            Invoker.DotNetGenerator_Destroy_Extern(ulGenerator);
        }
    }
}
