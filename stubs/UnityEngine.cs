// Stands in for Unity's UnityEngine: only what the scripts and the start call.
namespace UnityEngine;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

public class Object
{
    public string name;

    /// <summary>
    /// Destroys at once, whereas Unity delays destruction until after the current Update loop.
    /// </summary>
    public static void Destroy(Object obj)
    {
        if (obj is Component c) c.gameObject.components.Remove(c);
        if (obj is not GameObject g) return;
        foreach (var o in Engine.Tree(g).ToList()) Engine.Send(o, "OnDestroy");
        Engine.scene.Remove(g);
        g.transform.parent?.children.Remove(g.transform);
    }

    public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
    {
        var map = new Dictionary<object, object>();
        var copy = Copy(original, null, map);
        foreach (var k in map.Values.OfType<Component>())
            foreach (var f in k.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                if (f.GetValue(k) is object v && map.TryGetValue(v, out var m)) f.SetValue(k, m);
        copy.name = original.name + "(Clone)";
        copy.transform.position = position;
        copy.transform.rotation = rotation;
        Engine.scene.Add(copy);
        return copy;
    }

    static GameObject Copy(GameObject o, GameObject parent, Dictionary<object, object> map)
    {
        var g = new GameObject(o.name, parent) { tag = o.tag, activeSelf = o.activeSelf };
        map[o] = g;
        map[o.transform] = g.transform;
        g.transform.localPosition = o.transform.localPosition;
        foreach (var c in o.components.Skip(1)) g.components.Add((Component)(map[c] = c.MemberwiseClone()));
        foreach (var child in o.transform.children) Copy(child.gameObject, g, map);
        return g;
    }

    public static T FindFirstObjectByType<T>() => Engine.Components<T>().FirstOrDefault();
}

public class GameObject : Object
{
    public string tag = "Untagged";
    public bool activeSelf = true;
    public Transform transform;
    internal List<Component> components = new();
    internal bool started;

    /// <summary>
    /// Unity's constructor takes component types as its second argument, not a parent.
    /// </summary>
    public GameObject(string name, GameObject parent = null)
    {
        this.name = name;
        transform = AddComponent<Transform>();
        transform.parent = parent?.transform;
        parent?.transform.children.Add(transform);
    }

    public bool activeInHierarchy => activeSelf && transform.parent?.gameObject.activeInHierarchy != false;
    /// <summary>
    /// Only sets the flag; Unity also calls OnEnable or OnDisable.
    /// </summary>
    public void SetActive(bool value) => activeSelf = value;
    public bool CompareTag(string tag) => this.tag == tag;
    public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

    /// <summary>
    /// Calls no Awake or OnEnable, which Unity calls as it adds a behaviour.
    /// </summary>
    public T AddComponent<T>() where T : Component, new()
    {
        var c = new T { gameObject = this };
        components.Add(c);
        return c;
    }
}

public class Component : Object
{
    public GameObject gameObject;
    public Transform transform => gameObject.transform;
    public T GetComponent<T>() => gameObject.GetComponent<T>();
    public bool CompareTag(string tag) => gameObject.CompareTag(tag);
}

public class MonoBehaviour : Component;

public class Transform : Component
{
    public Transform parent;
    internal List<Transform> children = new();
    public Vector3 localPosition;
    public Quaternion rotation;

