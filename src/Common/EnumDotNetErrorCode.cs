/*
 * Result codes in which success is the only positive value and every failure is negative, numbered
 * down from -1 to -53 without gaps.
 */
namespace DotNetCoreInvoker.Common
{
    internal enum EnumDotNetErrorCode
    {
        /// <summary>
        /// Success is 1, not 0, so a test that treats zero as success would misread every result.
        /// </summary>
        eDotNetSuccess                          = 1,
        eDotNetUnknowError                      = -1,
        eDotNetCouldNotFindTheAssembly          = -2,
        eDotNetInvalidAssembly                  = -3,
        eDotNetNeedDependentAssembly            = -4,
        eDotNetObjectDoesNotExist               = -5,
        eDotNetInvalidClassName                 = -6,
        eDotNetMethodArgTypeError               = -7,
        eDotNetMethodArgCountError              = -8,
        eDotNetMethodInvalidName                = -9,
        eDotNetMethodUnknowError                = -10,
        eDotNetPropertyInvalidName              = -11,
        eDotNetPropertyRefNull                  = -12,
        eDotNetPropertyInvalidType              = -13,
        eDotNetDivideByZero                     = -14,
        eDotNetNullReference                    = -15,
        eDotNetIndexOutOfRange                  = -16,
        eDotNetMethodInvokeError                = -17,
        eDotNetPropertyNotAccess                = -18,
        eDotNetNotFindVersion                   = -19,
        eDotNetLoadDllFailed                    = -20,
        eDotNetInitCoreClrError                 = -21,
        eDotNetGetProcAddrError                 = -22,
        eDotNetVMNotLoad                        = -23,

        /// <summary>
        /// Codes -24 to -40 report failed Assem and Obj operations, each named after the function
        /// that failed.
        /// </summary>
        eDotNetObjFnGetClassNameFailed          = -24,
        eDotNetAssemFnCreateFailed              = -25,
        eDotNetAssemFnDestoryFailed             = -26,
        eDotNetAssemFnLoadFailed                = -27,
        eDotNetAssemFnCreateInstanceFailed      = -28,
        eDotNetAssemFnGetErrorTextFailed        = -29,
        eDotNetObjFnCreateFailed                = -30,
        eDotNetObjFnDestoryFailed               = -31,
        eDotNetObjFnInvokeMethodFailed          = -32,
        eDotNetObjFnSetPropertyFailed           = -33,
        eDotNetObjFnGetPropertyFailed           = -34,
        eDotNetObjFnSetOneDimArrayPropertyFailed = -35,
        eDotNetObjFnGetOneDimArrayPropertyFailed = -36,
        eDotNetObjFnSetTwoDimArrayPropertyFailed = -37,
        eDotNetObjFnGetTwoDimArrayPropertyFailed = -38,
        eDotNetObjFnGetErrorTextFailed          = -39,
        eDotNetObjFnGetAssemblyPathFailed       = -40,

        /// <summary>
        /// Codes -41 to -45 report failed Generator operations.
        /// </summary>
        eDotNetGeneratorFnCreateFailed          = -41,
        eDotNetGeneratorFnDestroyFailed         = -42,
        eDotNetGeneratorFnLoadFailed            = -43,
        eDotNetGeneratorFnGetAssemblyInfoFailed = -44,
        eDotNetGeneratorFnGetErrorTextFailed    = -45,

        eDotNetCoreInvokerFnReset               = -46,

        /// <summary>
        /// Codes -47 to -49 mix an out-of-memory code with register and unregister failures; -50 to
        /// -53 cover PowerObject instantiation, registration and a missing event.
        /// </summary>
        eCSharOutOfMemory                       = -47,
        eDotNetObjFnRegisterObjectFailed        = -48,
        eDotNetObjFnUnRegisterObjectFailed      = -49,

        eDotNetPowerObjectNotInstantiated       = -50,
        eDotNetPowerObjectAlreadyRegistered     = -51,
        eDotNetPowerObjectNotRegistered         = -52,
        eDotNetPowerObjectEventDoesNotExist     = -53
    };
}
