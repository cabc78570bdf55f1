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

        /// <summary>
        /// Name and Version are dropped here, while the real attribute keeps them as properties
        /// beside the GUID.
        /// </summary>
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
        private readonly string path;
        private readonly Dictionary<string, string> fileValues = new Dictionary<string, string>();
        private readonly List<string> lines = new List<string>();
        private string lastSection;

        /// <summary>
        /// Read the values that the file already holds, by section and key
        /// </summary>
        public ConfigFile(string path)
        {
            this.path = path;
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
                    fileValues[section + "\n" + text.Substring(0, split).Trim()] = text.Substring(split + 1).Trim();
                }
            }
        }

        /// <summary>
        /// Take the file's value for this key, else the default, and write the file with every bound setting
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            // Binding the same section and key twice gives a second entry here and writes it
            // twice, whereas BepInEx returns the entry it already holds.
            var entry = new ConfigEntry<T> { Value = defaultValue };
            if (fileValues.TryGetValue(section + "\n" + key, out string text))
            {
                entry.Value = (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
            }

            if (section != lastSection)
            {
                lines.Add("[" + section + "]");
                lastSection = section;
            }
            lines.Add("");
            lines.Add("# " + description);
            lines.Add(key + " = " + Convert.ToString(entry.Value, CultureInfo.InvariantCulture));
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllLines(path, lines);
            return entry;
        }
    }
}
