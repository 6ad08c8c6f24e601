/*
 * Wraps one TCP connection to the agent. Connect creates the socket and starts an asynchronous
 * connect. The callback raises OnConnect, then a receive loop stores each chunk in DataReceived,
 * raises OnReceived and re-arms itself. SendData writes synchronously on the caller's thread and
 * needs Connect to have set m_Socket first. A zero-byte read or Disconnect closes the socket and
 * raises OnDisconnect, and socket errors in the callbacks go to OnError.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Microsoft.HomeServer.HomeServerConsoleTab.AutoExit
{
    /// <summary>
    /// TCP client for the agent. Connect returns at once; OnConnect is raised from the
    /// connection's own thread, after which the sender receives until the connection closes.
    /// </summary>
    public class AESender
    {
        public delegate void ConnectionDelegate(Socket socket);
        public delegate void ErrorDelegate(string errorMessage, Socket socket, int errorCode);

        public event ConnectionDelegate OnConnect;
        public event ConnectionDelegate OnDisconnect;
        public event ConnectionDelegate OnReceived;
        public event ConnectionDelegate OnSent;
        public event ErrorDelegate OnError;

        private readonly IPAddress m_Address;
        private readonly int m_Port;
        /// <summary>
        /// Every receive reuses this buffer, so each chunk is decoded before the next BeginReceive
        /// starts.
        /// </summary>
        private readonly byte[] m_Buffer = new byte[4096];
        private Socket m_Socket;

        public string DataSent { get; private set; }
        public string DataReceived { get; private set; }

        public AESender(string ip, int port)
        {
            m_Address = IPAddress.Parse(ip);
            m_Port = port;
        }

        public void Connect()
        {
            m_Socket = new Socket(m_Address.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
            m_Socket.BeginConnect(m_Address, m_Port, _Connected, null);
        }

        public void Disconnect()
        {
            Socket socket = m_Socket;
            // Returns without raising OnDisconnect when Connect never ran or the socket is no
            // longer connected.
            if (socket == null || !socket.Connected) return;
            socket.Shutdown(SocketShutdown.Both);
            socket.Close();
            if (OnDisconnect != null) OnDisconnect(socket);
        }

        public void SendData(string text)
        {
            m_Socket.Send(Encoding.UTF8.GetBytes(text));
            DataSent = text;
            if (OnSent != null) OnSent(m_Socket);
        }

        private void _Connected(IAsyncResult result)
        {
            try
            {
                m_Socket.EndConnect(result);
                if (OnConnect != null) OnConnect(m_Socket);
                m_Socket.BeginReceive(m_Buffer, 0, m_Buffer.Length, SocketFlags.None, _Received, null);
            }
            catch (SocketException exc)
            {
                _Error(exc);
            }
        }

        private void _Received(IAsyncResult result)
        {
            try
            {
                int count = m_Socket.EndReceive(result);
                // Zero bytes means the agent closed its side, which ends the loop through
                // Disconnect.
                if (count == 0)
                {
                    Disconnect();
                    return;
                }
                // Holds only the latest chunk, so a reply over 4096 bytes reaches OnReceived in
                // several pieces.
                DataReceived = Encoding.UTF8.GetString(m_Buffer, 0, count);
                if (OnReceived != null) OnReceived(m_Socket);
                // Re-arms only while connected, so a handler that called Disconnect ends the loop.
                if (m_Socket.Connected)
                    m_Socket.BeginReceive(m_Buffer, 0, m_Buffer.Length, SocketFlags.None, _Received, null);
            }
            catch (SocketException exc)
            {
                _Error(exc);
            }
            catch (ObjectDisposedException)
            {
                // Disconnect closed the socket while a receive was pending.
            }
        }

        private void _Error(SocketException exc)
        {
            if (OnError != null) OnError(exc.Message, m_Socket, exc.ErrorCode);
        }
    }
}
