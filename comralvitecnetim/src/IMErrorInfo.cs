/*
 * Pairs a numeric code with readable text from a fixed table. The table mixes server result codes
 * (1 and the 10000 range) with client-side codes (the 20000 range) returned by sendMessage and the
 * send queue or raised on a kick. The text is looked up once, in the constructor.
 */
using System;
using System.Collections.Generic;

namespace com.ralvitec.net.im
{
    public class IMErrorInfo
    {
        //用于保存error代码，在本地加入错误信息，以便转换
        private static Dictionary<int, String> errorDic = new Dictionary<int, string>() {
            {1 ,"正常返回"},
            {10000 ,"系统内部错误"},
            {10001 ,"不支持get请求"},
            {10002 ,"缺少必须参数"},
            {10003 ,"参数不合法"},
            {10004 ,"验证失败"},
            {10005 ,"消息体太大"},
            {10008 ,"appkey参数非法"},
            {10009 ,"店铺下还未有可用客服"},
            {10020 ,"只支持https协议"},
            {10030 ,"内部服务器超时"},
            {20010 ,"强行下线!"},
            {20020 ,"发送速度过快"},
            {20030 ,"发送通道未建立"},
            {20040 ,"发送内容超长"},
            {20050 ,"发送内容不能为空"},
            {-1 ,"未知错误"},
            {0 ,"成功!"}
        };

        public IMErrorInfo(int code)
        {
            this.errorCode = code;
            this.errorMessage = getInfoByCode(code);
        }

        //消息体内容
        private int errorCode;
        private String errorMessage;

        private IMErrorInfo() { }

        public int getErrorCode()
        {
            return this.errorCode;
        }

        public String getErrorMessage()
        {
            return this.errorMessage;
        }

        //本地错误代码值
        public static String getInfoByCode(int code)
        {
            // An unknown code gets the text stored under -1 followed by ":" and the code, e.g.
            // 12345 gives that text plus ":12345".
            if (!errorDic.ContainsKey(code))
            {
                return errorDic[-1] + ":" + Convert.ToString(code);
            }
            else
            {
                return errorDic[code];
            }
        }
    }
}
