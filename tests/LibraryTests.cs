using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Xml.Serialization;

using com.branovik.agent.module.tunnel_common;
using com.branovik.agent.module.tunnel_common.http;
using com.branovik.agent.module.tunnel_common.interfaces;
using com.branovik.agent.module.tunnel_common.session;
using com.branovik.agent.module.tunnel_common.util;
using com.branovik.ui.jrcc.tunnel.common.io;
using com.melvetor.util;
using CPHWindowsRC;
using log4net;
using Xunit;
using ThreadPool = com.branovik.agent.module.tunnel_common.util.ThreadPool;

namespace Tests
{
    public class LibraryTests
    {
        [Fact]
        public void ThePoolRunsAForcedCommandBeforeTheQueuedOnes()
        {
            ThreadPool pool = new ThreadPool(1, 1);
            ManualResetEvent gate = new ManualResetEvent(false);
            List<string> order = new List<string>();
            CountdownEvent done = new CountdownEvent(2);
            pool.addCommand(new Command(() => gate.WaitOne()));
            pool.addCommand(new Command(() => { order.Add("added"); done.Signal(); }));
            pool.forceCommand(new Command(() => { order.Add("forced"); done.Signal(); }));

            gate.Set();
            Assert.True(done.Wait(5000));
            Assert.Equal(new[] { "forced", "added" }, order);
            pool.stop();
        }

        [Fact]
        public void StopBreaksRunningCommandsAndSlowStopWaitsForThem()
        {
            ThreadPool pool = new ThreadPool(1, 1);
            ManualResetEvent gate = new ManualResetEvent(false);
            pool.addCommand(new Command(() => gate.WaitOne()));
            pool.slowStop();
            Assert.Equal(1, pool.RunningThreadCount);
            gate.Set();
            Assert.True(SpinWait.SpinUntil(() => pool.WaitingThreadCount == 0 && pool.RunningThreadCount == 0, 5000));

            pool = new ThreadPool(1, 1);
            ManualResetEvent broken = new ManualResetEvent(false);
            pool.addCommand(new Command(() => broken.WaitOne(), () => broken.Set()));
            pool.stop();
            Assert.True(broken.WaitOne(0));
        }

        [Fact]
        public void ASubjectNotifiesEveryObserverEvenWhenOneFails()
        {
            SubjectImpl subject = new SubjectImpl();
            int updates = 0;
            Command failing = new Command(() => { throw new InvalidOperationException(); });
            Command counting = new Command(() => updates++);
            subject.register(failing);
            subject.register(counting);
            subject.notify();
            subject.removeObserver(counting);
            subject.notify();
            Assert.Equal(1, updates);
        }

        [Fact]
        public void AByteReceiverReadsInChunksOfBufsizeAndEndsInState1()
        {
            byte[] data = Enumerable.Range(0, 2000).Select(i => (byte)i).ToArray();
            ByteReceiver receiver = new ByteReceiver(new MemoryStream(data));
            List<int> sizes = new List<int>();
            List<byte> received = new List<byte>();
            receiver.register(new Command(() =>
            {
                if (receiver.State == 0)
                {
                    sizes.Add(receiver.DataSize);
                    received.AddRange(SupportClass.ToByteArray(receiver.Buffer).Take(receiver.DataSize));
                }
            }));

            receiver.execute();

            Assert.Equal(new[] { 876, 876, 248 }, sizes);
            Assert.Equal(data, received);
            Assert.Equal(1, receiver.State);
        }

        [Fact]
        public void AByteReceiverPassesOnNothingForAReadThatTimedOut()
        {
            ByteReceiver receiver = new ByteReceiver(new TimingOutStream(new byte[] { 1, 2, 3 }));
            List<byte> received = new List<byte>();
            receiver.register(new Command(() =>
            {
                if (receiver.State == 0)
                {
                    received.AddRange(SupportClass.ToByteArray(receiver.Buffer).Take(receiver.DataSize));
                }
            }));

            receiver.execute();

            Assert.Equal(new byte[] { 1, 2, 3 }, received);
        }

