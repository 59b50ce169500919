using System;
using System.Collections.Specialized;

namespace com.branovik.ui.jrcc.tunnel.common.io
{
    /// <summary>The launch parameters of one remote-control task.</summary>
    public class TunnelProperties
    {
        private string clientUUID;
        private string targetUUID;

        public TunnelProperties(NameValueCollection parameters)
        {
            ServerURLSecure = parameters["ServerURLSecure"];
            clientUUID = parameters["ClientUUID"];
            targetUUID = parameters["TargetUUID"];
            TargetHost = parameters["TargetHost"];
            TargetPort = Convert.ToInt32(parameters["TargetPort"]);
            LocalPort = Convert.ToInt32(parameters["LocalPort"]);
            RemoteControlTaskId = parameters["RemoteControlTaskId"];
            RemoteControlType = parameters["RemoteControlType"];
        }

        public string ServerURLSecure { get; }

        public string TargetHost { get; }

        public int TargetPort { get; }

        public int LocalPort { get; }

        public string RemoteControlTaskId { get; }

        public string RemoteControlType { get; }

        public string getCLIENT_UUID()
        {
            return clientUUID;
        }

        public string getTARGET_UUID()
        {
            return targetUUID;
        }

        public override string ToString()
        {
            return "ServerURLSecure=" + ServerURLSecure + ", ClientUUID=" + clientUUID + ", TargetUUID=" + targetUUID
                + ", TargetHost=" + TargetHost + ", TargetPort=" + TargetPort + ", LocalPort=" + LocalPort
                + ", RemoteControlTaskId=" + RemoteControlTaskId + ", RemoteControlType=" + RemoteControlType;
        }
    }
}
