using System;
using System.Net.Sockets;
using System.IO;
using com.branovik.ui.jrcc.tunnel.common.io;
using com.branovik.ui.jrcc.tunnel.common.transport;
using log4net;
using com.branovik.agent.module.tunnel_common.http;
using com.branovik.agent.module.tunnel_common;
using com.branovik.agent.module.tunnel_common.session;
using com.branovik.ui.jrcc.tunnel.common.http;
using com.branovik.ui.jrcc.tunnel.client.common;
using System.Net;
using com.branovik.agent.module.tunnel_common.util;
using com.branovik.agent.module.tunnel_common.interfaces;

namespace com.branovik.ui.jrcc.tunnel.client.https
{
    class ClientHttpsRequestResponseImpl : IClientHttps, IClientCommon, IImplCommon, IObserver
    {
        private TunnelProperties propertiesLoader;
        private SessionManager sessionManager;
        private ClientIdentification clientIdentification;
        private TargetIdentification targetIdentification;
        protected ThreadPool threadPool;
        private ApplicationSender applicationSender;

        private TunnelDataUtil tunnelDataUtil;

        private bool registeredWithServer;
        private bool readyToAcceptConnections;

        protected MultiAcceptor multiAcceptor;

        private int sessionsCounter;

        private HttpsPoolingClient pollingClient;

        public ILog logger;

        private ResponseProcessor responseProcessor;
        private bool useSynchronized = true;

        private Object lockObj = new Object();

        public ClientHttpsRequestResponseImpl(TunnelProperties IN_propertiesLoader , ILog logger)
        {
            if(IN_propertiesLoader == null)
            {
                throw new Exception("PropertiesLoader is null");
            }
            this.propertiesLoader = IN_propertiesLoader;
            applicationSender = new ApplicationSender(logger);
            this.logger = logger;

            this.tunnelDataUtil = new TunnelDataUtil();
        }
        /*
         * Try and start the process of establishing a connection with an application over
         * TCP - Does not allow RDCP yet!!
         * 1.1 Create a new server runtime - this class
         * 1.2 Call Init method to setup initial connection with server
         * 2.1 Start the local accepting TCP socket att he local application
         * 2.2 Setup a thread to poll the server for any instruction
         * 2.3 Setup a thread to process the responses that come in
         */
        public void start()// can only be called once not reusable
        {

            //step 1.1
            clientIdentification = new ClientIdentification(propertiesLoader.getCLIENT_UUID());
            targetIdentification = new TargetIdentification(propertiesLoader.getTARGET_UUID());
            threadPool = new ThreadPool(10);
            sessionManager = SessionManager.Instance;
            pollingClient = new HttpsPoolingClient(this, logger);
            responseProcessor = new ResponseProcessor(sessionManager, useSynchronized, logger);
            //step 1.2
            registerClientWithJettyServer();

            sessionsCounter = 0;


            //step 2.1
            logger.Info("Starting acceptor...");
            multiAcceptor = new MultiAcceptor(propertiesLoader.TargetHost, propertiesLoader.TargetPort);
            MultiAcceptorObserver multiAcceptorObserver = new MultiAcceptorObserver(multiAcceptor, this, logger);
            multiAcceptor.register(multiAcceptorObserver);
            multiAcceptor.register(this);
            this.threadPool.forceCommand(multiAcceptor);


            logger.Info("Client STARTED LISTENING on port: " + propertiesLoader.TargetPort.ToString() + " server: " + propertiesLoader.ServerURLSecure);
            //step 2.2
            threadPool.addCommand(pollingClient);


            //step 2.3
            responseProcessor.run();
            logger.Info("Started HTTPS Tunnel for:" + propertiesLoader?.ToString());



        }

        public void startSession(TcpClient clientAcceptingSocket)
        {
            try
            {

                if(this.registeredWithServer == false)
                {
                    registerClientWithJettyServer();
                }
                if(clientAcceptingSocket.Connected == false)
                {
                    logger.Info("Not starting a session - socket is not connected.");
                    return;
                }
                logger.Info("Socket is connected - creating session.");
                clientAcceptingSocket.NoDelay = true;
                Session session = new Session(clientAcceptingSocket, clientIdentification.getCLIENT_UUID(), targetIdentification.getTARGET_UUID());
                sessionManager.putSession(session);
                sessionsCounter++;

                HttpsHandler sessionHandler = new HttpsHandler(session, sessionManager, propertiesLoader, this, multiAcceptor);
                session.Handler = sessionHandler;
                sessionHandler.start();
                string sessionUUID = session.SessionUUID;
                logger.Info("incrementing sessionsCounter: " + sessionsCounter.ToString() + " uuid " + sessionUUID);
            }
            catch(Exception th)
            {
                logger.Error("startSession:" + th.StackTrace);
                this.stop();
            }

        }

