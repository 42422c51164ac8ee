/*
 * Contract for loading a lab by path and registering callbacks for element creation, element JSON
 * lookup by id, and load completion.
 */
using System;
using UnityEngine;


namespace SRVLAdapterVLab
{
    public interface ILabLoader
    {
        void LoadLabByPath(string path);

        void AddListnerOnLabElementCreated(Action<string, string, string> callback);

        void AddListnerOnLabElementCreated(Action<string, string, string,Action<string>> callback);

        void AddListnerOnGetElementJsonDataByID(Func<string, string> callback);

        void AddListnerOnFinishLoadElement(Action callback);
    }
}
