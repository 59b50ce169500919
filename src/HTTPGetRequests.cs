using System;
using System.IO;
using System.Net;

namespace CPHWindowsRC
{
    /// <summary>Downloads files from the server over HTTP(S) GET.</summary>
    public class HTTPGetRequests
    {
        private UriBuilder baseUri;
        private IWebProxy proxy;

        /// <param name="port">-1 for the scheme's default port.</param>
        public HTTPGetRequests(string scheme, string host, int port, string path, IWebProxy proxy)
        {
            baseUri = new UriBuilder(scheme, host, port, path);
            this.proxy = proxy;
        }

        /// <summary>Downloads fileName from the server into folder; true when it did.</summary>
        public bool rccphRegistrationDownload(string fileName, string folder)
        {
            string filePath = Path.Combine(folder, fileName);
            try
            {
                Uri fileUri = new Uri(baseUri.Uri, fileName);
                using (WebClient client = new WebClient())
                {
                    if (proxy != null)
                    {
                        client.Proxy = proxy;
                    }
                    client.DownloadFile(fileUri, filePath);
                }
                Program.log.Info("Downloaded " + fileUri + " to " + filePath);
                return true;
            }
            catch (Exception e)
            {
                Program.log.Error("Failed to download " + fileName + ": " + e.Message);
                return false;
            }
        }
    }
}
