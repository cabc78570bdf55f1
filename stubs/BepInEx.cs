// Stand-in for BepInEx, the plug-in loader: only the members that the plug-in calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using BepInEx.Configuration;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID { get; }

        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInProcess : Attribute
    {
        public BepInProcess(string ProcessName)
        {
        }
    }

    public class BaseUnityPlugin : MonoBehaviour
    {
        /// <summary>
        /// The plug-in's settings, in BepInEx/config/GUID.cfg under the program's folder
        /// </summary>
        public ConfigFile Config { get; }

        public BaseUnityPlugin()
        {
            string guid = GetType().GetCustomAttribute<BepInPlugin>().GUID;
            Config = new ConfigFile(Path.Combine(AppContext.BaseDirectory, "BepInEx", "config", guid + ".cfg"));
        }
    }
}

namespace BepInEx.Configuration
{
    public class ConfigEntry<T>
    {
        public T Value { get; internal set; }
    }

    public class ConfigFile
    {
        private readonly string m_path;
        private readonly Dictionary<string, string> m_fileValues = new Dictionary<string, string>();
        private readonly List<string> m_lines = new List<string>();
        private string m_lastSection;

        /// <summary>
        /// Read the values that the file already holds, by section and key
        /// </summary>
        public ConfigFile(string path)
        {
            m_path = path;
            if (!File.Exists(path)) return;
            string section = "";
            foreach (string line in File.ReadAllLines(path))
            {
                string text = line.Trim();
                if (text.StartsWith("[") && text.EndsWith("]"))
                {
                    section = text.Substring(1, text.Length - 2);
                }
                else if (!text.StartsWith("#") && text.Contains("="))
                {
                    int split = text.IndexOf('=');
                    m_fileValues[section + "\n" + text.Substring(0, split).Trim()] = text.Substring(split + 1).Trim();
                }
            }
        }

        /// <summary>
        /// Take the file's value for this key, else the default, and write the file with every bound setting
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            var entry = new ConfigEntry<T> { Value = defaultValue };
            if (m_fileValues.TryGetValue(section + "\n" + key, out string text))
            {
                entry.Value = (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
            }

            if (section != m_lastSection)
            {
                m_lines.Add("[" + section + "]");
                m_lastSection = section;
            }
            m_lines.Add("");
            m_lines.Add("# " + description);
            m_lines.Add(key + " = " + Convert.ToString(entry.Value, CultureInfo.InvariantCulture));
            Directory.CreateDirectory(Path.GetDirectoryName(m_path));
            File.WriteAllLines(m_path, m_lines);
            return entry;
        }
    }
}
