/*
 * xUnit tests that play both scenes through the stub engine and check the game by reading
 * component fields and counting lines written to the console. The constructor resets shared static
 * state before each test: it points PlayerPrefs at a temp file and deletes the saved high score,
 * seeds Random so spawns repeat, registers the scene builders and captures console output.
 * LoadGame loads the game scene and runs it for whole frames. FlyThroughFirstPair holds the bird
 * at the first pair's height so that it drifts through the gap.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using static Player;

public class GameTests
{
    readonly StringWriter output = new();

    public GameTests()
    {
        PlayerPrefs.path = Path.GetTempPath() + "BirdGameTests.";
        File.Delete(PlayerPrefs.path + "HighScore");
        Random.InitState(1);
        SceneManager.builders["MainMenuScene"] = MainMenuScene;
        SceneManager.builders["GameScene"] = GameScene;
        System.Console.SetOut(output);
    }

    static T Find<T>() => Object.FindFirstObjectByType<T>();
    /// <summary>
    /// Counts output lines exactly equal to the text, so "sound: flap" matches only the stub
    /// AudioSource's line for that clip.
    /// </summary>
    int Count(string line) => output.ToString().Split('\n').Count(l => l == line);

    static BirdController LoadGame(float seconds)
    {
        SceneManager.LoadScene("GameScene");
        Run(seconds);
        return Find<BirdController>();
    }

    static void FlyThroughFirstPair(BirdController bird)
    {
        for (int i = 0; i < 300; i++)
        {
            // Each frame puts the bird back at x −2, at the first active pair's height (0 before
            // one spawns), and zeroes its velocity, so gravity moves it only within that frame;
            // 300 frames are 6 s of play.
            bird.transform.position = new Vector3(-2, Find<PipeController>()?.transform.position.y ?? 0, 0);
            bird.GetComponent<Rigidbody2D>().linearVelocity = default;
            Run(0.02f);
        }
    }

    [Fact]
    public void MenuShowsSavedHighScore()
    {
        // Saved before loading, so the menu can read 7 in its first frame.
        PlayerPrefs.SetInt("HighScore", 7);
        SceneManager.LoadScene("MainMenuScene");
        Run(0.02f);
        Assert.Equal("High Score: 7", Find<MainMenuManager>().highScoreText.text);
    }

    [Fact]
    public void PlayLoadsGameAndQuitEnds()
    {
        SceneManager.LoadScene("MainMenuScene");
        bool quit = false;
        Application.quitting += () => quit = true;
        // QuitGame goes first, because PlayGame replaces the menu scene and Find would no longer
        // see a MainMenuManager.
        Find<MainMenuManager>().QuitGame();
        Find<MainMenuManager>().PlayGame();
        Assert.True(quit && Count("Quitting game...") == 1 && Find<BirdController>() != null);
    }

    [Fact]
    public void MenuBirdBobs()
    {
        SceneManager.LoadScene("MainMenuScene");
        var heights = Enumerable.Range(0, 200).Select(i => { Run(0.02f); return Find<MenuBirdAnimation>().transform.position.y; }).ToList();
        Assert.True(heights.Min() is > 1.79f and < 1.9f && heights.Max() is > 2.1f and < 2.21f);
    }

    [Fact]
    public void BackgroundScrollsAndResets()
    {
        LoadGame(1);
        var material = Find<BackgroundScroller>().GetComponent<MeshRenderer>().material;
        // One second of play moved the offset by 0.1. After x is set to 10, one more frame must
        // leave only the wrapped 0.002, with y kept.
        Assert.Equal(0.1f, material.mainTextureOffset.x, 3);
        material.mainTextureOffset = new Vector2(10, 1);
        Run(0.02f);
        Assert.Equal(new Vector2(10.002f - 10, 1), material.mainTextureOffset);
        SceneManager.LoadScene("MainMenuScene");
        // Destroying the scene resets the old material's offset.
        Assert.Equal(default, material.mainTextureOffset);
    }

    [Fact]
    public void SpaceFlapsAndTiltsUntilDead()
    {
        Input.pressed = KeyCode.Space;
        var bird = LoadGame(0.3f);
        // After 15 frames the velocity is flapForce less 0.3 s of gravity, so the flap set it in
        // the first frame, before gravity acted.
        Assert.Equal(bird.flapForce - 9.81f * 0.3f, bird.GetComponent<Rigidbody2D>().linearVelocity.y, 3);
        Assert.True(bird.transform.rotation.angle > 15);
        bird.isDead = true;
        Input.pressed = KeyCode.Space;
        Run(0.02f);
        // Only the first flap sounded, because a dead bird ignores space.
        Assert.Equal(1, Count("sound: flap"));
    }

    [Fact]
    public void HitKillsTheBirdOnce()
    {
        // The bird is put back at the start and falls onto Ground within the next second; one
        // crash line and one hit message show the hit was handled once.
        LoadGame(1.5f).transform.position = new Vector3(-2, 0, 0);
        Run(1);
        Assert.True(Count("sound: crash") == 1 && Count("Game Over! Hit: Ground") == 1);
    }

    [Fact]
    public void SpawnerMakesAPairEverySpawnRate()
    {
        // After 4.2 s there are two pairs, and the template is not counted. The newest pair is
        // last in Engine.scene, near the spawner's x of 8.
        LoadGame(4.2f);
        Assert.Equal(2, Engine.Components<PipeController>().Count);
        Assert.InRange(Engine.scene.Last().transform.position.x, 7.5f, 8);
        Assert.InRange(Engine.scene.Last().transform.position.y, -3, 3);
    }

    [Fact]
    public void PairPutsRandomTreesAtTheEdgesOfItsGap()
    {
        LoadGame(2.1f);
        var pair = Find<PipeController>();
        Bounds top = pair.topPipe.GetComponent<SpriteRenderer>().bounds, bottom = pair.bottomPipe.GetComponent<SpriteRenderer>().bounds;
        // The gap between the top tree's lower edge and the bottom tree's upper edge.
        Assert.InRange(top.center.y - top.size.y / 2 - bottom.center.y - bottom.size.y / 2, pair.minGapSize, pair.maxGapSize);
    }

    [Fact]
    public void PairsMoveLeftAndGoPastTheEdge()
    {
        LoadGame(2.1f);
        var pair = Engine.scene.Last();
        float x = pair.transform.position.x;
        Run(1);
        // Pairs move at 3 units per second; 5.5 s more takes this one out of the scene.
        Assert.Equal(x - 3, pair.transform.position.x, 2);
        Run(5.5f);
        Assert.DoesNotContain(pair, Engine.scene);
    }

    [Fact]
    public void PassingAPairScoresOnceAndNotWhenDead()
    {
        var bird = LoadGame(0);
        FlyThroughFirstPair(bird);
        Assert.Equal(1, bird.score);
        Assert.Equal(1, Count("sound: score"));
        bird = LoadGame(0);
        bird.isDead = true;
        FlyThroughFirstPair(bird);
        Assert.True(bird.score == 0 && Count("sound: score") == 1);
    }

    [Fact]
    public void GameOverShowsScoresAndSavesOnlyABeatenHighScore()
    {
        // A saved 1 is beaten by 2 and replaced; a later score of 1 leaves 2 in place.
        PlayerPrefs.SetInt("HighScore", 1);
        LoadGame(0).score = 2;
        Run(1.5f);
        var ui = Find<UIManager>();
        Assert.True(ui.gameOverPanel.activeSelf && ui.scoreText.text == "Score: 2");
        Assert.Equal("Score: 2", ui.finalScoreText.text);
        Assert.Equal("High Score: 2", ui.highScoreText.text);
        LoadGame(0).score = 1;
        Run(1.5f);
        Assert.Equal(2, PlayerPrefs.GetInt("HighScore", 0));
    }

    [Fact]
    public void RestartAndMainMenuLoadTheirScenes()
    {
        var bird = LoadGame(0);
        Find<UIManager>().RestartGame();
        Assert.NotSame(bird, Find<BirdController>());
        Find<UIManager>().GoToMainMenu();
        Assert.Equal("MainMenuScene", SceneManager.GetActiveScene().name);
    }
}
