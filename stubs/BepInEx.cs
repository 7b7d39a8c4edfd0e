// 替身：BepInEx 5 模组加载器，只含 Plugin.cs 用到的成员。
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;

namespace BepInEx
{
    public class BepInPlugin : Attribute
    {
        public readonly string GUID, Name;
        public BepInPlugin(string guid, string name, string version) { GUID = guid; Name = name; }
    }

    /// <summary>
    /// The GUID is ignored here; BepInEx itself only loads the plugin when the named dependency is
    /// present.
    /// </summary>
    public class BepInDependency : Attribute { public BepInDependency(string guid) { } }

    public abstract class BaseUnityPlugin : UnityEngine.MonoBehaviour
    {
        protected ManualLogSource Logger { get; }
        public ConfigFile Config { get; }

        protected BaseUnityPlugin()
        {
            var info = GetType().GetCustomAttribute<BepInPlugin>();
            Logger = new ManualLogSource(info.Name);
            Config = new ConfigFile(Path.Combine("BepInEx", "config", info.GUID + ".cfg"));
        }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        private readonly string _name;
        public ManualLogSource(string name) { _name = name; }
        public void LogInfo(object data) => Console.WriteLine($"[Info   :{_name,10}] {data}");
        public void LogDebug(object data) => Console.WriteLine($"[Debug  :{_name,10}] {data}");
    }
}

namespace BepInEx.Configuration
{
    // 文件存在时读取其中的值；不存在时写出每项设置的说明与值，供用户修改
    public class ConfigFile
    {
        private readonly string _path;
        private readonly Dictionary<string, string> _read;   // null = 文件不存在
        private readonly Dictionary<string, object> _entries = new Dictionary<string, object>();
        private readonly List<string> _lines = new List<string>();

        public ConfigFile(string path)
        {
            _path = path;
            if (!File.Exists(path)) return;
            _read = new Dictionary<string, string>();
            string section = "";
            foreach (var line in File.ReadAllLines(path))
            {
                // Splitting on every '=' drops any line whose value contains '='; BepInEx splits
                // only at the first one.
                var kv = line.Split('=');
                if (line.StartsWith("[")) section = line.Trim('[', ']', ' ');
                else if (kv.Length == 2 && !line.StartsWith("#")) _read[section + "\n" + kv[0].Trim()] = kv[1].Trim();
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
            Bind(section, key, defaultValue, new ConfigDescription(description));

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null)
        {
            string id = section + "\n" + key;
            if (_entries.TryGetValue(id, out var bound)) return (ConfigEntry<T>)bound;
            var entry = new ConfigEntry<T> { Range = configDescription?.Range, Value = defaultValue };
            _entries.Add(id, entry);
            // When the file already exists, keys missing from it are never written back; BepInEx
            // saves on Bind and so adds them.
            if (_read != null)
            {
                if (_read.TryGetValue(id, out var text)) entry.Value = (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
                return entry;
            }
            if (!_lines.Contains("\n[" + section + "]")) _lines.Add("\n[" + section + "]");
            _lines.Add("\n## " + configDescription?.Text);
            _lines.Add(key + " = " + Convert.ToString(defaultValue, CultureInfo.InvariantCulture));
            Directory.CreateDirectory(Path.GetDirectoryName(_path));
            File.WriteAllLines(_path, _lines);
            return entry;
        }
    }

    public sealed class ConfigEntry<T>
    {
        private T _value;
        internal AcceptableValueBase Range;

        // 如 BepInEx：值保持在 AcceptableValueRange 之内
        public T Value
        {
            get => _value;
            set => _value = Range == null ? value : (T)Range.Clamp(value);
        }
    }

    public class ConfigDescription
    {
        internal readonly string Text;
        internal readonly AcceptableValueBase Range;
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null) { Text = description; Range = acceptableValues; }
    }

    public abstract class AcceptableValueBase { public abstract object Clamp(object value); }

    public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        private readonly T _min, _max;
        public AcceptableValueRange(T minValue, T maxValue) { _min = minValue; _max = maxValue; }
        public override object Clamp(object value) => _min.CompareTo(value) > 0 ? _min : _max.CompareTo(value) < 0 ? (object)_max : value;
    }
}
