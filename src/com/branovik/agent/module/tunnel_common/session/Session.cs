using System;
using System.Collections.Generic;
using System.Net.Sockets;

using com.branovik.agent.module.tunnel_common.interfaces;

namespace com.branovik.agent.module.tunnel_common.session
{
    /// <summary>One connection of the application, carried through the tunnel.</summary>
    public class Session
    {
        private string sessionUUID;
        private TcpClient socket;
        private IHandler handler;
        private Queue<TunnelData> dataQueue = new Queue<TunnelData>();
        private bool busy;
        private bool closeReceived;

        public Session(TcpClient IN_socket, string clientUUID, string targetUUID)
        {
            socket = IN_socket;
            sessionUUID = TunnelData.GenerateCompleteSessionUUID(clientUUID, targetUUID) + ":" + Guid.NewGuid().ToString();
        }

        public Session(string IN_completeSessionUUID)
        {
            sessionUUID = IN_completeSessionUUID;
        }

        /// <summary>The complete session UUID: client:target:session.</summary>
        public string SessionUUID
        {
            get
            {
                return sessionUUID;
            }
        }

        public TcpClient Socket
        {
            get
            {
                return socket;
            }
            set
            {
                socket = value;
            }
        }

        public IHandler Handler
        {
            get
            {
                return handler;
            }
            set
            {
                handler = value;
            }
        }

        /// <summary>True while application data taken from the session is being written,
        /// never once a CLOSE_SESSION waits to be taken.</summary>
        public bool Busy
        {
            get
            {
                lock (dataQueue)
                {
                    return busy && !closeReceived;
                }
            }
        }

        public void clearBusy()
        {
            lock (dataQueue)
            {
                busy = false;
            }
        }

        public bool hasNextTunnelData()
        {
            lock (dataQueue)
            {
                return dataQueue.Count > 0;
            }
        }

        public TunnelData NextTunnelData
        {
            get
            {
                lock (dataQueue)
                {
                    if (dataQueue.Count == 0)
                    {
                        return null;
                    }
                    TunnelData tunnelData = dataQueue.Dequeue();
                    if (tunnelData.Method == TunnelData.APPLICATION)
                    {
                        busy = true;
                    }
                    return tunnelData;
                }
            }
        }

        public void putData(TunnelData tunnelData)
        {
            lock (dataQueue)
            {
                dataQueue.Enqueue(tunnelData);
                if (tunnelData.Method == TunnelData.CLOSE_SESSION)
                {
                    closeReceived = true;
                }
            }
        }

        /// <summary>Closes the application's connection.</summary>
        public void close()
        {
            TcpClient client = socket;
            if (client != null)
            {
                client.Close();
            }
        }
    }
}
