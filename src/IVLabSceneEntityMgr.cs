/*
 * Contract for scene-level lab object management. Objects are created by lab guid, agent type,
 * enum type or as slaves of a master, destroyed by id or all at once, and found by guid.
 */
using System;
using UnityEngine;
using LitJson;
namespace SRVLAdapterVLab
{
    public interface IVLabSceneEntityMgr
    {
        GameObject CreateByLabGuid(string guid, string labGuid, int enumType, JsonData jsonData);

        GameObject CreateByAgentType(string guid, string agentType, int enumType, JsonData luagent);

        GameObject CreateByEnumType(string guid, int enumType, Action<string, string> callback);

        GameObject CreateSlaveObject(string masterId, int labObjType, string groupConf, Action<string, GameObject, string> callback);

        string[] DestroryLabObject(string[] ids);

        string[] DestroryAllLabObject();

        GameObject GetByGuid(string guid);
    }
}
