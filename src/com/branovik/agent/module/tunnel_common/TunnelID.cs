using System;
using System.Linq;
using System.Text;

namespace com.branovik.agent.module.tunnel_common
{
    public class TunnelID
    {
        public enum RemoteControlType
        {
            RemoteDesktop,
            Other
        }

        public enum TunnelType
        {
            SSH,
            HTTPS
        }

        private int remoteControlTaskID;
        private TunnelType tunnelType;
        private RemoteControlType rcType;

        public TunnelID(int remoteControlTaskID, TunnelType tunnelType, RemoteControlType rcType)
        {
            if (remoteControlTaskID <= 0)
            {
                throw new Exception("TunnelID constructor:remoteControlTaskID is invalid:" + remoteControlTaskID.ToString());
            }
            this.remoteControlTaskID = remoteControlTaskID;
            this.tunnelType = tunnelType;
            this.rcType = rcType;
        }

        public static RemoteControlType GetApplicationType(string rcType)
        {
            if (rcType == null) { throw new System.ArgumentNullException("TunnelID GetApplicationType:rcType is null"); }

            if (rcType.StartsWith("RemoteDesktop") || rcType.StartsWith("TerminalService"))
            {
                return RemoteControlType.RemoteDesktop;
            }

            return RemoteControlType.Other;
        }

        public int RemoteControlTaskID
        {
            get
            {
                return remoteControlTaskID;
            }
        }

        public RemoteControlType ApplicationType
        {
            get
            {
                return rcType;
            }
        }

        public TunnelType TunnelProtocol
        {
            get
            {
                return tunnelType;
            }
        }

        public override String ToString() 
        {
		    StringBuilder buf = new StringBuilder(" RemoteControlTaskID=");
		    buf.Append(remoteControlTaskID);
		    buf.Append(", ApplicationType=");
		    buf.Append(rcType.ToString());
		    buf.Append(", TunnelProtocol=");
		    buf.Append(tunnelType.ToString());
		    return buf.ToString();
	    }
    }
}
