/*
 * Contract for creating lab objects, including slave objects under a master id, and destroying
 * some or all of them. Creation results come back through callbacks carrying the object's id and
 * GameObject.
 */
using System;
using UnityEngine;
using LitJson;

namespace SRVLAdapterVLab
{
    public interface IVLabObjectLoader
    {
        void CreateLabObject(string guid, int type, string key, JsonData jsonData, Action<string, GameObject> callback);
        //新版只有类型guid和要回调的
        void CreateLabObject(string guid, int type, Action<string, GameObject, string> callback);

        void CreateLabObjectByType(string guid, int type, string key, JsonData luagent, Action<string, GameObject> callback);

        void CreateSlaveObject(string masterId, int labObjType, string groupConf, Action<string, GameObject, string> callback);

        string[] DestroryLabObject(string[] ids);

        string[] DestroryAllLabObject();
    }
}
