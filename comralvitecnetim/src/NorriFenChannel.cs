/*
 * Connects a customer-service client to a chat server in two stages. First an HTTP POST to a
 * routing URL, carrying an MD5 token built from the client id, app key and secret, returns the
 * server host and port; the response callback then starts a worker thread. That thread owns the
 * socket: it reconnects, drains the send queue, reads bytes into a reassembly buffer and cuts them
 * into packets, re-sends sign-in every 10 s until acknowledged, and queues heartbeats when the
 * line is idle. A second thread takes parsed packets off the receive queue and reports sign-in
 * results, chat messages and kicks to the listener. Both threads loop while isChannelRunning is
 * true and breakChannel is false.
 */
using com.ralvitec.net.im.Data;
using com.ralvitec.net.im.exception;
using com.ralvitec.net.im.Http;
using com.ralvitec.net.im.Package;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;


namespace com.ralvitec.net.im
{
    /// <summary>
    /// Soket 通道
    /// </summary>
    public class NorriFenChannel
    {
        #region 成员变量
        //传入必须参数
        protected String clientId;   //客服编号
        protected String appKey;
        protected String appSecret;
        protected String deviceId;
        //将生成的参数
        protected String clientToken;
        protected String tokenKey;

        /// <summary>
        /// Receives every callback; each call site checks for null, so with no listener set, events
        /// and errors are silently dropped.
        /// </summary>
        protected OnIMClientListenInterface onIMClientListen;  //派发监听器
        protected System.Runtime.Remoting.Contexts.Context context;   //执行线程的线程上下文
        
        //运行状态参数
        private volatile bool areReadyAccessIMServer = false;   //用于标识是否能访问im服务器(拿到服务ip地址-routincode=1)
        /// <summary>
        /// Set by destroyChannel, setBreakChannel or a received kick packet, and read by both
        /// worker threads on every loop pass, so a stop takes effect within one sleep period;
        /// volatile because writers and readers are on different threads.
        /// </summary>
        private volatile bool breakChannel = false;    //中断通道，用于将连接断掉
        /// <summary>
        /// Set true by run() before it starts runChannel, under runLock, and false when
        /// runChannel's loop exits. createChannel, run and puhsMessageQueue use it to refuse a
        /// second start or a send before the thread runs.
        /// It means "worker thread running", not "socket connected" or "signed in".
        /// </summary>
        private volatile bool isChannelRunning = false;  //通道当前是否在运行
        /// <summary>
        /// Makes run()'s check and start of the channel thread one step, for lookups that complete
        /// together.
        /// </summary>
        private readonly object runLock = new object();

        //Socket参数
        private bool isTheClientSignIn = false;             //客服是否已签入
        /// <summary>
        /// Time of the last sign-in request. runChannel first sets it to a fixed past time so the
        /// 10 s check passes on the first connected pass, then a new request goes out every 10 s
        /// until the ack handler sets isTheClientSignIn.
        /// </summary>
        private DateTime signInTime = DateTime.Now;         //签入时间
        /// <summary>
        /// Milliseconds without a successful send or receive before a heartbeat is queued. It is
        /// read on every loop pass, so setHeartBeatInterval also affects a running channel.
        /// </summary>
        private int heartBeatInterval = Setting.__HEARTBEAT_INTERVAL;   //心率信号灯 
        /// <summary>
        /// Null means the loop must build a new socket on its next pass; it is reset to null after
        /// an InvalidOperationException on connect and at shutdown.
        /// </summary>
        private Socket imSocket = null;        //soket

        //网络参数
        private int imPort;
        /// <summary>
        /// Filled from the HTTP response before the thread starts; it must be an IP literal because
        /// runChannel passes it to IPAddress.Parse, which does no name lookup.
        /// </summary>
        private String imHost;

        //发送队列
        private Queue<IMDataPackage> sendQueue = new Queue<IMDataPackage>();
        //接受队列
        private Queue<IMDataPackage> recvQueue = new Queue<IMDataPackage>();
        //接受数据缓存
        private int dataLengthInRecvBytes = 0;
        /// <summary>
        /// Reassembly buffer. Unparsed bytes always occupy indexes 0 to dataLengthInRecvBytes-1,
        /// because consumed bytes are shifted out to the front with Array.Copy; only the channel
        /// thread touches it.
        /// </summary>
        private byte[] recvBytes = new byte[Setting.__RECV_BUFFER_SIZE];
        #endregion


