// Stand-in for the Unity engine: only the members the plug-in and the example use. There is no
// scene or frame loop; adding a component calls its Awake and destroying it calls its OnDestroy,
// as the engine does.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name { get; set; }

        public static void Destroy(Object obj) => SendMessage(obj, "OnDestroy");

        // The engine calls these messages on scripts whatever their access, when they declare one.
        internal static void SendMessage(Object target, string message) =>
            target.GetType()
                .GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                ?.Invoke(target, null);
    }

    public class Component : Object
    {
    }

    public class MonoBehaviour : Component
    {
    }

    public class ScriptableObject : Object
    {
        public static ScriptableObject CreateInstance(Type type) => (ScriptableObject)Activator.CreateInstance(type);
    }

    public sealed class GameObject : Object
    {
        private readonly List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
        }

        public Component AddComponent(Type componentType)
        {
            Component component = (Component)Activator.CreateInstance(componentType, true);
            components.Add(component);
            SendMessage(component, "Awake");
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
    }
}
