// ImChat <routeUrl> <appkey> <secret> <myClientId> [<toClientId> <text>]
// Opens a NorriFenClient, prints its callbacks, sends one text once signed in when given, and stays
// until Enter or the end of standard input.
using System;
using System.Threading;
using com.ralvitec.net.im;
using Newtonsoft.Json.Linq;

class ImChat : OnIMClientListenInterface
{
    /// <summary>
    /// Set by onConnected, on whichever thread makes the callback, and waited on by Main before it
    /// sends.
    /// </summary>
    static readonly ManualResetEvent signedIn = new ManualResetEvent(false);

    static int Main(string[] args)
    {
        // Four arguments only listen, six also send one text; any other count prints usage and
        // exits with 2.
        if (args.Length != 4 && args.Length != 6)
        {
            Console.WriteLine("ImChat <routeUrl> <appkey> <secret> <myClientId> [<toClientId> <text>]");
            return 2;
        }
        NorriFenClient client = new NorriFenClient(args[3]);
        client.setAppKey(args[1]);
        client.setAppSecret(args[2]);
        client.setDeviceId(Environment.MachineName);
        client.setOnIMClientListen(new ImChat());
        // False only means the worker thread did not start within open's wait, so the program
        // still goes on to wait for input.
        if (!client.open(args[0]))
            Console.WriteLine("open: no channel");
        // With four arguments the wait is skipped; with six, nothing is sent when no sign-in
        // arrives within 15 s.
        if (args.Length == 6 && signedIn.WaitOne(15000))
            Console.WriteLine("sendMessage: " + client.sendMessage(args[4], new JObject { { "text", args[5] } }));
        // ReadLine also returns at the end of piped input, so the program then closes.
        Console.ReadLine();
        client.close();
        return 0;
    }

    public void onConnected(object clientId)
    {
        Console.WriteLine("onConnected " + clientId);
        signedIn.Set();
    }

    public void onMessageReceived(string fromClientId, JObject jsonMessage)
    {
        Console.WriteLine("onMessageReceived from " + fromClientId + ": " + jsonMessage.ToString(Newtonsoft.Json.Formatting.None));
    }

    public void onDisConnected(object clientId) { Console.WriteLine("onDisConnected " + clientId); }

    public void onExceptionCaught(Exception ex) { }

    public void onError(IMErrorInfo error) { Console.WriteLine("onError " + error.getErrorCode() + " " + error.getErrorMessage()); }
}