        /**
         * This is the first thing it will send to the JettyServer, 
         * Identification must match the UUID value the JettyServer expects
         */

        private void registerClientWithJettyServer()
        {
            logger.Info("registerClientWithJettyServer begin");
            String completeUuid = clientIdentification.getCLIENT_UUID()+":" + targetIdentification.getTARGET_UUID();
            TunnelData container = new TunnelData();
            container.Method = TunnelData.REGISTER;
            container.Sequence = 0;
            container.CompleteSessionUUID = completeUuid;

            HttpsRequestSender registrationSender = new HttpsRequestSender(container, this);
            ClientRegistrationObserver registrationObserver = new ClientRegistrationObserver(registrationSender, this);
            registrationSender.register(registrationObserver);
            threadPool.addCommand(registrationSender);
            logger.Info("registerClientWithJettyServer end");
        }

        public bool isRegisteredWithServer()
        {
            logger.Warn("registeredWithServer:" + registeredWithServer + " readyToAcceptConnections:" + readyToAcceptConnections);
            return registeredWithServer && readyToAcceptConnections;
        }

        public bool isActive()
        {
            return isRegisteredWithServer();
        }

        public ILog getLogger()
        {
            return logger;
        }

        public void setRegisteredWithServer(bool registrationWithServer)
        {
            this.registeredWithServer = registrationWithServer;
        }

        public void update()
        {
            try
            {
                if(multiAcceptor == null)
                {
                    throw new Exception("Multi Acceptor is null in update method.");
                }
                if(multiAcceptor.State == MultiAcceptor.MULTI_ACCEPTOR_STATE_READY)
                {
                    logger.Info("Starting to test if socket is in accepting state.");
                    IPAddress host = IPAddress.Loopback;
                    if(multiAcceptor.ServerSocket == null)
                    {
                        logger.Info("Server Socket in Multi Acceptor was null.");
                    }
                    int port = ((IPEndPoint)multiAcceptor.ServerSocket.LocalEndpoint).Port;
                    logger.Info("Local TCP Socket Port: " + port.ToString());
                    System.Net.Sockets.Socket _sock = null;
                    try
                    {
                        IPEndPoint inp = new IPEndPoint(host, port);
                        _sock = new System.Net.Sockets.Socket(host.AddressFamily, System.Net.Sockets.SocketType.Stream, System.Net.Sockets.ProtocolType.Tcp);
                        _sock.Connect(inp);
                    }
                    catch(Exception er)
                    {
                        logger.Info("Socket not ready yet");
                        logger.Error(er.Message);
                    }
                    if(_sock != null)
                    {
                        if(_sock.Connected == true)
                        {
                            logger.Info("Connection was made to: " + host.ToString() + ":" + port.ToString());
                            _sock.Close();
                        }
                        else
                        {
                            logger.Info("Socket created but not connected yet !");
                        }
                    }
                    else
                    {
                        logger.Info("Socket is null !");
                    }

                }
                if(multiAcceptor.State == MultiAcceptor.MULTI_ACCEPTOR_STATE_OK)
                {
                    readyToAcceptConnections = true;
                    CPHWindowsRC.Program.readyToAcceptConnections = readyToAcceptConnections;
                    logger.Info("UI TCP socket is ready to accept. HTTPS Tunnel is *** ACTIVE *** ");
                }
            }
            catch(Exception e)
            {
                logger.Error(" **** Error: Caught Exception: " + e);
            }

        }

        public TunnelProperties getPropertiesLoader()
        {
            return propertiesLoader;
        }


        public void stop()
        {
            if(threadPool != null)
            {
                threadPool.stop();
            }

            if(responseProcessor != null)
            {
                responseProcessor.quit();
            }

            this.sendCloseAllSessions();
        }

