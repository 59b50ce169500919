using com.branovik.agent.module.tunnel_common.http;
using com.branovik.agent.module.tunnel_common.interfaces;
using com.branovik.agent.module.tunnel_common.session;
using com.branovik.ui.jrcc.tunnel.client.common;
using System;
using System.Net;

namespace com.branovik.ui.jrcc.tunnel.client.https
{
    class ClientRegistrationObserver : IObserver
    {
        private HttpsRequestSender sender;
        private HttpResponseWrapper response;
        private IClientHttps iClientHttps;

        public ClientRegistrationObserver(HttpsRequestSender IN_sender, IClientHttps IN_iClient)
        {
            if(IN_sender == null)
            {
                throw new Exception("Argument can not be null ClientRequestSender");
            }

            if(IN_iClient == null)
            {
                throw new Exception("Argument can not be null IClient");
            }

            this.iClientHttps = IN_iClient;
            this.sender = IN_sender;
        }

        private ClientRegistrationObserver()
        {

        }

        //The update method is to be used to implement an observer pattern,
        //this pattern is used to allow this class to be notified when there is 
        //any message from applications / servers / callers to this class and it's workings,
        //via the update method, the observer pattern is being used to implement asynchrous patterns of design
        public void update()
        {
            iClientHttps.getLogger().Info("ClientRegistrationObserver called");
            int state = sender.State;
            if(state == ThreadPoolCommand.STATUS_FINISHED)
            {
                response = sender.HttpResponse;

                if((response.StatusCode == HttpStatusCode.OK) && state == ThreadPoolCommand.STATUS_FINISHED)
                {
                    try
                    {
                        if(response.FirstTunnelData.Method == TunnelData.CREATE_SESSION)
                        {
                            iClientHttps.setRegisteredWithServer(true);
                            iClientHttps.getLogger().Info("Client " + iClientHttps.ClientIdentification.getCLIENT_UUID() + " registered successfully");
                            iClientHttps.getLogger().Info("Client registered conversation successfully.");
                            iClientHttps.getLogger().Info("With target: " + iClientHttps.TargetIdentification.getTARGET_UUID());
                        }
                        else
                        {
                            iClientHttps.getLogger().Info("Failed to register with the server. Response was received of a different type. Registration response was expected.");
                        }
                    }
                    catch(Exception e)
                    {
                        iClientHttps.getLogger().Info("Filed to read input stream of the response from the jetty server. Exception: " + e.Message);
                    }
                }

            }
            else if(state == ThreadPoolCommand.STATUS_FAILED)
            {
                iClientHttps.stop();
            }
        }
    }
}
