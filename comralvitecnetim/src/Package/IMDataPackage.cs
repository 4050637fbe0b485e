/*
 * Represents one wire packet: a 9-byte header plus an optional body. Outgoing packets must pass
 * through compositePackage, which fills the checksum and length, before getAPackageBytes
 * serialises them. Incoming packets are assembled by PackageFitter, which sets header and body
 * directly and validates them with isIllegalCheckCode. sn is a process-wide counter used only in
 * log text.
 */
using System;
using System.Linq;
using System.Text;

namespace com.ralvitec.net.im.Package
{
    /// <summary>
    /// 通讯数据包，信任的支持类
    /// </summary>
    public class IMDataPackage
    {
        /// <summary>
        /// Shared by all packages; each new package takes the next number, starting from 1.
        /// </summary>
        private static int baseSN = 1;
        public IMPackageHeader header { get; set; }   //数据头
        public IMPackageBody body { get; set; }		//数据bodyp
        public int sn { get; set; }	//数据包序号
        public DateTime tm { get; set; } //时间，创建，接收时间

        public IMDataPackage()
        {
            this.sn = baseSN++;
            this.tm = DateTime.Now;
        }

        /// <summary>
        /// 计算当前数据包长度
        /// </summary>
        /// <returns></returns>
        public int getPackageSize()
        {
            // The size is 9 header bytes plus the body length, 9 for header-only packets and 0
            // without a header. The sender compares it with bytes written, and the receiver uses
            // it to know how many bytes to remove from the buffer.
            if (header == null) {
                return 0;
            }
            if (body == null) {
                return IMPackageHeader.getLength();
            }
            return IMPackageHeader.getLength() + body.getLength();
        }

        /// <summary>
        /// 把整个包序列化到内存
        /// </summary>
        /// <returns></returns>
        public byte[] getAPackageBytes()
        {
            if (header == null) {
                return null;
            }
            if (body == null) {
                return header.getBytes();
            }
            // Example: a 5-byte body gives a 14-byte array, with the header at indexes 0 to 8 and
            // the body at 9 to 13.
            byte[] outresults = new byte[IMPackageHeader.getLength() + body.getLength()];
            Array.Copy(header.getBytes(), 0, outresults, 0, IMPackageHeader.getLength());
            if (body.bodyBytes != null)
            {
                Array.Copy(body.bodyBytes, 0, outresults, IMPackageHeader.getLength(), body.getLength());
            }
            return outresults;
        }

        /// <summary>
        /// 组装包
        /// </summary>
        /// <param name="in_header"></param>
        /// <param name="in_body"></param>
        public void compositePackage(IMPackageHeader in_header, IMPackageBody in_body)
        {
            if (in_header == null) {
                return;
            }
            header = in_header;
            body = in_body;
            // The checksum is the XOR of the header's version, type, encryption and compression
            // bytes and every body byte; flag and length are left out.
            byte checkCode = header.calCheckCode();
            if (body != null) {
                checkCode ^= body.calCheckCode();
            }
            header.checkCode = checkCode;
            // totalLength leaves out the 4 bytes of flag and length: 9 minus 4 gives 5, plus the
            // body. Example: a 5-byte body gives 10, and the receiver adds 4 back to expect 14
            // bytes.
            int totalLength = IMPackageHeader.getLength() - IMPackageHeader.getExceptLength();
            if (body != null) {
                totalLength += body.getLength();
            }
            header.totalLength = ((UInt16)totalLength);
        }

        /// <summary>
        /// 校验checkCode是否合法
        /// </summary>
        /// <returns></returns>
        public Boolean isIllegalCheckCode()
        {
            // Returns true when the stored checksum equals the recomputed one, that is, when the
            // package is valid. It needs a non-null body object, which PackageFitter always sets.
            byte checkCode = (byte)(header.calCheckCode() ^ body.calCheckCode());
            if (header.checkCode == checkCode) {
                return true;
            }
            return false;
        }

        public override String ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("Package:\r\n");
            sb.Append("sn=").Append(sn).Append(" \t ")
                .Append("tm=").Append(Setting.chDate(tm)).Append("\r\n");

            sb.Append(header.ToString());
            sb.Append(body.ToString());
            sb.Append("\r\n");
            return sb.ToString();
        }

        /// <summary>
        /// 由MessageType生成包的方法
        /// </summary>
        /// <param name="messagetype"></param>
        /// <param name="bodybytes"></param>
        /// <returns></returns>
        public static IMDataPackage makePackageByMessageType(byte messagetype, byte[] bodybytes)
        {
            // A body object is always attached, even when bodybytes is null, so packages built
            // here never have a null body.
            IMDataPackage imDataPackage = new IMDataPackage();
            IMPackageHeader header = new IMPackageHeader();
            header.messageType = messagetype;
            IMPackageBody body = new IMPackageBody();
            body.bodyBytes = bodybytes;
            imDataPackage.compositePackage(header, body);
            return imDataPackage;
        }
        
    }
}
