using com.branovik.agent.module.tunnel_common.http;
using com.branovik.agent.module.tunnel_common.session;
using log4net;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net.Sockets;
using System.Security.Principal;
using System.Threading;

namespace com.branovik.ui.jrcc.tunnel.common.http
{
    public class ResponseProcessor
    {
        private SessionManager sessionManager;
        private ILog logger;
        private bool stopped;
        private bool suspended;
        private Dictionary<int , TunnelData> receiverData;

        public ResponseProcessor( SessionManager sm , bool useSynchronized , ILog log)
        {
            sessionManager = sm;
            logger = log;
            suspended = true;
            stopped = false;
            receiverData = new Dictionary<int , TunnelData>();
            this.useSynchronized = useSynchronized;
        }

        public void quit()
        {
            stopped = true;
        }



        internal static object messageQLock = new Object();
        private int lastSequenceNumber;
        private bool resetSequenceNumbering;
        private bool useSynchronized = true;

        public void run()
        {
            execute();
        }

        private void addSynchronized(object response)
        {
            lock(ResponseProcessor.messageQLock)
            {
                try
                {
                    if (response == null)
                    {
                        return;
                    }
                    ArrayList respData = ((HttpResponseWrapper)response).TunnelDataList;
                    if (respData == null || respData.Count == 0)
                    {
                        return;
                    }
                    foreach (TunnelData tunnelData in respData)
                    {
                        int method = tunnelData.Method;
                        if (method == TunnelData.APPLICATION || method == TunnelData.CLOSE_SESSION)
                        {
                            addTunnelDataFromNCentral(tunnelData);
                        }
                    }

                    respData.Clear();

                    if (suspended)
                    {
                        suspended = false;
                        Monitor.Pulse(ResponseProcessor.messageQLock);
                    }
                }
                catch (Exception er)
                {
                    logger.Error("processResponse:" + er.StackTrace);
                }
            }
        }

        public void add(object response)
        {
            if(useSynchronized)
            {
                addSynchronized(response);
            }
            else
            {
                addNotSynchronized(response);
            }
        }

        private void addNotSynchronized(object response)
        {
            try
            {
                if (response == null)
                {
                    return;
                }
                ArrayList respData = ((HttpResponseWrapper)response).TunnelDataList;
                if (respData == null || respData.Count == 0)
                {
                    return;
                }
                foreach (TunnelData tunnelData in respData)
                {
                    int method = tunnelData.Method;
                    if (method == TunnelData.APPLICATION || method == TunnelData.CLOSE_SESSION)
                    {
                        addTunnelDataFromNCentral(tunnelData);
                    }
                }

                respData.Clear();
                for(int pending = receiverData.Count; pending > 0; pending--)
                {
                    processResponseFromQueue();
                }
            }
            catch (Exception er)
            {
                logger.Error("processResponse:" + er.Message);
                logger.Error(er.StackTrace);
            }
        }

        private TunnelData getTunnelData4RDPClient(int tunnelSequence)
        {
            TunnelData result = null;
            if (receiverData.TryGetValue(tunnelSequence , out result))
            {
                receiverData.Remove(tunnelSequence);
            }
            return result;
        }

        private TunnelData addTunnelDataFromNCentral(TunnelData tunnelData)
        {
            int tunnelSequence = tunnelData.Sequence;
            receiverData.Add(tunnelSequence , tunnelData);
            if (tunnelSequence == 0)
            {
                System.Threading.Thread.Sleep((receiverData.Count * 500) + 1);
                resetSequenceNumbering = true;
            }
            return tunnelData;
        }

        private void execute()
        {
            if(useSynchronized)
            {
                while(!stopped)
                {
                    lock(ResponseProcessor.messageQLock)
                    {
                        suspended = (receiverData.Count == 0);
                    }
                    while(suspended && !stopped)
                    {
                        try
                        {
                            System.Threading.Thread.Sleep(0);
                        }
                        catch(Exception)
                        {
                            break;
                        }
                    }
                    lock(ResponseProcessor.messageQLock)
                    {
                        processResponseFromQueue();
                    }
                }
                logger.Info("responseProcessor Stopped..");
            }
        }

        private void processResponseFromQueue()
        {
            try
            {

                if(resetSequenceNumbering)
                {
                    resetSequenceNumbering = false;
                    lastSequenceNumber = 0;
                }
                TunnelData tunneldata = getTunnelData4RDPClient(lastSequenceNumber);
                if(tunneldata == null)
                {
                    logger.Debug("Tunnel data is not found for squence: " + lastSequenceNumber.ToString());
                    return;
                }
                // the item has left the queue: the next one is due even if this one finds no session or socket
                lastSequenceNumber++;
                if(lastSequenceNumber > 9999)
                {
                    lastSequenceNumber = 0;
                }
                Session session = getSession(tunneldata.CompleteSessionUUID , null);
                if(session != null)
                {
                    session.putData(tunneldata);
                    session.Handler.sendToApplication(tunneldata);
                }
                else
                {
                    string mesg = "Session not found, its details are:\r\n" + "Id: " + tunneldata.CompleteSessionUUID + "\r\nData Size:" + tunneldata.Buffer.Length.ToString() + "\r\nMethod:" + tunneldata.Method.ToString();
                    logger.Info(mesg);
                }
            }
            catch(Exception er)
            {
                logger.Error("processResponse: " + er.StackTrace);
            }
        }

        private Session getSessionSynchronized(string sessionUUID , Session session)
        {
            {
                if(sessionManager.sessionExists(sessionUUID))
                {
                    session = sessionManager.getSession(sessionUUID);
                }
            }
            return session;
        }

        private Session getSessionNotSynchronized(string sessionUUID , Session session)
        {
            {
                if(sessionManager.sessionExists(sessionUUID))
                {
                    session = sessionManager.getSession(sessionUUID);
                }
            }
            return session;
        }

        private Session getSession(string sessionUUID , Session session)
        {
            if(useSynchronized)
            {
                return getSessionSynchronized(sessionUUID , session);
            }
            else
            {
                return getSessionNotSynchronized(sessionUUID , session);
            }
        }
    }
}
