// Stands in for BepInEx.Configuration: a settings file of [Section] headers and `Key = value` lines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace BepInEx.Configuration;

/// <summary>
/// This record takes any section and key, unlike BepInEx, whose ConfigDefinition throws
/// ArgumentException when either holds a character it cannot write to the file, such as '=', '[',
/// ']', a quote, a tab or a line break.
/// </summary>
public sealed record ConfigDefinition(string Section, string Key);

public class ConfigDescription
{
    /// <summary>
    /// A null description becomes an empty one here, unlike BepInEx, which throws
    /// ArgumentNullException for it.
    /// </summary>
    public ConfigDescription(string description, AcceptableValueBase acceptableValues = null)
    {
        Description = description ?? "";
        AcceptableValues = acceptableValues;
    }

    public string Description { get; }
    public AcceptableValueBase AcceptableValues { get; }
}

public abstract class AcceptableValueBase
{
    public abstract object Clamp(object value);
    public abstract string ToDescriptionString();
}

public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
{
    /// <summary>
    /// Any pair of bounds is accepted here, unlike BepInEx, which throws ArgumentException unless
    /// minValue is lower than maxValue.
    /// </summary>
    public AcceptableValueRange(T minValue, T maxValue)
    {
        MinValue = minValue;
        MaxValue = maxValue;
    }

    public T MinValue { get; }
    public T MaxValue { get; }

    public override object Clamp(object value)
    {
        T v = (T)value;
        return MinValue.CompareTo(v) > 0 ? MinValue : MaxValue.CompareTo(v) < 0 ? MaxValue : v;
    }

    public override string ToDescriptionString() =>
        "# Acceptable value range: From " + ConfigEntryBase.ToText(MinValue) + " to " + ConfigEntryBase.ToText(MaxValue);
}

public sealed class SettingChangedEventArgs : EventArgs
{
    public SettingChangedEventArgs(ConfigEntryBase changedSetting)
    {
        ChangedSetting = changedSetting;
    }

    public ConfigEntryBase ChangedSetting { get; }
}

public abstract class ConfigEntryBase
{
    protected ConfigEntryBase(ConfigFile configFile, ConfigDefinition definition, Type settingType, object defaultValue, ConfigDescription description)
    {
        ConfigFile = configFile;
        Definition = definition;
        SettingType = settingType;
        DefaultValue = defaultValue;
        Description = description ?? new ConfigDescription("");
    }

    public ConfigFile ConfigFile { get; }
    public ConfigDefinition Definition { get; }
    public ConfigDescription Description { get; }
    public Type SettingType { get; }
    public object DefaultValue { get; }
    public abstract object BoxedValue { get; set; }

    public string GetSerializedValue() => ToText(BoxedValue);

    // Throws FormatException/ArgumentException on text it cannot read.
    public void SetSerializedValue(string value) => BoxedValue = Parse(value, SettingType);

    internal static string ToText(object value) => value switch
    {
        bool b => b ? "true" : "false",
        IFormattable f => f.ToString(null, CultureInfo.InvariantCulture),
        _ => value?.ToString() ?? ""
    };

    /// <summary>
    /// SetSerializedValue lets what this throws escape, unlike BepInEx, which catches a value it
    /// cannot convert, logs a warning and leaves the entry as it was. Strings are also read and
    /// written as they stand here, where BepInEx escapes backslashes, quotes and line breaks in the
    /// file.
    /// </summary>
    internal static object Parse(string text, Type type) =>
        type == typeof(string) ? text
        : type.IsEnum ? Enum.Parse(type, text.Trim(), true)
        : type == typeof(bool) ? bool.Parse(text)
        : Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
}

public sealed class ConfigEntry<T> : ConfigEntryBase
{
    private T value;

    internal ConfigEntry(ConfigFile configFile, ConfigDefinition definition, T defaultValue, ConfigDescription description)
        : base(configFile, definition, typeof(T), defaultValue, description)
    {
        value = Clamp(defaultValue);
    }

    public event EventHandler SettingChanged;

    public T Value
    {
        get => value;
        set
        {
            value = Clamp(value);
            if (Equals(this.value, value))
            {
                return;
            }
            this.value = value;
            SettingChanged?.Invoke(this, EventArgs.Empty);
            ConfigFile.OnSettingChanged(this);
        }
    }

    public override object BoxedValue
    {
        get => Value;
        set => Value = (T)value;
    }

    // Sets the value read from the file without raising events (while binding).
    internal void Load(string text) => value = Clamp((T)Parse(text, typeof(T)));

    private T Clamp(T v) => Description.AcceptableValues == null ? v : (T)Description.AcceptableValues.Clamp(v);
}

public class ConfigFile : IDictionary<ConfigDefinition, ConfigEntryBase>
{
    // Dictionaries keep insertion order while nothing is removed: entries stay in binding order.
    private readonly Dictionary<ConfigDefinition, ConfigEntryBase> entries = new Dictionary<ConfigDefinition, ConfigEntryBase>();

    public ConfigFile(string configPath, bool saveOnInit)
    {
        ConfigFilePath = Path.GetFullPath(configPath);
        if (File.Exists(ConfigFilePath))
        {
            Reload();
        }
        if (saveOnInit)
        {
            Save();
        }
    }

    public string ConfigFilePath { get; }
    public bool SaveOnConfigSet { get; set; } = true;

    // Values read from the file that no bound entry has claimed; written back by Save.
    public Dictionary<ConfigDefinition, string> OrphanedEntries { get; } = new Dictionary<ConfigDefinition, string>();

    public event EventHandler<SettingChangedEventArgs> SettingChanged;
    public event EventHandler ConfigReloaded;