    /// <summary>
    /// Adds parent positions only; Unity also applies the parents' rotation and scale.
    /// </summary>
    public Vector3 position
    {
        get => parent == null ? localPosition : parent.position + localPosition;
        set => localPosition = parent == null ? value : value + parent.position * -1;
    }
}

public class Sprite : Object
{
    public Vector3 size;
}

public record struct Bounds(Vector3 center, Vector3 size);

public class SpriteRenderer : Component
{
    public Sprite sprite;
    public Bounds bounds => new(transform.position, sprite.size);
}

public class Material : Object
{
    public Vector2 mainTextureOffset;
}

public class MeshRenderer : Component
{
    public Material material = new Material();
}

public class Collider2D : Component
{
    public bool isTrigger;
    /// <summary>
    /// Takes the sprite's box, unlike Unity, which uses the collider's own shape.
    /// </summary>
    public Bounds bounds => GetComponent<SpriteRenderer>().bounds;
}

public class PolygonCollider2D : Collider2D;

public record Collision2D(GameObject gameObject);

public class Rigidbody2D : Component
{
    public Vector2 linearVelocity;
}

public class AudioClip : Object;

public class AudioSource : Component
{
    /// <summary>
    /// Prints the clip's name instead of playing it.
    /// </summary>
    public void PlayOneShot(AudioClip clip) => Console.WriteLine("sound: " + clip.name);
}

public class RequireComponent : Attribute
{
    public RequireComponent(Type requiredComponent) { }
}

public record struct Vector2(float x, float y)
{
    public static Vector2 up => new(0, 1);
    public static Vector2 operator *(Vector2 a, float d) => new(a.x * d, a.y * d);
}

public record struct Vector3(float x, float y, float z)
{
    public static Vector3 left => new(-1, 0, 0);
    public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
    public static Vector3 operator *(Vector3 a, float d) => new(a.x * d, a.y * d, a.z * d);
}

// Turns about z only: angle is in degrees.
public record struct Quaternion(float angle)
{
    public static Quaternion identity => default;
    public static Quaternion Euler(float x, float y, float z) => new(z);
    public static Quaternion Slerp(Quaternion a, Quaternion b, float t) => new(a.angle + (b.angle - a.angle) * Math.Clamp(t, 0, 1));
}

public static class Mathf
{
    public static float Sin(float f) => MathF.Sin(f);
}

public static class Random
{
    static System.Random random = new();
    public static void InitState(int seed) => random = new(seed);
    public static int Range(int min, int max) => random.Next(min, max);
    public static float Range(float min, float max) => min + random.NextSingle() * (max - min);
}

public static class Time
{
    public static float deltaTime, time, timeScale = 1;
}

public enum KeyCode
{
    Space
}

public static class Input
{
    public static KeyCode? pressed;
    public static bool GetKeyDown(KeyCode key) => pressed == key;
}

public static class Debug
{
    public static void Log(object message) => Console.WriteLine(message);
}

public static class Application
{
    public static event Action quitting;
    /// <summary>
    /// Only raises quitting; in a built Unity player, Quit also ends the application.
    /// </summary>
    public static void Quit() => quitting?.Invoke();
}

public static class PlayerPrefs
{
    public static string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "BirdGame.");
    /// <summary>
    /// Keeps each key in its own file under path, not in Unity's platform store.
    /// </summary>
    public static int GetInt(string key, int defaultValue) => File.Exists(path + key) ? int.Parse(File.ReadAllText(path + key)) : defaultValue;
    public static void SetInt(string key, int value) => File.WriteAllText(path + key, value.ToString());
}

public static class Engine
{
    public static List<GameObject> scene = new();
    static HashSet<(Collider2D, Collider2D)> touching = new();

    public static IEnumerable<GameObject> Tree(GameObject g) => g.transform.children.SelectMany(c => Tree(c.gameObject)).Prepend(g);
    public static List<GameObject> All() => scene.SelectMany(Tree).Where(g => g.activeInHierarchy).ToList();
    public static List<T> Components<T>() => All().SelectMany(g => g.components).OfType<T>().ToList();

    internal static void Send(GameObject g, string message, params object[] args)
    {
        foreach (var b in g.components.OfType<MonoBehaviour>().ToList())
            b.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(b, args);
    }

    /// <summary>
    /// Unlike Unity, sends only enter messages, never stay or exit messages, and moves bodies
    /// without resolving contacts.
    /// </summary>
    public static void Frame(float step)
    {
        Time.deltaTime = step * Time.timeScale;
        Time.time += Time.deltaTime;
        foreach (var g in All())
        {
            if (!g.started) Send(g, "Start");
            g.started = true;
            Send(g, "Update");
        }
        var now = new HashSet<(Collider2D, Collider2D)>();
        foreach (var body in Components<Rigidbody2D>())
        {
            body.linearVelocity.y -= 9.81f * Time.deltaTime;
            body.transform.position += new Vector3(body.linearVelocity.x, body.linearVelocity.y, 0) * Time.deltaTime;
            var a = body.GetComponent<Collider2D>();
            foreach (var b in Components<Collider2D>())
            {
                if (b.gameObject == a.gameObject || !Overlap(a.bounds, b.bounds) || !now.Add((a, b)) || touching.Contains((a, b))) continue;
                bool trigger = a.isTrigger || b.isTrigger;
                foreach (var (self, other) in new[] { (a, b), (b, a) })
                    Send(self.gameObject, trigger ? "OnTriggerEnter2D" : "OnCollisionEnter2D", trigger ? other : new Collision2D(other.gameObject));
            }
        }
        touching = now;
        Input.pressed = null;
    }

    static bool Overlap(Bounds p, Bounds q) =>
        Math.Abs(p.center.x - q.center.x) * 2 < p.size.x + q.size.x && Math.Abs(p.center.y - q.center.y) * 2 < p.size.y + q.size.y;
}
