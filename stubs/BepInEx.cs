// Stand-in for the BepInEx mod loader: the plug-in attribute, the plug-in base class, a logger that
// writes to the console and settings held in memory. The host plays the loader's part; values that
// an edited config file would hold go into ConfigFile.Edited before the plug-in binds its settings.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.Name = Name;
        }

        public string Name { get; }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            var info = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
            Logger = new ManualLogSource(info?.Name ?? GetType().Name);
        }

        protected ManualLogSource Logger { get; }
        public ConfigFile Config { get; } = new ConfigFile();
    }
}

namespace BepInEx.Logging
{
    public sealed class ManualLogSource
    {
        private readonly string _source;

        public ManualLogSource(string sourceName) { _source = sourceName; }

        public void LogInfo(object data) => Write("Info   ", data);
        public void LogWarning(object data) => Write("Warning", data);
        public void LogError(object data) => Write("Error  ", data);

        private void Write(string level, object data) => Console.WriteLine($"[{level}:{_source}] {data}");
    }
}

namespace BepInEx.Configuration
{
    public sealed class ConfigFile
    {
        /// <summary>Setting key to text, as the user left it in the config file.</summary>
        public static readonly Dictionary<string, string> Edited = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            var value = Edited.TryGetValue(key, out string text)
                ? (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromInvariantString(text)
                : defaultValue;
            return new ConfigEntry<T> { Value = value };
        }
    }

    public sealed class ConfigEntry<T>
    {
        public T Value { get; set; }
    }
}
