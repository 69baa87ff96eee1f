namespace DotNetCoreInvoker.DotNetGenerator
{
    /// <summary>
    /// 属性的类型枚举
    /// </summary>
    public enum PropertyEnum
    {
        /// <summary>
        /// 普通
        /// </summary>
        Plain,
        /// <summary>
        /// 写
        /// </summary>
        Set,
        /// <summary>
        /// 读
        /// </summary>
        Get
    }
}
