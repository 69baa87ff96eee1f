/*
 * Platform selector: the first member is 0 and the second takes 1 implicitly.
 */
namespace DotNetCoreInvoker.Common
{
    public enum EnumDotNetPlatForm
    {
        eDotNetNetPlatform = 0,
        eDotNetCorePlatform
    };
}
