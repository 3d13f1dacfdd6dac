// Stand-in for the Unity engine (UnityEngine), not the engine; Frame.Run is its frame loop.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine;

#pragma warning disable CS0660, CS0661
public class Object
{
    internal bool destroyed;

    // GameObjects only, and at once.
    public static void Destroy(Object obj)
    {
        GameObject gameObject = (GameObject)obj;
        if (gameObject == null) return;
        gameObject.transform.SetParent(null, false);
        gameObject.DestroyTree();
    }

    // As in Unity, a destroyed object compares equal to null.
    public static bool operator ==(Object a, Object b) => Gone(a) || Gone(b) ? Gone(a) == Gone(b) : ReferenceEquals(a, b);

    public static bool operator !=(Object a, Object b) => !(a == b);

    private static bool Gone(Object obj) => obj is null || obj.destroyed;
}

public sealed class GameObject : Object
{
    private readonly List<Component> components = new List<Component>();

    // A RectTransform replaces the Transform.
    public GameObject(string name, params Type[] components)
    {
        this.name = name;
        transform = (Transform)Add(Array.IndexOf(components, typeof(RectTransform)) >= 0 ? typeof(RectTransform) : typeof(Transform));
        foreach (Type type in components)
            if (type != typeof(RectTransform)) Add(type);
    }

    public string name { get; }
    public Transform transform { get; }
    public bool activeSelf { get; private set; } = true;
    public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

    public T GetComponent<T>() where T : Component => (T)components.Find(component => component is T);

    public T AddComponent<T>() where T : Component => (T)Add(typeof(T));

    /// <summary>
    /// In this stub only the flag changes, while Unity also sends OnEnable or OnDisable to the
    /// object's behaviours.
    /// </summary>
    public void SetActive(bool value) { activeSelf = value; }

    private Component Add(Type type)
    {
        Component component = (Component)Activator.CreateInstance(type);
        component.gameObject = this;
        components.Add(component);
        // Only Awake is sent here, and nothing in this stub ever sends OnEnable or Start, which
        // Unity sends before a behaviour's first Update.
        if (component is MonoBehaviour behaviour) { MonoBehaviour.live.Add(behaviour); behaviour.Call("Awake"); }
        return component;
    }

    internal void DestroyTree()
    {
        foreach (Transform child in transform.children.ToArray())
            child.gameObject.DestroyTree();
        foreach (Component component in components)
        {
            if (component is MonoBehaviour behaviour) behaviour.Call("OnDestroy");
            component.destroyed = true;
        }
        destroyed = true;
    }
}

public class Component : Object
{
    public GameObject gameObject { get; internal set; }
    public Transform transform => gameObject.transform;
}

public class MonoBehaviour : Component
{
    internal static readonly List<MonoBehaviour> live = new List<MonoBehaviour>();

    // Unity calls these messages by name, private ones too.
    internal void Call(string message)
    {
        GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, null);
    }
}

public class Transform : Component
{
    internal readonly List<Transform> children = new List<Transform>();

    public Transform parent { get; private set; }
    public int childCount => children.Count;
    public Vector3 localScale { get; set; } = Vector3.one;

    public Transform GetChild(int index) => children[index];

    /// <summary>
    /// This stub ignores worldPositionStays, while Unity, when it is true, changes the local
    /// position, rotation and scale to keep the world ones.
    /// </summary>
    public void SetParent(Transform newParent, bool worldPositionStays)
    {
        parent?.children.Remove(this);
        parent = newParent;
        newParent?.children.Add(this);
    }

    /// <summary>
    /// With no parent this stub throws, while Unity moves a root object to the end of the scene's
    /// root order.
    /// </summary>
    public void SetAsLastSibling() { parent.children.Remove(this); parent.children.Add(this); }
}

public sealed class RectTransform : Transform
{
    public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
    public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
    public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
    public Vector2 anchoredPosition { get; set; }
    public Vector2 sizeDelta { get; set; }

    // Setting one edge keeps the other.
    public Vector2 offsetMin
    {
        get { return anchoredPosition - Scale(sizeDelta, pivot); }
        set { Vector2 shift = value - offsetMin; sizeDelta -= shift; anchoredPosition += Scale(shift, Vector2.one - pivot); }
    }

    public Vector2 offsetMax
    {
        get { return anchoredPosition + Scale(sizeDelta, Vector2.one - pivot); }
        set { Vector2 shift = value - offsetMax; sizeDelta += shift; anchoredPosition += Scale(shift, pivot); }
    }

    // The anchors' share of the parent's rect, plus sizeDelta, about the pivot.
    public Rect rect
    {
        get
        {
            Vector2 size = sizeDelta;
            if (parent is RectTransform parentRect)
                size += Scale(anchorMax - anchorMin, new Vector2(parentRect.rect.width, parentRect.rect.height));
            return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
        }
    }

    private static Vector2 Scale(Vector2 a, Vector2 b) => new Vector2(a.x * b.x, a.y * b.y);
}

public enum KeyCode { F8 = 289 }

public static class Input
{
    internal static KeyCode[] keysDown;

    /// <summary>
    /// Before the first Frame.Run, keysDown is null and this call throws, while Unity returns
    /// false.
    /// </summary>
    public static bool GetKeyDown(KeyCode key) => Array.IndexOf(keysDown, key) >= 0;
}

public static class Frame
{
    // Update, then LateUpdate, on live MonoBehaviours active in the hierarchy; keys last a frame.
    public static void Run(params KeyCode[] keysDown)
    {
        Input.keysDown = keysDown;
        MonoBehaviour.live.RemoveAll(behaviour => behaviour == null);
        foreach (string message in new[] { "Update", "LateUpdate" })
            foreach (MonoBehaviour behaviour in MonoBehaviour.live.ToArray())
                if (behaviour != null && behaviour.gameObject.activeInHierarchy) behaviour.Call(message);
    }
}

public struct Color
{
    public float r, g, b, a;
    public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
    public override string ToString() => $"RGBA({r:F3}, {g:F3}, {b:F3}, {a:F3})";
}

public struct Vector2
{
    public float x, y;
    public Vector2(float x, float y) { this.x = x; this.y = y; }
    public static Vector2 zero => new Vector2(0f, 0f);
    public static Vector2 one => new Vector2(1f, 1f);
    public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
    public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
    public override string ToString() => $"({x:F2}, {y:F2})";
}

public struct Vector3
{
    public float x, y, z;
    public static Vector3 one => new Vector3 { x = 1f, y = 1f, z = 1f };
}

public struct Rect
{
    public float x, y, width, height;
    public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    public float xMin => x;
    public float yMin => y;
    public float xMax => x + width;
    public float yMax => y + height;
}

public static class Mathf
{
    public static float Abs(float value) => Math.Abs(value);
    public static float Min(float a, float b) => Math.Min(a, b);
    public static int Min(int a, int b) => Math.Min(a, b);
    public static float Max(float a, float b) => Math.Max(a, b);
    public static int Max(int a, int b) => Math.Max(a, b);
    public static int CeilToInt(float value) => (int)Math.Ceiling(value);
    public static int FloorToInt(float value) => (int)Math.Floor(value);
}
