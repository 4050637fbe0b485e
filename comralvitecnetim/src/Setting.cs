/*
 * Holds shared constants and the text helpers. chBytes and chString use UTF-8 for every packet
 * body, so both directions of the wire agree; chDate formats log timestamps with the invariant
 * culture.
 */
using System;
using System.Text;

namespace com.ralvitec.net.im
{
    public class Setting
    {
        //调试模式
        public const Boolean __DEBUG = true;

        //channel参数
        //socket接收字节缓冲的大小为131070
        public const int __RECV_BUFFER_SIZE = 131070;
        //20秒心跳值时
        public const int __HEARTBEAT_INTERVAL = 20000;
        //10秒签入时间
        public const int __SIGNTIME_INTERVAL = 10000;
        //队列中发送消息的最大消息数为10
        public const int __SENDQUEUE_MAX_NUM = 10;
        //聊天发送消息的最大消息数为1024
        public const int __SENDMESSAGE_MAX_LENGTH = 1024;


        public const String __PLATFORM = "pc";


        /// <summary>
        /// The server's success code, compared against HTTP and sign-in response codes; the
        /// client's own methods use 0 for success instead.
        /// </summary>
        public const int __CODE_SUCCESS = 1;



        public static string chDate(DateTime t)
        {
            return t.ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.DateTimeFormatInfo.InvariantInfo);
        }

        public static string chString(byte[] BytesMessage)
        {
            return new UTF8Encoding().GetString(BytesMessage);
        }

        public static byte[] chBytes(string StringMessage)
        {
            return new UTF8Encoding().GetBytes(StringMessage);
        }

        /// <summary>
        ///提供时间，返回距1970年的秒数
        /// </summary>
        /// <param name="time"></param>
        /// <returns></returns>
        public static int ConvertDateTime2Stamp(DateTime time)
        {
            // Counts seconds from the epoch start, taken in local time, to the given time; the
            // cast to int drops fractional seconds.
            DateTime origin = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1));
            return (int)(time - origin).TotalSeconds;
        }
    }
}
