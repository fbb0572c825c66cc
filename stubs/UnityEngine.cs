// Stand-in for the engine (Unity): game objects with components and a transform hierarchy, the
// Awake/OnDestroy calls the engine makes, and the vector maths the mod uses. It draws nothing.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name { get; set; }

        // A component leaves its GameObject and its OnDestroy runs; a GameObject takes its
        // components with it.
        public static void Destroy(Object obj)
        {
            // Destruction happens at once here, whereas Unity defers it to the end of the frame; a
            // destroyed object also does not compare equal to null here, unlike in Unity.
            if (obj is GameObject go)
            {
                foreach (Component c in go.m_components.ToArray()) Destroy(c);
            }
            else if (obj is Component c && c.gameObject.m_components.Remove(c))
            {
                Call(c, "OnDestroy");
            }
        }

        internal static void Call(Component c, string message)
        {
            c.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(c, null);
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> m_components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
        }

        public Transform transform { get; }

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T { gameObject = this, name = name };
            m_components.Add(component);
            Call(component, "Awake");
            return component;
        }

        public T GetComponent<T>() where T : class
        {
            foreach (Component c in m_components)
            {
                if (c is T t) return t;
            }
            return null;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        public T GetComponent<T>() where T : class => gameObject.GetComponent<T>();

        public T GetComponentInChildren<T>() where T : class
        {
            T found = GetComponent<T>();
            for (int i = 0; found == null && i < transform.m_children.Count; i++)
            {
                found = transform.m_children[i].GetComponentInChildren<T>();
            }
            return found;
        }

        public T GetComponentInParent<T>() where T : class
        {
            return GetComponent<T>() ?? transform.parent?.GetComponentInParent<T>();
        }
    }

    public class MonoBehaviour : Component
    {
    }

    public class Transform : Component
    {
        internal readonly List<Transform> m_children = new List<Transform>();
        private Transform m_parent;

        /// <summary>
        /// Position is stored as given and does not follow the parent, unlike Unity's world-space
        /// position.
        /// </summary>
        public Vector3 position { get; set; }
        public Quaternion rotation { get; set; } = Quaternion.identity;

        public Transform parent
        {
            get => m_parent;
            set
            {
                m_parent?.m_children.Remove(this);
                m_parent = value;
                m_parent?.m_children.Add(this);
            }
        }
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public float sqrMagnitude => x * x + y * y + z * z;

        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);

        public static float Distance(Vector3 a, Vector3 b) => (float)Math.Sqrt((a - b).sqrMagnitude);

        public override string ToString() => $"({x:F1}, {y:F1}, {z:F1})";
    }

    public struct Quaternion
    {
        public float x, y, z, w;

        public static Quaternion identity => new Quaternion { w = 1f };
    }

    public static class Mathf
    {
        public static float Clamp(float value, float min, float max) => Math.Min(Math.Max(value, min), max);

        public static float Max(float a, float b) => Math.Max(a, b);
    }
}
