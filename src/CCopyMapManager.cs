/*
 * Enters and leaves a copy map. Entering asks the scene loader to load the scene at a path, then
 * starts the Lua agent system on that same path, runs the script's optional OnPreload hook and
 * then its OnEnter. Leaving shuts the agent system down, clears all entities and unloads the
 * scene. The exit callback is called once unloading finishes.
 */
using System;
using SRCopyMapPlayer;
using UnityEngine;
using ASETool;
using AgentSystem;
using NLua;
using NDVLab;
using VLabSceneMgr.Interface;

namespace SRVLAdapterVLab
{
    public class CCopyMapManager : ICopyMapManager
    {
        System.Action onLoadFinish = null;
        protected System.Action _exitFinish;

        string _mainPath;

        //场景加载完成
        private void OnSceneLoaded()
        {
            // LoadLua runs before the caller's callback. When the script defines OnPreload,
            // OnEnter waits for that hook, so the callback can fire before OnEnter has run.
            this.LoadLua();
            if(null != this.onLoadFinish)
            {
                this.onLoadFinish();
            }
        }

        //场景卸载完成
        private void OnUnSceneLoaded()
        {
            if(null != this._exitFinish)
            {
                this._exitFinish();
            }
        }
        
        public bool EnterCopyMap(string path, System.Action OnLoadFinish = null)
        {
            // A null callback keeps whichever one an earlier call stored.
            if(null != OnLoadFinish)
            {
                this.onLoadFinish = OnLoadFinish;
            }

            this._mainPath = path;

            IVLabSceneLoader callBackInstance = LuaCallBack.Instance;
            if(null != callBackInstance)
            {
                callBackInstance.LoadScene(path, OnSceneLoaded);
            }
            // Returns true even when no scene loader is available and nothing gets loaded.
            return true;
        }

        public void ExitCopyMap()
        {
            LuaAgentSystem.Instance.ExitLuaAgentSystem();
            AgentManagerExtension.DestroyAllEntity(AgentSystem.AgentSystem.singleton.manager);

            IVLabSceneLoader callBackInstance = LuaCallBack.Instance;
            if(null != callBackInstance)
            {
                callBackInstance.UnLoadScene(OnUnSceneLoaded);
            }
        }

        protected void LoadLua()
        {
            SRSceneEntityService.Init(null);
            LuaAgentSystem.Instance.EnterLuaAgentSystem(this._mainPath);
          
            if (!LuaAgentSystem.Instance.HookPreloadFunction(LoadFinish, null))
            {
                LoadFinish();
            }
        }

        private void LoadFinish()
        {
            LuaAgentSystem.Instance.AddDebugButton();
            LuaAgentSystem.Instance.EnterScene();
        }
    }
}
