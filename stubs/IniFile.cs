// Stand-in for the ini reader (IniAnalyze) that src/ uses, over the served package ini-parser-netstandard.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using IniParser;
using IniParser.Model;

namespace IniAnalyze
{
    public class IniFile
    {
        IniData data = new IniData();

        /// <summary>A missing file leaves the ini empty.</summary>
        public void ParseIni(string path, bool flag = false)
        {
            if (File.Exists(path))
                data = new FileIniDataParser().ReadFile(path);
        }

        /// <summary>The section's keys in file order; empty where the section is missing.</summary>
        public Dictionary<string, string> GetSectionInfo(string section)
        {
            var info = new Dictionary<string, string>();
            foreach (KeyData key in data.Sections[section] ?? Enumerable.Empty<KeyData>())
                info[key.KeyName] = key.Value;
            return info;
        }

        /// <summary>Null where the key is missing.</summary>
        public string GetString(string section, string key) => data.Sections[section]?[key];
    }
}
