/*
 * Rank codes whose numeric values equal the dimension count.
 */
namespace DotNetCoreInvoker.Common
{
    public enum EnumArrayDimensional
    {
        eONE_DIMENSIONAL_ARRAY = 1,
        eTWO_DIMENSIONAL_ARRAY = 2
    };
}
