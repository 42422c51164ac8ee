/*
 * Drives the adapter from a console host: enters a copy map, runs one frame by sending LateUpdate
 * to the agent host, loads a lab while collecting each created element's guid, looks each guid up,
 * then destroys all lab objects and exits the copy map.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Autofac;
using NDVLab.LabFramework;

namespace SRVLAdapterVLab.Example
{
    /// <summary>
    /// The host's part: enters a copy map, runs one frame, loads a lab, then tears everything down.
    /// Arguments: [copy-map folder] [lab file]; without them, the shipped sample.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            string sample = Path.Combine(AppContext.BaseDirectory, "sample");
            // Relative arguments are resolved against the current directory; with no arguments
            // both paths fall back to the sample folder next to the executable.
            string copyMapPath = args.Length > 0 ? Path.GetFullPath(args[0]) : Path.Combine(sample, "CopyMap");
            string labPath = args.Length > 1 ? Path.GetFullPath(args[1]) : Path.Combine(sample, "lab.json");

            // Set before anything touches LuaAgentSystem, because its first instance looks for the
            // common Lua package under this folder.
            LuaAgentSystem.LabObjPackagePath = sample;
            CCopyMapManager copyMap = new CCopyMapManager();
            bool entered = copyMap.EnterCopyMap(copyMapPath, () => Console.WriteLine("Copy map loaded: " + copyMapPath));
            Console.WriteLine("EnterCopyMap returned " + entered);

            Console.WriteLine("Running one frame");
            LuaAgentSystem.Instance.gameObject.SendMessage("LateUpdate");

            List<string> guids = new List<string>();
            ILabLoader labLoader = DependencyInjection.Container.Resolve<ILabLoader>();
            labLoader.AddListnerOnLabElementCreated((guid, resId, data) =>
            {
                Console.WriteLine("Lab element created: " + guid + " (" + resId + ") " + data);
                // Filled while LoadLabByPath runs, so the lookups below see every element.
                guids.Add(guid);
            });
            labLoader.AddListnerOnFinishLoadElement(() => Console.WriteLine("Lab loaded: " + labPath));
            labLoader.LoadLabByPath(labPath);

            IVLabSceneEntityMgr entities = DependencyInjection.Container.Resolve<IVLabSceneEntityMgr>();
            foreach (string guid in guids)
                Console.WriteLine("GetByGuid(" + guid + "): " + entities.GetByGuid(guid)?.name);
            Console.WriteLine("Destroyed: " + string.Join(", ", entities.DestroryAllLabObject()));

            copyMap.ExitCopyMap();
            Console.WriteLine("Copy map exited");
        }
    }
}