        [Fact]
        public void TheApplicationSenderWritesARecordThenAsksForTheSessionsNextData()
        {
            MemoryStream application = new MemoryStream();
            Session session = new Session("a:b:c");
            RecordingClient client = new RecordingClient();
            ApplicationSender sender = new ApplicationSender(LogManager.GetLogger("test"));
            sender.addApplicationSendRecord(application, new sbyte[] { 1, -2 }, client, session);

            sender.execute();

            Assert.Equal(new byte[] { 1, 254 }, application.ToArray());
            Assert.Same(session, client.Checked);
        }

        [Fact]
        public void StreamsAndBytesAreReadAsIso88591()
        {
            byte[] bytes = { 0x68, 0xE9, 0xFF };
            Assert.Equal("h\u00e9\u00ff", StreamUtility.streamToString(new MemoryStream(bytes)));
            Assert.Equal("h\u00e9\u00ff", StringUtility.byteArrayToString(SupportClass.ToSByteArray(bytes)));
        }

        [Fact]
        public void StringMatchingGivesTheFirstMatchOrEmpty()
        {
            Assert.Equal("5900", StringMatching.getMatch("\\d+", "port 5900 of 6000"));
            Assert.Equal("", StringMatching.getMatch("\\d+", "no port"));
        }

        [Fact]
        public void ArgumentsAreReadFromXml()
        {
            string xml = "<Arguments><Argument>ServerURLSecure=x</Argument><Argument>TargetPort=5900</Argument></Arguments>";
            Arguments arguments = (Arguments)new XmlSerializer(typeof(Arguments)).Deserialize(new StringReader(xml));
            Assert.Equal(new[] { "ServerURLSecure=x", "TargetPort=5900" }, arguments.arguments);
        }

        [Fact]
        public void RemoteDesktopAndTerminalServiceAreRemoteDesktopTheRestOther()
        {
            Assert.Equal(TunnelID.RemoteControlType.RemoteDesktop, TunnelID.GetApplicationType("RemoteDesktop"));
            Assert.Equal(TunnelID.RemoteControlType.RemoteDesktop, TunnelID.GetApplicationType("TerminalService"));
            Assert.Equal(TunnelID.RemoteControlType.Other, TunnelID.GetApplicationType("Web"));
            Assert.Throws<ArgumentNullException>(() => TunnelID.GetApplicationType(null));
        }

        private class Command : ICommand, IObserver
        {
            private readonly Action action;
            private readonly Action onBreak;

            public Command(Action action, Action onBreak = null)
            {
                this.action = action;
                this.onBreak = onBreak;
            }

            public void execute() { action(); }
            public void breakCommand() { onBreak?.Invoke(); }
            public void update() { action(); }
        }

        /// <summary>A socket's stream whose second read times out, as a Windows socket's does (10060).</summary>
        private class TimingOutStream : MemoryStream
        {
            private int reads;

            public TimingOutStream(byte[] data) : base(data) { }

            public override int Read(byte[] buffer, int offset, int count)
            {
                if (++reads == 2)
                {
                    throw new IOException("timed out", new SocketException(10060));
                }
                return base.Read(buffer, offset, count);
            }
        }

        private class RecordingClient : IImplCommon
        {
            public Session Checked;

            public void checkNextData(Session session) { Checked = session; }

            public TargetIdentification TargetIdentification { get { throw new NotSupportedException(); } }
            public TunnelProperties PropertiesLoader { get { throw new NotSupportedException(); } }
            public ClientIdentification ClientIdentification { get { throw new NotSupportedException(); } }
            public void createResponse(sbyte[] buffer, int dataSize, Session session) { throw new NotSupportedException(); }
            public void endAllSession(Session session) { throw new NotSupportedException(); }
            public void endLocalSession(Session session) { throw new NotSupportedException(); }
            public void endRemoteSession(Session session) { throw new NotSupportedException(); }
            public void processResponse(object queue) { throw new NotSupportedException(); }
            public void stop() { throw new NotSupportedException(); }
            public void start() { throw new NotSupportedException(); }
        }
    }
}
