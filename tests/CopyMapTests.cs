/*
 * Checks the copy-map lifecycle on Lua files written by LabFiles: EnterCopyMap runs preload, actor
 * scripts and the common package, then OnEnter, then the finish callback; a game without OnPreload
 * is still entered.
 */
using System;
using Xunit;

namespace SRVLAdapterVLab.Tests
{
    public class CopyMapTests
    {
        [Fact]
        public void EnterPreloadsEntersThenFinishes_ExitMakesTheNextHostNew()
        {
            CCopyMapManager copyMap = new CCopyMapManager();
            bool enteredBeforeFinish = false;

            // The callback reads 'entered' when it fires, so true proves OnEnter ran before it.
            Assert.True(copyMap.EnterCopyMap(LabFiles.CopyMap(), () => enteredBeforeFinish = LabFiles.Game["entered"] is true));

            Assert.True(enteredBeforeFinish);
            Assert.Equal(true, LabFiles.Game["preloaded"]);
            Assert.Equal(true, LabFiles.Game["actorLoaded"]);
            Assert.Equal(1L, LabFiles.Game["commonRuns"]);
            LuaAgentSystem host = LuaAgentSystem.Instance;
            copyMap.ExitCopyMap();
            // Uses == so a destroyed host compares equal to null; ExitCopyMap destroyed it and
            // Instance then builds a new one.
            Assert.True(host == null);
            Assert.NotSame(host, LuaAgentSystem.Instance);
            LuaAgentSystem.Instance.ExitLuaAgentSystem();
        }

        [Fact]
        public void GameWithoutOnPreloadIsEnteredAllTheSame()
        {
            CCopyMapManager copyMap = new CCopyMapManager();
            bool finished = false;

            copyMap.EnterCopyMap(LabFiles.CopyMap(preload: false), () => finished = true);

            Assert.True(finished);
            Assert.Equal(true, LabFiles.Game["entered"]);
            copyMap.ExitCopyMap();
        }
    }
}
