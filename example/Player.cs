// The start: does the Unity player's part (see README).
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Drives the stub engine from standard input and prints the scene after each line; the tests call
/// Run and both scene builders directly.
/// </summary>
public static class Player
{
    public static void Main()
    {
        // Both builders must be registered before the first LoadScene, whose dictionary lookup
        // throws on a scene name that has none.
        SceneManager.builders["MainMenuScene"] = MainMenuScene;
        SceneManager.builders["GameScene"] = GameScene;
        bool quit = false;
        // A Quit call raises this event; the flag ends the loop and skips the final print.
        Application.quitting += () => quit = true;
        SceneManager.LoadScene("MainMenuScene");
        // Starting at "0" runs no frames but still reaches the zero-length frame below, so the
        // menu starts and prints before any input. At end of input ReadLine gives null, which also
        // ends the loop.
        for (string line = "0"; !quit && line != null; line = System.Console.ReadLine())
        {
            // Numbers are seconds of play. Any other word but "space" names a public method that
            // is called on each active behaviour that declares it, and is ignored where none does.
            if (float.TryParse(line, out float seconds))
                Run(seconds);
            else if (line == "space")
                Input.pressed = KeyCode.Space;
            else
                foreach (var b in Engine.Components<MonoBehaviour>())
                    b.GetType().GetMethod(line, BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly)?.Invoke(b, null);
            // Space's frame, or a new scene's Start before it shows
            Engine.Frame(line == "space" ? 0.02f : 0);
            // Gives one entry per sprite, as its name and position to two decimals, and one per
            // text component, in tree order; other components and unset texts give null and are
            // dropped.
            if (!quit) System.Console.WriteLine(string.Join(" | ", Engine.All().SelectMany(g => g.components.Select(c => c is SpriteRenderer
                ? $"{g.name} ({g.transform.position.x:F2}, {g.transform.position.y:F2})" : (c as TextMeshProUGUI)?.text)).OfType<string>()));
        }
    }

    /// <summary>
    /// Runs whole 0.02 s frames only: 1 s runs 50 frames and 0.3 s runs 15.
    /// </summary>
    public static void Run(float seconds)
    {
        for (int i = 0; i < System.MathF.Round(seconds / 0.02f); i++) Engine.Frame(0.02f);
    }

    public static GameObject[] MainMenuScene()
    {
        var canvas = new GameObject("Canvas");
        canvas.AddComponent<MainMenuManager>().highScoreText = Text("HighScoreText", canvas);
        var bird = Body("MenuBird", null, 0, 2, 0.5f, 0.4f);
        bird.AddComponent<MenuBirdAnimation>();
        return new[] { canvas, bird };
    }

    /// <summary>
    /// The pipe is not returned, so it stays out of Engine.scene. It gets no Start, Update or
    /// collisions and serves only as the spawner's template.
    /// </summary>
    public static GameObject[] GameScene()
    {
        var background = new GameObject("Background");
        background.AddComponent<MeshRenderer>();
        background.AddComponent<BackgroundScroller>();
        var bird = Body("Bird", null, -2, 0, 0.5f, 0.4f, "Player");
        bird.AddComponent<Rigidbody2D>();
        bird.AddComponent<AudioSource>();
        var controller = bird.AddComponent<BirdController>();
        controller.flapSound = new AudioClip { name = "flap" };
        controller.scoreSound = new AudioClip { name = "score" };
        controller.crashSound = new AudioClip { name = "crash" };
        var pipe = new GameObject("Pipe");
        var pipeController = pipe.AddComponent<PipeController>();
        // Five tree sprites, each one unit wide and 6 to 10 units tall.
        pipeController.treeSprites = Enumerable.Range(6, 5).Select(height => new Sprite { size = new Vector3(1, height, 0) }).ToList();
        pipeController.topPipe = Body("Top", pipe, 0, 0, 1, 6).transform;
        pipeController.bottomPipe = Body("Bottom", pipe, 0, 0, 1, 6).transform;
        pipe.AddComponent<PipeMover>();
        // A tall trigger between the trees, so passing through it sends OnTriggerEnter2D rather
        // than a collision.
        var scorePoint = Body("ScorePoint", pipe, 0, 0, 0.2f, 10, "ScorePoint");
        scorePoint.GetComponent<PolygonCollider2D>().isTrigger = true;
        scorePoint.AddComponent<ScorePoint>();
        var spawner = new GameObject("Spawner");
        spawner.transform.position = new Vector3(8, 0, 0);
        spawner.AddComponent<PipeSpawner>().pipePrefab = pipe;
        var canvas = new GameObject("Canvas");
        var ui = canvas.AddComponent<UIManager>();
        ui.scoreText = Text("ScoreText", canvas);
        ui.gameOverPanel = new GameObject("GameOverPanel", canvas);
        ui.finalScoreText = Text("FinalScoreText", ui.gameOverPanel);
        ui.highScoreText = Text("HighScoreText", ui.gameOverPanel);
        // Ground spans x −20 to 20 and y −5.5 to −4.5.
        return new[] { background, bird, Body("Ground", null, 0, -5, 40, 1, "DeathZone"), spawner, canvas };
    }

    /// <summary>
    /// The sprite's size, centred on the position, also serves as the collider's box in these
    /// stubs.
    /// </summary>
    static GameObject Body(string name, GameObject parent, float x, float y, float width, float height, string tag = "Untagged")
    {
        var g = new GameObject(name, parent) { tag = tag };
        g.transform.localPosition = new Vector3(x, y, 0);
        g.AddComponent<SpriteRenderer>().sprite = new Sprite { size = new Vector3(width, height, 0) };
        g.AddComponent<PolygonCollider2D>();
        return g;
    }

    static TextMeshProUGUI Text(string name, GameObject parent) => new GameObject(name, parent).AddComponent<TextMeshProUGUI>();
}
