using log4net;

using com.branovik.agent.module.tunnel_common.interfaces;
using com.branovik.ui.jrcc.tunnel.client.common;

namespace com.branovik.ui.jrcc.tunnel.common.transport
{
    /// <summary>Starts a session for each connection of the application that the acceptor takes.</summary>
    public class MultiAcceptorObserver : IObserver
    {
        private MultiAcceptor multiAcceptor;
        private IClientCommon iClient;
        private ILog logger;

        public MultiAcceptorObserver(MultiAcceptor IN_multiAcceptor, IClientCommon IN_iClient, ILog log)
        {
            multiAcceptor = IN_multiAcceptor;
            iClient = IN_iClient;
            logger = log;
        }

        public void update()
        {
            if (multiAcceptor.State == MultiAcceptor.MULTI_ACCEPTOR_STATE_OK && multiAcceptor.Socket != null)
            {
                logger.Info("Application connected: starting a session.");
                iClient.startSession(multiAcceptor.Socket);
            }
        }
    }
}
