/*
 * Decides whether a byte buffer begins with a complete, valid packet and, if so, builds it. Checks
 * run in a fixed order: enough bytes for a header, start flag, version, length range, whole packet
 * present, checksum. The result tells recvIMMessage whether to take a packet, drop one byte, or
 * wait for more data. The fitter reads the caller's buffer in place and copies only the body.
 */
namespace com.ralvitec.net.im.Package
{
    /// <summary>
    /// 数据包的解析，需要校验数据包的完整性。
    /// </summary>
    class PackageFitter : PackageFitterInterface
    {
        //数据流
        private byte[] dataBytes = null;
        private int dataBytesLength = 0;
        private IMDataPackage imDataPackage = null;

        public PackageFitter(byte[] bytes, int dlen){
            this.dataBytes = bytes;
            this.dataBytesLength = dlen;
        }

        public ParsePackageResultType ParseAPackage()
        {
            // Fewer than 9 bytes means "wait", not "invalid", so a split header is kept until the
            // rest arrives.
            if (dataBytes == null || dataBytesLength < IMPackageHeader.getLength() || dataBytesLength > dataBytes.Length) {
                //数据流长度度至少也要超过头的长度
                return ParsePackageResultType.LengthNotEnough;
            }
            if (!IMPackageHeader.isStartWithPackageFlag(dataBytes)) {
                //在数据流中没有找到起始标志
                return ParsePackageResultType.DataIllegal;
            }
            if (!IMPackageHeader.isFitVersion(dataBytes)) {
                //协议版本不匹配
                return ParsePackageResultType.VersionMismatch;
            }
            IMPackageHeader header = new IMPackageHeader(dataBytes);

            //在头标识满足的情况下，判断包长度的数据区域是否合法
            if (header.totalLength < (IMPackageHeader.getLength() - IMPackageHeader.getExceptLength()) ||
                (header.totalLength >= IMPackageHeader.getMaxBodySize())) {
                return ParsePackageResultType.DataIllegal;
            }
            //判断数据长度是否已达到一个包
            if (dataBytesLength < (header.totalLength + IMPackageHeader.getExceptLength())) {
                return ParsePackageResultType.LengthNotEnough;
            }
            // The body length is totalLength minus 5, read from offset 9.
            int bodylength = header.totalLength - (IMPackageHeader.getLength() - IMPackageHeader.getExceptLength());
            IMPackageBody body = new IMPackageBody(this.dataBytes, IMPackageHeader.getLength(), bodylength);

            if (this.imDataPackage == null)
            {
                this.imDataPackage = new IMDataPackage();
            }
            this.imDataPackage.body = body;
            this.imDataPackage.header = header;
            //再进行校验校验码
            if (!this.imDataPackage.isIllegalCheckCode()) {
                return ParsePackageResultType.DataIllegal;
            }
            return ParsePackageResultType.Success;
        }

        public object getAPackage()
        {
            return this.imDataPackage;
        }

        //每一次调用解析器后都取数据包的大小
        public int getPackageSize()
        {
            // Returns 0 until a parse has got as far as building a package; after a checksum
            // failure it still reports that package's size.
            if (this.imDataPackage == null) {
                return 0;
            }
            return this.imDataPackage.getPackageSize();
        }
    }
}
