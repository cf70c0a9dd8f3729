// The scenes of the build, which the engine would load from its scene files: the host builds each
// one's objects in code, by name.
using UnityEngine.SceneManagement;

static class Scenes
{
    // Build order: the index is the scene's buildIndex.
    public static readonly string[] Names = { "Start" };

    public static void Build(Scene scene)
    {
        switch (scene.name)
        {
            case "Start":
                // Empty until the game's start-up compiles.
                break;
        }
    }
}
