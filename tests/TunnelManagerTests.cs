using System;
using System.Reflection;
using System.Threading;
using System.Web;

using com.branovik.agent.module.tunnel_common;
using com.branovik.agent.module.tunnel_common.interfaces;
using com.branovik.ui.jrcc.tunnel.client.https;
using com.branovik.ui.jrcc.tunnel.common.io;
using log4net;
using Xunit;

namespace Tests
{
    public class TunnelManagerTests
    {
        private readonly TunnelManager manager = TunnelManager.Instance;

        [Fact]
        public void TheFirstRegisteredAndTheLastUnregisteredTunnelAreSignalled()
        {
            FakeTunnel first = new FakeTunnel(1);
            FakeTunnel second = new FakeTunnel(2);
            int connects = 0;
            int disconnects = 0;
            TunnelManager.FirstTunnelConnectEventHandler onConnect = (sender, args) => connects++;
            TunnelManager.LastTunnelDisconnectEventHandler onDisconnect = (sender, args) => { disconnects++; Assert.Same(second, args.Tunnel); };
            manager.FirstTunnelConnect += onConnect;
            manager.LastTunnelDisconnect += onDisconnect;

            manager.Register(first);
            manager.Register(second);
            Assert.Equal(1, connects);
            Assert.True(manager.ConnectionsInProgress);
            Assert.Equal(2, manager.NumberOfTunnelsInprogress());

            manager.UnRegister(first);
            Assert.Equal(0, disconnects);
            manager.UnRegister(second);
            Assert.Equal(1, disconnects);
            Assert.False(manager.ConnectionsInProgress);

            manager.FirstTunnelConnect -= onConnect;
            manager.LastTunnelDisconnect -= onDisconnect;
        }

        [Fact]
        public void CheckStatusDropsOnlyTheStoppedTunnels()
        {
            FakeTunnel running = new FakeTunnel(3);
            FakeTunnel stopped = new FakeTunnel(4) { Stopped = true };
            manager.Register(running);
            manager.Register(stopped);

            typeof(TunnelManager).GetMethod("CheckStatus", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(manager, new object[] { null });

            Assert.Equal(1, manager.NumberOfTunnelsInprogress());
            manager.UnRegister(running);
        }

        [Fact]
        public void OnlyAStartedHttpsTunnelOfTheTaskThatIsNotStoppedIsAnActiveAlternative()
        {
            FakeTunnel stopped = new FakeTunnel(5) { Stopped = true };
            manager.Register(stopped);
            Assert.False(manager.isAlternativeTunnelActive(6));
            Assert.False(manager.isAlternativeTunnelActive(5));

            FakeTunnel running = new FakeTunnel(6);
            manager.Register(running);
            Assert.True(manager.isAlternativeTunnelActive(6));
            manager.UnRegister(stopped);
            manager.UnRegister(running);
        }

        [Fact]
        public void ATunnelThatNeverRegistersWithTheServerIsNotStartedAfterAWait()
        {
            TunnelProperties properties = new TunnelProperties(HttpUtility.ParseQueryString("RemoteControlTaskId=7&RemoteControlType=Web"));
            ClientHttps client = new ClientHttps(properties, LogManager.GetLogger("test"));
            bool started = true;
            Thread thread = new Thread(() => started = client.isStarted()) { IsBackground = true };
            thread.Start();
            Assert.True(thread.Join(15000));
            Assert.False(started);
        }

        private class FakeTunnel : ITunnel
        {
            public bool Stopped;

            public FakeTunnel(int taskId)
            {
                TunnelID = new TunnelID(taskId, TunnelID.TunnelType.HTTPS, TunnelID.RemoteControlType.RemoteDesktop);
            }

            public TunnelID TunnelID { get; }
            public DateTime LastUpdated { get { return DateTime.Now; } }
            public bool isStarted() { return true; }
            public bool isStopped() { return Stopped; }
        }
    }
}
