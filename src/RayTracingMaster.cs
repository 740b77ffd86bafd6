/*
 * Ray traces the scene on a compute shader while Unity physics moves the GameObjects that stand in
 * for its spheres and boxes. On enable it spawns 20 sphere and 3 box objects with random sizes and
 * positions, mirrors each into a struct and uploads the structs to compute buffers; the second
 * half of the spheres starts parked out of the way. On each OnRenderImage it copies the objects'
 * current positions into the structs, re-uploads them with the camera matrices, textures and
 * lights, dispatches kernel 0 into a float render texture and blits that to the screen. Keys shake
 * the spheres, reload the scene, and hide or restore spheres one at a time.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class RayTracingMaster : MonoBehaviour
{
    public ComputeShader RayTracingShader;

    private RenderTexture _target;
    public Camera _camera;
    public Texture SkyboxTexture;
    public Texture GroundTexture;
    public Light DirectionalLight;
    public Light PointLight;

    /// <summary>
    /// The field layout is 12 + 4 + 12 + 12 = 40 bytes, matching the stride passed to its
    /// ComputeBuffer.
    /// </summary>
    private struct Sphere
    {
        public Vector3 position;
        public float radius;
        public Vector3 specular;
        public Vector3 albedo;
    }
    /// <summary>
    /// Also 40 bytes, the stride used for the box buffer.
    /// </summary>
    private struct Box
    {
        public Vector3 position;
        public float extents;
        public Vector3 specular;
        public Vector3 albedo;
    }
    private ComputeBuffer _sphereBuffer;
    private ComputeBuffer _boxBuffer;

    public GameObject sphereGO;
    public GameObject boxGO;
    public static GameObject[] sphereGOs = new GameObject[20];
    public static GameObject[] boxGOs = new GameObject[3];

    /// <summary>
    /// Index of the highest active sphere; after setup it is 9, so spheres 0 to 9 are active.
    /// </summary>
    private int sphereDeleteTag = 19;

    /// <summary>
    /// Static arrays are initialized before instance fields, so these lengths are 20 and 3.
    /// </summary>
    private Sphere[] spheres = new Sphere[sphereGOs.Length];
    private Box[] boxes = new Box[boxGOs.Length];


    private void Awake()
    {
        _camera = GetComponent<Camera>();
    }

    private void OnEnable()
    {
        SetUpScene();

    }

    private void OnDisable()
    {
        if (_sphereBuffer != null)
        {
            _sphereBuffer.Release();
        }
        if (_boxBuffer != null)
        {
            _boxBuffer.Release();
        }
        if (_target != null)
        {
            _target.Release();
        }
    }

    private void SetUpScene()
    {
        for (int i = 0; i < sphereGOs.Length; i++)
        {
            Sphere sphere = new Sphere();

            float radius = Random.Range(5.0f, 10.0f);
            // Every sphere is dropped from a height of 50 with its x and z in -40..40.
            sphereGOs[i] = Object.Instantiate(sphereGO, new Vector3(Random.Range(-40.0f, 40.0f), 50.0f, Random.Range(-40.0f, 40.0f)), Quaternion.identity);
            sphereGOs[i].transform.localScale = new Vector3(radius * 2.0f, radius * 2.0f, radius * 2.0f);
            sphereGOs[i].GetComponent<Rigidbody>().mass = radius / 3f;


            sphere.radius = radius;
            sphere.position = sphereGOs[i].transform.position;

            sphere.specular = new Vector3(0.82f, 0.82f, 0.82f);
            // Random.Range with int arguments excludes the maximum, so each channel is 0 or 1.
            sphere.albedo = new Vector3(Random.Range(0, 2), Random.Range(0, 2), Random.Range(0, 2));

            spheres[i] = sphere;
        }
        // Each call decrements sphereDeleteTag, taking it from 19 down to 9 over indices 10 to 19.
        for (int i = 10; i < sphereGOs.Length; i++)//Delete second half of spheres.
        {
            deleteSphere(i);
        }
        // The buffer still holds all 20 spheres; hidden ones are only moved away.
        _sphereBuffer = new ComputeBuffer(spheres.Length, 40);
        _sphereBuffer.SetData(spheres);
        RayTracingShader.SetBuffer(0, "_Spheres", _sphereBuffer);

        for (int i = 0; i < boxes.Length; i++)
        {
            Box box = new Box();

            float extents = Random.Range(5.0f, 8.0f);
            // The box's y equals its extents, e.g. extents 6 places its centre at y = 6.
            boxGOs[i] = Object.Instantiate(boxGO, new Vector3(Random.Range(-40.0f, 40.0f), extents, Random.Range(-40.0f, 40.0f)), Quaternion.identity);
            boxGOs[i].transform.localScale = new Vector3(extents * 2.0f, extents * 2.0f, extents * 2.0f);
            boxGOs[i].GetComponent<Rigidbody>().mass = extents / 2f;


            box.extents = extents;
            box.position = boxGOs[i].transform.position;

            box.specular = new Vector3(0.82f, 0.82f, 0.82f);
            box.albedo = new Vector3(1f, 1f, 1f);

            boxes[i] = box;
        }
        _boxBuffer = new ComputeBuffer(boxes.Length, 40);
        _boxBuffer.SetData(boxes);
        RayTracingShader.SetBuffer(0, "_Boxes", _boxBuffer);
    }

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Space))
        {
            Shake();
        }
        if (Input.GetKeyDown(KeyCode.R))
        {
            SceneManager.LoadScene(0);
        }
        if (Input.GetKeyDown(KeyCode.Minus))
        {
            deleteSphere(sphereDeleteTag);
        }
        // The tag is raised first, so it still names the last active sphere, e.g. 9 becomes 10 and
        // sphere 10 is restored at y = 35.
        if (Input.GetKeyDown(KeyCode.Equals) && sphereDeleteTag < 19)
        {
            sphereDeleteTag++;
            spheres[sphereDeleteTag].position = new Vector3(0f, 50f, 0f);
            sphereGOs[sphereDeleteTag].transform.position = new Vector3(0f, 35f, 0f);
            sphereGOs[sphereDeleteTag].GetComponent<Rigidbody>().constraints = RigidbodyConstraints.None;
        }

    }

    /// <summary>
    /// Hides the sphere by moving it to x = 200 and freezing its body; nothing happens once the tag
    /// reaches 0, so sphere 0 always stays.
    /// </summary>
    private void deleteSphere(int index)
    {
        if (sphereDeleteTag > 0)
        {
            spheres[index].position = new Vector3(200.0f, 0, 0);
            sphereGOs[index].transform.position = new Vector3(200.0f, 0, 0);
            sphereGOs[index].GetComponent<Rigidbody>().constraints = RigidbodyConstraints.FreezeAll;

            sphereDeleteTag--;
        }
    }



    private void SetShaderParameters()
    {

        RayTracingShader.SetMatrix("_CameraToWorld", _camera.cameraToWorldMatrix);
        RayTracingShader.SetMatrix("_CameraInverseProjection", _camera.projectionMatrix.inverse);
        RayTracingShader.SetTexture(0, "_SkyboxTexture", SkyboxTexture);
        RayTracingShader.SetTexture(0, "_GroundTexture", GroundTexture);

        // Direction goes in xyz and intensity in w, so one Vector4 carries each light.
        Vector3 l = DirectionalLight.transform.forward;
        RayTracingShader.SetVector("_DirectionalLight", new Vector4(l.x, l.y, l.z, DirectionalLight.intensity));
        Vector3 pl = PointLight.transform.position;
        RayTracingShader.SetVector("_PointLight", new Vector4(pl.x, pl.y, pl.z, PointLight.intensity));

        // Positions are copied every frame, so values written into spheres elsewhere are replaced
        // by the objects' transforms here.
        for (int i = 0; i < sphereGOs.Length; i++)
        {
            spheres[i].position = sphereGOs[i].transform.position;
        }
        _sphereBuffer.SetData(spheres);
        RayTracingShader.SetBuffer(0, "_Spheres", _sphereBuffer);     
        for (int i = 0; i < boxGOs.Length; i++)
        {
            boxes[i].position = boxGOs[i].transform.position;
        }
        // The box buffer was bound in SetUpScene, so only its contents are refreshed.
        _boxBuffer.SetData(boxes);
    }

    private void Shake()
    {
        for (int i = 0; i < sphereGOs.Length; i++)
        {
            // Upward force is never negative, and components reach up to 2500 after the factor of
            // 5.
            sphereGOs[i].GetComponent<Rigidbody>().AddForce(new Vector3(Random.Range(-500f, 500f), Random.Range(0f, 500f), Random.Range(-500f, 500f)) * 5f);
        }

        
    }

    private void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
        SetShaderParameters();
        Render(destination);
        
    }

    private void Render(RenderTexture destination)
    {
        // Make sure we have a current render target
        InitRenderTexture();

        // Set the target and dispatch the compute shader
        RayTracingShader.SetTexture(0, "Result", _target);
        // Rounded up so partial tiles are covered, e.g. 1366 x 768 gives 171 x 96 groups of 8.
        int threadGroupsX = Mathf.CeilToInt(Screen.width / 8.0f);
        int threadGroupsY = Mathf.CeilToInt(Screen.height / 8.0f);
        RayTracingShader.Dispatch(0, threadGroupsX, threadGroupsY, 1);

        // Blit the result texture to the screen
        Graphics.Blit(_target, destination);
    }

    private void InitRenderTexture()
    {
        // Rebuilds the target on first use and whenever the screen size changes.
        if (_target == null || _target.width != Screen.width || _target.height != Screen.height)
        {
            // Release render texture if we already have one
            if (_target != null)
                _target.Release();

            // Get a render target for Ray Tracing
            _target = new RenderTexture(Screen.width, Screen.height, 0, RenderTextureFormat.ARGBFloat, RenderTextureReadWrite.Linear);
            // Random write access must be set before Create for the compute shader to write
            // Result.
            _target.enableRandomWrite = true;
            _target.Create();
        }
    }
}
