/*
 * Callbacks for an IM client's connect and disconnect, incoming messages with sender id and JSON
 * payload, exceptions, and errors described by IMErrorInfo.
 */
using Newtonsoft.Json.Linq;
using System;

namespace com.ralvitec.net.im
{
    public interface OnIMClientListenInterface
    {

        void onConnected(Object clientId);

        void onMessageReceived(string fromClientId,  JObject jsonMessage);        


        void onDisConnected(Object clientId);
        void onExceptionCaught(Exception ex);
        void onError(IMErrorInfo error);
    }
}
