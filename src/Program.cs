using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using System.Web;

using log4net;
using log4net.Config;

using com.branovik.agent.module.tunnel_common;
using com.branovik.ui.jrcc.tunnel.client.https;
using com.branovik.ui.jrcc.tunnel.common.io;

namespace CPHWindowsRC
{
    /// <summary>Starts the HTTPS tunnel of one remote-control task, from one query-string argument:
    /// ServerURLSecure, ClientUUID, TargetUUID, TargetHost, TargetPort, LocalPort, RemoteControlTaskId,
    /// RemoteControlType and, when the server has a newer version to install, ServerVersion.</summary>
    public class Program
    {
        public static readonly ILog log = LogManager.GetLogger(typeof(Program));
        public static volatile bool readyToAcceptConnections;

        private const int ACTIVE_TIMEOUT_SECONDS = 15;

        public static int Main(string[] args)
        {
            BasicConfigurator.Configure(LogManager.GetRepository(Assembly.GetEntryAssembly()));
            string arguments = args.Length > 0 ? args[0] : "";
            NameValueCollection parameters = HttpUtility.ParseQueryString(arguments);
            TunnelProperties properties;
            ClientHttps client;
            try
            {
                properties = new TunnelProperties(parameters);
                if (upgrade(parameters["ServerVersion"], properties.ServerURLSecure, arguments))
                {
                    return 0;
                }
                client = new ClientHttps(properties, log);
            }
            catch (Exception e)
            {
                log.Error("Invalid parameters: " + e.Message);
                return 1;
            }

            ManualResetEvent stopRequested = new ManualResetEvent(false);
            Console.CancelKeyPress += (sender, e) =>
            {
                e.Cancel = true;
                stopRequested.Set();
            };

            TunnelManager.Instance.Register(client);
            Thread tunnelThread = new Thread(client.start);
            tunnelThread.IsBackground = true;
            tunnelThread.Start();

            DateTime deadline = DateTime.Now.AddSeconds(ACTIVE_TIMEOUT_SECONDS);
            while (!(readyToAcceptConnections && client.isActive()) && DateTime.Now < deadline)
            {
                Thread.Sleep(500);
            }
            int exitCode = 1;
            if (readyToAcceptConnections && client.isActive())
            {
                client.setRegisteredWithServer(true);
                log.Info("Listening for the application on " + properties.TargetHost + ":" + properties.TargetPort + "; Ctrl+C stops the tunnel.");
                stopRequested.WaitOne();
                exitCode = 0;
            }
            else
            {
                log.Error("The HTTPS tunnel did not become active within " + ACTIVE_TIMEOUT_SECONDS + " seconds.");
            }

            client.stop();
            TunnelManager.Instance.UnRegister(client);
            return exitCode;
        }

        /// <summary>Starts the upgrade when the server has a newer version; true when the program must exit for it.</summary>
        private static bool upgrade(string serverVersion, string serverURL, string arguments)
        {
            if (serverVersion == null || arguments.EndsWith("&restarted"))
            {
                return false;
            }
            try
            {
                UpdateCPH updater = new UpdateCPH();
                if (!updater.IsUpdateRequired(serverVersion, Assembly.GetEntryAssembly().GetName().Version.ToString()))
                {
                    return false;
                }
                log.Info("Upgrading to version " + serverVersion);
                if (!updater.downloadCPHInstaller(new Uri(serverURL).Host))
                {
                    log.Error("Upgrade failed: the installer could not be downloaded.");
                }
                else if (!updater.createCPHUpgradeScript(arguments))
                {
                    log.Error("Upgrade failed: the upgrade script could not be written.");
                }
                else if (!updater.StartUpgrade(Process.GetCurrentProcess().Id, false))
                {
                    log.Error("Upgrade failed: the upgrade script could not be started.");
                }
                else
                {
                    log.Info("Upgrade started; exiting.");
                    return true;
                }
            }
            catch (Exception e)
            {
                log.Error("Upgrade failed: " + e.Message);
            }
            return false;
        }
    }
}
