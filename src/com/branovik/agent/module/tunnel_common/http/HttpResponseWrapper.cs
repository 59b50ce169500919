using System.Collections;
using System.Net;

using com.branovik.agent.module.tunnel_common.session;

namespace com.branovik.agent.module.tunnel_common.http
{
    /// <summary>The server's answer: its status and the frames its body carries back to back.</summary>
    public class HttpResponseWrapper
    {
        private HttpStatusCode statusCode;
        private ArrayList tunnelDataList = new ArrayList();

        public HttpResponseWrapper(HttpStatusCode IN_statusCode, byte[] body)
        {
            statusCode = IN_statusCode;
            int offset = 0;
            while (offset + TunnelConstants.HEADER_SIZE <= body.Length)
            {
                TunnelData tunnelData = TunnelData.readTunnelData(body, offset);
                tunnelDataList.Add(tunnelData);
                offset += TunnelConstants.HEADER_SIZE + tunnelData.Buffer.Length;
            }
        }

        public HttpStatusCode StatusCode
        {
            get
            {
                return statusCode;
            }
        }

        public ArrayList TunnelDataList
        {
            get
            {
                return tunnelDataList;
            }
        }

        public TunnelData FirstTunnelData
        {
            get
            {
                return tunnelDataList.Count > 0 ? (TunnelData)tunnelDataList[0] : null;
            }
        }
    }
}
