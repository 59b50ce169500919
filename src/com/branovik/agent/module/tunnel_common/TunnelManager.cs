/*
 * Keeps a process-wide registry of tunnels keyed by TunnelID, reached through the singleton
 * Instance. Register and UnRegister change the dictionary under tunnelsLock. FirstTunnelConnect
 * fires when the count goes from zero to one, and LastTunnelDisconnect fires when it reaches zero.
 * Handlers for both events run while the lock is still held. A timer started in the private
 * constructor drops tunnels whose isStopped reports true, and this cleanup raises neither event.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Net.Security;
using com.branovik.agent.module.tunnel_common.interfaces;

namespace com.branovik.agent.module.tunnel_common
{
    public class TunnelManager
    {
        /// <summary>
        /// Created when the type is initialized, which also starts the cleanup timer in the private
        /// constructor.
        /// </summary>
        private static readonly TunnelManager instance = new TunnelManager();
        private log4net.ILog logger = CPHWindowsRC.Program.log;
        /// <summary>
        /// Milliseconds in one minute; the timer waits 5 * 60000 = 300000 ms before its first run.
        /// </summary>
        private long MINUTE = 60000;

        private System.Threading.Timer timer;
        private TimerCallback timerDelegate;

        private TunnelManager() 
        {
            timerDelegate = new TimerCallback(CheckStatus);
            // time delay of 5 minutes before the first run
            // then rerun every minute thereafter
            timer = new System.Threading.Timer(timerDelegate, new System.Object(), 5 * MINUTE, MINUTE);
        }

        /// <summary>
        /// Event data holding the tunnel whose registration change triggered the event; both the
        /// first-connect and last-disconnect events use it.
        /// </summary>
        public class LastTunnelDisconnectArgs : System.EventArgs 
        {
            private ITunnel tunnel;

            public LastTunnelDisconnectArgs(ITunnel tunnel) 
            {
                this.tunnel = tunnel;
            }

            public ITunnel Tunnel 
            {
                get 
                {
                    return tunnel;
                }
            }
        }

        public delegate void LastTunnelDisconnectEventHandler(Object sender, LastTunnelDisconnectArgs args);
        public event LastTunnelDisconnectEventHandler LastTunnelDisconnect;

        /// <summary>
        /// Reuses the disconnect argument type; its Tunnel is the tunnel that was just registered.
        /// </summary>
        public delegate void FirstTunnelConnectEventHandler(Object sender, LastTunnelDisconnectArgs args);
        public event FirstTunnelConnectEventHandler FirstTunnelConnect;

        private Object tunnelsLock = new Object();
		/// <summary>
		/// Keyed by TunnelID, so two tunnels with equal IDs cannot both be registered.
		/// </summary>
		private Dictionary<TunnelID, ITunnel> tunnels = new Dictionary<TunnelID, ITunnel>();

        /// <summary>
        /// Timer callback, run on a thread-pool thread. Stopped tunnels are collected first and
        /// removed in a second loop, because removing entries from a Dictionary while enumerating
        /// it throws. Emptying the registry here does not raise LastTunnelDisconnect.
        /// </summary>
        private void CheckStatus(Object state) 
        {
            Dictionary<TunnelID, ITunnel> removed = new Dictionary<TunnelID, ITunnel>();
            try 
            {
                lock (tunnelsLock)
                {
                    foreach (KeyValuePair<TunnelID, ITunnel> entry in tunnels) 
                    {
                        if (entry.Value.isStopped()) 
                        {
                            removed.Add(entry.Key, entry.Value);
                        }
                    }
                    foreach (KeyValuePair<TunnelID, ITunnel> entry in removed) 
                    {
                        if (logger.IsDebugEnabled)
                        {
                            logger.Debug("TunnelManager CheckStatus - removing tunnel:" + entry.Key.ToString());
                        }
                        tunnels.Remove(entry.Key);
                    }
                }
            } 
            catch (Exception e) 
            {
                logger.Error("TunnelManager CheckStatus failed:" + e.Message, e);
            }
        }

        public static TunnelManager Instance
        {
            get
            {
                return instance;
            }
        }

        private void OnLastTunnelDisconnect(ITunnel tunnel)
        {
            if (logger.IsDebugEnabled)
            {
                logger.Debug("OnLastTunnelDisconnected - begin");
            }

            try
            {
                // The event field is null when there are no subscribers.
                if (LastTunnelDisconnect != null)
                {
                    LastTunnelDisconnect(this, new LastTunnelDisconnectArgs(tunnel));
                }
            }
            finally
            {
                if (logger.IsDebugEnabled)
                {
                    logger.Debug("OnLastTunnelDisconnected - end");
                }
            }
        }

        private void OnFirstTunnelConnect(ITunnel tunnel)
        {
            if (logger.IsDebugEnabled)
            {
                logger.Debug("OnFirstTunnelConnected - begin");
            }

            try
            {
                if (FirstTunnelConnect != null)
                {
                    FirstTunnelConnect(this, new LastTunnelDisconnectArgs(tunnel));
                }
            }
            finally
            {
                if (logger.IsDebugEnabled)
                {
                    logger.Debug("OnFirstTunnelConnected - end");
                }
            }
        }

        public bool ConnectionsInProgress
        {
            get
            {
                lock (tunnelsLock)
                {
                    // True while at least one tunnel is registered.
                    return (tunnels.Count > 0);
                }
            }
        }

        public void Register(ITunnel tunnel)
        {
            if (logger.IsDebugEnabled)
            {
                logger.Debug("Tunnel Register - begin");
            }

            try
            {
                lock (tunnelsLock)
                {
                    if (tunnel != null)
                    {
                        // Dictionary.Add throws ArgumentException for a TunnelID that is already
                        // present. The exception reaches the caller after the finally block logs
                        // the end, and no event fires.
                        tunnels.Add(tunnel.TunnelID, tunnel);

                        if (logger.IsInfoEnabled)
                        {
                            logger.Info("Tunnel Register:Added a Tunnel:" + tunnel.TunnelID.ToString());
                        }

                        // A count of 1 right after an add means the registry was empty before. The
                        // first-connect event therefore fires once for each empty-to-nonempty
                        // change.
                        if (tunnels.Count == 1)
                        {
                            if (logger.IsInfoEnabled)
                            {
                                logger.Info("First Tunnel Connected - sending notification");
                            }
                            OnFirstTunnelConnect(tunnel);
                        }
                    }
                    else if (logger.IsErrorEnabled) 
                    {
                        logger.Error("Tunnel Register:Passed in tunnel was null");
                    }
                }
            }
            finally
            {
                if (logger.IsDebugEnabled)
                {
                    logger.Debug("Tunnel Register - end");
                }
            }
        }

        public void UnRegister(ITunnel tunnel)
        {
            if (logger.IsDebugEnabled)
            {
                logger.Debug("Tunnel UnRegister - begin");
            }
            try
            {
                lock (tunnelsLock)
                {
                    if (tunnel != null)
                    {
                        // Remove returns false without throwing for an unknown ID, so the count
                        // check below still runs. If the registry is already empty,
                        // LastTunnelDisconnect fires again.
                        tunnels.Remove(tunnel.TunnelID);
                        if (logger.IsInfoEnabled)
                        {
                            logger.Info("Tunnel UnRegister:Removed a Tunnel:" + tunnel.TunnelID.ToString());
                        }

                        if (tunnels.Count == 0)
                        {
                            if (logger.IsInfoEnabled)
                            {
                                logger.Info("Last Tunnel Disconnected - sending notification");
                            }
                            OnLastTunnelDisconnect(tunnel);
                        }
                    }
                    else if (logger.IsErrorEnabled) 
                    {
                        logger.Error("Tunnel Unregister:Passed in tunnel was null");
                    }
                }
            }
            finally
            {
                if (logger.IsDebugEnabled)
                {
                    logger.Debug("Tunnel UnRegister - end");
                }
            }
        }


        /// <summary>
        /// Returns true for the first entry with this task ID and the HTTPS protocol that has
        /// started and has not stopped. Returns false if no entry matches.
        /// </summary>
        public bool isAlternativeTunnelActive(int remoteControltaskID) 
        {
		    foreach (KeyValuePair<TunnelID, ITunnel> entry in tunnels) 
            {
			    if (entry.Key.RemoteControlTaskID==remoteControltaskID &&
                    entry.Key.TunnelProtocol==TunnelID.TunnelType.HTTPS) 
                {
				    bool started = entry.Value.isStarted();
				    // Logs the state of every matching tunnel it checks, even those that do not
				    // count as active.
				    logger.Info(string.Format("isAlternativeTunnelActive: RCTaskID:{0},isStarted:{1},isStopped:{2}",entry.Key.RemoteControlTaskID,
							    started,entry.Value.isStopped()));
				    if (started && !entry.Value.isStopped())
				    {
					    return true;
				    }
			    }
		    }
		    return false;
	    }

        /// <summary>
        /// Same count that ConnectionsInProgress compares against zero.
        /// </summary>
        public int NumberOfTunnelsInprogress() 
        {
		    return tunnels.Count;
	    }
    }
}
