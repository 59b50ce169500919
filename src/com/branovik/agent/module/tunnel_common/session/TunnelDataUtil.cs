namespace com.branovik.agent.module.tunnel_common.session
{
    public class TunnelDataUtil
    {
        public TunnelData createOpenTunnelData(Session session)
        {
            return createTunnelData(TunnelData.OPEN, session.SessionUUID);
        }

        public TunnelData createSendTunnelData(sbyte[] buffer, int dataSize, Session session)
        {
            TunnelData tunnelData = createTunnelData(TunnelData.APPLICATION, session.SessionUUID);
            tunnelData.Buffer = new sbyte[dataSize];
            System.Buffer.BlockCopy(buffer, 0, tunnelData.Buffer, 0, dataSize);
            return tunnelData;
        }

        public TunnelData createCloseTunnelData(Session session)
        {
            return createTunnelData(TunnelData.CLOSE_SESSION, session.SessionUUID);
        }

        public TunnelData createNOOPTunnelData(string completeSessionUUID)
        {
            return createTunnelData(TunnelData.NOOP, completeSessionUUID);
        }

        public TunnelData createCloseAllSessionTunnelData(string completeSessionUUID)
        {
            return createTunnelData(TunnelData.CLOSE_ALL_SESSIONS, completeSessionUUID);
        }

        private TunnelData createTunnelData(int method, string completeSessionUUID)
        {
            TunnelData tunnelData = new TunnelData();
            tunnelData.Method = method;
            tunnelData.CompleteSessionUUID = completeSessionUUID;
            return tunnelData;
        }
    }
}