        #region 供外界调用

        /// <summary>
        /// 通道是否已联通
        /// </summary>
        public Boolean isChannelConnected()
        {
            // Reports the worker thread's run flag, so it turns true only after the HTTP lookup
            // has succeeded and the thread has started.
            return isChannelRunning;
        }


        /// <summary>
        /// 中断通道
        /// </summary>
        public void destroyChannel()
        {
            // Only raises the flag and returns at once; the threads notice on their next pass,
            // then the channel thread closes the socket and calls onDisConnected.
            breakChannel = true;
        }


        ///标识符，true停止通道
        public void setBreakChannel(Boolean f)
        {
            // open() passes false here before creating a channel, so a stop left by an earlier
            // close does not end the new threads immediately.
            breakChannel = f;
        }

        /// <summary>
        /// 设置监听服务
        /// </summary>
        public void setOnIMClientListen(OnIMClientListenInterface listen)
        {
            onIMClientListen = listen;
        }

        // 设置ClientID
        public void setClientId(String clientid)
        {
            clientId = clientid;
        }

        //设置appKey
        public void setAppKey(String appkey)
        {
            appKey = appkey;
        }

        //设置appSecret
        public void setAppSecret(String appsecret)
        {
            appSecret = appsecret;
        }

        //设置deviceId
        public void setDeviceId(String deviceId)
        {
            this.deviceId = deviceId;
        }

        /// <summary>
        /// Value in milliseconds; see heartBeatInterval for when it is read.
        /// </summary>
        public void setHeartBeatInterval(int hb)
        {
            heartBeatInterval = hb;
        }

        public int getHeartBeatInterval()
        {
            return heartBeatInterval;
        }

        #endregion


        #region tokenKey

        /// <summary>
        /// Builds "client_id=…&amp;appkey=…&amp;app_sercret=…" from the current fields, hashes its
        /// bytes in the system default code page with MD5, and turns the 16-byte digest into 32
        /// uppercase hex characters: BitConverter yields "AB-01-…", the dashes are removed and the
        /// text is upper-cased.
        /// </summary>
        private String makeToken()
        {
            var builder = new StringBuilder();
            builder.Append("client_id=").Append(clientId).Append("&");
            builder.Append("appkey=").Append(appKey).Append("&");
            builder.Append("app_sercret=").Append(appSecret);
            return BitConverter.ToString((new MD5CryptoServiceProvider()).ComputeHash(Encoding.Default.GetBytes(builder.ToString()))).Replace("-", "").ToUpper();
        }

        #endregion

        #region 处理生成通道

        /// <summary>
        /// Used for real exceptions and also for status notes such as thread start and end, which
        /// are wrapped in Exception objects; both reach the listener's onExceptionCaught.
        /// </summary>
        private void debugException(Exception ex)
        {
            if (onIMClientListen != null)
            {
                onIMClientListen.onExceptionCaught(ex);
            }
        }

        /// <summary>
        /// HttpPost 处理
        /// </summary>
        private class OnHttpListen : OnHttpListenInterface
        {
            /// <summary>
            /// Lets the callback write host, port and ready flag into the channel and start it.
            /// </summary>
            NorriFenChannel outerChannel;

            private OnHttpListen() { }

            /// <summary>
            /// The only usable constructor; the parameterless one is private so the channel is
            /// always set.
            /// </summary>
            public OnHttpListen(NorriFenChannel channel)
            {
                this.outerChannel = channel;
            }

            #region json 数据处理
            //处理文本数据
            public void onHttpTextResponse(int httpIndex, String httpResponse)
            {
                // Only responses tagged 100, the index getIMServerInfo assigns, are handled; any
                // other index is ignored.
                if (httpIndex != 100)
                    return;
                // A body that cannot be parsed ends here with no callback and no channel start.
                DataHttpResponse data = DataHttpResponse.parse(httpResponse);
                if (data == null)
                    return;
                // A server code other than 1 reaches the listener as an IMErrorInfo, whose text
                // comes from the local table; the lookup is not retried.
                if (data.code != Setting.__CODE_SUCCESS)
                {
                    if (outerChannel.onIMClientListen != null)
                    {
                        outerChannel.onIMClientListen.onError(new IMErrorInfo(data.code));
                        return;
                    }
                    return;
                }
                // On success the host and port are stored and the ready flag set before run() is
                // called, because run() refuses to start while the flag is false. Convert.ToInt32
                // throws if the port text is not numeric.
                DataIMServerInfoResponse dataresponse = DataIMServerInfoResponse.parse(data.getResponseData());
                if (dataresponse != null)
                {
                    outerChannel.imHost = dataresponse.getHost();
                    outerChannel.imPort = Convert.ToInt32(dataresponse.getPort());
                    outerChannel.areReadyAccessIMServer = true;
                    // Runs on the HTTP callback's thread; run() itself only spawns the channel
                    // thread and returns.
                    outerChannel.run();
                }
            }
            #endregion

