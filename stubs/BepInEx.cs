// Stand-in for BepInEx, the game's plug-in loader: the plug-in attribute and base class, the log source,
// and a config file at BepInEx/config/<GUID>.cfg under the current folder, in a plain "Key = value" form.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin(string GUID, string Name, string Version) : Attribute
    {
        public string GUID { get; } = GUID;
        public string Name { get; } = Name;
        public string Version { get; } = Version;
    }

    public record PluginInfo(string Location);

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            BepInPlugin plugin = GetType().GetCustomAttribute<BepInPlugin>()!;
            Logger = new ManualLogSource(plugin.Name);
            Config = new ConfigFile(Path.Combine("BepInEx", "config", plugin.GUID + ".cfg"));
            Info = new PluginInfo(GetType().Assembly.Location);
        }

        protected ManualLogSource Logger { get; }
        public ConfigFile Config { get; }
        public PluginInfo Info { get; }
    }
}

namespace BepInEx.Logging
{
    /// <summary>
    /// Writes straight to the console, while BepInEx's log source hands messages to its registered
    /// listeners.
    /// </summary>
    public class ManualLogSource(string sourceName)
    {
        public void LogInfo(object data) => Log("Info", data);
        public void LogDebug(object data) => Log("Debug", data);
        public void LogWarning(object data) => Log("Warning", data);
        public void LogError(object data) => Log("Error", data);
        private void Log(string level, object data) => Console.WriteLine($"[{level}: {sourceName}] {data}");
    }
}

namespace BepInEx.Configuration
{
    public class ConfigEntry<T>(T value)
    {
        /// <summary>
        /// Setting Value only stores it here; in BepInEx it also raises the entry's SettingChanged
        /// event.
        /// </summary>
        public T Value { get; set; } = value;
    }

    public class ConfigFile
    {
        private readonly string path;
        private readonly Dictionary<string, string> fileValues = [];
        private readonly List<(string Section, string Key, string Description, string Value)> entries = [];
        private bool rewrite;

        public ConfigFile(string configPath)
        {
            path = Path.GetFullPath(configPath);
            if (!File.Exists(path)) return;
            string section = "";
            foreach (string line in File.ReadAllLines(path).Select(l => l.Trim()))
            {
                int equals = line.IndexOf('=');
                if (line.StartsWith('[')) section = line.Trim('[', ']');
                else if (!line.StartsWith('#') && equals > 0) fileValues[section + "." + line[..equals].Trim()] = line[(equals + 1)..].Trim();
            }
        }

        // The player's value where the file has one, else the default. From the first missing entry on,
        // the file is written again with every entry bound so far; a complete file is left as it is
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            string? text = fileValues.GetValueOrDefault(section + "." + key);
            rewrite |= text == null;
            text ??= Convert.ToString(defaultValue, CultureInfo.InvariantCulture)!;
            entries.Add((section, key, description, text));
            if (rewrite)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path)!);
                File.WriteAllLines(path, entries.GroupBy(e => e.Section).SelectMany(s =>
                    s.SelectMany(e => new[] { "", "# " + e.Description, $"{e.Key} = {e.Value}" }).Prepend($"[{s.Key}]")));
            }
            object value = typeof(T) == typeof(KeyboardShortcut) ? KeyboardShortcut.Parse(text) : Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
            return new ConfigEntry<T>((T)value);
        }
    }

    public class KeyboardShortcut(KeyCode mainKey, params KeyCode[] modifiers)
    {
        public KeyCode MainKey => mainKey;
        public KeyCode[] Modifiers => modifiers;

        // True in the frame the main key goes down while every modifier is held
        public bool IsDown() => Input.GetKeyDown(mainKey) && modifiers.All(Input.GetKey);

        public override string ToString() => string.Join(" + ", modifiers.Prepend(mainKey));

        public static KeyboardShortcut Parse(string text)
        {
            KeyCode[] keys = text.Split('+', StringSplitOptions.TrimEntries).Select(Enum.Parse<KeyCode>).ToArray();
            return new KeyboardShortcut(keys[0], keys[1..]);
        }
    }
}
