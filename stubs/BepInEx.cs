// Stand-in for the mod loader (BepInEx 5): the plugin attributes, BaseUnityPlugin with its Logger and
// Config, a log source that prints to standard output, and a config file that is really read from
// and written to <Paths.ConfigPath>/<GUID>.cfg. Loading a plugin is the host's part:
// new GameObject(...).AddComponent<ThePlugin>().
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version)
        {
            // Version is dropped in this stub, while BepInEx keeps it as the plugin's Version.
            this.GUID = GUID;
            this.Name = Name;
        }

        public string GUID { get; }
        public string Name { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInIncompatibility : Attribute
    {
        /// <summary>
        /// The GUID is ignored in this stub, while the BepInEx chainloader refuses to load a plugin
        /// when a plugin it names is present.
        /// </summary>
        public BepInIncompatibility(string IncompatibilityGUID)
        {
        }
    }

    public static class Paths
    {
        // BepInEx/config under the working folder unless set.
        public static string ConfigPath { get; set; } = Path.Combine("BepInEx", "config");
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            BepInPlugin info = GetType().GetCustomAttribute<BepInPlugin>();
            Logger = new ManualLogSource(info.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, info.GUID + ".cfg"));
        }

        protected ManualLogSource Logger { get; }

        public ConfigFile Config { get; }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        private readonly string _sourceName;

        public ManualLogSource(string sourceName)
        {
            _sourceName = sourceName;
        }

        public void LogInfo(object data) => Log("Info", data);

        public void LogWarning(object data) => Log("Warning", data);

        public void LogError(object data) => Log("Error", data);

        private void Log(string level, object data) => Console.WriteLine($"[{level,-7}:{_sourceName}] {data}");
    }
}

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        private readonly string _path;
        // Values read from the file, by section and key.
        private readonly Dictionary<string, string> _fileValues = new Dictionary<string, string>();
        private readonly List<(string Section, string Key, string Description, Func<string> Value)> _entries =
            new List<(string, string, string, Func<string>)>();

        public ConfigFile(string path)
        {
            _path = path;
            if (!File.Exists(path)) return;
            string section = "";
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                int eq = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2).Trim();
                else if (!line.StartsWith("#") && eq > 0) _fileValues[section + "\n" + line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            return Bind(section, key, defaultValue, new ConfigDescription(description));
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription)
        {
            ConfigEntry<T> entry = new ConfigEntry<T>(configDescription.AcceptableValues);
            entry.Value = _fileValues.TryGetValue(section + "\n" + key, out string text)
                ? (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture)
                : defaultValue;
            _entries.Add((section, key, configDescription.Description, () => ToText(entry.Value)));
            Save();
            return entry;
        }

        private static string ToText(object value)
        {
            string text = Convert.ToString(value, CultureInfo.InvariantCulture);
            return value is bool ? text.ToLowerInvariant() : text;
        }

        // Writes every bound entry, grouped under its section in the order first bound.
        private void Save()
        {
            // The written file lacks the header line and the setting-type and default-value
            // comment lines that BepInEx writes.
            List<string> lines = new List<string>();
            List<string> sections = new List<string>();
            foreach (var e in _entries)
            {
                if (!sections.Contains(e.Section)) sections.Add(e.Section);
            }
            foreach (string section in sections)
            {
                lines.Add($"[{section}]");
                lines.Add("");
                foreach (var e in _entries.FindAll(x => x.Section == section))
                {
                    lines.Add($"## {e.Description}");
                    lines.Add($"{e.Key} = {e.Value()}");
                    lines.Add("");
                }
            }
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(_path)));
            File.WriteAllLines(_path, lines);
        }
    }

    public class ConfigDescription
    {
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null)
        {
            Description = description;
            AcceptableValues = acceptableValues;
        }

        public string Description { get; }
        public AcceptableValueBase AcceptableValues { get; }
    }

    public abstract class AcceptableValueBase
    {
        public abstract object Clamp(object value);
    }

    public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        private readonly T _min;
        private readonly T _max;

        public AcceptableValueRange(T minValue, T maxValue)
        {
            _min = minValue;
            _max = maxValue;
        }

        public override object Clamp(object value)
        {
            if (_min.CompareTo(value) > 0) return _min;
            if (_max.CompareTo(value) < 0) return _max;
            return value;
        }
    }

    public class ConfigEntry<T>
    {
        private readonly AcceptableValueBase _acceptableValues;
        private T _value;

        internal ConfigEntry(AcceptableValueBase acceptableValues)
        {
            _acceptableValues = acceptableValues;
        }

        public T Value
        {
            get => _value;
            // Setting a value here only clamps and stores it; BepInEx also raises SettingChanged
            // and, by default, saves the file.
            set => _value = _acceptableValues == null ? value : (T)_acceptableValues.Clamp(value);
        }
    }
}
