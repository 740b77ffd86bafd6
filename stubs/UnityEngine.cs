// Stands in for the Unity engine, which these machines lack: the members src/ calls and the little
// example/ needs to drive them. No physics, no drawing.
using System.Collections.Generic;
using System.Reflection;
using N = System.Numerics;

namespace UnityEngine;

/// <summary>
/// The == from the record compares floats exactly, while Unity's Vector3 == treats vectors closer
/// than about 1e-5 as equal.
/// </summary>
public record struct Vector3(float x, float y, float z)
{
    public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
    public static Vector3 operator *(float f, Vector3 v) => new(f * v.x, f * v.y, f * v.z);
    public static Vector3 operator *(Vector3 v, float f) => f * v;
    public static implicit operator Vector3(N.Vector3 v) => new(v.X, v.Y, v.Z);
    public override string ToString() => $"({x:0.##}, {y:0.##}, {z:0.##})";
}

public record struct Vector4(float x, float y, float z, float w);

public record struct Quaternion(N.Quaternion value)
{
    public static Quaternion identity => new(N.Quaternion.Identity);
}

public record struct Matrix4x4(N.Matrix4x4 value) // multiplies row vectors
{
    public Matrix4x4 inverse => N.Matrix4x4.Invert(value, out var i) ? new(i) : default;
}

public static class Mathf
{
    public static float Clamp(float value, float min, float max) => System.Math.Clamp(value, min, max);
    public static int CeilToInt(float f) => (int)System.Math.Ceiling(f);
}

public static class Random
{
    static readonly System.Random rng = new();
    public static float Range(float min, float max) => min + (max - min) * (float)(rng.Next() / (int.MaxValue - 1.0)); // max included
    public static int Range(int min, int max) => rng.Next(min, max); // max excluded
}

public class Object
{
    public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
    {
        var copy = (GameObject)original.MemberwiseClone();
        copy.components = original.components.ConvertAll(c => (Component)c.MemberwiseClone());
        copy.components.ForEach(c => c.gameObject = copy);
        copy.transform.position = position;
        copy.transform.rotation = rotation;
        return copy;
    }
}

public class GameObject : Object
{
    public List<Component> components = new();
    public GameObject() { AddComponent<Transform>(); }
    public Transform transform => GetComponent<Transform>();
    public T GetComponent<T>() where T : Component => (T)components.Find(c => c is T);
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
    public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();
}

public class Transform : Component
{
    public Vector3 position, localScale;
    public Quaternion rotation = Quaternion.identity;
    public Vector3 forward => N.Vector3.Transform(N.Vector3.UnitZ, rotation.value);
    public Vector3 right => N.Vector3.Transform(N.Vector3.UnitX, rotation.value);
    public Transform root => this; // objects have no parents here
}

public enum RigidbodyConstraints { None, FreezeAll }

public class Rigidbody : Component
{
    public float mass;
    public RigidbodyConstraints constraints;
    public Vector3 force; // received since the example's last physics step
    public void AddForce(Vector3 f) => force = force + f;
}

public class MonoBehaviour : Component
{
    // Calls a private message such as Awake, as the engine does.
    public void Call(string message, params object[] args) =>
        GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.NonPublic)?.Invoke(this, args);
}

public class Camera : Component
{
    // The camera looks down -z in its own space.
    public Matrix4x4 cameraToWorldMatrix => new(N.Matrix4x4.CreateScale(1f, 1f, -1f)
        * N.Matrix4x4.CreateFromQuaternion(transform.rotation.value) * N.Matrix4x4.CreateTranslation(transform.position.x, transform.position.y, transform.position.z));
    public Matrix4x4 projectionMatrix => new(N.Matrix4x4.CreatePerspectiveFieldOfView(System.MathF.PI / 3f, Screen.width / (float)Screen.height, 0.3f, 1000f));
}

public class Light : Component { public float intensity; }

public class Texture : Object { }

public enum RenderTextureFormat { ARGBFloat }
public enum RenderTextureReadWrite { Linear }

public class RenderTexture : Texture
{
    public int width, height;
    public RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite) =>
        (this.width, this.height) = (width, height);
    public bool enableRandomWrite;
    /// <summary>
    /// Create and Release do nothing here; in Unity they allocate and free the texture's GPU
    /// memory.
    /// </summary>
    public void Create() { }
    public void Release() { }
}

public class ComputeBuffer(int count, int stride)
{
    public int count = count, stride = stride;
    public bool released;
    public float[] data; // the bytes the shader reads, 4 to a float
    public void SetData<T>(T[] array) where T : struct => data = System.Runtime.InteropServices.MemoryMarshal.Cast<T, float>(array).ToArray();
    public void Release() => released = true;
}

public class ComputeShader
{
    public readonly Dictionary<string, object> values = new(); // what it was handed, by name
    /// <summary>
    /// The kernel argument is ignored, so every kernel shares one set of bindings, unlike Unity,
    /// which binds per kernel.
    /// </summary>
    public void SetBuffer(int kernel, string name, ComputeBuffer buffer) => values[name] = buffer;
    public void SetTexture(int kernel, string name, Texture texture) => values[name] = texture;
    public void SetMatrix(string name, Matrix4x4 matrix) => values[name] = matrix;
    public void SetVector(string name, Vector4 vector) => values[name] = vector;
    public (int x, int y, int z) groups; // of the last dispatch
    /// <summary>
    /// Only the group counts are recorded and no kernel runs, whereas Unity executes the shader.
    /// </summary>
    public void Dispatch(int kernel, int x, int y, int z) => groups = (x, y, z);
}

/// <summary>
/// Blit copies nothing here, unlike Unity, which draws the source into the destination.
/// </summary>
public static class Graphics { public static void Blit(Texture source, RenderTexture dest) { } }

public static class Screen { public static int width, height; }

public enum KeyCode { Space, R, Minus, Equals }

public static class Input
{
    public static readonly Dictionary<string, float> axes = new();
    public static readonly HashSet<KeyCode> keysDown = new();
    public static float GetAxis(string axisName) => axes.GetValueOrDefault(axisName);
    public static bool GetKeyDown(KeyCode key) => keysDown.Contains(key);
}
