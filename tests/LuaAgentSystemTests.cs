using System;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using Xunit;

namespace SRVLAdapterVLab.Tests
{
    public class LuaAgentSystemTests : IDisposable
    {
        public void Dispose() => UnityEngine.Object.FindObjectOfType<LuaAgentSystem>()?.ExitLuaAgentSystem();

        [Fact]
        public void FrameUpdatesTheGameAndTheUpdateAction()
        {
            string copyMap = LabFiles.CopyMap();
            LuaAgentSystem.Instance.EnterLuaAgentSystem(copyMap);
            float updated = 0;
            LuaAgentSystem.Instance.SetUpdateAction(deltaTime => updated = deltaTime);

            LuaAgentSystem.Instance.gameObject.SendMessage("LateUpdate");

            Assert.Equal(1L, LabFiles.Game["updates"]);
            Assert.Equal(Time.deltaTime, updated);
        }

        [Fact]
        public void NetworkModeNeedsAReachableHost()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            string reachable = "StandAlone=0\nIP=127.0.0.1\nPort=" + ((IPEndPoint)listener.LocalEndpoint).Port;
            string copyMap = LabFiles.CopyMap(agentSystemIni: reachable);
            LuaAgentSystem.Instance.EnterLuaAgentSystem(copyMap);
            Assert.False(LuaAgentSystem.Instance.StandAlone);
            LuaAgentSystem.Instance.ExitLuaAgentSystem();

            listener.Stop();
            LuaAgentSystem.Instance.EnterLuaAgentSystem(copyMap);
            Assert.True(LuaAgentSystem.Instance.StandAlone);
            Assert.False(LuaAgentSystem.Instance.CheckNet("", 1));
        }
    }
}
