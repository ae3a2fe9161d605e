// Stands in for Unity's UnityEngine.SceneManagement: a scene carries nothing here; loading one just raises
// sceneLoaded (nothing is unloaded).
using UnityEngine.Events;

namespace UnityEngine.SceneManagement;

public struct Scene
{
}

public enum LoadSceneMode
{
    Single,
}

public static class SceneManager
{
    public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

    public static void LoadScene(string sceneName) => sceneLoaded?.Invoke(new Scene(), LoadSceneMode.Single);
}
