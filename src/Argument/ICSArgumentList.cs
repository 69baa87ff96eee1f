/*
 * Contract for an indexed list of ICSValue arguments, with count, reset, object-array conversion
 * and bulk adding.
 */
using System;

namespace DotNetCoreInvoker.Argument
{
    public interface ICSArgumentList
    {
        void AddArgument(ICSValue csValue);
        int GetCount();
        ICSValue GetArgument(int index);
        void Reset();
        object[] ToArray();
        void AddArray(object[] arrParam, Type[] arrType);
    }
}
