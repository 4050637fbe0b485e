/*
 * Handles the fixed 9-byte packet header: a 2-byte flag, a 2-byte big-endian length, then
 * checksum, version, message type, encryption type and compression type, in that order. Headers
 * come either from defaults for outgoing packets or from the first 9 bytes of a receive buffer.
 * The static helpers let PackageFitter check flag, version and length on the raw buffer before
 * building a header. totalLength counts only the bytes after the length field: the other 5 header
 * bytes plus the body.
 */
using System;
using System.Linq;
using System.Text;

namespace com.ralvitec.net.im.Package
{
    public class IMPackageHeader
    {//静态变量部分
        /// <summary>
        /// Values written at offset 6; runHandleRecvPackage switches on them, and the CONNECT_ACK
        /// value is the CONNECT value with the high bit set.
        /// </summary>
        public const byte __MESSAGETYPE_KICK = 0x40;  //踢下线
        public const byte __MESSAGETYPE_HEARTBEAT = 0x20;  //heartBeat
        public const byte __MESSAGETYPE_MESSAGE = 0x10; //message
        public const byte __MESSAGETYPE_CONNECT_ACK = 0x81;//登录ack
        public const byte __MESSAGETYPE_CONNECT = 0x1; //login
        public const byte __MESSAGETYPE_UPDATE_CHANNEL = 0x30; //UPDATE_CHANNEL
        public const UInt16 __HEADER_FLAG = 0x6663;	        //头标记，在协议中解释为ASCII码的"fc"
        public const byte __HEADER_VERSION = 0x01;				//头版本，在数据协议中定义为1
        /// <summary>
        /// PackageFitter compares this bound with totalLength, rejecting any value of 65526 or
        /// more.
        /// </summary>
        public const int __MAX_PACKAGE_BODY_SIZE = 65526;	//包的总长度，允许的最大值，目前是65526

        //私有变量
        private const int __OFFSET_TOTAL_LENGTH_H = 2;		//整个包的总长度，高8位相对于字节0的偏移量
        private const int __OFFSET_TOTAL_LENGTH_L = 3;		//整个包的总长度，低8位相对于字节0的偏移量
        private const int __OFFSET_CHECK_CODE = 4;           //校验码，相对于字节0的偏移量
        private const int __OFFSET_VERSION = 5;				//数据包协议版本,相对于字节0的偏移量
        private const int __OFFSET_MESSAGE_TYPE = 6;			//数据包的类型，相对于字节0的偏移量
        private const int __OFFSET_ENCRYPT_TYPE = 7;			//数据加密的方式，相对于字节0的偏移量
        private const int __OFFSET_COMPRESS_TYPE = 8;		//数据压缩方式，相对于字节0的偏移量
        private const int __HEADER_SIZE = 9;					//头的大小，固定的9个字节
        /// <summary>
        /// 4 is the 2 bytes of flag plus the 2 bytes of the length field itself.
        /// </summary>
        private const UInt16 __HEADER_EXCEPT_LENGTH = 4;		//该长度不计入TotalLength的长度，该值是flag和totallength的和

        //全局变量
        public UInt16 flag { get; set; }				//包的头标记,2个字节
        public UInt16 totalLength { get; set; }		//包的总长度，不含flag和totallength本身长度，最大16位数据
        /// <summary>
        /// Flag and length are not part of the checksum; see calCheckCode here and in
        /// IMPackageBody.
        /// </summary>
        public byte checkCode { get; set; }	//数据校验码,CheckCodeO=Version^MessageType^EncryptType^CompressType^data[0]^Data[1]...Data[n]，所有值异或
        public byte version { get; set; }			//协议版本号,1个字节
        public byte messageType { get; set; }				//包的类型,1个字节
        public byte encryptType { get; set; }				//加密方式 1个字节
        public byte compressType { get; set; }				//压缩方式，1个字节

        public IMPackageHeader()
        {
            initDefault();
        }

