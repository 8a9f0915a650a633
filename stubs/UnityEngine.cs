// =====================================================================
// Stand-in for the Unity engine (not the real engine)
// =====================================================================
// Only what src/, the tests and the example call: objects with a name and
// hide flags, GameObjects holding components (AddComponent calls Awake, as
// the engine does), ScriptableObject.CreateInstance, Texture, Color, Vector3.

using System.Reflection;

namespace UnityEngine
{
    /// <summary>How an object shows in the editor and whether it is saved.</summary>
    public enum HideFlags
    {
        None,
        HideAndDontSave,
    }

    /// <summary>Base of every engine object.</summary>
    public class Object
    {
        public string name { get; set; }
        public HideFlags hideFlags { get; set; }
    }

    /// <summary>A scene object that holds components.</summary>
    public class GameObject : Object
    {
        public GameObject(string name) { this.name = name; }

        /// <summary>Attach a new component and call its Awake.</summary>
        public T AddComponent<T>() where T : Component, new()
        {
            var c = new T { gameObject = this };
            typeof(T).GetMethod("Awake", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                ?.Invoke(c, null);
            return c;
        }
    }

    /// <summary>Something attached to a GameObject.</summary>
    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
    }

    /// <summary>Base of scripts.</summary>
    public class MonoBehaviour : Component
    {
    }

    /// <summary>A data object that lives outside scenes.</summary>
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject, new() => new T();
    }

    /// <summary>An image.</summary>
    public class Texture : Object
    {
    }

    /// <summary>RGBA colour.</summary>
    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            a = 1f;
        }

        public static Color white => new Color(1f, 1f, 1f);
    }

    /// <summary>A 3D vector.</summary>
    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }
    }
}
