/*
 * Holds the raw body bytes of a packet. A null array stands for an empty body, with length 0 and
 * checksum 0, so callers need no special case. getBytes hands out a copy, leaving the stored array
 * unchanged by callers.
 */
using System;
using System.Linq;
using System.Text;

namespace com.ralvitec.net.im.Package
{
    public class IMPackageBody
    {
        //全局变量
        public byte[] bodyBytes { get; set; }	//包的属性，该属性保存IM通信数据数据Body,is not encrypted

        public IMPackageBody()
        {
            this.bodyBytes = null;
        }

        public IMPackageBody(byte[] inbytes, int from, int len)
        {
            // A length of 0 or less leaves the body empty and reads nothing from inbytes.
            if (len <= 0) {
                this.bodyBytes = null;
                return;
            }
            this.bodyBytes = new byte[len];
            // Copies len bytes starting at from; the receive path passes offset 9, just after the
            // header.
            Array.Copy(inbytes, from, bodyBytes, 0, len);
        }

        public byte[] getBytes()
        {
            if (bodyBytes == null) {
                return null;
            }
            return (byte[])bodyBytes.Clone();
        }

        //返回bodylength的长度
        public int getLength()
        {
            if (bodyBytes == null) {
                return 0;
            }
            return bodyBytes.Length;
        }
        //子流异或返回结果的最后一位
        public byte calCheckCode()
        {
            // XOR of all body bytes, e.g. {0x01, 0x02, 0x04} gives 0x07.
            byte lastCode = 0x0;
            if (bodyBytes == null) {
                return 0x0;
            }
            for (var i = 0; i < bodyBytes.Length; i++) {
                lastCode ^= bodyBytes[i];
            }
            return lastCode;
        }
        
        public override String ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("Package Body:\r\n");
            if (bodyBytes != null) {
                sb.Append("\t").Append(Encoding.Default.GetString(bodyBytes));
            }else {
                sb.Append("\r\n");
            }
            return sb.ToString();
        }
    }
}
