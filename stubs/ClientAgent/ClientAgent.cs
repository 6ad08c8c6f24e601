// Stand-in for the client agent on each PC, a server that commands its machine. It carries out
// nothing: it listens on the agent's two ports on the given loopback addresses, checks each
// request's format, prints the action it would carry out and answers.
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Microsoft.HomeServer.HomeServerConsoleTab.AutoExit;

namespace ClientAgent
{
    public static class Agent
    {
        public static void Main(string[] args)
        {
            int[] ports = {
                Utility.ReadIntFromRegistry(@"SOFTWARE\TelraRen\AutoExit", "Port", AEProtocol.Port),
                Utility.ReadIntFromRegistry(@"SOFTWARE\TelraRen\AutoExit", "PortTray", AEProtocol.PortTray) };
            foreach (string address in args.Length > 0 ? args : new string[] { "127.0.0.1" })
            {
                foreach (int port in ports)
                {
                    TcpListener listener = new TcpListener(IPAddress.Parse(address), port);
                    listener.Start();
                    Console.WriteLine("agent: listening on {0}:{1}", address, port);
                    new Thread(() => Serve(listener, address + ":" + port)).Start();
                }
            }
        }

        private static void Serve(TcpListener listener, string where)
        {
            while (true)
            {
                using (TcpClient client = listener.AcceptTcpClient())
                {
                    NetworkStream stream = client.GetStream();
                    StringBuilder request = new StringBuilder();
                    byte[] buffer = new byte[4096];
                    int count;
                    while (!request.ToString().EndsWith(AEProtocol.Eot) && (count = stream.Read(buffer, 0, buffer.Length)) > 0)
                        request.Append(Encoding.UTF8.GetString(buffer, 0, count));
                    string answer = Check(request.ToString());
                    Console.WriteLine("agent {0}: {1}", where, answer);
                    byte[] reply = Encoding.UTF8.GetBytes(answer);
                    stream.Write(reply, 0, reply.Length);
                }
            }
        }

        /// <summary>
        /// Act requests have 12 fields (method, message and time-out at 2, 3 and 4), Msg requests 7
        /// (the SENDMESSAGE number at 2, the text at 3).
        /// </summary>
        private static string Check(string request)
        {
            string[] fields = request.Split(new string[] { AEProtocol.Sep }, StringSplitOptions.None);
            int expected = fields[0] == AEProtocol.Act ? 12 : fields[0] == AEProtocol.Msg ? 7 : 0;
            if (expected == 0 || fields.Length != expected || fields[fields.Length - 1] != AEProtocol.Eot)
                return "ERROR" + AEProtocol.Sep + "bad request: " + request;
            ShutdownMethod method = (ShutdownMethod)int.Parse(fields[2]);
            if (fields[0] == AEProtocol.Msg)
                return method == ShutdownMethod.SENDMESSAGE ? "OK" + AEProtocol.Sep + "MESSAGE: " + fields[3] : "ERROR" + AEProtocol.Sep + "bad message method " + method;
            return String.Format("OK{0}{1} in {2} s: {3}", AEProtocol.Sep, method, fields[4], fields[3]);
        }
    }
}
