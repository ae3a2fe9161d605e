// Stands in for Unity's UnityEngine.SceneManagement: scenes are only names here; loading one just raises
// sceneLoaded (nothing is unloaded).
using UnityEngine.Events;

namespace UnityEngine.SceneManagement;

public struct Scene
{
    public string name { get; internal set; }
}

public enum LoadSceneMode
{
    Single,
    Additive,
}

public static class SceneManager
{
    public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

    public static void LoadScene(string sceneName) => sceneLoaded?.Invoke(new Scene { name = sceneName }, LoadSceneMode.Single);
}