        /// <summary>
        /// A null array or one shorter than 9 bytes leaves all defaults in place. flag is not read
        /// from the bytes but keeps the default, so callers must have checked it already, as
        /// PackageFitter does.
        /// </summary>
        public IMPackageHeader(byte[] inbytes)
        {
            initDefault();
            if (inbytes != null && inbytes.Length >= __HEADER_SIZE) {
                // Big-endian read: 0x00 at offset 2 and 0x0A at offset 3 give 10.
                UInt16 length = Convert.ToUInt16(inbytes[__OFFSET_TOTAL_LENGTH_H] << 8 | inbytes[__OFFSET_TOTAL_LENGTH_L]);
                totalLength = length;
                version = inbytes[__OFFSET_VERSION];
                messageType = inbytes[__OFFSET_MESSAGE_TYPE];
                encryptType = inbytes[__OFFSET_ENCRYPT_TYPE];
                compressType = inbytes[__OFFSET_COMPRESS_TYPE];
                checkCode = inbytes[__OFFSET_CHECK_CODE];
            }
        }

        private void initDefault()
        {
            flag = __HEADER_FLAG;
            totalLength = 0;
            checkCode = 0;
            version = __HEADER_VERSION;
            messageType = 0;
            encryptType = 0;
            compressType = 0;
        }

        public byte[] getBytes()
        {
            // Writes flag and length high byte first, the same order the parsing code reads them.
            return new byte[__HEADER_SIZE] {
                (byte)((flag>>8) & 0xff),
                (byte)(flag & 0xff),
                (byte)((totalLength>>8) & 0xff),
                (byte)(totalLength & 0xff),
                checkCode,
                version,
                messageType,
                encryptType,
                compressType
            };
        }

        public static int getLength()
        {
            return __HEADER_SIZE;
        }

        public static int getExceptLength()
        {
            return __HEADER_EXCEPT_LENGTH;
        }

        public static int getMaxBodySize()
        {
            return __MAX_PACKAGE_BODY_SIZE;
        }

        public byte calCheckCode()
        {
            // Covers only the four single-byte fields after the checksum; IMDataPackage XORs the
            // result with the body's code.
            return (byte)(version ^ messageType ^ encryptType ^ compressType);
        }

        /// <summary>
        /// 静态方法
        /// </summary>
        public static int getTotalLength(byte[] inbytes)
        {
            int ret = 0;
            try {
                // An array shorter than 4 bytes throws inside the try, and 0 is returned.
                ret = Convert.ToUInt16(inbytes[__OFFSET_TOTAL_LENGTH_H] << 8 | inbytes[__OFFSET_TOTAL_LENGTH_L]);
            }
            catch {
            }
            return ret;
        }

        public static Boolean isStartWithPackageFlag(byte[] datas)
        {
            try {
                // Fewer than 2 bytes throws inside the try and gives false.
                UInt16 flag = Convert.ToUInt16(datas[0] << 8 | datas[1]);
                if (flag == __HEADER_FLAG) {
                    return true;
                }
            }
            catch {
            }
            return false;
        }

        public static Boolean isFitVersion(byte[] inbytes)
        {
            try {
                // A buffer shorter than 6 bytes gives false, the same result as a version
                // mismatch.
                if (inbytes[__OFFSET_VERSION] == __HEADER_VERSION) {
                    return true;
                }
            }
            catch {

            }
            return false;
        }

        public override String ToString()
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("Package Header:\r\n");
            //打印包头
            builder.Append("\tflag = ").Append(flag).Append(" [0x")
                .Append(Convert.ToString(flag, 16)).Append("]").Append("\r\n");
            builder.Append("\ttotalLength = ").Append(totalLength).Append(" [0x")
                .Append(Convert.ToString(totalLength, 16)).Append("]").Append("\r\n");
            builder.Append("\tcheckCode = ").Append(checkCode).Append(" [0x")
                .Append(Convert.ToString(checkCode, 16)).Append("]").Append("\r\n");
            builder.Append("\tversion = ").Append(version).Append("\r\n");
            builder.Append("\tmessageType = ").Append(messageType).Append(" [0x")
                .Append(Convert.ToString(messageType, 16)).Append("]").Append("\r\n");
            builder.Append("\tencryptType = ").Append(encryptType).Append("\r\n");
            builder.Append("\tcompressType = ").Append(compressType).Append("\r\n");
            return builder.ToString();
        }
    }
}
