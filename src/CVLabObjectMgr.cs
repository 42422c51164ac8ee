/*
 * Registered as a singleton, it implements the object loader interface by handing every call, with
 * its arguments and callbacks unchanged, to LabObjectFactory. Any asynchrony, callback timing or
 * returned id list therefore comes from the factory.
 */
using System;
using Autofac;
using UnityEngine;
using VLabObjectMgr;
using LitJson;

namespace SRVLAdapterVLab
{
    [Register(Singleton = true)]
    public class CVLabObjectMgr : IVLabObjectLoader
    {
        /// <summary>
        /// The two CreateLabObject overloads differ in their callbacks. This one takes a resource
        /// id and Lua agent data and reports only the id and object; the other also reports a
        /// string from the factory.
        /// </summary>
        public void CreateLabObject(string guid, int labObjType, string resId, JsonData luaAgent, Action<string, GameObject> callback)
        {
            LabObjectFactory.CreateObject(guid, labObjType, resId, luaAgent, callback);
        }

        public void CreateLabObject(string guid, int labObjType, Action<string, GameObject, string> callback)
        {
            LabObjectFactory.CreateObject(guid, labObjType, callback);
        }

        public void CreateSlaveObject(string masterId, int labObjType, string groupConf, Action<string, GameObject, string> callback)
        {
            LabObjectFactory.CreateSlaveObject(masterId, labObjType, groupConf, callback);
        }

        public void CreateLabObjectByType(string guid, int labObjType, string resId, LitJson.JsonData luaAgent, Action<string, UnityEngine.GameObject> callback)
        {
            LabObjectFactory.CreateObjectByType(guid, labObjType, resId, luaAgent, callback);
        }

        public string[] DestroryLabObject(string[] ids)
        {
            return LabObjectFactory.DestroyLabObject(ids);
        }

        public string[] DestroryAllLabObject()
        {
            return LabObjectFactory.DestroyAllLabObject();
        }
    }
}
