using DotNetCoreInvoker.Argument;
using Xunit;
using static DotNetCoreInvoker.Tests.HostCalls;

namespace DotNetCoreInvoker.Tests
{
    public class RuleGuest
    {
        public string Opt(int a, string s = null) { return a + (s ?? "-"); }
        public string Describe(string s) { return "string " + s; }
        public string Describe(object o) { return "object " + o; }
        public int Narrow(ushort u) { return u; }
    }

    /// <summary>
    /// The rules that method calls rest on, through DotNetObject_InvokeMethod_Extern.
    /// </summary>
    public class RuleTests
    {
        [Theory]
        // Defaults padded in after the host's argument stay out of the out-argument list.
        [InlineData("Opt", 5, "5-")]
        // A number matches an object parameter, not a string one.
        [InlineData("Describe", 7, "object 7")]
        // A negative host int clamps to 0 for a ushort parameter.
        [InlineData("Narrow", (short)-1, 0)]
        public void MethodCallGivesRightResult(string strMethod, object objArgument, object objExpected)
        {
            ulong ulObject = New<RuleGuest>();
            Assert.Equal(1, Invoke(ulObject, strMethod, out ICSArgumentList csOutList, out ICSValue csReturn, Value(objArgument)));
            Assert.Equal(objExpected, csReturn.GetValue());
            Assert.Equal(1, csOutList.GetCount());
        }
    }
}
