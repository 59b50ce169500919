using com.branovik.agent.module.tunnel_common;
using com.branovik.agent.module.tunnel_common.interfaces;
using com.branovik.agent.module.tunnel_common.session;
using com.branovik.ui.jrcc.tunnel.common.io;
using log4net;
using System;
using System.Threading;

namespace com.branovik.ui.jrcc.tunnel.client.https
{
    public class ClientHttps : com.branovik.agent.module.tunnel_common.interfaces.ITunnel
    {
        protected IClientHttps impl;
        private bool registeredWithServer;
        private object waitForRegistration = new Object();

        protected TunnelID tunnelID;
        private ILog logger;

        public ClientHttps(TunnelProperties IN_propertiesLoader, ILog log)
        {
            logger = log;
            this.impl = new ClientHttpsRequestResponseImpl(IN_propertiesLoader, logger);
            this.tunnelID = new TunnelID(Convert.ToInt32(IN_propertiesLoader.RemoteControlTaskId), TunnelID.TunnelType.HTTPS, TunnelID.GetApplicationType(IN_propertiesLoader.RemoteControlType));
        }

        public void start()
        {
            this.impl.start();
        }

        public void stop()
        {
            this.impl.stop();
            SessionManager.Instance.CloseAllSessionsMessageReceived = true;
            this.logger.Info("Close all session being called...");
            foreach (Session session in SessionManager.Instance.SessionList)
            {
                try
                {
                    if (session != null)
                    {
                        session.Handler.shutdown();
                    }
                }
                catch (Exception th)
                {
                    this.logger.Error(" *** ERROR: Failed to shutdown session:" + th.Message);
                }
            }
        }

        public bool isActive()
        {
            return this.impl.isActive();
        }

        public bool isStarted()
        {
            lock (this.waitForRegistration)
            {
                if (!this.registeredWithServer)
                {
                    Monitor.Wait(this.waitForRegistration, 6000);
                }
            }
            return this.registeredWithServer;
        }

        public virtual void setRegisteredWithServer(bool registrationWithServer)
        {
            lock (this.waitForRegistration)
            {
                this.registeredWithServer = registrationWithServer;
                Monitor.Pulse(this.waitForRegistration);
            }
        }

        public virtual bool isRegisteredWithServer()
        {
            return this.registeredWithServer;
        }

        public TunnelID TunnelID
        {
            get
            {
                return this.tunnelID;
            }
        }

        public DateTime LastUpdated
        {
            get
            {
                return SessionManager.Instance.LastUpdated;
            }
        }

        public bool isStopped()
        {
            if (SessionManager.Instance.SessionCount > 0)
            {
                return false;
            }
            else if (SessionManager.Instance.CloseAllSessionsMessageReceived)
            {
                return true;
            }
            return false;
        }
    }

}
