namespace com.branovik.agent.module.tunnel_common.http
{
    public class TargetIdentification
    {
        private string targetUUID;

        public TargetIdentification(string IN_targetUUID)
        {
            targetUUID = IN_targetUUID;
        }

        public string getTARGET_UUID()
        {
            return targetUUID;
        }
    }
}
