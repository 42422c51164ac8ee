/*
 * Implements ILabLoader by forwarding each call to LuaCallBack.Instance, taken as an IVLabLoader.
 * The calls cover loading a lab by path and registering listeners for element creation, element
 * JSON lookup and load completion.
 */
using System;
using Autofac;
using UnityEngine;
using NDVLab;
using ASETool;
using AgentSystem;
using VLabSceneMgr.Interface;

namespace SRVLAdapterVLab
{
    [Register(Singleton = true)]
    public class CVLabSceneMgr : ILabLoader
    {
        public void LoadLabByPath(string path)
        {
            // The instance is used without a null check, so the loader must exist before any of
            // these methods run.
            IVLabLoader callBackInstance = LuaCallBack.Instance;
            Debug.Log("=======LoadLabByPath :" + path);
            callBackInstance.LoadLabByPath(path, (guid, go) =>
            {
                // Each element the loader reports is added to the agent manager as an unbound
                // object under its guid.
                AgentManagerExtension.AddUnbindGameObject(AgentSystem.AgentSystem.singleton.manager, guid, go);
            });
        }

        public void AddListnerOnLabElementCreated(Action<string, string, string> callback)
        {
            IVLabLoader callBackInstance = LuaCallBack.Instance;
            callBackInstance.AddListnerOnLabElementCreated(callback);
        }

        public void AddListnerOnLabElementCreated(Action<string, string, string, Action<string>> callback)
        {
            IVLabLoader callBackInstance = LuaCallBack.Instance;
            callBackInstance.AddListnerOnLabElementCreated(callback);
        }

        public void AddListnerOnGetElementJsonDataByID(Func<string, string> callback)
        {
            IVLabLoader callBackInstance = LuaCallBack.Instance;
            callBackInstance.AddListnerOnGetElementJsonDataByID(callback);
        }

        public void AddListnerOnFinishLoadElement(Action callback)
        {
            IVLabLoader callBackInstance = LuaCallBack.Instance;
            callBackInstance.AddListnerOnFinishLoadElement(callback);
        }
    }
}
