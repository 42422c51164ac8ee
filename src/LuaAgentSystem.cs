/*
 * Hosts the Lua agent system in a Unity component. Awake works out the common Lua folders from the
 * static LabObjPackagePath, which must therefore be set first. EnterLuaAgentSystem reads a lab's
 * INI, gathers agent scripts, component configs and extra assemblies, and starts the AgentSystem
 * singleton. LateUpdate ticks that singleton every frame. The Lua game table's OnPreload and
 * OnEnter are called on request, and a debug button can switch the system off and back on.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using NLua;
using UnityEngine;
using AgentSystem;
using IniAnalyze;
using System.Reflection;
using System.IO;

namespace SRVLAdapterVLab
{
    public class LuaAgentSystem : MonoBehaviour
    {
        private string GameModeCongfigPath = "GModeConfig_StanAlone.ini";
        //启动lua的lab路径
        private string CopyPath = "";
        //Lab包下lua的代理路径
        List<string> AgentsPath = new List<string>();
        /// <summary>
        /// A null list is replaced with an empty one in Awake; its entries are copied into the
        /// component config list on every entry.
        /// </summary>
        public static List<string> CommonComponentConfigPathList { get; set; } = null;
        /// <summary>
        /// If still null at Awake, this becomes a one-element list holding the platform's common
        /// resource folder; a list assigned earlier is kept as it is.
        /// </summary>
        public static List<string> RequirePathList { get; set; } = null;

        public static string CommonLuaAgentRootPath { get; set; } = "";
        public static string LabObjPackagePath { get; set; } = "";
        public static string LabObjPackageCommonLuaPath { get; set; } = "";
        /// <summary>
        /// Address and port used whenever the system runs stand-alone or the configured host cannot
        /// be reached.
        /// </summary>
        private const string LocalIP = "127.0.0.1";
        private const int LocalPort = 9888;

        string GamemodePath = "";

        Vector2 DebugBtnPos = Vector2.zero;
        bool IsDebug = false;
	    private bool m_StandAlone = true;

        private Queue<GameObject> ObjsToDestorylist = new Queue<GameObject>();

        //静态引用，通过Instance访问该实例
        public static LuaAgentSystem Instance
        {
            get
            {
                // Lookup order is any loaded component, then a GameObject named LuaAgentSystem,
                // then a new GameObject; only the newly built one is kept across scene loads.
                if(instance == null)
                {
                    instance = FindObjectOfType<LuaAgentSystem>();

                    // With several components present, the error is logged and the first one found
                    // is returned and cached, so later reads skip this check.
                    if(FindObjectsOfType<LuaAgentSystem>().Length > 1)
                    {
                        Debug.LogError("GameFrame More than 1!");
                        return instance;
                    }

                    if(instance == null)
                    {
                        string instanceName = typeof(LuaAgentSystem).Name;
                        GameObject instanceGo = GameObject.Find(instanceName);
                        if(instanceGo == null)
                        {
                            instanceGo = new GameObject(instanceName);
                            DontDestroyOnLoad(instanceGo);
                        }

                        instance = instanceGo.AddComponent<LuaAgentSystem>();
                    }
                }

                return instance;
            }
            private set
            {
                instance = value;
            }
        }

        /// <summary>
        /// Once the host object is destroyed, Unity reports this reference as null, so the next
        /// Instance read finds or builds a new host.
        /// </summary>
        static LuaAgentSystem instance = null;

        public bool StandAlone
        {
            get { return m_StandAlone; }
        }

        //只执行一次，初始化代码路径
        void Awake()
        {
            // Cuts one trailing slash, e.g. "D:/Labs/" becomes "D:/Labs"; backslashes are
            // converted only after this check.
            int pos = LabObjPackagePath.LastIndexOf("/");
            int len = LabObjPackagePath.Length;
            if (pos > 0 && pos == len - 1)
            {
                LabObjPackagePath = LabObjPackagePath.Substring(0, len - 1);
            }
            LabObjPackagePath = LabObjPackagePath.Replace("\\", "/");
            if (RequirePathList == null)
            {
                string requirePath = null;

                // PS4 builds use the VLabCommonLua_PS4 tree and every other platform the
                // VLabCommonLua_PC tree; the same choice is repeated below and in
                // EnterLuaAgentSystem.
                if (Application.platform == RuntimePlatform.PS4)
                    requirePath = LabObjPackagePath + "/VLabCommonLua_PS4/resource/";
                else
                {
                    requirePath = LabObjPackagePath + "/VLabCommonLua_PC/resource/";
                }

                RequirePathList = new List<string>();
                RequirePathList.Add(requirePath);
                
            }

            if (Application.platform == RuntimePlatform.PS4)
            {
                LabObjPackageCommonLuaPath = LabObjPackagePath + "/VLabCommonLua_PS4/";
            }
            else
            {
                LabObjPackageCommonLuaPath = LabObjPackagePath + "/VLabCommonLua_PC/";
            }

            // Searches the whole common folder, resource subfolder included. A wildcard with a
            // three-letter extension can also match longer extensions, so the exact-extension test
            // below keeps only .lua files in any letter case.
            string[] fileNames = Directory.GetFiles(LabObjPackageCommonLuaPath, "*.lua", SearchOption.AllDirectories);
            if (fileNames.Length > 0)
            {
                foreach (string file in fileNames)
                {
                    if (string.Equals(Path.GetExtension(file), ".Lua"
        ,StringComparison.InvariantCultureIgnoreCase))
                    {
                        AgentsPath.Add(file);
                    }
                }
            }

            if (CommonComponentConfigPathList == null)
                CommonComponentConfigPathList = new List<string>();
        }


        void LateUpdate()
        {
            // Objects queued by AddDelayToDestroy go at the next frame.
            while (ObjsToDestorylist.Count > 0)
            {
                Destroy(ObjsToDestorylist.Dequeue());
            }
            // Runs after the queued destroys, and the optional per-frame action then gets the same
            // delta time.
            AgentSystem.AgentSystem.singleton.OnUpdate(Time.deltaTime);
            m_UpdateAction?.Invoke(Time.deltaTime);
        }

        // While debugging, a button at DebugBtnPos turns the agent system off and on again.
        void OnGUI()
        {
            if (!IsDebug)
                return;
            // The label and action follow whether the singleton currently has a game. Disable
            // releases the singleton, while Enable re-enters with the last lab path.
            bool enabled = AgentSystem.AgentSystem.singleton.game != null;
            if (GUI.Button(new Rect(DebugBtnPos.x, DebugBtnPos.y, 160, 40), enabled ? "Disable Lua" : "Enable Lua"))
            {
                if (enabled)
                    DisableAgentSystem();
                else
                    EnableAgentSystem();
            }
        }

        private Action<float> m_UpdateAction;

        /// <summary>
        /// Replaces any earlier action rather than adding to it; null stops the calls.
        /// </summary>
        public void SetUpdateAction(Action<float> action)
        {
            m_UpdateAction = action;
        }

        /// <summary>
        /// With no argument, the button sits at the screen's top-left corner, (0,0).
        /// </summary>
        public void AddDebugButton(Vector2 btnPos = new Vector2())
        {
            IsDebug = true;
            DebugBtnPos = btnPos;
        }
        public void EnableAgentSystem()
        {
            // Re-reads the lab's INI and scripts from CopyPath, so an earlier EnterLuaAgentSystem
            // call must have set that path.
            EnterLuaAgentSystem(CopyPath);
            Debug.Log("Lua was enabled");
        }

        public void DisableAgentSystem()
        {
            AgentSystem.AgentSystem.ReleaseSingleton();
            Debug.Log("Lua was disable");
        }

        System.Collections.IEnumerator DelayRun(Action action, float delayTime)
        {
            yield return new WaitForSeconds(delayTime);

            action?.Invoke();

        }

        public bool HookPreloadFunction(Action completecallback, Action<float> progresscallback)
        {
            // Needs a game, which EnterLuaAgentSystem sets up. OnPreload gets the game table as
            // self plus both callbacks. A false result means the script has no such function, and
            // the caller then runs its completion step itself.
            LuaFunction phandle = AgentSystem.AgentSystem.singleton.game.insTable["OnPreload"] as LuaFunction;
            if (phandle != null)
            {
                phandle.Call(AgentSystem.AgentSystem.singleton.game.insTable, completecallback, progresscallback);
                return true;
            }
            return false;
        }

        public void EnterScene()
        {
            LuaFunction phandle = AgentSystem.AgentSystem.singleton.game.insTable["OnEnter"] as LuaFunction;
            if (phandle != null)
                phandle.Call(AgentSystem.AgentSystem.singleton.game.insTable);
        }

        public void EnterLuaAgentSystem(string copyPath)
        {
            CopyPath = copyPath;
            // Example: copyPath "Labs/Chem" gives roomPath "Labs/Chem/Agent/" and reads
            // "Labs/Chem/Agent/GModeConfig_StanAlone.ini". An AgentGame value of "Game.lua" then
            // gives GamemodePath "Labs/Chem/Agent//Game.lua".
            string roomPath = copyPath + "/Agent/";
            NdGuiPath.AddFairyGUISearchPath(NdGuiPath.GetWWWStreamPath(roomPath), false);
            string gamemodeConfigPath = roomPath + GameModeCongfigPath;
            IniFile commanConfig = new IniFile();
            commanConfig.ParseIni(gamemodeConfigPath, true);
            string ip = LocalIP;
            int port = LocalPort;
            // Each entry starts from the common scripts and configs, so nothing from an earlier
            // entry is registered again.
            List<string> agentsPath = new List<string>(AgentsPath);
            List<string> componentConfigPathList = new List<string>(CommonComponentConfigPathList);
            Dictionary<string, string> ASDict = commanConfig.GetSectionInfo("AgentSystem");
            foreach (KeyValuePair<string, string> keyValue in ASDict)
            {
                // Empty values are skipped. GamemodePath and m_StandAlone are fields, so keys
                // missing from this INI keep the values from a previous entry.
                if (!string.IsNullOrEmpty(keyValue.Value))
                {
                    switch (keyValue.Key)
                    {
                        case "AgentGame":
                            GamemodePath = roomPath + "/" + keyValue.Value;
                            break;

                        case "AgentComp":
                            componentConfigPathList.Add(roomPath + "/" + keyValue.Value);
                            break;

                        case "AgentActorList":
                            // Only the folder's top level is scanned, and its scripts follow the
                            // common ones in the list.
                            string[] Paths = Directory.GetFiles(roomPath + "/" + keyValue.Value + "/", "*.lua", SearchOption.TopDirectoryOnly);
                            if (Paths == null)
                                continue;
                            agentsPath.AddRange(Paths);
                            break;

                        case "StandAlone":
                            // Any value other than "0", such as "1" or "no", means stand-alone.
                            m_StandAlone = keyValue.Value != "0";
                            break;

						case "IP":
							ip = keyValue.Value;
							break;

						case "Port":
							// A value that is not a number sets port to 0, because TryParse writes
							// 0 on failure.
							int.TryParse(keyValue.Value, out port);
							break;

						default:
                            break;
                    }
                }
            }

			// Stand-alone, or a host that cannot be reached, runs on the local address and port;
			// IP and Port count only when StandAlone is "0", wherever they stand in the section.
			if (m_StandAlone || !CheckNet(ip, port))
			{
				m_StandAlone = true;
				ip = LocalIP;
				port = LocalPort;
			}
			//取得所有需要的Agent配置文件
			List<Assembly> assemblyList = new List<Assembly>();
            IniFile aseDllIniFile = new IniFile();
            // Count says how many assemblies to load, and keys ASEDllName1 through
            // ASEDllName{Count} name them; e.g. Count=2 reads ASEDllName1 and ASEDllName2. A
            // missing or non-numeric Count loads none.
            aseDllIniFile.ParseIni(Application.streamingAssetsPath + "/Config/ASEDllConfig.ini");
            string tmpValue = aseDllIniFile.GetString("ASEDllConfig", "Count");
            int count = 0;
            if (int.TryParse(tmpValue, out count))
            {
                for (int i = 1; i <= count; i++)
                {
                    string tmpConfigValue = aseDllIniFile.GetString("ASEDllConfig", "ASEDllName" + i);
                    if (!String.IsNullOrEmpty(tmpConfigValue))
                    {
                        Assembly tmpAssembly = Assembly.Load(tmpConfigValue);
                        if (tmpAssembly != null)
                        {
                            assemblyList.Add(tmpAssembly);
                        }
                    }
                }
            }
            //------------------------加载框架代码-----------------------------------------------
            string luacommpath = LabObjPackagePath + "/VLabCommonLua_PC/resource/";
            if (Application.platform == RuntimePlatform.PS4)
            {
                luacommpath = LabObjPackagePath + "/VLabCommonLua_PS4/resource/";
            }

            string[] luaAgents = Directory.GetFiles(luacommpath, "*.lua", SearchOption.AllDirectories);
            // Awake has already collected these scripts with the rest of the common folder.
            if (luaAgents != null)
                foreach (string luaAgent in luaAgents)
                    if (!agentsPath.Exists(path => Path.GetFullPath(path) == Path.GetFullPath(luaAgent)))
                        agentsPath.Add(luaAgent);

            // Every AgentClassConfig.xml under the resource folder is added after the common
            // configs and any AgentComp entry.
            string[] xmls = Directory.GetFiles(luacommpath, "AgentClassConfig.xml", SearchOption.AllDirectories);
            if (xmls != null)
                componentConfigPathList.AddRange(xmls);
            //-------------------------------Agent代码注册才结束------------
            AgentSystem.AgentSystem.singleton.Init(GamemodePath, agentsPath.ToArray(), componentConfigPathList, assemblyList, false, RequirePathList, m_StandAlone, ip, port);
        }

		public bool CheckNet(string ipAddress, int portNum)
		{
            if (String.IsNullOrEmpty(ipAddress))
                return false;
			// A host name or a malformed address gives false too.
			IPAddress ip;
			if (!IPAddress.TryParse(ipAddress, out ip))
				return false;
			try
			{
				IPEndPoint ipEndpoint = new IPEndPoint(ip, portNum);
				// This is a blocking IPv4 TCP connect. An IPv6 address parses but cannot be used
				// with this socket, and that failure, a refused connection or any other exception
				// gives false.
				using (Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
				{
					socket.Connect(ipEndpoint);
					socket.Close();
				}
				return true;
			}
			catch
			{
				return false;
			}
		}

        /// <summary>
        /// 退出lua代理系统，清除可能会遗留下来的各种Agent脚本
        /// </summary>
        public void ExitLuaAgentSystem()
        {
            // The host GameObject is destroyed too, so the next Instance read adds a fresh
            // component whose Awake collects the common scripts again.
            AgentSystem.AgentSystem.ReleaseSingleton();
            Destroy(gameObject);
        }
        
        private static byte[] ReadWWWFileToByte(string filePath)
        {
            WWW www = new WWW(filePath);
            float fTimeWaitWWW = 5.0f;
            float startTime = Time.time;
            while (!www.isDone)
            {
                if (Time.time - startTime > fTimeWaitWWW)
                {
                    Debug.LogError("ReadWWWFileToString TimeOut! File:" + filePath);
                    return null;
                }
            }

            string errMsg = www.error;

            if (!string.IsNullOrEmpty(errMsg))
            {
                Debug.LogErrorFormat("Error:{0}; Path:{1}.", errMsg, filePath);
                return null;
            }
			return www.bytes;
		}

        private static string GetWWWStreamPath(string path)
        {
            string streamPath = "";
            if (path.Contains("jar:file://"))
            {
                streamPath = path;
            }
            else
            {
                streamPath = "file:///" + path;
            }

            return streamPath;
        }

        public void AddDelayToDestroy(GameObject go)
        {
            ObjsToDestorylist.Enqueue(go);
        }
    }
}
