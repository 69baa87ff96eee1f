/*
 * Round-trips values through the stream-array frames the invoker exchanges with its host. The
 * HostCalls Stream helper serializes values, GetStreamArray exposes the result as a pointer, and
 * Read deserializes it back into an argument list. The serializer is kept reachable until the
 * reading is done. Theories cover each scalar type, arrays of one and two dimensions, a mixed list
 * with blobs, nulls, refs and a guest object, a stream longer than one block, and the exact bytes
 * of several frames.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using DotNetCoreInvoker.Argument;
using DotNetCoreInvoker.Argument.Serialize;
using Xunit;
using static DotNetCoreInvoker.Tests.HostCalls;

namespace DotNetCoreInvoker.Tests
{
    /// <summary>
    /// Frames written by CSArgumentListSerialize and read back by CSArgumentListDeserialize.
    /// </summary>
    public class StreamArrayTests
    {
        /// <summary>
        /// Serializes, reads back from the pointer, then keeps serialize reachable past the read so
        /// that what the pointer leads to is not collected first.
        /// </summary>
        private static ICSArgumentList RoundTrip(params ICSValue[] arrValues)
        {
            CSArgumentListSerialize serialize = Stream(arrValues);
            ICSArgumentList csList = Read(serialize.GetStreamArray());
            GC.KeepAlive(serialize);
            return csList;
        }

        /// <summary>
        /// Each row holds the value sent and the value expected back. Most come back unchanged, but
        /// the enum arrives as its number: 5 for Friday.
        /// </summary>
        public static IEnumerable<object[]> Scalars()
        {
            yield return new object[] { (short)-7, (short)-7 };
            yield return new object[] { (ushort)65535, (ushort)65535 };
            yield return new object[] { -70000, -70000 };
            yield return new object[] { 4000000000u, 4000000000u };
            yield return new object[] { 1L << 40, 1L << 40 };
            yield return new object[] { (byte)200, (byte)200 };
            yield return new object[] { 1.1f, 1.1f };
            yield return new object[] { -2.5e-300, -2.5e-300 };
            yield return new object[] { 12.345m, 12.345m };
            yield return new object[] { true, true };
            yield return new object[] { 'Z', 'Z' };
            yield return new object[] { "héllo, wörld", "héllo, wörld" };
            yield return new object[] { new DateTime(2024, 2, 29, 13, 14, 15, 123), new DateTime(2024, 2, 29, 13, 14, 15, 123) };
            yield return new object[] { DayOfWeek.Friday, 5 };
        }

        [Theory]
        [MemberData(nameof(Scalars))]
        public void ScalarOfEachTypeGroupReadsBack(object objValue, object objExpected)
        {
            ICSValue csValue = RoundTrip(Value(objValue)).GetArgument(0);
            Assert.Equal(objExpected, csValue.GetValue());
            // A value built without the ref flag reads back as not by ref.
            Assert.False(csValue.IsRef());
        }

        /// <summary>
        /// Null elements, an empty string, an empty blob and a zero-length array must all read back
        /// equal.
        /// </summary>
        public static IEnumerable<object[]> Arrays()
        {
            yield return new object[] { new int?[] { 1, null, 3 } };
            yield return new object[] { new string[] { "a", null, "" } };
            yield return new object[] { new DateTime?[] { null, new DateTime(2020, 1, 1) } };
            yield return new object[] { new char?[] { 'a', null, 'Z' } };
            yield return new object[] { new byte[][] { new byte[] { 1, 2, 3 }, null, new byte[0] } };
            yield return new object[] { new long[0] };
        }

        [Theory]
        [MemberData(nameof(Arrays))]
        public void OneDimensionalArrayReadsBack(Array arValue)
        {
            ICSValue csValue = RoundTrip(Value(arValue)).GetArgument(0);
            Assert.True(csValue.IsOneDimensionalArray());
            Assert.Equal(arValue, (Array)csValue.GetValue());
        }

        public static IEnumerable<object[]> TwoDimensionalArrays()
        {
            yield return new object[] { new int?[,] { { 11, 12, 13 }, { 21, null, 23 } } };
            yield return new object[] { new char?[,] { { 'a', null }, { 'c', 'd' } } };
        }

        [Theory]
        [MemberData(nameof(TwoDimensionalArrays))]
        public void TwoDimensionalArrayKeepsItsShape(Array arValue)
        {
            ICSValue csValue = RoundTrip(Value(arValue)).GetArgument(0);
            Array arResult = (Array)csValue.GetValue();
            Assert.Equal(arValue.GetLength(0), arResult.GetLength(0));
            Assert.Equal(arValue.GetLength(1), arResult.GetLength(1));
            // Checking [1, 0] singles out the second row's first element, 21 or 'c', which a
            // mix-up of rows and columns would move.
            Assert.Equal(arValue.GetValue(1, 0), arResult.GetValue(1, 0));
            Assert.Equal(arValue, arResult);
        }

        [Fact]
        public void BlobNullRefAndObjectHandleReadBackInOneStream()
        {
            ICSValue csBlob = new CSValue();
            csBlob.InitWithBlob(new byte[] { 0, 255, 7 }, true);
            ICSValue csNullString = new CSValue();
            csNullString.SetCSType(typeof(string));
            StringBuilder guest = new StringBuilder("same object");

            // The five values are a by-ref blob, a typed null string, a null entry, a guest object
            // and a by-ref int, and all must survive in one stream.
            ICSArgumentList csList = RoundTrip(csBlob, csNullString, null, Value(guest), Value(7, true));

            Assert.Equal(5, csList.GetCount());
            Assert.Equal(new byte?[] { 0, 255, 7 }, csList.GetArgument(0).GetValue());
            Assert.True(csList.GetArgument(0).IsRef());
            Assert.True(csList.GetArgument(1).IsNull());
            Assert.True(csList.GetArgument(2).IsNull());
            // The StringBuilder comes back as the very same instance, not an equal copy.
            Assert.Same(guest, csList.GetArgument(3).GetValue());
            Assert.Equal(7, csList.GetArgument(4).GetValue());
            Assert.True(csList.GetArgument(4).IsRef());
        }

        [Fact]
        public void StreamLongerThanOneBlockReadsBack()
        {
            // 600001 chars make 1200002 bytes of UTF-16. The '|' inside the text is the same
            // character the frame headers use, and the value still reads back whole.
            string strLong = new string('x', 300000) + "|" + new string('y', 300000);
            // The 700001-byte blob followed by "tail" checks that values after a large one still
            // line up.
            ICSArgumentList csList = RoundTrip(Value(1), Value(strLong), Value(new byte[][] { new byte[700001] }), Value("tail"));

            Assert.Equal(strLong, csList.GetArgument(1).GetValue());
            Assert.Equal(700001, ((byte[][])csList.GetArgument(2).GetValue())[0].Length);
            Assert.Equal("tail", csList.GetArgument(3).GetValue());
        }

        /// <summary>
        /// UTF-16 little-endian, the encoding the expected frames use for text.
        /// </summary>
        private static byte[] Bytes(string strText)
        {
            return Encoding.Unicode.GetBytes(strText);
        }

        public static IEnumerable<object[]> FormatExamples()
        {
            ICSValue csNullString = new CSValue();
            csNullString.SetCSType(typeof(string));
            // The header pads the type name to 13 chars and the length to 10 digits. The length
            // counts bytes of the body, so "42" gives 4. The pair of flags reads 0|1 for the null
            // string and 0|0 for the others.
            yield return new object[] { Value(42), Bytes("[long         |0|0|0000000004|42]") };
            yield return new object[] { csNullString, Bytes("[string       |0|1|0000000000|]") };
            // The body starts with "3$" for the count. Each present element carries a leading 0
            // before its digits, the null is "1", and \0 separates them. That makes 9 chars, hence
            // the length 18.
            yield return new object[] { Value(new int?[] { 1, null, 3 }), Bytes("[long-ar1     |0|0|0000000018|3$01\u00001\u000003]") };
            // Char elements need no separator: "0a", "1" and "0Z" follow "3$", making 7 chars and
            // 14 bytes.
            yield return new object[] { Value(new char?[] { 'a', null, 'Z' }), Bytes("[char-ar1     |0|0|0000000014|3$0a10Z]") };
            // The raw bytes 1, 2, 3 sit between UTF-16 text, so the length 29 is 10 bytes of
            // "3$5%0", 3 raw bytes and 16 bytes of "%2%1%2%0".
            yield return new object[] { Value(new byte[][] { new byte[] { 1, 2, 3 }, null, new byte[0] }),
                Bytes("[blob-ar1     |0|0|0000000029|3$5%0").Concat(new byte[] { 1, 2, 3 }).Concat(Bytes("%2%1%2%0]")).ToArray() };
            // Two-dimensional values go column by column.
            yield return new object[] { Value(new int?[,] { { 11, 12, 13 }, { 21, null, 23 } }), Bytes("[long-ar2     |0|0|0000000050|2$3$011\u0000021\u0000012\u00001\u0000013\u0000023]") };
        }

        [Theory]
        [MemberData(nameof(FormatExamples))]
        public void FrameMatchesTheFormatExampleByteForByte(ICSValue csValue, byte[] pExpected)
        {
            CSArgumentListSerialize serialize = Stream(csValue);
            IntPtr pStreamArray = serialize.GetStreamArray();
            // The first pointer-sized slot reads 1 for each of these small frames, and the second
            // points at the block holding the frame.
            Assert.Equal(1, (long)Marshal.ReadIntPtr(pStreamArray));
            // Copies four bytes past the frame so that what follows it can be checked for zeros.
            byte[] pBlock = new byte[pExpected.Length + 4];
            Marshal.Copy(Marshal.ReadIntPtr(pStreamArray, IntPtr.Size), pBlock, 0, pBlock.Length);
            GC.KeepAlive(serialize);

            Assert.Equal(pExpected, pBlock[..pExpected.Length]);
            Assert.Equal(new byte[4], pBlock[pExpected.Length..]);
        }
    }
}
