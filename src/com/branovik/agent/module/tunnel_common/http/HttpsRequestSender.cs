using System;
using System.IO;
using System.Net;

using log4net;

using com.branovik.agent.module.tunnel_common.interfaces;
using com.branovik.agent.module.tunnel_common.session;
using com.branovik.agent.module.tunnel_common.util;

namespace com.branovik.agent.module.tunnel_common.http
{
    /// <summary>Posts one frame to the server and reads its answer, then notifies its observers.</summary>
    public class HttpsRequestSender : SubjectImpl, ICommand
    {
        private static ILog logger = CPHWindowsRC.Program.log;

        private TunnelData tunnelData;
        private IImplCommon iClient;
        private HttpWebRequest request;
        private HttpResponseWrapper httpResponse;
        private volatile int state;

        public HttpsRequestSender(TunnelData IN_tunnelData, IImplCommon IN_iClient)
        {
            if (IN_tunnelData == null)
            {
                throw new System.ArgumentNullException("Argument can not be null IN_tunnelData");
            }
            tunnelData = IN_tunnelData;
            iClient = IN_iClient;
        }

        /// <summary>ThreadPoolCommand.STATUS_FINISHED once an answer was read, else STATUS_FAILED.</summary>
        public int State
        {
            get
            {
                return state;
            }
        }

        public HttpResponseWrapper HttpResponse
        {
            get
            {
                return httpResponse;
            }
        }

        public void execute()
        {
            try
            {
                byte[] frame = tunnelData.getBytes();
                request = (HttpWebRequest)WebRequest.Create(iClient.PropertiesLoader.ServerURLSecure);
                request.Method = "POST";
                request.ContentType = "application/octet-stream";
                request.ContentLength = frame.Length;
                using (Stream requestStream = request.GetRequestStream())
                {
                    requestStream.Write(frame, 0, frame.Length);
                }

                HttpWebResponse response;
                try
                {
                    response = (HttpWebResponse)request.GetResponse();
                }
                catch (WebException e) when (e.Response != null)
                {
                    response = (HttpWebResponse)e.Response;
                }
                using (response)
                {
                    httpResponse = new HttpResponseWrapper(response.StatusCode, SupportClass.ToByteArray(StreamUtility.streamToBytes(response.GetResponseStream())));
                }
                state = ThreadPoolCommand.STATUS_FINISHED;
            }
            catch (Exception e)
            {
                logger.Error("HttpsRequestSender failed to send " + tunnelData.GetMethodNameToString() + ": " + e.Message);
                state = ThreadPoolCommand.STATUS_FAILED;
            }
            notify();
        }

        public void breakCommand()
        {
            HttpWebRequest current = request;
            if (current != null)
            {
                current.Abort();
            }
        }
    }
}
