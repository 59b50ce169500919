using System.Collections.Generic;
using System.Linq;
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
            ResponseProcessor processor = Processor(handler, true, out Session session);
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

        [Fact]
        public void AFrameThatFindsNoSessionOrNoApplicationDoesNotHoldUpTheNextOnes()
        {
            RecordingHandler handler = new RecordingHandler();
            ResponseProcessor processor = Processor(handler, true, out Session session);
            new Thread(processor.run).Start();

            processor.add(new HttpResponseWrapper(HttpStatusCode.OK, Frame(0, "lost", "client:target:gone").getBytes()
                .Concat(Frame(1, "", method: TunnelData.CLOSE_SESSION).getBytes()).Concat(Frame(2, "hello").getBytes()).ToArray()));

            Assert.True(handler.Received.Wait(10000));
            Assert.Equal("hello", handler.Text.ToString());
            processor.quit();
            SessionManager.Instance.removeSession(session);
        }

        [Fact]
        public void WithoutItsOwnThreadEveryFrameOfAnAnswerIsDeliveredAtOnce()
        {
            RecordingHandler handler = new RecordingHandler();
            ResponseProcessor processor = Processor(handler, false, out Session session);

            processor.add(new HttpResponseWrapper(HttpStatusCode.OK, Frame(0, "hello ").getBytes().Concat(Frame(1, "world").getBytes()).ToArray()));

            Assert.Equal("hello world", handler.Text.ToString());
            SessionManager.Instance.removeSession(session);
        }

        [Fact]
        public void FramesAddedWhileTheProcessorDeliversAreNeitherLostNorLeftWaiting()
        {
            const int count = 9000;
            RecordingHandler handler = new RecordingHandler(count);
            ResponseProcessor processor = Processor(handler, true, out Session session);
            new Thread(processor.run).Start();

            for (int sequence = 0; sequence < count; sequence++)
            {
                processor.add(new HttpResponseWrapper(HttpStatusCode.OK, Frame(sequence, "x").getBytes()));
            }

            Assert.True(handler.Received.Wait(10000), handler.Text.Length + " of " + count);
            processor.quit();
            SessionManager.Instance.removeSession(session);
        }

        /// <summary>A processor for the session client:target:order, whose handler records what reaches the application.</summary>
        private static ResponseProcessor Processor(RecordingHandler handler, bool useSynchronized, out Session session)
        {
            session = new Session("client:target:order");
            session.Handler = handler;
            SessionManager.Instance.putSession(session);
            return new ResponseProcessor(SessionManager.Instance, useSynchronized, LogManager.GetLogger("test"));
        }

        private static TunnelData Frame(int sequence, string text, string uuid = "client:target:order", int method = TunnelData.APPLICATION)
        {
            return new TunnelData
            {
                Method = method,
                Sequence = sequence,
                CompleteSessionUUID = uuid,
                Buffer = SupportClass.ToSByteArray(Encoding.ASCII.GetBytes(text)),
            };
        }

        private class RecordingHandler : IHandler
        {
            public readonly StringBuilder Text = new StringBuilder();
            public readonly CountdownEvent Received;

            public RecordingHandler(int frames = 2)
            {
                Received = new CountdownEvent(frames);
            }

            /// <summary>As the real handler: only APPLICATION data is written to the application.</summary>
            public bool sendToApplication(TunnelData data)
            {
                Text.Append(Encoding.ASCII.GetString(SupportClass.ToByteArray(data.Buffer)));
                Received.Signal();
                return data.Method == TunnelData.APPLICATION;
            }

            public void start() { }
            public bool isStarted() { return true; }
            public void add(TunnelData tunnelData) { }
            public void shutdown() { }
        }
    }
}
