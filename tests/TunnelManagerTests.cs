using System;
using System.Reflection;

using com.branovik.agent.module.tunnel_common;
using com.branovik.agent.module.tunnel_common.interfaces;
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
