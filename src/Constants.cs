/*
 * Shared numeric settings for the tunnel code: status codes, a listen backlog, packet and buffer
 * sizes, millisecond intervals, and limits for headers, memory, threads, idle time and flow window
 * size.
 */
namespace com.branovik.agent.module.tunnel_common.http
{
    public class TunnelConstants
    {
        public const int SUCCESS = 0;
        public const int FAILED = 1;
        public const int LISTENING = 2;

        public const int BACKLOG = 65535;
        public static int HEADER_SIZE = 132;
        /// <summary>
        /// Evaluated once when the type is initialized: 1024 - 132 - 16 = 876. HEADER_SIZE is
        /// declared above, so it is already set at that point; a later assignment to the non-const
        /// HEADER_SIZE leaves this value unchanged.
        /// </summary>
        public static readonly int BUFSIZE = PACKET_SIZE - HEADER_SIZE - EXTRA_BITS_FOR_ENCRIPTION;
        public static readonly int BUFSIZE_HTTP = 8192;

        /// <summary>
        /// The interval values below are in milliseconds, e.g. 10000 for ten seconds.
        /// </summary>
        public const long TEN_SECONDS = 10000;
        public const long FIFTEEN_SECONDS = 15000;
        public const long THIRTY_SECONDS = 30000;
        public const long FIVE_MINUTES = 300000;    // 5 minutes or 300000 milli seconds
        public const long TWENTY_SECONDS = 20000;
        public const long TWENTY_FIVE = 25000;
        public const long FIVE_SECONDS = 5000;
        public const long ONE_SECONDS = 1000;
        public const long HUNDRED_MILLISECONDS = 100;

        public const long KEEP_ALIVE_CHECK_RATE = 20000;    

        public const int PACKET_SIZE = 1024;

        public const int EXTRA_BITS_FOR_ENCRIPTION = 16;

        public const int MAX_HEADER_COUNT = 200;

        public const int DEFAULT_MAX_MEMORY_SIZE = 20971520;
        public const int DEFAULT_THREAD_COUNT = 20;
        public const int DEFAULT_IDLE_TIME = 30000;//30sec

        public const int FLOW_WINDOW_SIZE = 512;
    }
}