            /// <summary>
            /// The channel makes only a text request, so binary responses are accepted and ignored.
            /// </summary>
            public void OnHttpBinaryResponse(IMHttpBindData binddata)
            {
                
            }
            
            /// <summary>
            /// An HTTP failure only reaches the listener; the ready flag stays false and no channel
            /// thread is started.
            /// </summary>
            public void OnHttpErrorReponse(int httpIndex, Exception ex)
            {
                outerChannel.debugException(ex);
            }
        }
        #endregion

        #region 处理与IM服务器相关的信息
        /// <summary>
        ///  使用HttpPost 访问onlineserver的routingcode服务器
        /// </summary>
        /// <param name="routeUrl">下线路由服务器代码</param>
        public void getIMServerInfo(string routeUrl)
        {
            // The token is recomputed on each call from the current fields, so client id, app key
            // and secret must be set before this call.
            this.tokenKey = makeToken();

            //获取在线服务器对应的host和port
            IMHttpClient httpClient = new IMHttpClient();
            httpClient.setUrl(routeUrl);
            httpClient.setHttpMethod(HttpMethod.Post);
            httpClient.setOnHttpListen(new OnHttpListen(this));
            // Tags the request so onHttpTextResponse can recognise its reply.
            httpClient.setHttpIDX(100);
            // The JSON body carries client id, app key and the hash token; the secret itself is
            // sent only inside the hash.
            String postparams = DataIMServerInfoRequest.parseToJson(new DataIMServerInfoRequest() { client_id= this.clientId, appkey=this.appKey, token= this.tokenKey });
            httpClient.setHttpReuestData(postparams);
            httpClient.exec();	//启动http请求
            // A status note, not an error; it goes through onExceptionCaught like the thread start
            // and end notes.
            debugException(new Exception("Go getIMServerInfo:" + routeUrl));
        }
        #endregion

        #region 创建通道-链接到IMServer

        //启动执行通道
        private void run()
        {
            lock (runLock)
            {
                // Guards against a second thread when a lookup completes while a channel is already
                // running.
                if (isChannelRunning)
                {//如果通道已启动，退出
                    return;
                }
                //确认是否返回IM服务器的ip地址和端口号
                if (!areReadyAccessIMServer)
                {
                    // Reached if run() is called before a successful lookup has filled host and port.
                    debugException(new Exception("Can't get IMServer info! httpPost not success!"));
                    return;
                }
                isChannelRunning = true;
                //启动一个线程
                Thread task = new Thread(new ThreadStart(runChannel));
                task.Start();
            }
        }

        //创建socket,用于获取socket以连接IM如服务器
        private Socket createSocket() {
            Socket outSocket = null;
            try {
                // IPv4 TCP socket, matching the IPv4 literal parsed from imHost.
                outSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                outSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveTimeout, 100);
                // With Blocking false, Receive with no pending data throws a SocketException
                // instead of waiting; recvIMMessage catches it and treats it as zero bytes read.
                outSocket.Blocking = false;
            }catch (Exception e) {
                // Any failure returns null; runChannel then sleeps 2 s and tries again.
                outSocket = null;
                this.debugException(e);
            }
            return outSocket;
        }

