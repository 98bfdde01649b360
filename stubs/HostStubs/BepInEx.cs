// Stand-in for BepInEx, the mod loader: only the members the plug-in uses. The loader itself
// (finding plug-ins and adding them to a GameObject) is the example's part.
using System;
using System.Reflection;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BepInPlugin : Attribute
    {
        public BepInPlugin(string guid, string name, string version)
        {
            Name = name;
        }

        public string Name { get; }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            // Each plug-in logs under the name in its own BepInPlugin attribute.
            Logger = new ManualLogSource(GetType().GetCustomAttribute<BepInPlugin>().Name);
        }

        protected ManualLogSource Logger { get; }
    }
}

namespace BepInEx.Logging
{
    public sealed class ManualLogSource
    {
        private readonly string sourceName;

        public ManualLogSource(string sourceName)
        {
            this.sourceName = sourceName;
        }

        public void LogInfo(object data) => Log("Info", data);

        public void LogWarning(object data) => Log("Warning", data);

        public void LogError(object data) => Log("Error", data);

        // One console line a message, with its level and source, as the loader's console shows it.
        private void Log(string level, object data) => Console.WriteLine($"[{level,-7}:{sourceName}] {data}");
    }
}
