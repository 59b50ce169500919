using com.branovik.agent.module.tunnel_common.interfaces;

namespace com.branovik.agent.module.tunnel_common.http
{
    public class ClientIdentification : IClientIdentification
    {
        private string clientUUID;

        public ClientIdentification(string IN_clientUUID)
        {
            clientUUID = IN_clientUUID;
        }

        public string getCLIENT_UUID()
        {
            return clientUUID;
        }

        public void setCLIENT_UUID(string IN_clientUUID)
        {
            clientUUID = IN_clientUUID;
        }
    }
}
