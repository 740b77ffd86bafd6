// Does the engine's part: builds scene 0 in code, then runs and prints a frame for each typed line.
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using N = System.Numerics;

/// <summary>
/// Keeps the scene's state in static fields, which the tests read directly.
/// </summary>
public static class Example
{
    // Stands for src/RayTracingShader.compute; assets outlive a reload.
    public static readonly ComputeShader Shader = new();
    static readonly Texture Blank = new();
    static readonly GameObject SpherePrefab = Prefab(), BoxPrefab = Prefab();
    public static RayTracingMaster Master;
    /// <summary>
    /// Empty at first, so the first Load has nothing to disable.
    /// </summary>
    static MonoBehaviour[] behaviours = { };

    public static void Main()
    {
        Load();
        // ReadLine returns null at the end of input, which ends the loop.
        for (string line; (line = Console.ReadLine()) != null;)
            Console.Write(Frame(line));
    }

    // Loads scene 0 as the engine does.
    public static void Load()
    {
        // With this size, a frame is dispatched as 171 × 96 × 1 groups.
        Screen.width = 1366;
        Screen.height = 768;
        // The old behaviours get OnDisable before the scene is rebuilt.
        foreach (var b in behaviours)
            b.Call("OnDisable");
        behaviours = BuildScene();
        // Every behaviour gets Awake before any gets OnEnable or Start, as in the engine.
        foreach (var message in new[] { "Awake", "OnEnable", "Start" })
            foreach (var b in behaviours)
                b.Call(message);
    }

    static GameObject Prefab() => new GameObject().AddComponent<Rigidbody>().gameObject;

    static MonoBehaviour[] BuildScene()
    {
        var sun = new GameObject().AddComponent<Light>();
        sun.intensity = 1f;
        // Turning 0.9 rad about x maps forward (0, 0, 1) to about (0, -0.78, 0.62), so the sun
        // shines down and ahead.
        sun.transform.rotation = new Quaternion(N.Quaternion.CreateFromAxisAngle(N.Vector3.UnitX, 0.9f));
        var lamp = new GameObject().AddComponent<Light>();
        lamp.intensity = 2f;
        lamp.transform.position = new Vector3(0f, 30f, 0f);
        var camera = new GameObject();
        camera.transform.position = new Vector3(0f, 20f, -45f);
        camera.AddComponent<Camera>();
        Master = camera.AddComponent<RayTracingMaster>();
        Master.RayTracingShader = Shader;
        Master.SkyboxTexture = Master.GroundTexture = Blank;
        Master.DirectionalLight = sun;
        Master.PointLight = lamp;
        Master.sphereGO = SpherePrefab;
        Master.boxGO = BoxPrefab;
        // This order is also the order of Update, so the master updates before CamMove.
        return new MonoBehaviour[] { Master, camera.AddComponent<CamMove>() };
    }

    public static string Frame(string line)
    {
        // Clearing these means a key counts as pressed only in the frame whose line names it.
        Input.axes.Clear();
        Input.keysDown.Clear();
        foreach (var word in line.Split(' ', StringSplitOptions.RemoveEmptyEntries))
        {
            // A later word on the same axis wins, so "W S" gives Vertical -1.
            if (word is "W" or "Up" or "S" or "Down")
                Input.axes["Vertical"] = word is "W" or "Up" ? 1f : -1f;
            else if (word is "D" or "Right" or "A" or "Left")
                Input.axes["Horizontal"] = word is "D" or "Right" ? 1f : -1f;
            else if (char.IsLetter(word[0]) && Enum.TryParse(word, out KeyCode key))
                Input.keysDown.Add(key);
        }
        // The physics step spends the forces of the frame before.
        foreach (var sphere in RayTracingMaster.sphereGOs)
            sphere.GetComponent<Rigidbody>().force = default;
        foreach (var behaviour in behaviours)
            behaviour.Call("Update");
        Master.Call("OnRenderImage", null, null);
        // A LoadScene(0) call during this frame is honoured only after rendering, and resetting to
        // -1 stops a second reload.
        if (SceneManager.pending == 0)
            Load();
        SceneManager.pending = -1;

        // Parked spheres (x 200) and zero forces are left out of the printout.
        return $"camera {Master.transform.position}\nspheres{Each(s => s.transform.position, p => p.x != 200f)}\nforces"
            + $"{Each(s => s.GetComponent<Rigidbody>().force, f => f != default)}\ndispatch {Shader.groups}\n";
    }

    /// <summary>
    /// The index is taken before filtering, so it stays the sphere's place in sphereGOs.
    /// </summary>
    static string Each(Func<GameObject, Vector3> value, Func<Vector3, bool> passes) => string.Concat(
        RayTracingMaster.sphereGOs.Select((s, i) => (i, v: value(s))).Where(s => passes(s.v)).Select(s => $" {s.i}{s.v}"));
}
