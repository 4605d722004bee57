// Stand-in for the BepInEx loader, which cannot be had here: the plug-in base class with its
// settings file and log, the plug-in attributes and the config folder. The host creates the
// plug-in itself (see examples/HostRun); nothing here scans for or loads plug-ins.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BepInPlugin : Attribute
    {
        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }

        public BepInPlugin(string guid, string name, string version)
        {
            GUID = guid;
            Name = name;
            Version = version;
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class BepInDependency : Attribute
    {
        public enum DependencyFlags { HardDependency = 1, SoftDependency = 2 }

        public string DependencyGUID { get; }
        public DependencyFlags Flags { get; }

        public BepInDependency(string guid, DependencyFlags flags = DependencyFlags.HardDependency)
        {
            DependencyGUID = guid;
            Flags = flags;
        }
    }

    public static class Paths
    {
        /// <summary>The folder of the settings files; the host sets it.</summary>
        public static string ConfigPath { get; set; } = Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config");
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        public ConfigFile Config { get; }
        protected ManualLogSource Logger { get; }

        protected BaseUnityPlugin()
        {
            var info = GetType().GetCustomAttribute<BepInPlugin>();
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, info.GUID + ".cfg"), true);
            Logger = new ManualLogSource(info.Name);
        }
    }
}

namespace BepInEx.Logging
{
    /// <summary>Writes each line to the console with its level and source, as the loader's console does.</summary>
    public sealed class ManualLogSource
    {
        public string SourceName { get; }

        public ManualLogSource(string sourceName) { SourceName = sourceName; }

        public void LogInfo(object data) => Write("Info", data);

        public void LogWarning(object data) => Write("Warning", data);

        private void Write(string level, object data) => System.Console.WriteLine($"[{level,-7}:{SourceName}] {data}");
    }
}

namespace BepInEx.Configuration
{
    public abstract class AcceptableValueBase
    {
        public abstract object Clamp(object value);
    }

    public sealed class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        public T MinValue { get; }
        public T MaxValue { get; }

        public AcceptableValueRange(T minValue, T maxValue)
        {
            // This stub accepts a minimum above the maximum without complaint; BepInEx's
            // AcceptableValueRange throws an ArgumentException for that.
            MinValue = minValue;
            MaxValue = maxValue;
        }