        /// <summary>
        /// im通道的调度器, 建马路的施工进度
        /// </summary>
        private void runChannel()
        {
            this.debugException(new Exception("Thread runChannel() is start!"));
            // Set before the receive-handling thread starts, because that thread's loop ends at
            // once if the flag is still false.
            this.isChannelRunning = true;
            //启动处理消息的线程和发送心跳信号的线程
            Thread handleRecvPackList = new Thread(new ThreadStart(runHandleRecvPackage));
            handleRecvPackList.Start();

            // Built once per thread run; reconnects reuse the same endpoint even if the socket is
            // recreated.
            IPEndPoint localEndPoint = new IPEndPoint(IPAddress.Parse(imHost), imPort);
            // Last successful send or receive; the heartbeat timer is measured from it.
            DateTime lasttime = DateTime.Now;
            // Forces the first sign-in request on the first connected pass.
            signInTime = new DateTime(2016, 1, 1, 12, 0, 0);
            // Ends when breakChannel is set (close, destroyChannel or kick) or the run flag is
            // cleared.
            while ((isChannelRunning) && (!breakChannel))
            {
                //不停发送待发送队列中的消息
                if (sendIMMessage()) {
                    //若有发送成功则更新心率时间
                    lasttime = DateTime.Now;
                }

                //列检，若socket已被炸毁，重建socket  建马路准备材料
                if (imSocket == null) {
                    // A new socket is a new session, so the sign-in flag is cleared and sign-in is
                    // repeated once the socket connects.
                    imSocket = createSocket();
                    if (imSocket == null) {
                        // Backs off 2 s when the socket cannot even be created.
                        Thread.Sleep(2000);
                        continue;
                    }
                    isTheClientSignIn = false;
                }
                //如果链接未链接到，就链接到对应的地址
                if (!imSocket.Connected) {
                    try {
                        // Connect is tried once per pass; whether it worked is seen through
                        // Connected on the next pass.
                        imSocket.Connect(localEndPoint);
                    }catch(System.InvalidOperationException e) {
                        Console.WriteLine(System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                        Console.WriteLine("System.InvalidOperationException Error! Created socket again!:" + e);
                        // This exception closes and drops the socket so the next pass builds a
                        // fresh one instead of reusing it.
                        imSocket.Close();
                        imSocket = null;
                        continue;
                    } catch (Exception e) {
                        Console.WriteLine(System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                        // Other connect exceptions are only reported; the same socket is kept and
                        // its Connected state is checked again on the next pass.
                        this.debugException(e);
                    }
                    // Spaces connection attempts about 1 s apart.
                    Thread.Sleep(1000);   //让出cpu进度去创建socket
                }else { //如果已经链接到，就对其进一步检查，回到施工状态
                    //不停发送待发送队列中的消息
                    if (sendIMMessage())
                    {
                        //若有发送成功则更新心率时间
                        lasttime = DateTime.Now;
                    }
                    //接受消息，并处理消息
                    if (recvIMMessage())
                    {
                        //若接受消息成功，更新心跳时间
                        lasttime = DateTime.Now;
                    }
                    //签入状态，若在10秒没签入成功（有可能是客服签入数据还未生成），重新发起签入请求（此包不会有消息返回，以客服签入成功通知包为准）
                    if (!isTheClientSignIn)
                    {//未签入状态
                        TimeSpan ts = DateTime.Now - signInTime;
                        // Example: with the last request sent at t=0 and no ack, the next pass
                        // after t=10 s queues another request.
                        if (ts.TotalMilliseconds > Setting.__SIGNTIME_INTERVAL)
                        {//时间间隔超过10秒
                            signInTime = DateTime.Now;
                            DataConnectInfoRequest connectinforequest = new DataConnectInfoRequest();
                            connectinforequest.device_id = deviceId;
                            connectinforequest.me_client_id = clientId;
                            connectinforequest.appkey = appKey;
                            connectinforequest.platform = Setting.__PLATFORM;
                            signInTime = DateTime.Now;
                            String signinPack = DataConnectInfoRequest.parseToJson(connectinforequest);
                            // The JSON sign-in request is encoded as UTF-8 and sent as the body of
                            // a CONNECT packet; success is known only from a later CONNECT_ACK
                            // handled in runHandleRecvPackage.
                            IMDataPackage signinIMDataPack = IMDataPackage.makePackageByMessageType(IMPackageHeader.__MESSAGETYPE_CONNECT, Setting.chBytes(signinPack));
                            // Goes ahead of the chat messages that wait for sign-in.
                            pushControlPackage(signinIMDataPack);
                        }
                    }
                    //心跳
                    if ((DateTime.Now - lasttime).TotalMilliseconds > heartBeatInterval)
                    {//到了心跳周期
                        // A null body gives a header-only packet of 9 bytes.
                        IMDataPackage heartBeatIMDataPack = IMDataPackage.makePackageByMessageType(IMPackageHeader.__MESSAGETYPE_HEARTBEAT, null);
                        pushControlPackage(heartBeatIMDataPack);
                    }
                    // Paces the connected loop at about 150 ms per pass.
                    Thread.Sleep(150);
                }
            }//end of while 

            // Clearing the flag also ends runHandleRecvPackage's loop.
            isChannelRunning = false;
            if (imSocket != null) {
                try {
                    imSocket.Close();
                }catch (Exception e) {
                    this.debugException(e);
                }
                imSocket = null;
            }
            //回调断开连接监听
            if (onIMClientListen != null) {
                // Called on every exit, including when the socket never connected or sign-in never
                // succeeded.
                onIMClientListen.onDisConnected(clientId);
            }
            this.debugException(new Exception("Thread runChannel() is end!"));
        }



        #endregion

        #region 发送和接收消息

        /// <summary>
        ///  发送待发送队列中的一条消息，使用socket
        /// </summary>
        private Boolean sendIMMessage()
        {
            // Takes at most one package per call and sends it outside the lock, so callers queuing
            // messages are not blocked during socket I/O.
            IMDataPackage onePackage = null;
            lock (sendQueue){
                onePackage = null;
                // Sends only on a connected socket, and holds chat messages until sign-in has been
                // acknowledged; sign-in and heartbeat packages wait ahead of them.
                if (sendQueue.Count > 0 && imSocket != null && imSocket.Connected
                    && (isTheClientSignIn || sendQueue.Peek().header.messageType != IMPackageHeader.__MESSAGETYPE_MESSAGE)) {
                    onePackage = sendQueue.Dequeue();
                }
            }
            Boolean ret = false;
            if (onePackage != null) {
                try {
                    // Send may write fewer bytes than the package holds; the count is compared
                    // with getPackageSize, which equals the serialised length.
                    int sendSize = imSocket.Send(onePackage.getAPackageBytes());
                    if (sendSize != onePackage.getPackageSize()) {
                        this.debugException(new SendMessageException("send size no equal real size!", onePackage));
                        // A partially sent package is reported and dropped, not put back on the
                        // queue.
                        return ret;
                    }
                    // Only a full send returns true, which is what refreshes the heartbeat timer.
                    ret = true;
                    Console.WriteLine("[SSSSS]");
                    Console.WriteLine(onePackage.ToString());
                }catch (Exception e) {
                    Console.WriteLine("send Error:" + System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                    // On an exception the package is likewise dropped and reported through a
                    // SendMessageException carrying it.
                    this.debugException(new SendMessageException(e.Message, onePackage));
                }
            }
            return ret;
        }

        /// <summary>
        ///  Puts a sign-in or heartbeat package at the front of the send queue. Locked because
        ///  puhsMessageQueue enqueues from caller threads while this thread dequeues.
        /// </summary>
        private void pushControlPackage(IMDataPackage controlPackage)
        {
            lock (sendQueue) {
                IMDataPackage[] waiting = sendQueue.ToArray();
                sendQueue.Clear();
                sendQueue.Enqueue(controlPackage);
                foreach (IMDataPackage waitingPackage in waiting) {
                    sendQueue.Enqueue(waitingPackage);
                }
            }
        }

        /// <summary>
        ///  接受消息，使用socket
        /// </summary>
        private Boolean recvIMMessage()
        {
            // Returns true whenever bytes arrived, even if they did not yet complete a packet, so
            // partial data still counts as activity for the heartbeat.
            Boolean ret = false;
            try  {
                int canReadSize = 0;
                // At most 2048 bytes are read per call; larger packets build up over several
                // passes.
                byte[] temprecvBytes = new byte[2048];
                //socket接收消息   施工队   准备原料   施工动力
                try {
                    // Any receive exception, including the one a non-blocking socket raises when
                    // no data is waiting, is handled as zero bytes read.
                    canReadSize = imSocket.Receive(temprecvBytes);
                }catch (SocketException e) {
                    Console.WriteLine(e.Message);
                    canReadSize = 0;
                } catch (Exception e) {
                    Console.WriteLine(e.Message);
                    canReadSize = 0;
                }
                if (canReadSize > 0) {
                    //合并数据，将temprecvBytes合并到recvBytes中
                    if ((dataLengthInRecvBytes + canReadSize) >= recvBytes.Length) {//合并后长度溢出
                        debugException(new Exception("Receive Buffer: recvBytes is full!"));
                    }else {
                        Array.Copy(temprecvBytes, 0, recvBytes, dataLengthInRecvBytes, canReadSize); //施工  摊材料
                        dataLengthInRecvBytes += canReadSize;
                    }
                    ret = true;
                }
                // Extracts as many packets as the buffer holds on this call, stopping when only an
                // incomplete packet is left.
                while (dataLengthInRecvBytes > 0) {
                    // A fresh fitter reads the current front of the shared buffer without copying
                    // it.
                    PackageFitter packageFitter = new PackageFitter(recvBytes, dataLengthInRecvBytes);  //分配施工工位
                    ParsePackageResultType rt = packageFitter.ParseAPackage();   //工人干活
                    Boolean isout = false;
                    //判断返回值
                    switch (rt)
                    {
                        case ParsePackageResultType.Success: {
                                break;
                            }
                        case ParsePackageResultType.DataIllegal:
                        case ParsePackageResultType.VersionMismatch: {
                                // Invalid or wrong-version data is skipped one byte at a time
                                // until a valid header lines up. Example: 3 stray bytes before a
                                // good packet take three passes, each dropping one byte, before
                                // Success.
                                dataLengthInRecvBytes--; //工号向后退一格
                                //调整数据,去掉第一个字节
                                Array.Copy(recvBytes, 1, recvBytes, 0, dataLengthInRecvBytes); //砸下一锤
                                break;
                            }
                        case ParsePackageResultType.LengthNotEnough:
                        default:
                            {//不能退出,但要跳出循环
                                // Waits for more bytes; the partial packet stays at the front of
                                // the buffer.
                                isout = true;
                                break;
                            }
                    }
                    //若不成功，退出（即跳到下一次去慢慢积累消息）
                    if (isout) {
                        //跳出
                        break;
                    }else if (rt == ParsePackageResultType.Success) {
                        // The fitter builds a new IMDataPackage, so each queued package is a
                        // separate object; tm is overwritten with the receive time.
                        IMDataPackage imDataPackage = (IMDataPackage)packageFitter.getAPackage(); //造出构件，工作法成  材料  图纸
                        imDataPackage.tm = DateTime.Now;

                        //调整数据，该消息已成功截取，将该消息删掉
                        int one_getPackageSize = imDataPackage.getPackageSize();

                        // Removes exactly one packet: its size is 9 plus the body length. Example:
                        // with 30 bytes held and a 5-byte body, 14 bytes are consumed and the
                        // remaining 16 move to index 0.
                        dataLengthInRecvBytes -= one_getPackageSize;
                        Array.Copy(recvBytes, one_getPackageSize, recvBytes, 0, dataLengthInRecvBytes); //搭建楼层
                        //入队处理
                        lock (recvQueue)
                        {
                            // Locked because runHandleRecvPackage dequeues on another thread.
                            recvQueue.Enqueue(imDataPackage);
                        }
                        //继续执行循环
                    }
                }

            }catch (Exception e) {
                debugException(e);
            }
            return ret;
        }


        /// <summary>
        ///  处理接受队列中的消息的线程
        /// </summary>
        private void runHandleRecvPackage()
        {
            this.debugException(new Exception("Thread runHandleRecvPackage() is start!"));
            while ((isChannelRunning) && (!breakChannel))
            {
                IMDataPackage recvPackage = null;
                // Count is read without the lock; a stale value only costs one extra pass, because
                // Dequeue sits inside a try and an empty queue leaves recvPackage null.
                if (recvQueue.Count == 0)
                { //没有数据要处理
                    Thread.Sleep(100);
                } else {
                    lock (recvQueue) {
                        try {
                            recvPackage = recvQueue.Dequeue();
                        }
                        catch{ }
                    }
                    if (recvPackage == null)
                    {
                        // Reached when the queue emptied between the count check and the dequeue.
                        Thread.Sleep(50);
                    }else
                    {
                        Console.WriteLine("[RRRRR]");
                        Console.WriteLine(recvPackage.ToString());
                        //处理消息内容
                        switch (recvPackage.header.messageType)
                        {
                            // Heartbeats need no handling; their arrival has already refreshed
                            // lasttime in the channel thread.
                            case IMPackageHeader.__MESSAGETYPE_HEARTBEAT:
                                { //心跳包
                                    break;
                                }
                            case IMPackageHeader.__MESSAGETYPE_UPDATE_CHANNEL:
                                {
                                    break;
                                }
                            // A type of 0 is handled as a sign-in ack too; the body is decoded as
                            // UTF-8 JSON.
                            case IMPackageHeader.__MESSAGETYPE_CONNECT_ACK:
                            case 0:
                                { //登录ack
                                    DataConnectInfoResponse infoResponse = DataConnectInfoResponse.parse(Setting.chString(recvPackage.body.getBytes()));
                                    if (infoResponse != null && infoResponse.code == Setting.__CODE_SUCCESS)
                                    { 
                                        // Stops the channel thread from re-sending sign-in every
                                        // 10 s.
                                        isTheClientSignIn = true;
                                        if (onIMClientListen != null) {
                                            onIMClientListen.onConnected(this.clientId);
                                        }
                                    }else if (infoResponse != null && onIMClientListen != null) { //如果登录发生错误
                                        // A failed sign-in is reported, but the flag stays false,
                                        // so the channel thread keeps retrying every 10 s.
                                        onIMClientListen.onError(new IMErrorInfo(infoResponse.code));
                                    }
                                    break;
                                }
                            case IMPackageHeader.__MESSAGETYPE_MESSAGE:
                                { //聊天消息
                                    // Messages are parsed only when a listener exists, and a body
                                    // that cannot be parsed is dropped without a callback.
                                    if (onIMClientListen != null)
                                    {
                                        DataRecvInfo datarecvinfo = DataRecvInfo.parse(Setting.chString(recvPackage.body.getBytes()));
                                        //解析聊天消息
                                        if (datarecvinfo == null)
                                        {
                                            break;
                                        }
                                        onIMClientListen.onMessageReceived(datarecvinfo.from_client_id, datarecvinfo.msg_content);
                                    }
                                    break;
                                }
                            case IMPackageHeader.__MESSAGETYPE_KICK:
                                { //踢下线
                                    if (onIMClientListen != null)
                                    {
                                        // Reports code 20010 from the local table, then stops both
                                        // threads; the channel thread's exit then calls
                                        // onDisConnected.
                                        IMErrorInfo errorInfo = new IMErrorInfo(20010); //回调错误监听，连接被断开（强行下线）
                                        onIMClientListen.onError(errorInfo);
                                    }
                                    breakChannel = true;
                                    break;
                                }
                        }
                    }
                }
                
            }
            // Packet types not matched above fall through the switch and are dropped.
            this.debugException(new Exception("Thread runHandleRecvPackage() is end!"));
            
        }

        #endregion

        #region 对外提供的原始接口
        /// <summary>
        /// 创建一个通道
        /// </summary>
        /// <param name="routehost">im服务器上线路由服务器</param>
        public void createChannel(String routehost)
        {
            // Does nothing while a channel thread is running; otherwise it only starts the HTTP
            // lookup, and the thread starts later from the response callback.
            if (isChannelRunning)
            { //如果当前通道已经在运行 则退出
                return;
            }
            getIMServerInfo(routehost);
        }



        /// <summary>
        /// 加入消息发送队列，加入前先检查队列是否已满
        /// </summary>
        /// <param name="sendPackage"></param>
        /// <returns></returns>
        public int puhsMessageQueue(IMDataPackage sendPackage)
        {
            // Return codes: 0 means queued, 20030 means no channel thread is running, 20020 means
            // 10 packages are already waiting. A rejected package is not stored; the caller must
            // retry.
            int retcode = 0;  //成功
            //判断是否已链接到IMServer
            if (!isChannelRunning)
            {
                retcode = 20030;  //发送通道未建立
                return retcode;
            }
            // Count check and enqueue happen under one lock, so concurrent callers cannot push the
            // queue past the limit. The sign-in and heartbeat enqueues in runChannel do not go
            // through this check.
            lock (sendQueue){
                if (sendQueue.Count >= Setting.__SENDQUEUE_MAX_NUM)
                {
                    retcode = 20020;  //发送速度过快
                    return retcode;
                }
                sendQueue.Enqueue(sendPackage);
            }
            return retcode;
        }

        #endregion
    }
}
