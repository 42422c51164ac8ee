/*
 * Checks the LuaAgentSystem host through LateUpdate and OnGUI messages: a frame updates the Lua
 * game, runs the update action and carries out queued destroys; a debug button toggles the agent
 * system; network mode falls back to stand-alone when the server is unreachable.
 */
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
            // The update action receives Time.deltaTime.
            Assert.Equal(Time.deltaTime, updated);
        }

        [Fact]
        public void DelayedDestroyHappensAtTheNextFrame()
        {
            GameObject go = new GameObject("doomed");
            LuaAgentSystem.Instance.AddDelayToDestroy(go);
            // Still alive right after queuing; destruction waits for the next LateUpdate.
            Assert.True(go != null);

            LuaAgentSystem.Instance.gameObject.SendMessage("LateUpdate");

            Assert.True(go == null);
        }

        [Fact]
        public void DebugButtonTurnsTheAgentSystemOffAndOn()
        {
            string copyMap = LabFiles.CopyMap();
            LuaAgentSystem.Instance.EnterLuaAgentSystem(copyMap);
            // The button added at (20, 10) covers this point, so each OnGUI pass after it counts
            // as a click; before it, OnGUI leaves the game running.
            Event.current = new Event { type = EventType.MouseUp, mousePosition = new Vector2(25, 15) };

            LuaAgentSystem.Instance.gameObject.SendMessage("OnGUI");
            Assert.NotNull(LabFiles.Game);

            LuaAgentSystem.Instance.AddDebugButton(new Vector2(20, 10));
            LuaAgentSystem.Instance.gameObject.SendMessage("OnGUI");
            Assert.Null(LabFiles.Game);
            LuaAgentSystem.Instance.gameObject.SendMessage("OnGUI");
            // The second click enters again; actorRuns and commonRuns still at 1 show the scripts
            // ran in a fresh Lua state.
            Assert.NotNull(LabFiles.Game);
            Assert.Equal(1L, LabFiles.Game["actorRuns"]);
            Assert.Equal(1L, LabFiles.Game["commonRuns"]);
        }

        [Fact]
        public void NetworkModeNeedsAReachableHost()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // Port 0 lets the OS pick a free port; the ini then points at the live listener.
            string reachable = "StandAlone=0\nIP=127.0.0.1\nPort=" + ((IPEndPoint)listener.LocalEndpoint).Port;
            string copyMap = LabFiles.CopyMap(agentSystemIni: reachable);
            LuaAgentSystem.Instance.EnterLuaAgentSystem(copyMap);
            Assert.False(LuaAgentSystem.Instance.StandAlone);
            LuaAgentSystem.Instance.ExitLuaAgentSystem();

            listener.Stop();
            // With the listener stopped the same ini can no longer connect, so the host falls back
            // to stand-alone.
            LuaAgentSystem.Instance.EnterLuaAgentSystem(copyMap);
            Assert.True(LuaAgentSystem.Instance.StandAlone);
            Assert.False(LuaAgentSystem.Instance.CheckNet("", 1));

            // An ini with no Port entry also ends stand-alone.
            LuaAgentSystem.Instance.EnterLuaAgentSystem(LabFiles.CopyMap(agentSystemIni: "StandAlone=0\nIP=localhost"));
            Assert.True(LuaAgentSystem.Instance.StandAlone);
        }
    }
}
