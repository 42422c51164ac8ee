// Stand-in for the Lua agent framework (AgentSystem, ASETool): it runs the agent and game scripts in a
// real Lua state through NLua and keeps the agents by guid. Its network mode (a game server) is not
// rebuilt: the address is kept, nothing more.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using NLua;
using UnityEngine;

namespace AgentSystem
{
    public class AgentSystem
    {
        static AgentSystem instance;

        public static AgentSystem singleton => instance ?? (instance = new AgentSystem());

        Lua lua;

        public AgentManager manager { get; } = new AgentManager();

        /// <summary>Null until Init has run the game script.</summary>
        public AgentGame game { get; private set; }

        public bool standAlone { get; private set; } = true;
        public string ip { get; private set; }
        public int port { get; private set; }

        public static void ReleaseSingleton()
        {
            instance?.lua?.Dispose();
            instance = null;
        }

        public void Init(string gamePath, string[] agentPaths, List<string> componentConfigs, List<Assembly> assemblies,
            bool flag, List<string> requirePaths, bool standAlone, string ip, int port)
        {
            lua?.Dispose();
            lua = new Lua();
            lua.RegisterFunction("print", typeof(Debug).GetMethod(nameof(Debug.Log)));
            lua["package.path"] = string.Concat(requirePaths.Select(p => p + "?.lua;")) + lua["package.path"];
            foreach (string agentPath in agentPaths)
                lua.DoFile(agentPath);
            game = new AgentGame { insTable = lua.DoFile(gamePath)?.FirstOrDefault() as LuaTable };
            this.standAlone = standAlone;
            this.ip = ip;
            this.port = port;
        }

        public void OnUpdate(float deltaTime)
        {
            LuaTable table = game?.insTable;
            (table?["OnUpdate"] as LuaFunction)?.Call(table, deltaTime);
        }
    }

    public class AgentGame
    {
        /// <summary>The table that the game script returns.</summary>
        public LuaTable insTable;
    }

    public class Agent
    {
        public string guid;
        public GameObject agentObj;
    }

    public class AgentManager
    {
        internal readonly Dictionary<string, Agent> Agents = new Dictionary<string, Agent>();

        public Agent GetAgentByGuid(string guid) => guid != null && Agents.TryGetValue(guid, out Agent agent) ? agent : null;

        public void DestroyAgent(Agent agent) => Agents.Remove(agent.guid);
    }

    public static class NdGuiPath
    {
        public static readonly List<string> FairyGUISearchPaths = new List<string>();

        public static void AddFairyGUISearchPath(string path, bool flag) => FairyGUISearchPaths.Add(path);

        public static string GetWWWStreamPath(string path) => "file:///" + path;
    }
}

namespace ASETool
{
    public static class AgentManagerExtension
    {
        /// <summary>Keeps an agent for guid holding go, not yet bound to a Lua agent.</summary>
        public static void AddUnbindGameObject(AgentSystem.AgentManager manager, string guid, GameObject go)
        {
            manager.Agents[guid] = new AgentSystem.Agent { guid = guid, agentObj = go };
        }

        public static void DestroyAllEntity(AgentSystem.AgentManager manager) => manager.Agents.Clear();
    }
}
