using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

using com.branovik.agent.module.tunnel_common.http;
using com.branovik.agent.module.tunnel_common.interfaces;
using com.branovik.agent.module.tunnel_common.session;
using com.branovik.ui.jrcc.tunnel.common.http;
using log4net;
using Xunit;

namespace Tests
{
    public class SessionTests
    {
        [Fact]
        public void BusyNeverHidesACloseSession()
        {
            Session session = new Session("a:b:c");
            session.putData(new TunnelData { Method = TunnelData.APPLICATION });
            session.putData(new TunnelData { Method = TunnelData.APPLICATION });
            Assert.Equal(TunnelData.APPLICATION, session.NextTunnelData.Method);
            Assert.True(session.Busy);

            session.putData(new TunnelData { Method = TunnelData.CLOSE_SESSION });
            Assert.False(session.Busy);
            Assert.Equal(TunnelData.APPLICATION, session.NextTunnelData.Method);
            Assert.Equal(TunnelData.CLOSE_SESSION, session.NextTunnelData.Method);
        }

        [Fact]
        public void RemovingASessionWhileWalkingTheListClosesTheApplicationsConnection()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            TcpClient application = new TcpClient();
            application.Connect((IPEndPoint)listener.LocalEndpoint);
            Session session = new Session(listener.AcceptTcpClient(), "client", "target");
            SessionManager.Instance.putSession(session);

            foreach (Session listed in SessionManager.Instance.SessionList)
            {
                if (listed == session)
                {
                    SessionManager.Instance.removeSession(listed);
                }
            }

            Assert.False(SessionManager.Instance.sessionExists(session.SessionUUID));
            application.GetStream().ReadTimeout = 5000;
            Assert.Equal(0, application.GetStream().Read(new byte[1], 0, 1));
            listener.Stop();
        }

        [Fact]
        public void TheServersFramesReachTheApplicationInSequenceOrderUntilQuit()
        {
            RecordingHandler handler = new RecordingHandler();
            Session session = new Session("client:target:order");
            session.Handler = handler;
            SessionManager.Instance.putSession(session);
            ResponseProcessor processor = new ResponseProcessor(SessionManager.Instance, true, LogManager.GetLogger("test"));
            Thread thread = new Thread(processor.run);
            thread.Start();

            processor.add(new HttpResponseWrapper(HttpStatusCode.OK, Frame(1, "world").getBytes()));
            processor.add(new HttpResponseWrapper(HttpStatusCode.OK, Frame(0, "hello ").getBytes()));

            Assert.True(handler.Received.Wait(10000));
            Assert.Equal("hello world", handler.Text.ToString());
            processor.quit();
            Assert.True(thread.Join(5000));
            SessionManager.Instance.removeSession(session);
        }

        private static TunnelData Frame(int sequence, string text)
        {
            return new TunnelData
            {
                Method = TunnelData.APPLICATION,
                Sequence = sequence,
                CompleteSessionUUID = "client:target:order",
                Buffer = SupportClass.ToSByteArray(Encoding.ASCII.GetBytes(text)),
            };
        }

        private class RecordingHandler : IHandler
        {
            public readonly StringBuilder Text = new StringBuilder();
            public readonly CountdownEvent Received = new CountdownEvent(2);

            public bool sendToApplication(TunnelData data)
            {
                Text.Append(Encoding.ASCII.GetString(SupportClass.ToByteArray(data.Buffer)));
                Received.Signal();
                return true;
            }

            public void start() { }
            public bool isStarted() { return true; }
            public void add(TunnelData tunnelData) { }
            public void shutdown() { }
        }
    }
}
