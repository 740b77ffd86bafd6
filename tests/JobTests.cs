/*
 * Drives the example scene through Example.Load and Example.Frame, then checks what the master
 * hands the shader and what it does to spheres, boxes and the camera. Each test calls Load first,
 * so it starts from a freshly built scene and not from the state the last test left behind. Shader
 * inputs are read back from the stub's values dictionary by name, and a sphere placed at the
 * Parked point counts as hidden.
 */
using System.Linq;
using UnityEngine;
using Xunit;

// One class, so the tests never run side by side: the engine's state is static.
public class JobTests
{
    static readonly Vector3 Parked = new(200f, 0f, 0f);
    static GameObject[] Spheres => RayTracingMaster.sphereGOs;
    static T Handed<T>(string name) => (T)Example.Shader.values[name];
    static Rigidbody Body(GameObject o) => o.GetComponent<Rigidbody>();
    /// <summary>
    /// Indexes 0 to 19 assume exactly 20 spheres; a shorter sphereGOs array would throw here.
    /// </summary>
    static int[] Shown() => Enumerable.Range(0, 20).Where(i => Spheres[i].transform.position != Parked).ToArray();

    [Fact]
    public void StartShowsHalfTheSpheresAndGroundsTheBoxes()
    {
        Example.Load();
        Assert.Equal(Enumerable.Range(0, 10), Shown());
        Assert.All(Spheres.Select((s, i) => (s.transform, body: Body(s), i)), s =>
        {
            Assert.InRange(s.transform.localScale.x, 10f, 20f);
            // Mass follows scale, so a sphere of scale 12 should weigh 2; it is compared to 4
            // decimal places.
            Assert.Equal(s.transform.localScale.x / 6f, s.body.mass, 4);
            // Spheres 0 to 9 start shown at height 50 within 40 of the centre on x, and the hidden
            // ones 10 to 19 must be frozen.
            Assert.True(s.i < 10 ? s.transform.position.y == 50f && s.transform.position.x is >= -40f and <= 40f
                : s.body.constraints == RigidbodyConstraints.FreezeAll);
        });
        // Each box should sit with its centre half its size up, so it rests on y 0, and weigh a
        // quarter of its size.
        Assert.All(RayTracingMaster.boxGOs, b => Assert.Equal((b.transform.localScale.x / 2f, b.transform.localScale.x / 4f),
            (b.transform.position.y, Body(b).mass)));
        var spheres = Handed<ComputeBuffer>("_Spheres");
        var boxes = Handed<ComputeBuffer>("_Boxes");
        // A stride of 40 bytes is 10 floats per sphere, which is why sphere 3's position starts at
        // float 30 below.
        Assert.Equal((20, 40, 3, 40), (spheres.count, spheres.stride, boxes.count, boxes.stride));
    }

    [Fact]
    public void FrameDispatchesOverTheScreenWithCurrentLightsAndPositions()
    {
        Example.Load();
        // The objects are moved after Load, so matching data in the buffers shows that they are
        // refilled on every frame.
        Spheres[3].transform.position = RayTracingMaster.boxGOs[0].transform.position = new Vector3(1f, 2f, 3f);
        Example.Frame("");
        var result = Handed<RenderTexture>("Result");
        // 171 × 96 groups cover 1366 × 768 only with 8-pixel groups: 1366 / 8 = 170.75 rounds up
        // to 171, and 768 / 8 = 96.
        Assert.Equal((1366, 768, true, (171, 96, 1)), (result.width, result.height, result.enableRandomWrite, Example.Shader.groups));
        // The w component carries each light's intensity, 1 for the sun and 2 for the lamp.
        Assert.Equal((1f, 2f), (Handed<Vector4>("_DirectionalLight").w, Handed<Vector4>("_PointLight").w));
        Assert.Equal(new[] { 1f, 2f, 3f }, Handed<ComputeBuffer>("_Spheres").data.Skip(30).Take(3));
        Assert.Equal(new[] { 1f, 2f, 3f }, Handed<ComputeBuffer>("_Boxes").data.Take(3));
    }

    [Fact]
    public void SpaceThrowsEverySphereUpward()
    {
        Example.Load();
        Example.Frame("Space");
        Assert.All(Spheres.Select(s => Body(s).force), f =>
            Assert.True(f != default && f.x is >= -2500f and <= 2500f && f.y is >= 0f and <= 2500f && f.z is >= -2500f and <= 2500f));
    }

    [Fact]
    public void MinusParksAndEqualsRestoresWithinBounds()
    {
        Example.Load();
        Example.Frame("Minus");
        // Minus hides the highest shown index, 9, and Equals brings it back at (0, 35, 0)
        // unfrozen.
        Assert.Equal((Parked, RigidbodyConstraints.FreezeAll), (Spheres[9].transform.position, Body(Spheres[9]).constraints));
        Example.Frame("Equals");
        Assert.Equal((new Vector3(0f, 35f, 0f), RigidbodyConstraints.None), (Spheres[9].transform.position, Body(Spheres[9]).constraints));
        // 25 Minus presses are more than the 9 that can be hidden, so one sphere stays shown; the
        // 20 Equals presses likewise stop at all 20.
        for (int i = 0; i < 25; i++)
            Example.Frame("Minus");
        Assert.Equal(new[] { 0 }, Shown());
        for (int i = 0; i < 20; i++)
            Example.Frame("Equals");
        Assert.Equal(20, Shown().Length);
    }

    [Fact]
    public void RReleasesTheOldBuffersAndSpawnsANewScene()
    {
        Example.Load();
        var old = Spheres.ToArray();
        var buffers = new[] { Handed<ComputeBuffer>("_Spheres"), Handed<ComputeBuffer>("_Boxes") };
        Example.Frame("R");
        Assert.All(buffers, buffer => Assert.True(buffer.released));
        // None of the old sphere objects may survive the reload.
        Assert.Empty(Spheres.Intersect(old));
        Assert.Equal(10, Shown().Length);
    }

    [Fact]
    public void CameraMovesAlongItsFacingAndStopsAtTheEdge()
    {
        Example.Load();
        var camera = Example.Master.transform;
        var moved = camera.position + 0.5f * camera.forward;
        Example.Frame("Up");
        // The stub camera applies scale and rotation before translation, so the matrix's
        // translation equals the camera position.
        Assert.Equal((moved, moved), (camera.position, (Vector3)Handed<Matrix4x4>("_CameraToWorld").value.Translation));
        for (int i = 0; i < 100; i++)
            Example.Frame("Right");
        // A hundred steps run far past the edge, so the camera should stop and hold at 49.8.
        Assert.Equal(49.8f, camera.position.x);
    }
}
