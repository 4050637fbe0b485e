/*
 * Public entry point over a single NorriFenChannel held in a static field, so every NorriFenClient
 * in the process shares one channel, one set of credentials and one listener; constructing another
 * client replaces the client id for all. Callers set app key, secret, device id and listener, then
 * call open, which starts the HTTP lookup and polls until the worker thread runs or the wait runs
 * out. sendMessage wraps a JSON object in a message packet and hands it to the channel's capped
 * queue, returning its numeric code.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using com.ralvitec.net.im.Package;
using com.ralvitec.net.im.Data;

namespace com.ralvitec.net.im
{
    public class NorriFenClient
    {
        #region 私有变量
        private static readonly NorriFenChannel imChannel = new NorriFenChannel();//imclient通道 
        /// <summary>
        /// Kept here and also passed to the channel, which is where callbacks are made.
        /// </summary>
        private OnIMClientListenInterface onIMClientListen; //用于处理错误事件监听 
        #endregion
        //两种构造函数
        private NorriFenClient() { }
        public NorriFenClient(String clientid)
        {
            imChannel.setClientId(clientid);
        }
        #region 对外提供的外联接口

        public void setOnIMClientListen(OnIMClientListenInterface onIMClientListen)
        {
            this.onIMClientListen = onIMClientListen;
            imChannel.setOnIMClientListen(onIMClientListen);
        }

        /// <summary>
        ///  打开一个通道
        /// </summary>
        /// <returns>是否拿到通道</returns>
        public bool open(string routehost,int msInterval=3000)
        {
            if (!imChannel.isChannelConnected())
            { //如果通道未创建就创建一个通道
                // Clears a stop request left by an earlier close, so the new threads do not exit
                // at once.
                imChannel.setBreakChannel(false); //处理是否继续运行通道
                imChannel.createChannel(routehost);
            }
            //等待一会
            DateTime tm = System.DateTime.Now;    
            // Polls every 100 ms for up to msInterval (3000 ms by default). True means the worker
            // thread has started after a successful lookup, not that the socket is connected or
            // signed in. Example: a lookup answered at 800 ms returns true on the poll after that;
            // a failed lookup returns false after about 3 s.
            while (!imChannel.isChannelConnected())
            {//当前通道无效
                DateTime tmNow = System.DateTime.Now;
                TimeSpan ts = tmNow - tm;
                if (ts.TotalMilliseconds > msInterval)
                {
                    break;
                }
                System.Threading.Thread.Sleep(100);
            }
            return imChannel.isChannelConnected();
        }

        /// <summary>
        ///  关闭通道
        /// </summary>
        /// <returns> true </returns>
        public bool close()
        {
            // Returns before the threads have actually stopped.
            imChannel.destroyChannel(); //把通道销毁
            return true;
        }

        /// <summary>
        ///  设置appkey值
        /// </summary>
        public void setAppKey(String appkey)
        {
            imChannel.setAppKey(appkey);
        }

        /// <summary>
        ///  设置appsecret值
        /// </summary>
        public void setAppSecret(String appsecret)
        {
            imChannel.setAppSecret(appsecret);
        }

        /// <summary>
        ///  设置deviceid值
        /// </summary>
        public void setDeviceId(String deviceid)
        {
            imChannel.setDeviceId(deviceid);
        }


        /// <summary>
        ///   发送消息
        /// </summary>
        /// <param name="chatToClientId">客服ID</param>
        /// <param name="message">发送消息</param>
        public int sendMessage(String chatToClientId, Newtonsoft.Json.Linq.JObject message)   //要求.net4以上，传参中自动添加了大括号造成冲突
        {
            if (message == null) {
                return 20050;  //发送内容不能为空
            }
            // The limit applies to the UTF-8 bytes of the JObject's text form: 1024 bytes or more
            // gives 20040. Example: 400 Chinese characters take about 1200 bytes and are rejected.
            // The packet body, which also carries the target id, ends up larger than the size
            // checked here.
            if (Setting.chBytes(message.ToString()).Length >= Setting.__SENDMESSAGE_MAX_LENGTH) {
                return 20040;  //发送内容超长
            }
            DataSendInfo sendInfo = new DataSendInfo();
            sendInfo.target_client_id = chatToClientId;
            sendInfo.msg_content = message;

            //封装
            IMPackageHeader header = new IMPackageHeader();
            header.messageType = IMPackageHeader.__MESSAGETYPE_MESSAGE;
            IMPackageBody body = new IMPackageBody();
            String msg_json = DataSendInfo.parseToJson(sendInfo); 
            body.bodyBytes = Setting.chBytes(msg_json);
            IMDataPackage imDataPackage = new IMDataPackage();
            // Fills the header's checksum and length; without this call the packet would go out
            // with both set to zero.
            imDataPackage.compositePackage(header, body);
            // Returns 0, 20030 or 20020 from the channel's queue.
            return imChannel.puhsMessageQueue(imDataPackage);
        }
        #endregion

    }
}