        public override object Clamp(object value)
        {
            if (MinValue.CompareTo(value) > 0) return MinValue;
            if (MaxValue.CompareTo(value) < 0) return MaxValue;
            return value;
        }
    }

    public sealed class ConfigDescription
    {
        public string Description { get; }
        public AcceptableValueBase AcceptableValues { get; }
        public object[] Tags { get; }

        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null, params object[] tags)
        {
            Description = description;
            AcceptableValues = acceptableValues;
            Tags = tags;
        }
    }

    public abstract class ConfigEntryBase
    {
        public string Section { get; }
        public string Key { get; }
        public ConfigDescription Description { get; }
        public ConfigFile ConfigFile { get; }
        public abstract object BoxedValue { get; set; }
        protected abstract Type SettingType { get; }

        protected ConfigEntryBase(ConfigFile file, string section, string key, ConfigDescription description)
        {
            ConfigFile = file;
            Section = section;
            Key = key;
            Description = description;
        }

        public string GetSerializedValue() => Serialize(BoxedValue);

        /// <summary>Parses the text as the setting's type; text that does not parse leaves the value.</summary>
        public void SetSerializedValue(string value)
        {
            try
            {
                BoxedValue = SettingType.IsEnum
                    ? Enum.Parse(SettingType, value.Trim(), true)
                    : Convert.ChangeType(value.Trim(), SettingType, CultureInfo.InvariantCulture);
            }
            catch (Exception ex) when (ex is FormatException || ex is ArgumentException || ex is InvalidCastException || ex is OverflowException)
            {
                System.Console.WriteLine($"[Warning:BepInEx] Could not read '{value}' as {SettingType.Name} for {Section}.{Key}.");
            }
        }

        internal static string Serialize(object value) =>
            value is IFormattable f ? f.ToString(null, CultureInfo.InvariantCulture) : value?.ToString() ?? string.Empty;
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private T _value;

        public event EventHandler SettingChanged;

        internal ConfigEntry(ConfigFile file, string section, string key, T defaultValue, ConfigDescription description)
            : base(file, section, key, description)
        {
            _value = ClampValue(defaultValue);
        }

        public T DefaultValue { get; internal set; }

        public T Value
        {
            get => _value;
            set
            {
                T clamped = ClampValue(value);
                if (Equals(clamped, _value))
                    return;
                _value = clamped;
                ConfigFile.OnEntryChanged(this);
                SettingChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public override object BoxedValue
        {
            get => _value;
            set => Value = (T)value;
        }

        protected override Type SettingType => typeof(T);

        private T ClampValue(T value) =>
            Description?.AcceptableValues != null ? (T)Description.AcceptableValues.Clamp(value) : value;
    }

    public sealed class SettingChangedEventArgs : EventArgs
    {
        public ConfigEntryBase ChangedSetting { get; }

        public SettingChangedEventArgs(ConfigEntryBase changedSetting) { ChangedSetting = changedSetting; }
    }

    /// <summary>
    /// A settings file of "[Section]" headers and "Key = Value" lines. Values already in the file
    /// win over the defaults when an entry is bound; every bind and change writes the file again.
    /// </summary>
    public sealed class ConfigFile
    {
        private readonly List<ConfigEntryBase> _entries = new List<ConfigEntryBase>();
        private readonly Dictionary<string, string> _fileValues = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public string ConfigFilePath { get; }
        public bool SaveOnConfigSet { get; set; }

        public event EventHandler<SettingChangedEventArgs> SettingChanged;

        public ConfigFile(string configPath, bool saveOnInit)
        {
            ConfigFilePath = configPath;
            SaveOnConfigSet = true;
            Reload();
            // This stub saves even when the file already exists, rewriting it from the still empty
            // entry list; the values read by Reload stay in memory for Bind. BepInEx reads an
            // existing file and saves at construction only when there is none.
            if (saveOnInit)
                Save();
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null)
        {
            foreach (var existing in _entries)
                if (existing.Section == section && existing.Key == key)
                    return (ConfigEntry<T>)existing;

            var entry = new ConfigEntry<T>(this, section, key, defaultValue, configDescription) { DefaultValue = defaultValue };
            _entries.Add(entry);
            if (_fileValues.TryGetValue(section + "\n" + key, out string stored))
            {
                // Read back without raising a change, as a value loaded from disk is not an edit.
                bool save = SaveOnConfigSet;
                SaveOnConfigSet = false;
                var handler = SettingChanged;
                SettingChanged = null;
                entry.SetSerializedValue(stored);
                SettingChanged = handler;
                SaveOnConfigSet = save;
            }
            if (SaveOnConfigSet)
                Save();
            return entry;
        }

        public bool TryGetEntry(string section, string key, out ConfigEntryBase entry)
        {
            foreach (var candidate in _entries)
            {
                if (string.Equals(candidate.Section, section, StringComparison.OrdinalIgnoreCase) &&
                    string.Equals(candidate.Key, key, StringComparison.OrdinalIgnoreCase))
                {
                    entry = candidate;
                    return true;
                }
            }
            entry = null;
            return false;
        }

        internal void OnEntryChanged(ConfigEntryBase entry)
        {
            if (SaveOnConfigSet)
                Save();
            SettingChanged?.Invoke(this, new SettingChangedEventArgs(entry));
        }

        public void Reload()
        {
            // BepInEx's Reload also sets already bound entries from the file. Here it only refills
            // the stored text, and Bind returns an existing entry without reading that text again.
            _fileValues.Clear();
            if (!File.Exists(ConfigFilePath))
                return;

            string section = string.Empty;
            foreach (string raw in File.ReadAllLines(ConfigFilePath))
            {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                    continue;
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    section = line.Substring(1, line.Length - 2).Trim();
                    continue;
                }
                int eq = line.IndexOf('=');
                if (eq > 0)
                    _fileValues[section + "\n" + line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
            }
        }

        public void Save()
        {
            var sb = new StringBuilder();
            var sections = new SortedDictionary<string, List<ConfigEntryBase>>(StringComparer.Ordinal);
            foreach (var entry in _entries)
            {
                if (!sections.TryGetValue(entry.Section, out var list))
                    sections[entry.Section] = list = new List<ConfigEntryBase>();
                list.Add(entry);
            }
            foreach (var pair in sections)
            {
                sb.Append('[').Append(pair.Key).AppendLine("]").AppendLine();
                foreach (var entry in pair.Value)
                {
                    // Only the description is written here. BepInEx also writes the setting type,
                    // default value and acceptable values as comment lines, and keeps file keys
                    // that no entry has bound.
                    if (!string.IsNullOrEmpty(entry.Description?.Description))
                        sb.Append("## ").AppendLine(entry.Description.Description);
                    sb.Append(entry.Key).Append(" = ").AppendLine(entry.GetSerializedValue()).AppendLine();
                }
            }

            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath));
            File.WriteAllText(ConfigFilePath, sb.ToString());
        }
    }
}
