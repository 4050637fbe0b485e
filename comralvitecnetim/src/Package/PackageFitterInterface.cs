using System;

namespace com.ralvitec.net.im.Package
{
    public enum ParsePackageResultType
    {
        Success,
        DataIllegal,
        LengthNotEnough,
        VersionMismatch
    }

    /// <summary>
    /// 数据包解析器
    /// </summary>
    interface PackageFitterInterface
    {
        /// <summary>
        /// 解析一个数据包，成功解析后可以立即读取出一个完整的数据包
        /// </summary>
        /// <returns></returns>
        ParsePackageResultType ParseAPackage();

        /// <summary>
        ///  从数据包里取出解析好的内存包
        /// </summary>
        /// <returns></returns>
        Object getAPackage();

        /// <summary>
        ///  在调用完ParseAPackage方法后方可调用此方法.
        /// </summary>
        /// <returns>返回包的长度，或者返回0，标明没有包</returns>
        int getPackageSize();
    }
}