    public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null)
    {
        ConfigDefinition definition = new ConfigDefinition(section, key);
        if (entries.TryGetValue(definition, out ConfigEntryBase existing))
        {
            return (ConfigEntry<T>)existing;
        }
        ConfigEntry<T> entry = new ConfigEntry<T>(this, definition, defaultValue, configDescription);
        entries[definition] = entry;
        if (OrphanedEntries.Remove(definition, out string text))
        {
            try
            {
                entry.Load(text);
            }
            catch (Exception ex) when (ex is FormatException || ex is ArgumentException || ex is OverflowException)
            {
                // An unreadable value keeps the default.
            }
        }
        if (SaveOnConfigSet)
        {
            Save();
        }
        return entry;
    }

    public void Reload()
    {
        bool save = SaveOnConfigSet;
        SaveOnConfigSet = false;
        try
        {
            OrphanedEntries.Clear();
            string section = "";
            foreach (string raw in File.ReadAllLines(ConfigFilePath))
            {
                string line = raw.Trim();
                int eq = line.IndexOf('=');
                if (line.StartsWith('[') && line.EndsWith(']'))
                {
                    section = line[1..^1].Trim();
                }
                else if (!line.StartsWith('#') && eq > 0)
                {
                    ConfigDefinition definition = new ConfigDefinition(section, line[..eq].Trim());
                    string text = line[(eq + 1)..].Trim();
                    if (!entries.TryGetValue(definition, out ConfigEntryBase entry))
                    {
                        OrphanedEntries[definition] = text;
                        continue;
                    }
                    try
                    {
                        entry.SetSerializedValue(text);
                    }
                    catch (Exception ex) when (ex is FormatException || ex is ArgumentException || ex is OverflowException)
                    {
                        // An unreadable value leaves the entry as it was.
                    }
                }
            }
        }
        finally
        {
            SaveOnConfigSet = save;
        }
        ConfigReloaded?.Invoke(this, EventArgs.Empty);
    }

    public void Save()
    {
        // BepInEx orders the sections of the file by name; this stub keeps them in the order set
        // below instead.
        StringBuilder sb = new StringBuilder();
        // Sections in order of first binding, then sections that only orphans have.
        foreach (string section in entries.Keys.Concat(OrphanedEntries.Keys).Select(d => d.Section).Distinct())
        {
            sb.Append('[').Append(section).Append("]\n");
            foreach (ConfigEntryBase e in entries.Values.Where(e => e.Definition.Section == section))
            {
                sb.Append('\n');
                string description = e.Description.Description.Trim();
                if (description.Length > 0)
                {
                    sb.Append("## ").Append(description.Replace("\n", "\n## ")).Append('\n');
                }
                sb.Append("# Setting type: ").Append(e.SettingType.Name).Append('\n');
                sb.Append("# Default value: ").Append(ConfigEntryBase.ToText(e.DefaultValue)).Append('\n');
                if (e.Description.AcceptableValues != null)
                {
                    sb.Append(e.Description.AcceptableValues.ToDescriptionString()).Append('\n');
                }
                else if (e.SettingType.IsEnum)
                {
                    sb.Append("# Acceptable values: ").Append(string.Join(", ", Enum.GetNames(e.SettingType))).Append('\n');
                }
                sb.Append(e.Definition.Key).Append(" = ").Append(e.GetSerializedValue()).Append('\n');
            }
            foreach (KeyValuePair<ConfigDefinition, string> orphan in OrphanedEntries.Where(o => o.Key.Section == section))
            {
                sb.Append('\n').Append(orphan.Key.Key).Append(" = ").Append(orphan.Value).Append('\n');
            }
            sb.Append('\n');
        }
        Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath));
        File.WriteAllText(ConfigFilePath, sb.ToString());
    }

    internal void OnSettingChanged(ConfigEntryBase entry)
    {
        if (SaveOnConfigSet)
        {
            Save();
        }
        SettingChanged?.Invoke(this, new SettingChangedEventArgs(entry));
    }

    // IDictionary of the bound entries: reads are real, entries are only added by Bind.
    public ConfigEntryBase this[ConfigDefinition key]
    {
        get => entries[key];
        set => throw new NotSupportedException();
    }

    public ICollection<ConfigDefinition> Keys => entries.Keys;
    public ICollection<ConfigEntryBase> Values => entries.Values;
    public int Count => entries.Count;
    public bool IsReadOnly => true;
    public bool ContainsKey(ConfigDefinition key) => entries.ContainsKey(key);
    public bool TryGetValue(ConfigDefinition key, out ConfigEntryBase value) => entries.TryGetValue(key, out value);
    public bool Contains(KeyValuePair<ConfigDefinition, ConfigEntryBase> item) => ((ICollection<KeyValuePair<ConfigDefinition, ConfigEntryBase>>)entries).Contains(item);
    public void CopyTo(KeyValuePair<ConfigDefinition, ConfigEntryBase>[] array, int arrayIndex) => ((ICollection<KeyValuePair<ConfigDefinition, ConfigEntryBase>>)entries).CopyTo(array, arrayIndex);
    public IEnumerator<KeyValuePair<ConfigDefinition, ConfigEntryBase>> GetEnumerator() => entries.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    public void Add(ConfigDefinition key, ConfigEntryBase value) => throw new NotSupportedException();
    public void Add(KeyValuePair<ConfigDefinition, ConfigEntryBase> item) => throw new NotSupportedException();
    /// <summary>
    /// Removing is refused here, unlike BepInEx, whose ConfigFile lets Remove and Clear take
    /// entries out of the file's dictionary.
    /// </summary>
    public bool Remove(ConfigDefinition key) => throw new NotSupportedException();
    public bool Remove(KeyValuePair<ConfigDefinition, ConfigEntryBase> item) => throw new NotSupportedException();
    public void Clear() => throw new NotSupportedException();
}
