// Stand-in for the lab player (NDVLab, VLabSceneMgr.Interface, VLabObjectMgr): it loads a lab file at
// once, a JSON array of {"guid", "type", "resId", "data"}, and makes each lab object as a plain GameObject.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LitJson;
using NDVLab.LabFramework;
using UnityEngine;
using VLabSceneMgr.Interface;
using VLabObjectMgr;
using Autofac;

namespace VLabSceneMgr.Interface
{
    public interface IVLabLoader
    {
        void LoadLabByPath(string path, Action<string, GameObject> onObject);

        void AddListnerOnLabElementCreated(Action<string, string, string> callback);

        void AddListnerOnLabElementCreated(Action<string, string, string, Action<string>> callback);

        void AddListnerOnGetElementJsonDataByID(Func<string, string> callback);

        void AddListnerOnFinishLoadElement(Action callback);
    }

    public interface IVLabSceneLoader
    {
        void LoadScene(string path, Action onLoaded);

        void UnLoadScene(Action onUnloaded);
    }

    public interface IVLabSceneMgr
    {
        GameObject GetObjectByGuid(string guid);
    }
}

namespace NDVLab
{
    public class LuaCallBack : IVLabLoader, IVLabSceneLoader
    {
        public static LuaCallBack Instance { get; } = new LuaCallBack();

        readonly List<Action<string, string, string>> onCreated = new List<Action<string, string, string>>();
        readonly List<Action<string, string, string, Action<string>>> onCreatedWithAnswer = new List<Action<string, string, string, Action<string>>>();
        readonly List<Func<string, string>> onGetData = new List<Func<string, string>>();
        readonly List<Action> onFinish = new List<Action>();

        public void LoadScene(string path, Action onLoaded) => onLoaded?.Invoke();

        public void UnLoadScene(Action onUnloaded) => onUnloaded?.Invoke();

        public void LoadLabByPath(string path, Action<string, GameObject> onObject)
        {
            JsonData elements = JsonMapper.ToObject(File.ReadAllText(path));
            for (int i = 0; i < elements.Count; i++)
            {
                string guid = (string)elements[i]["guid"];
                string resId = (string)elements[i]["resId"];
                JsonData data = elements[i]["data"];
                string answer = onGetData.Select(get => get(guid)).LastOrDefault(a => !string.IsNullOrEmpty(a));
                if (answer != null)
                    data = JsonMapper.ToObject(answer);
                LabObjectFactory.CreateObject(guid, (int)elements[i]["type"], resId, data, onObject);
                string json = data.ToJson();
                onCreated.ForEach(cb => cb(guid, resId, json));
                onCreatedWithAnswer.ForEach(cb => cb(guid, resId, json, reply => Debug.Log("Lab element " + guid + " answered: " + reply)));
            }
            onFinish.ForEach(cb => cb());
        }

        public void AddListnerOnLabElementCreated(Action<string, string, string> callback) => onCreated.Add(callback);

        public void AddListnerOnLabElementCreated(Action<string, string, string, Action<string>> callback) => onCreatedWithAnswer.Add(callback);

        public void AddListnerOnGetElementJsonDataByID(Func<string, string> callback) => onGetData.Add(callback);

        public void AddListnerOnFinishLoadElement(Action callback) => onFinish.Add(callback);
    }
}

namespace VLabObjectMgr
{
    /// <summary>Makes lab objects and keeps them by guid.</summary>
    public static class LabObjectFactory
    {
        static readonly Dictionary<string, GameObject> objects = new Dictionary<string, GameObject>();

        static GameObject Make(string guid, string name)
        {
            GameObject go = new GameObject(name);
            objects[guid] = go;
            return go;
        }

        public static void CreateObject(string guid, int type, string resId, JsonData data, Action<string, GameObject> callback)
        {
            callback(guid, Make(guid, resId));
        }

        public static void CreateObjectByType(string guid, int type, string agentType, JsonData data, Action<string, GameObject> callback)
        {
            callback(guid, Make(guid, agentType));
        }

        public static void CreateObject(string guid, int type, Action<string, GameObject, string> callback)
        {
            JsonData data = new JsonData();
            data["guid"] = guid;
            data["type"] = type;
            callback(guid, Make(guid, guid), data.ToJson());
        }

        public static void CreateSlaveObject(string masterId, int type, string groupConf, Action<string, GameObject, string> callback)
        {
            GameObject master = DependencyInjection.Container.Resolve<IVLabSceneMgr>().GetObjectByGuid(masterId);
            if (master == null)
            {
                Debug.LogError("CreateSlaveObject: no master object " + masterId);
                return;
            }
            string guid = Guid.NewGuid().ToString();
            callback(guid, Make(guid, master.name + "/" + guid), groupConf);
        }

        public static string[] DestroyLabObject(string[] ids) => ids.Where(objects.ContainsKey).Select(Destroy).ToArray();

        public static string[] DestroyAllLabObject() => objects.Keys.ToArray().Select(Destroy).ToArray();

        static string Destroy(string guid)
        {
            UnityEngine.Object.Destroy(objects[guid]);
            objects.Remove(guid);
            return guid;
        }
    }
}
