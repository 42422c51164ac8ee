/*
 * Creates and destroys lab objects and keeps the agent manager in step with them. Each create asks
 * the container's IVLabObjectLoader for the object. In its callback, it registers the resulting
 * GameObject with the agent manager as an unbound object under the guid the loader reports.
 * Destroying removes matching agents first and then lets the loader destroy the objects. Lookups
 * go through the agent manager, not the loader.
 */
using Autofac;
using UnityEngine;
using VLabSceneMgr.Interface;
using ASETool;
using NDVLab.LabFramework;
using AgentSystem;
using LitJson;

namespace SRVLAdapterVLab
{
    [Register(Singleton = true)]
    public class CVLabSceneEntityMgr : IVLabSceneEntityMgr,IVLabSceneMgr
    {
        public GameObject CreateByLabGuid(string guid, string labGuid, int enumType, JsonData jsonData)
        {
            // vlgo is set only inside the callback, so the object is returned only when the loader
            // calls back before CreateLabObject returns. A later callback still registers the
            // object, but the caller has already received null.
            GameObject vlgo = null;
            DependencyInjection.Container.Resolve<IVLabObjectLoader>().CreateLabObject(guid, enumType, labGuid, jsonData, (guid1, gameobject) =>
            {
                AgentManagerExtension.AddUnbindGameObject(AgentSystem.AgentSystem.singleton.manager, guid1, gameobject);
                vlgo = gameobject;
            });
            return vlgo;
        }

        public GameObject CreateByAgentType(string guid,string agentType, int labObjType, JsonData luagent)
        {
            GameObject vlgo = null;
            DependencyInjection.Container.Resolve<IVLabObjectLoader>().CreateLabObjectByType(guid, labObjType, agentType, luagent, (guid1, gameobject) =>
            {
                AgentManagerExtension.AddUnbindGameObject(AgentSystem.AgentSystem.singleton.manager, guid1, gameobject);
                vlgo = gameobject;
            });
            return vlgo;
        }

        public GameObject CreateByEnumType(string guid, int labObjType, System.Action<string, string> callback)
        {
            GameObject vlgo = null;

            DependencyInjection.Container.Resolve<IVLabObjectLoader>().CreateLabObject(guid, labObjType, 
                (guid1, gameobject, jsonData) =>
                {
                    AgentManagerExtension.AddUnbindGameObject(AgentSystem.AgentSystem.singleton.manager, guid1, gameobject);
                    vlgo = gameobject;
                    // The caller's callback gets the guid passed in here, not guid1 from the
                    // loader, together with the string data the loader supplies.
                    callback?.Invoke(guid, jsonData);
                });
            return vlgo;
        }

        public GameObject CreateSlaveObject(string masterId, int labObjType, string groupConf, System.Action<string, GameObject, string> callback)
        {
            GameObject vlgo = null;
            DependencyInjection.Container.Resolve<IVLabObjectLoader>().CreateSlaveObject(masterId, labObjType, groupConf,
                (guid, go, jsonData) =>
                {
                    AgentManagerExtension.AddUnbindGameObject(AgentSystem.AgentSystem.singleton.manager, guid, go);
                    vlgo = go;
                    callback?.Invoke(guid, go, jsonData);
                });
            return vlgo;
        }

        public string[] DestroryLabObject(string[] ids)
        {
            // Null or empty input returns an empty array without calling the loader.
            if(ids == null || ids.Length < 1)
            {
                return new string[0];
            }

            foreach(string id in ids)
            {
                // Ids with no agent are skipped here but are still passed to the loader below.
                Agent agent = AgentSystem.AgentSystem.singleton.manager.GetAgentByGuid(id);
                if(agent != null)
                {
                    AgentSystem.AgentSystem.singleton.manager.DestroyAgent(agent);
                }
            }

            return DependencyInjection.Container.Resolve<IVLabObjectLoader>().DestroryLabObject(ids);
        }

        public string[] DestroryAllLabObject()
        {
            // All entities are removed before the loader destroys its objects, the same order as
            // the per-id path.
            AgentManagerExtension.DestroyAllEntity(AgentSystem.AgentSystem.singleton.manager);

            return DependencyInjection.Container.Resolve<IVLabObjectLoader>().DestroryAllLabObject();
        }

        public GameObject GetByGuid(string guid)
        {
            var agent = AgentSystem.AgentSystem.singleton.manager.GetAgentByGuid(guid);

            // Only objects known to the agent manager are found; one whose creation callback never
            // ran gives null.
            if (agent != null)
                return agent.agentObj;
            else
                return null;
        }

        public GameObject GetObjectByGuid(string guid)
        {
            return GetByGuid(guid);
        } 
    }
}
