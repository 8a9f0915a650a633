// =====================================================================
// Stand-in for the BepInEx plug-in loader (not the real loader)
// =====================================================================
// Only what src/ calls: the BepInPlugin attribute, BaseUnityPlugin and its
// Logger, a log source that writes each line to the console under the
// plug-in's name.

using System;
using System.Reflection;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    /// <summary>Identity of a plug-in, read by the loader.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BepInPluginAttribute : Attribute
    {
        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }

        public BepInPluginAttribute(string guid, string name, string version)
        {
            GUID = guid;
            Name = name;
            Version = version;
        }
    }

    /// <summary>Base of every plug-in: a MonoBehaviour with a log source named after the plug-in.</summary>
    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        /// <summary>Log source under the Name of the plug-in's BepInPlugin attribute.</summary>
        protected LogSource Logger { get; }

        protected BaseUnityPlugin()
        {
            var info = GetType().GetCustomAttribute<BepInPluginAttribute>();
            Logger = new LogSource(info?.Name ?? GetType().Name);
        }
    }
}

namespace BepInEx.Logging
{
    /// <summary>A named log source that writes to the console.</summary>
    public sealed class LogSource
    {
        public string SourceName { get; }

        public LogSource(string sourceName) { SourceName = sourceName; }

        /// <summary>Write one line at Info level.</summary>
        public void LogInfo(object data) => Console.WriteLine("[Info: " + SourceName + "] " + data);
    }
}
