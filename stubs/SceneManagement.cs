// Stands in for Unity's UnityEngine.SceneManagement; the start gives the scenes' builders.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement;

public record struct Scene(string name);

public static class SceneManager
{
    public static Dictionary<string, Func<GameObject[]>> builders = new();
    static Scene active;
    public static Scene GetActiveScene() => active;

    /// <summary>
    /// Loads at once; Unity's LoadScene completes on the next frame.
    /// </summary>
    public static void LoadScene(string sceneName)
    {
        foreach (var g in Engine.scene.ToList()) Object.Destroy(g);
        active = new(sceneName);
        Engine.scene.AddRange(builders[sceneName]());
    }
}