        private void sendCloseAllSessions()
        {
            String completeSessionUUID = TunnelData.GenerateCompleteSessionUUID(clientIdentification.getCLIENT_UUID(), targetIdentification.getTARGET_UUID());
            try
            {
                TunnelData tunnelData = tunnelDataUtil.createCloseAllSessionTunnelData(completeSessionUUID);
                var requestSender = new HttpsRequestSender(tunnelData, this);
                requestSender.execute();
                if(requestSender.State != ThreadPoolCommand.STATUS_FINISHED)
                {
                    requestSender.execute();
                }
            }
            catch(Exception er)
            {
                logger.Error("CloseAllSessions Failed: " + er.StackTrace);
            }
        }

        public virtual TargetIdentification TargetIdentification
        {
            get
            {
                return targetIdentification;
            }
        }


        public virtual ClientIdentification ClientIdentification
        {
            get
            {
                return clientIdentification;
            }
        }


        public virtual TunnelProperties PropertiesLoader
        {
            get
            {
                return propertiesLoader;
            }
        }

        //The onResponse method is to be called when there has been a response from the sender class.
        public void processResponse(object response)
        {
            responseProcessor.add(response);
        }


        public void createResponse(sbyte[] buffer, int dataSize, Session session)
        {

            TunnelData requestTunnelData = tunnelDataUtil.createSendTunnelData(buffer, dataSize, session);
            HttpsRequestSender requestSender = new HttpsRequestSender(requestTunnelData, this);
            HttpsRequestSenderObserver requestSenderObserver = new HttpsRequestSenderObserver(requestSender, this);
            requestSender.register(requestSenderObserver);
            threadPool.addCommand(requestSender);
        }


        public void endAllSession(Session session)
        {
            lock(lockObj)
            {
                endRemoteSession(session);
                endLocalSession(session);
            }

        }

        public void endLocalSession(Session session)
        {
            sessionManager.removeSession(session);
            sessionsCounter--;
            logger.Info("sessions counter: " + sessionsCounter.ToString());
        }

        public void endRemoteSession(Session session)
        {
            this.logger.Info("Remote CLOSE initiated.");
            TunnelData sessionCloseRqst = tunnelDataUtil.createCloseTunnelData(session);
            HttpsRequestSender requestSender = new HttpsRequestSender(sessionCloseRqst, this);
            HttpsRequestSenderObserver requestSenderObserver = new HttpsRequestSenderObserver(requestSender, this);
            requestSender.register(requestSenderObserver);
            threadPool.addCommand(requestSender);
        }

        public void checkNextData(Session session)
        {
            session.clearBusy();
            logger.Info("Calling sendData from checkNextData");
            sendData(session);
        }

        private void sendData(Session session)
        {

            TunnelData requestTunnelData = null;
            logger.Info("In send data before syncronized");

            if(session != null)
            {
                logger.Info("In send data - session != null");
                logger.Info("Test if sessions is busy and has data");
                logger.Info("session.isBusy(): " + session.Busy + " / session.hasNextTunnelData():" + session.hasNextTunnelData());
                if(session.Busy == false && session.hasNextTunnelData() == true)
                {
                    requestTunnelData = session.NextTunnelData;
                }
                logger.Info("In send data before tunnelData != null");
                if(requestTunnelData != null)
                {
                    logger.Info("In send data - tunnelData != null");

                    if(requestTunnelData.Method == TunnelData.APPLICATION)
                    {
                        Stream outputStream = new BufferedStream(session.Socket.GetStream());
                        applicationSender.addApplicationSendRecord(outputStream, requestTunnelData.Buffer, this, session);
                        threadPool.addCommand(applicationSender);
                        logger.Info("sending data to application");
                    }
                    if(requestTunnelData.Method == TunnelData.CLOSE_SESSION)
                    {
                        logger.Info("--------------------");
                        string sessionId = session.SessionUUID;
                        string closingSessionId = sessionId.Length > 74 ? sessionId.Substring(74) : sessionId;
                        logger.Info("closing session for tunnel data UUID: " + closingSessionId);
                        session.close();
                        this.endLocalSession(session);
                    }
                }
                else
                {
                    logger.Info("In send data - tunnelData == null");
                    return;
                }
            }
            else
            {
                logger.Info("In send data - session == null");
            }
        }
    }
}
