using System;
using System.IO;
using System.Net;
using System.Net.Sockets;

using CPHWindowsRC;
using Xunit;

namespace Tests
{
    public class UpgradeTests
    {
        [Fact]
        public void VersionsCompareByNumberNotByText()
        {
            UpdateCPH updater = new UpdateCPH();
            Assert.True(updater.IsUpdateRequired("1.10.0", "1.9.5"));
            Assert.False(updater.IsUpdateRequired("1.0.0.0", "1.0.0.0"));
            Assert.False(updater.IsUpdateRequired("1.9", "1.10"));
        }

        [Fact]
        public void AFailedDownloadSaysSo()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(folder);

            Assert.False(new HTTPGetRequests("https", "localhost", port, "", null).rccphRegistrationDownload("RCCPHRegistration.exe", folder));
        }
    }
}
