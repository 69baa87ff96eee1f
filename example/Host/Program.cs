/*
 * Drives the invoker's _Extern entry points from a script file. Main splits each line into tokens,
 * and Run maps the first token to one host call, builds argument streams with Stream and decodes
 * returned streams with Read and Show. One name-to-handle dictionary, shared by all lines, ties
 * script names to assembly and object handles, so a name must be loaded or created on an earlier
 * line before later lines use it. Names in the assembly set take the assembly variants of destroy
 * and error text. Native memory from Text and Allocate is collected per line and freed once that
 * line's call has returned.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using Invoker = DotNetCoreInvoker.Context.DotNetCoreInvoker;

/// <summary>
/// Plays the native host's part: reads host calls, one per line, from the file named on the
/// command line, writes their arguments as stream arrays itself, calls the matching _Extern method
/// and prints the status code, each returned value and, when the code is not 1, the error text.
/// </summary>
static class Host
{
    /// <summary>
    /// Read copies each returned block as exactly this many bytes, so this has to match the block
    /// size the invoker writes.
    /// </summary>
    const int STREAM_SIZE = 1048576;
    /// <summary>
    /// Script name to handle for assemblies and objects alike; defining a name again replaces its
    /// handle.
    /// </summary>
    static Dictionary<string, ulong> m_dicHandles = new Dictionary<string, ulong>();
    /// <summary>
    /// Names made by load; destroy and the error-text branch test membership to choose the assembly
    /// entry points over the object ones.
    /// </summary>
    static HashSet<string> m_setAssemblies = new HashSet<string>();
    /// <summary>
    /// Native strings and streams made for the current line only, freed by Main after Run returns.
    /// </summary>
    static List<IntPtr> m_arAllocated = new List<IntPtr>();

    static void Main(string[] args)
    {
        foreach (string strLine in File.ReadAllLines(args[0]))
        {
            // Tokens are runs of non-space characters or quoted spans, with the quotes removed,
            // e.g. call a Greet "string:Good day" gives call, a, Greet and string:Good day.
            List<string> t = Regex.Matches(strLine, "(?:\"[^\"]*\"|\\S)+").Select(m => m.Value.Replace("\"", "")).ToList();
            if (t.Count == 0 || t[0].StartsWith("#"))
            {
                continue;
            }
            Console.WriteLine("> " + strLine.Trim());
            // "NAME = call ..." keeps the handle of the .NET object that the call returns.
            string strKeep = (t.Count > 2 && t[1] == "=") ? t[0] : null;
            // Run gets the call without the "NAME =" prefix, e.g. "b = call a Open string:Bob"
            // runs as "call a Open string:Bob" with strKeep "b".
            Run(strKeep == null ? t : t.Skip(2).ToList(), strKeep);
            // Run is done with these buffers by now, so they are freed before the next line
            // allocates its own; streams returned by the invoker are not in this list.
            m_arAllocated.ForEach(Marshal.FreeHGlobal);
            m_arAllocated.Clear();
        }
    }

    /// <summary>
    /// t[0] picks the entry point, t[1] is usually a handle name, and the remaining tokens are
    /// names, indexes or stream arguments; the status code, out values, return values and, on
    /// failure, the error text are printed.
    /// </summary>
    static void Run(List<string> t, string strKeep)
    {
        IntPtr pOut = IntPtr.Zero, pReturn = IntPtr.Zero;
        string strText = null;
        int nCode = 1;
        // Handle of the name in t[1], or 0 when there is no such name; load, new and describe put
        // a handle of their own here.
        ulong ulHandle = (t.Count > 1 && m_dicHandles.ContainsKey(t[1])) ? m_dicHandles[t[1]] : 0;
        switch (t[0])
        {
            case "load":
                m_setAssemblies.Add(t[1]);
                // The name is recorded before loading, so a failed load still has a handle that
                // destroy and the error text can use.
                m_dicHandles[t[1]] = ulHandle = Invoker.DotNetAssembly_Create_Extern();
                nCode = Invoker.DotNetAssembly_LoadWithNETCore_Extern(ulHandle, Text(FullPath(t[2])));
                break;
            case "new":
                // Syntax "new OBJ ASM CLASS args": the empty object handle is made first and
                // filled from assembly ASM, whose handle stays in ulHandle so a failure reads the
                // assembly's error text.
                m_dicHandles[t[1]] = Invoker.DotNetObject_Create_Extern();
                ulHandle = m_dicHandles[t[2]];
                nCode = Invoker.DotNetAssembly_CreateInstance_Extern(ulHandle, Text(t[3]), m_dicHandles[t[1]], Stream(t.Skip(4)));
                break;
            case "call":
                nCode = Invoker.DotNetObject_InvokeMethod_Extern(ulHandle, Text(t[2]), Stream(t.Skip(3)), ref pOut, ref pReturn);
                break;
            case "get":
                nCode = Invoker.DotNetObject_GetProperty_Extern(ulHandle, Text(t[2]), ref pReturn);
                break;
            case "set":
                nCode = Invoker.DotNetObject_SetProperty_Extern(ulHandle, Text(t[2]), Stream(t.Skip(3)));
                break;
            case "get1":
                // t[3] is the element index.
                nCode = Invoker.DotNetObject_GetOneDimensionalArrayProperty_Extern(ulHandle, Text(t[2]), int.Parse(t[3]), ref pReturn);
                break;
            case "set1":
                nCode = Invoker.DotNetObject_SetOneDimensionalArrayProperty_Extern(ulHandle, Text(t[2]), int.Parse(t[3]), Stream(t.Skip(4)));
                break;
            case "get2":
                // t[3] and t[4] are the two indexes of the element.
                nCode = Invoker.DotNetObject_GetTwoDimensionalArrayProperty_Extern(ulHandle, Text(t[2]), int.Parse(t[3]), int.Parse(t[4]), ref pReturn);
                break;
            case "set2":
                nCode = Invoker.DotNetObject_SetTwoDimensionalArrayProperty_Extern(ulHandle, Text(t[2]), int.Parse(t[3]), int.Parse(t[4]), Stream(t.Skip(5)));
                break;
            case "info":
                // info prints both texts and returns before the status line, since these calls
                // give no code.
                Invoker.DotNetObject_GetClassName_Extern(ulHandle, ref strText);
                Console.WriteLine("  class name: " + strText);
                Invoker.DotNetObject_GetAssemblyPath_Extern(ulHandle, ref strText);
                Console.WriteLine("  assembly path: " + strText);
                return;
            case "register":
                nCode = Invoker.DotNetObject_RegisterObject_Extern(ulHandle, ulong.Parse(t[2]), Text(t[3]));
                break;
            case "unregister":
                nCode = Invoker.DotNetObject_UnRegisterObject_Extern(Text(t[1]));
                break;
            case "describe":
                // The generator exists only within this case; its error text is taken before
                // Destroy, and the error branch below keeps it.
                ulHandle = Invoker.DotNetGenerator_Create_Extern();
                nCode = Invoker.DotNetGenerator_Load_Extern(ulHandle, Text(FullPath(t[1])));
                if (1 == nCode)
                {
                    Console.WriteLine(Invoker.DotNetGenerator_GetAssemblyInfo_Extern(ulHandle));
                }
                strText = Invoker.DotNetGenerator_GetErrorText_Extern(ulHandle);
                Invoker.DotNetGenerator_Destroy_Extern(ulHandle);
                break;
            case "destroy":
                // Remove both tests and clears membership, so a destroyed assembly name can later
                // name an object.
                if (m_setAssemblies.Remove(t[1]))
                {
                    Invoker.DotNetAssembly_Destroy_Extern(ulHandle);
                }
                else
                {
                    Invoker.DotNetObject_Destroy_Extern(ulHandle);
                }
                m_dicHandles.Remove(t[1]);
                return;
        }

        // Prints the status number and its member name, looked up by reflection in the invoker's
        // error-code enum.
        Console.WriteLine("  code " + nCode + " " + Enum.GetName(typeof(Invoker).Assembly.GetType("DotNetCoreInvoker.Common.EnumDotNetErrorCode"), nCode));
        List<string[]> arOut = Read(pOut);
        for (int i = 0; i < arOut.Count; i++)
        {
            Console.WriteLine("  out " + (i + 1) + ": " + string.Join(" ", arOut[i]));
        }
        foreach (string[] arValue in Read(pReturn))
        {
            Console.WriteLine("  return: " + string.Join(" ", arValue));
            // A returned DotNetObject carries its new handle as text, kept under strKeep so that,
            // e.g., after "b = call a Open string:Bob" a line "get b Owner" works.
            if (strKeep != null && arValue[0] == "DotNetObject")
            {
                m_dicHandles[strKeep] = ulong.Parse(arValue[3]);
            }
        }

        if (1 != nCode)
        {
            // Assembly error text comes back as a stream, whose first value's text, element 3 of
            // Read's array, is the message.
            if (m_setAssemblies.Contains(t[1]) || "new" == t[0])
            {
                Invoker.DotNetAssembly_GetErrorText_Extern(ulHandle, ref pReturn);
                strText = Read(pReturn)[0][3];
            }
            else if ("describe" != t[0])
            {
                Invoker.DotNetObject_GetErrorText_Extern(ulHandle, ref strText);
            }
            Console.WriteLine("  error text: " + (string.IsNullOrEmpty(strText) ? "(none)" : strText.Trim()));
        }
    }

    static string FullPath(string strPath)
    {
        // Relative paths are taken from the program's directory, not the working directory.
        return Path.Combine(AppContext.BaseDirectory, strPath);
    }

    static IntPtr Allocate(int nSize)
    {
        IntPtr p = Marshal.AllocHGlobal(nSize);
        // Tracked so that Main frees the buffer after the line.
        m_arAllocated.Add(p);
        return p;
    }

    static IntPtr Text(string strText)
    {
        IntPtr p = Marshal.StringToHGlobalUni(strText);
        m_arAllocated.Add(p);
        return p;
    }

    /// <summary>
    /// One frame per argument: TYPE:VALUE, "&amp;" in front for by-ref, "null" as the value for
    /// null, TYPE[]:A,B,C for a one-dimensional array, obj:NAME for a .NET object's handle and
    /// blob:HEX for bytes.
    /// </summary>
    static IntPtr Stream(IEnumerable<string> arArguments)
    {
        List<byte> arBytes = new List<byte>();
        foreach (string strArgument in arArguments)
        {
            // The type ends at the first colon, so the value may hold colons; a leading "&" marks
            // a by-ref argument and is stripped from the type.
            int nColon = strArgument.IndexOf(':');
            string strType = strArgument.Substring(0, nColon).TrimStart('&');
            string strValue = strArgument.Substring(nColon + 1);
            byte[] pBody = null;
            if ("obj" == strType)
            {
                strType = "DotNetObject";
                // The body is the handle number as UTF-16 text.
                pBody = Encoding.Unicode.GetBytes(m_dicHandles[strValue].ToString());
            }
            else if ("blob" == strType && "null" != strValue)
            {
                pBody = Convert.FromHexString(strValue);
            }
            else if (strType.EndsWith("[]"))
            {
                // An empty value gives zero elements, so "int[]:" writes "0$".
                string[] arElements = strValue.Length > 0 ? strValue.Split(',') : new string[0];
                string strSeparator = "char[]" == strType ? "" : "\0";
                strType = strType.Replace("[]", "-ar1");
                // Each element is flagged "0" plus text or "1" for null, e.g. "int[]:1,null,3"
                // becomes type int-ar1 with body "3$01\01\03", and "char[]:a,b" becomes "2$0a0b"
                // with no separator.
                pBody = Encoding.Unicode.GetBytes(arElements.Length + "$" + string.Join(strSeparator, arElements.Select(e => "null" == e ? "1" : "0" + e)));
            }
            else if ("null" != strValue)
            {
                pBody = Encoding.Unicode.GetBytes(strValue);
            }
            // E.g. "int:5" heads as "[int          |0|0|0000000002|", the body being one UTF-16
            // character of 2 bytes.
            string strHead = "[" + strType.PadRight(13) + "|" + (strArgument.StartsWith("&") ? 1 : 0) + "|" + (pBody == null ? 1 : 0) + "|" + (pBody?.Length ?? 0).ToString("D10") + "|";
            arBytes.AddRange(Encoding.Unicode.GetBytes(strHead));
            arBytes.AddRange(pBody ?? new byte[0]);
            arBytes.AddRange(Encoding.Unicode.GetBytes("]"));
        }

        // Blocks of exactly STREAM_SIZE bytes, zero after the last frame, behind a pointer table
        // whose entry 0 is the block count.
        int nBlocks = Math.Max(1, (arBytes.Count + STREAM_SIZE - 1) / STREAM_SIZE);
        // One pointer for the count plus one per block.
        IntPtr pTable = Allocate(IntPtr.Size * (nBlocks + 1));
        Marshal.WriteIntPtr(pTable, (IntPtr)nBlocks);
        for (int i = 0; i < nBlocks; i++)
        {
            byte[] pBlock = new byte[STREAM_SIZE];
            // The last block gets only the remaining bytes and keeps zeros after them; with no
            // arguments the count copied is 0 and the one block stays all zero.
            arBytes.CopyTo(i * STREAM_SIZE, pBlock, 0, Math.Min(STREAM_SIZE, arBytes.Count - i * STREAM_SIZE));
            IntPtr p = Allocate(STREAM_SIZE);
            Marshal.Copy(pBlock, 0, p, STREAM_SIZE);
            Marshal.WriteIntPtr(pTable, IntPtr.Size * (i + 1), p);
        }
        return pTable;
    }

    /// <summary>
    /// Each value of a returned stream as { type, "ref=0|1", "null=0|1", value }.
    /// </summary>
    static List<string[]> Read(IntPtr pStreamArray)
    {
        List<string[]> arValues = new List<string[]>();
        if (IntPtr.Zero == pStreamArray)
        {
            return arValues;
        }
        // Entry 0 of the table is the block count; entries 1 to n point to the blocks.
        int nBlocks = (int)Marshal.ReadIntPtr(pStreamArray);
        byte[] pBytes = new byte[nBlocks * STREAM_SIZE];
        for (int i = 0; i < nBlocks; i++)
        {
            Marshal.Copy(Marshal.ReadIntPtr(pStreamArray, IntPtr.Size * (i + 1)), pBytes, i * STREAM_SIZE, STREAM_SIZE);
        }

        // Header: "[" type(26 bytes) "|" ref "|" null "|" length(20 bytes) "|", then the body and "]".
        for (int nPos = 0; nPos < pBytes.Length && pBytes[nPos] != 0; )
        {
            string strType = Encoding.Unicode.GetString(pBytes, nPos + 2, 26).Trim();
            int nLength = int.Parse(Encoding.Unicode.GetString(pBytes, nPos + 38, 20));
            byte[] pBody = pBytes.Skip(nPos + 60).Take(nLength).ToArray();
            // Flags are ASCII, so the low byte of their UTF-16 character is enough.
            bool bIsNull = pBytes[nPos + 34] == '1';
            arValues.Add(new[] { strType, "ref=" + (char)pBytes[nPos + 30], "null=" + (char)pBytes[nPos + 34], bIsNull ? "null" : Show(strType, pBody) });
            // 60 header bytes, the body and 2 bytes of "]", e.g. a 2-byte body moves 64 bytes on.
            nPos += 62 + nLength;
        }
        return arValues;
    }

    static string Show(string strType, byte[] pBody)
    {
        if (strType.StartsWith("blob"))
        {
            return Convert.ToHexString(pBody);
        }
        string strBody = Encoding.Unicode.GetString(pBody);
        if (!strType.Contains("-ar"))
        {
            return strBody;
        }

        // The split limit leaves "$" inside element text alone; "3$01\01\03" gives count 3 and the
        // elements.
        string[] arParts = strBody.Split('$', strType.EndsWith("ar2") ? 3 : 2);
        string strElements = arParts[arParts.Length - 1];
        List<string> arElements = new List<string>();
        if (strType.StartsWith("char"))
        {
            // Char elements: "1" for null, else "0" and the character, with no separator.
            for (int i = 0; i < strElements.Length; i += strElements[i] == '1' ? 1 : 2)
            {
                arElements.Add(strElements[i] == '1' ? "null" : strElements.Substring(i + 1, 1));
            }
        }
        else if (strElements.Length > 0)
        {
            // The flag character is stripped, so "01", "1", "03" give 1, null, 3.
            arElements = strElements.Split('\0').Select(e => e == "1" ? "null" : e.Substring(1)).ToList();
        }
        if (arParts.Length == 2)
        {
            return "{" + string.Join(",", arElements) + "}";
        }

        // Two-dimensional values come column by column: element (r, c) is number c * rows + r.
        int nRows = int.Parse(arParts[0]), nCols = int.Parse(arParts[1]);
        // With 2 rows and 3 columns the elements e0 to e5 print as {{e0,e2,e4},{e1,e3,e5}}.
        return "{" + string.Join(",", Enumerable.Range(0, nRows).Select(r => "{" + string.Join(",", Enumerable.Range(0, nCols).Select(c => arElements[c * nRows + r])) + "}")) + "}";
    }
}
