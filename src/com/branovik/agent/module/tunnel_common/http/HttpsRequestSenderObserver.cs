using System.Net;

using com.branovik.agent.module.tunnel_common.interfaces;

namespace com.branovik.agent.module.tunnel_common.http
{
    /// <summary>Hands the server's 200 answer to a request to its client.</summary>
    public class HttpsRequestSenderObserver : IObserver
    {
        private HttpsRequestSender sender;
        private IImplCommon iClient;

        public HttpsRequestSenderObserver(HttpsRequestSender IN_sender, IImplCommon IN_iClient)
        {
            sender = IN_sender;
            iClient = IN_iClient;
        }

        public void update()
        {
            if (sender.State == ThreadPoolCommand.STATUS_FINISHED && sender.HttpResponse.StatusCode == HttpStatusCode.OK)
            {
                iClient.processResponse(sender.HttpResponse);
            }
        }
    }
}
