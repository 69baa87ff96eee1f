/*
 * Type codes run 0 to 21 in sequence, with two far larger codes at the end. The explicit values 9
 * and 18 match what implicit numbering gives.
 */
namespace DotNetCoreInvoker.Common
{
    public enum EnumPBValueType
    {
        eNO_TYPE = 0,			/* 不清楚的type */
        eINT_TYPE = 1,
        eLONG_TYPE,
        eFLOAT_TYPE,
        eDOUBLE_TYPE,
        eDEC_TYPE,
        eSTRING_TYPE,
        eBOOL_TYPE,
        eANY_TYPE,
        eUINT_TYPE = 9,
        eULONG_TYPE,
        eBINARY_TYPE,
        eDATE_TYPE,
        eTIME_TYPE,
        eDATETIME_TYPE,
        eCURSOR_TYPE,
        ePROC_TYPE,
        eBASIC_TYPE,
        eCHAR_TYPE = 18,
        eHANDLE_TYPE,
        eLONGLONG_TYPE,
        eBYTE_TYPE,

        eSQLCA_TYPE = 16539,
        eDotNetObject_TYPE = 16750
    };
}
