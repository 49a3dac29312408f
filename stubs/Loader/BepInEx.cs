// Stand-in for the BepInEx mod loader: the plug-in attribute, the plug-in base class with its
// configuration (kept in memory) and its log (written to standard output), and the one HarmonyX
// member that Lib.Harmony lacks.
using System;
using System.Collections;
using System.Collections.Generic;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    /// <summary>Names a plug-in for the loader.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version)
        {
                this.GUID = GUID;
                this.Name = Name;
                this.Version = Version;
        }

        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }
    }

    /// <summary>Base of every plug-in: its settings and its log are ready before Awake.</summary>
    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
                BepInPlugin info = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
                Config = new ConfigFile();
                Logger = new ManualLogSource(info != null ? info.Name : GetType().Name);
        }

        public ConfigFile Config { get; }

        protected ManualLogSource Logger { get; }
    }
}

namespace BepInEx.Logging
{
    /// <summary>A named log; each line goes to standard output.</summary>
    public class ManualLogSource
    {
        public ManualLogSource(string sourceName)
        {
                SourceName = sourceName;
        }

        public string SourceName { get; }

        public void LogInfo(object data)
        {
                Console.WriteLine("[Info   : " + SourceName + "] " + data);
        }

        public void LogError(object data)
        {
                Console.WriteLine("[Error  : " + SourceName + "] " + data);
        }
    }
}

namespace BepInEx.Configuration
{
    /// <summary>Where a setting sits: its section and key.</summary>
    public sealed class ConfigDefinition
    {
        public ConfigDefinition(string section, string key)
        {
                Section = section;
                Key = key;
        }

        public string Section { get; }
        public string Key { get; }
    }

    /// <summary>A setting whatever its type, as a configuration manager sees it.</summary>
    public abstract class ConfigEntryBase
    {
        protected ConfigEntryBase(ConfigDefinition definition, Type settingType)
        {
                Definition = definition;
                SettingType = settingType;
        }

        public ConfigDefinition Definition { get; }
        public Type SettingType { get; }
        public abstract object BoxedValue { get; set; }
    }

    /// <summary>A setting; setting Value to another value raises SettingChanged.</summary>
    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private T _value;

        internal ConfigEntry(ConfigDefinition definition, T defaultValue)
            : base(definition, typeof(T))
        {
                _value = defaultValue;
        }

        public event EventHandler SettingChanged;

        public T Value
        {
                get { return _value; }
                set
                {
                        if (EqualityComparer<T>.Default.Equals(_value, value)) return;
                        _value = value;
                        if (SettingChanged != null) SettingChanged(this, EventArgs.Empty);
                }
        }

        public override object BoxedValue
        {
                get { return Value; }
                set { Value = (T)value; }
        }
    }

    /// <summary>A plug-in's settings, kept in memory.</summary>
    public sealed class ConfigFile : IEnumerable<KeyValuePair<ConfigDefinition, ConfigEntryBase>>
    {
        private readonly List<ConfigEntryBase> _entries = new List<ConfigEntryBase>();

        /// <summary>The setting at section and key, made with the default value the first time.</summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
                foreach (ConfigEntryBase entry in _entries)
                    if (entry.Definition.Section == section && entry.Definition.Key == key) return (ConfigEntry<T>)entry;
                ConfigEntry<T> made = new ConfigEntry<T>(new ConfigDefinition(section, key), defaultValue);
                _entries.Add(made);
                return made;
        }

        public IEnumerator<KeyValuePair<ConfigDefinition, ConfigEntryBase>> GetEnumerator()
        {
                foreach (ConfigEntryBase entry in _entries) yield return new KeyValuePair<ConfigDefinition, ConfigEntryBase>(entry.Definition, entry);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
                return GetEnumerator();
        }
    }
}

namespace HarmonyLib
{
    /// <summary>The one member of the loader's Harmony flavour that Lib.Harmony lacks.</summary>
    public static class HarmonyExtensions
    {
        /// <summary>Removes every patch this Harmony instance made.</summary>
        public static void UnpatchSelf(this Harmony harmony)
        {
                harmony.UnpatchAll(harmony.Id);
        }
    }
}
