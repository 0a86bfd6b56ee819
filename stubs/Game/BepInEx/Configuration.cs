// Stand-in for BepInEx's config file: entries with defaults and descriptions, and the user's values.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace BepInEx.Configuration;

public class ConfigFile
{
    private readonly string _path;
    // The values in the file, by "Section.Key".
    private readonly Dictionary<string, string> _saved = new();
    private readonly List<(string section, string key, string description, string value)> _entries = new();

    public ConfigFile(string path)
    {
        _path = path;
        if (!File.Exists(path))
            return;
        var section = "";
        foreach (var line in File.ReadAllLines(path).Select(l => l.Trim()))
        {
            if (line.StartsWith("[") && line.EndsWith("]"))
                section = line.Substring(1, line.Length - 2);
            else if (!line.StartsWith("#") && line.IndexOf('=') is var equals and > 0)
                _saved[section + "." + line.Substring(0, equals).Trim()] = line.Substring(equals + 1).Trim();
        }
    }

    /// <summary>
    /// The user's value where the file has one, else the default, which is written to the file.
    /// </summary>
    public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
    {
        var value = _saved.TryGetValue(section + "." + key, out var text)
            ? (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture)
            : defaultValue;
        _entries.Add((section, key, description, value is bool flag ? (flag ? "true" : "false") : value?.ToString()));
        Save();
        return new ConfigEntry<T>(value);
    }

    /// <summary>
    /// Writes only "## " descriptions and key = value, unlike BepInEx, which also writes each
    /// entry's setting type and default value.
    /// </summary>
    private void Save()
    {
        var file = new StringBuilder();
        foreach (var section in _entries.GroupBy(entry => entry.section))
        {
            file.AppendLine($"[{section.Key}]").AppendLine();
            foreach (var entry in section)
            {
                foreach (var line in entry.description.Split('\n'))
                    file.AppendLine("## " + line);
                file.AppendLine($"{entry.key} = {entry.value}").AppendLine();
            }
        }
        Directory.CreateDirectory(Path.GetDirectoryName(_path));
        File.WriteAllText(_path, file.ToString());
    }
}

public class ConfigEntry<T>
{
    internal ConfigEntry(T value) => Value = value;
    /// <summary>
    /// Read-only here, unlike BepInEx, whose Value can be set.
    /// </summary>
    public T Value { get; }
}
