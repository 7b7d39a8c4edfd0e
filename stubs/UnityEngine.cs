// 替身：Unity 引擎，只含 Plugin.cs 用到的成员，外加宿主用的播放循环 PlayerLoop.RunFrame。
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum FindObjectsSortMode { None }

    public class Object
    {
        private static int _lastId;
        private readonly int _id = ++_lastId;
        internal static readonly List<Component> Live = new List<Component>();
        public string name;

        public int GetInstanceID() => _id;
        public static T[] FindObjectsByType<T>(FindObjectsSortMode mode) where T : Object => Live.OfType<T>().ToArray();
    }

    public sealed class GameObject : Object
    {
        public readonly Transform transform;

        public GameObject(string name) { this.name = name; transform = AddComponent<Transform>(); }

        // 如 Unity：登记组件，然后调用它的 Awake
        public T AddComponent<T>() where T : Component, new()
        {
            // The name is copied once; in Unity a component's name is always its GameObject's.
            var c = new T { gameObject = this, name = name };
            Live.Add(c);
            c.Send("Awake");
            return c;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject;
        public Transform transform => gameObject.transform;

        public T GetComponent<T>() where T : Component => Live.OfType<T>().FirstOrDefault(c => c.gameObject == gameObject);
        // 替身没有父子层级：以下查找只看本物体
        public T GetComponentInParent<T>() where T : Component => GetComponent<T>();
        public T GetComponentInChildren<T>() where T : Component => GetComponent<T>();

        internal void Send(string message) =>
            GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, null);
    }

    public sealed class Transform : Component { public Vector3 position, localScale = new Vector3(1f, 1f, 1f); }

    public class Behaviour : Component { }

    public class MonoBehaviour : Behaviour { }

    public class Collider : Component
    {
        public Vector3 size;
        /// <summary>
        /// Centred on position and sized by size alone; Unity's collider bounds also follow the
        /// object's scale and rotation.
        /// </summary>
        public Bounds bounds => new Bounds { center = transform.position, extents = size * 0.5f };
    }

    public struct Bounds
    {
        public Vector3 center, extents;

        public void Expand(float amount) => extents += new Vector3(amount, amount, amount) * 0.5f;

        public bool Contains(Vector3 p) =>
            Math.Abs(p.x - center.x) <= extents.x && Math.Abs(p.y - center.y) <= extents.y && Math.Abs(p.z - center.z) <= extents.z;
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator *(Vector3 a, float f) => new Vector3(a.x * f, a.y * f, a.z * f);
        public static float Distance(Vector3 a, Vector3 b) => (float)Math.Sqrt((a.x - b.x) * (a.x - b.x) + (a.y - b.y) * (a.y - b.y) + (a.z - b.z) * (a.z - b.z));
        public override string ToString() => $"({x:0.00}, {y:0.00}, {z:0.00})";
    }

    public static class Mathf
    {
        public static float Clamp(float value, float min, float max) => Math.Max(min, Math.Min(max, value));
    }

    /// <summary>
    /// A writable field here, advanced by RunFrame; Unity's Time.unscaledTime is read-only.
    /// </summary>
    public static class Time { public static float unscaledTime; }

    // 一帧：时间前进，再对每个存活的 MonoBehaviour 调用 Update，如 Unity 每帧所做
    public static class PlayerLoop
    {
        public static void RunFrame(float deltaTime)
        {
            Time.unscaledTime += deltaTime;
            foreach (var b in Object.Live.OfType<MonoBehaviour>().ToArray()) b.Send("Update");
        }
    }
}
