namespace com.branovik.agent.module.tunnel_common.http
{
    /// <summary>The states a command run by the thread pool ends in.</summary>
    public class ThreadPoolCommand
    {
        public const int STATUS_FINISHED = 0;
        public const int STATUS_FAILED = 1;
    }
}
