// The script host's INI settings file (ScriptHookVDotNet v2 ScriptSettings), read and written for real.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace GTA
{
    public sealed class ScriptSettings
    {
        readonly string path;
        readonly Dictionary<string, Dictionary<string, string>> sections =
            new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);

        ScriptSettings(string path)
        {
            this.path = path;
        }

        public static ScriptSettings Load(string path)
        {
            var settings = new ScriptSettings(path.Replace('\\', Path.DirectorySeparatorChar));
            if (!File.Exists(settings.path)) return settings;
            string section = "";
            foreach (string raw in File.ReadAllLines(settings.path))
            {
                string line = raw.Trim();
                int equals = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]"))
                    section = line.Substring(1, line.Length - 2).Trim();
                else if (equals > 0 && !line.StartsWith(";"))
                    settings.Set(section, line.Substring(0, equals).Trim(), line.Substring(equals + 1).Trim());
            }
            return settings;
        }

        void Set(string section, string name, string value)
        {
            if (!sections.TryGetValue(section, out var values))
                sections[section] = values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            values[name] = value;
        }

        public T GetValue<T>(string section, string name, T defaultValue)
        {
            if (!sections.TryGetValue(section, out var values) || !values.TryGetValue(name, out string value))
                return defaultValue;
            try
            {
                return typeof(T).IsEnum ? (T)Enum.Parse(typeof(T), value, true)
                    : (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
            }
            catch (Exception e) when (e is FormatException || e is ArgumentException || e is InvalidCastException)
            {
                return defaultValue;
            }
        }

        public void SetValue<T>(string section, string name, T value)
        {
            Set(section, name, Convert.ToString(value, CultureInfo.InvariantCulture));
        }

        public bool Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            File.WriteAllLines(path, sections.SelectMany(s =>
                new[] { $"[{s.Key}]" }.Concat(s.Value.Select(v => $"{v.Key}={v.Value}"))));
            return true;
        }
    }
}
