using System;
using System.IO;
using Xunit;

// The code under test keeps singletons.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SRVLAdapterVLab.Tests
{
    /// <summary>Writes the common Lua package, copy maps and lab files to a temporary folder.</summary>
    static class LabFiles
    {
        public static readonly string Root = Directory.CreateTempSubdirectory("srvlab").FullName;

        /// <summary>Runs before any test, so that the first LuaAgentSystem finds the common Lua package.</summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void WriteCommonLuaPackage()
        {
            Write("VLabCommonLua_PC/resource/Common.lua", "Common = { loaded = true, runs = (Common and Common.runs or 0) + 1 }");
            LuaAgentSystem.LabObjPackagePath = Root;
        }

        public static string Write(string relativePath, string text)
        {
            string path = Path.Combine(Root, relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        /// <summary>A copy map whose game table records what it was called with.</summary>
        public static string CopyMap(bool preload = true, string agentSystemIni = "StandAlone=1")
        {
            string path = Path.Combine(Root, Guid.NewGuid().ToString());
            Write(path + "/Agent/GModeConfig_StanAlone.ini", "[AgentSystem]\nAgentGame=Game.lua\nAgentActorList=Actor\n" + agentSystemIni);
            Write(path + "/Agent/Actor/Actor.lua", "ActorLoaded = Common.loaded ActorRuns = (ActorRuns or 0) + 1");
            Write(path + "/Agent/Game.lua", "local Game = { actorLoaded = ActorLoaded, commonRuns = Common.runs, actorRuns = ActorRuns }\n"
                + (preload ? "function Game:OnPreload(complete, progress) self.preloaded = true complete() end\n" : "")
                + "function Game:OnEnter() self.entered = true end\n"
                + "function Game:OnUpdate(deltaTime) self.updates = (self.updates or 0) + 1 end\n"
                + "return Game");
            return path;
        }

        public static NLua.LuaTable Game => AgentSystem.AgentSystem.singleton.game?.insTable;
    }
}
