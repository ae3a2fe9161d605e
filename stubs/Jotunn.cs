// Stands in for Jotunn: network compatibility attribute, config file watcher, ordered binding,
// the configuration window's close event and the logger.
using System;
using System.IO;
using BepInEx.Configuration;
using UnityEngine;

namespace Jotunn
{
    public static class Logger
    {
        public static void LogInfo(object data) => Console.WriteLine("[Info   :   Jotunn] " + data);
        public static void LogWarning(object data) => Console.WriteLine("[Warning:   Jotunn] " + data);
    }
}

namespace Jotunn.Utils
{
    public enum CompatibilityLevel
    {
        NotEnforced
    }

    public enum VersionStrictness
    {
        None
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class NetworkCompatibilityAttribute : Attribute
    {
        public NetworkCompatibilityAttribute(CompatibilityLevel enforceModOnClients, VersionStrictness enforceSameVersion)
        {
        }
    }

    // Reloads a ConfigFile when its file's last write time changes, checked on the main thread
    // once per interval by a behaviour that the frame loop runs.
    public class ConfigFileWatcher
    {
        private readonly ConfigFile config;
        private readonly long reloadDelay;
        private DateTime lastWrite;
        private float elapsedMs;

        public ConfigFileWatcher(ConfigFile config, long reloadDelay)
        {
            this.config = config;
            this.reloadDelay = reloadDelay;
            lastWrite = WriteTime();
            GameObject go = new GameObject("ConfigFileWatcher " + Path.GetFileName(config.ConfigFilePath));
            UnityEngine.Object.DontDestroyOnLoad(go);
            go.AddComponent<Runner>().Watcher = this;
        }

        public event Action OnConfigFileReloaded;

        private DateTime WriteTime() => File.Exists(config.ConfigFilePath) ? File.GetLastWriteTimeUtc(config.ConfigFilePath) : DateTime.MinValue;

        private void Tick(float deltaMs)
        {
            elapsedMs += deltaMs;
            if (elapsedMs < reloadDelay)
            {
                return;
            }
            elapsedMs = 0f;
            DateTime time = WriteTime();
            if (time == lastWrite || !File.Exists(config.ConfigFilePath))
            {
                return;
            }
            config.Reload();
            lastWrite = WriteTime();
            OnConfigFileReloaded?.Invoke();
        }

        private sealed class Runner : MonoBehaviour
        {
            public ConfigFileWatcher Watcher;

            private void Update() => Watcher?.Tick(Time.unscaledDeltaTime * 1000f);
        }
    }
}

namespace Jotunn.Extensions
{
    public static class ConfigFileExtensions
    {
        // The order flags only order a configuration manager's display; none is shown here.
        public static ConfigEntry<T> BindConfigInOrder<T>(this ConfigFile config, string section, string name, T value, string description,
            bool synced = true, bool sectionPriority = true, bool settingPriority = true, AcceptableValueBase acceptableValues = null)
        {
            return config.Bind(section, name, value, new ConfigDescription(description, acceptableValues));
        }
    }
}

namespace Jotunn.Managers
{
    public static class SynchronizationManager
    {
        public static event Action OnConfigurationWindowClosed;

        // Called by the host as closing the configuration manager's window does.
        public static void CloseConfigurationWindow() => OnConfigurationWindowClosed?.Invoke();
    }
}
