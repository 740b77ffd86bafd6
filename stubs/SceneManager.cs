// Stands in for the Unity engine's scene loading; the example reloads after the frame.
namespace UnityEngine.SceneManagement;

public static class SceneManager
{
    public static int pending = -1;
    public static void LoadScene(int sceneBuildIndex) => pending = sceneBuildIndex;
}
