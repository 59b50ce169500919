using System;
using System.Net;
using System.Net.Sockets;

using log4net;

using com.branovik.agent.module.tunnel_common.interfaces;
using com.branovik.agent.module.tunnel_common.util;

namespace com.branovik.ui.jrcc.tunnel.common.transport
{
    /// <summary>Listens on the local address for the remote-control application and keeps the
    /// latest connection it accepted. The first connection is the client's own self-check: it moves
    /// the state from READY to OK. Observers are notified at each change and each new connection.</summary>
    public class MultiAcceptor : SubjectImpl, ICommand
    {
        public const int MULTI_ACCEPTOR_STATE_READY = 1;
        public const int MULTI_ACCEPTOR_STATE_OK = 2;

        private static ILog logger = CPHWindowsRC.Program.log;

        private string host;
        private int port;
        private TcpListener serverSocket;
        private volatile TcpClient socket;
        private volatile int state;
        private volatile bool stopped;

        public MultiAcceptor(string IN_host, int IN_port)
        {
            host = IN_host;
            port = IN_port;
        }

        public int State
        {
            get
            {
                return state;
            }
        }

        public TcpListener ServerSocket
        {
            get
            {
                return serverSocket;
            }
        }

        /// <summary>The latest connection of the application.</summary>
        public TcpClient Socket
        {
            get
            {
                return socket;
            }
        }

        public void execute()
        {
            try
            {
                IPAddress address = Array.Find(Dns.GetHostAddresses(host), a => a.AddressFamily == AddressFamily.InterNetwork);
                serverSocket = new TcpListener(address, port);
                serverSocket.Start();
                state = MULTI_ACCEPTOR_STATE_READY;
                notify();
                while (!stopped)
                {
                    TcpClient client = serverSocket.AcceptTcpClient();
                    if (state == MULTI_ACCEPTOR_STATE_READY)
                    {
                        client.Close();
                        state = MULTI_ACCEPTOR_STATE_OK;
                    }
                    else
                    {
                        socket = client;
                    }
                    notify();
                }
            }
            catch (Exception e)
            {
                if (!stopped)
                {
                    logger.Error("MultiAcceptor failed on " + host + ":" + port + ": " + e.Message);
                }
            }
        }

        public void breakCommand()
        {
            stopped = true;
            if (serverSocket != null)
            {
                serverSocket.Stop();
            }
        }
    }
}
