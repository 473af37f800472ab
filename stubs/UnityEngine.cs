// Stand-in for the Unity engine (UnityEngine): only the members that the mod and the example host use.
// There is no renderer: GUI.Label prints its text as a line, and the host sends the messages (Update, OnGUI) itself.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

public struct Vector3(float x, float y, float z)
{
    public float x = x, y = y, z = z;
    public static Vector3 zero => new(0, 0, 0);
    public static Vector3 up => new(0, 1, 0);
    public static Vector3 forward => new(0, 0, 1);
    public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
    public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
    public static Vector3 operator *(Vector3 a, float d) => new(a.x * d, a.y * d, a.z * d);
    /// <summary>
    /// Compares exactly, while Unity's operator treats vectors within a tiny distance of each other
    /// as equal.
    /// </summary>
    public static bool operator ==(Vector3 a, Vector3 b) => a.x == b.x && a.y == b.y && a.z == b.z;
    public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);
    public override bool Equals(object? obj) => obj is Vector3 v && this == v;
    public override int GetHashCode() => HashCode.Combine(x, y, z);
    public static float Distance(Vector3 a, Vector3 b)
    {
        Vector3 d = a - b;
        return MathF.Sqrt(d.x * d.x + d.y * d.y + d.z * d.z);
    }
    public override string ToString() => FormattableString.Invariant($"({x:F2}, {y:F2}, {z:F2})");
}

public struct Quaternion
{
    public static Quaternion identity => default;
}

public record struct Rect(float x, float y, float width, float height);

public static class GUI
{
    public static void Label(Rect position, string text) => Console.WriteLine(text);
}

public static class Screen
{
    public static int height = 1080;
}

public static class Application
{
    public static string persistentDataPath = Environment.CurrentDirectory;
}

public enum KeyCode { None, E, F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12, LeftShift, LeftControl, LeftAlt }

public static class Input
{
    // The host fills these: the keys held, and the keys that go down in this frame
    public static readonly HashSet<KeyCode> Held = [], Down = [];
    public static bool GetKeyDown(KeyCode key) => Down.Contains(key);
    public static bool GetKey(KeyCode key) => Held.Contains(key) || Down.Contains(key);
}

public class Mesh;
public class Material;
public class Collider { public bool enabled = true; }
public class Rigidbody { public bool isKinematic; }

public class Component
{
    public GameObject gameObject = null!;
    public Transform transform => gameObject.transform;
}

public class MonoBehaviour : Component;

public class Transform : Component
{
    public Transform? parent;
    public Vector3 localPosition;
    public Quaternion localRotation;
    /// <summary>
    /// Only the parents' positions are added; Unity also applies each parent's rotation and scale.
    /// </summary>
    public Vector3 position
    {
        get => (parent?.position ?? Vector3.zero) + localPosition;
        set => localPosition = value - (parent?.position ?? Vector3.zero);
    }
    public Vector3 forward => Vector3.forward; // no rotation in this stand-in
}

public class GameObject
{
    public string name;
    public bool activeSelf = true;
    public readonly Transform transform;
    private readonly List<Component> components = [];

    public GameObject(string name = "GameObject")
    {
        this.name = name;
        transform = new Transform { gameObject = this };
    }

    /// <summary>
    /// Only sets the flag: unlike Unity, no OnEnable or OnDisable is sent.
    /// </summary>
    public void SetActive(bool value) => activeSelf = value;

    public T AddComponent<T>() where T : Component, new()
    {
        T component = new() { gameObject = this };
        components.Add(component);
        Send(component, "Awake");
        Send(component, "OnEnable");
        return component;
    }

    /// <summary>
    /// A method no component has is skipped silently, where Unity's default logs an error for a
    /// message with no receiver.
    /// </summary>
    public void SendMessage(string methodName)
    {
        foreach (Component component in components.ToList()) Send(component, methodName);
    }

    // This stand-in has no child objects: the object's own components are searched
    public T GetComponentInChildren<T>() where T : Component => components.OfType<T>().FirstOrDefault()!;

    private static void Send(Component target, string methodName)
    {
        for (Type? type = target.GetType(); type != null; type = type.BaseType)
        {
            MethodInfo? method = type.GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, Type.EmptyTypes);
            if (method == null) continue;
            method.Invoke(target, null);
            return;
        }
    }
}
