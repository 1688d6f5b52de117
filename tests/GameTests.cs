using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// one test a job, through Game in the example's scene, with the saved state cleared first
public class GameTests : IDisposable
{
    readonly StringWriter output = new StringWriter();

    public GameTests()
    {
        Engine.Reset();
        PlayerPrefs.DeleteAll();
        Console.SetOut(output);
    }

    public void Dispose() => Console.SetOut(new StreamWriter(Console.OpenStandardOutput()) { AutoFlush = true });

    static void Start(Mode mode, string game = null)
    {
        PlayerPrefs.SetInt("mode", (int)mode);
        if (game != null) PlayerPrefs.SetString("game0", game);
        Scene.Build();
        Scene.Run(2.5f);
    }

    static bool Until(Func<bool> done, float seconds = 10)
    {
        for (int i = 0; i < seconds * 60 && !done(); ++i) Scene.Frame();
        return done();
    }

    static int[] Counts() => Scene.Houses().Select(h => h.counters.Count).ToArray();

    static void Menu(string button)
    {
        Scene.Command("click 10 450");
        Scene.Run(1);
        Scene.Command("click " + button);
        Scene.Run(2);
    }

    [Fact]
    public void StartLaysOutTheBoardWithFourCountersInEachHouse()
    {
        Scene.Build();
        Scene.Run(2);
        Assert.Equal(Enumerable.Repeat(4, 12).Concat(new[] { 0, 0 }), Counts());
        Assert.Equal(48, UnityEngine.Object.FindObjectsOfType<Counter>().Length);
        Assert.Equal(6, UnityEngine.Object.FindObjectsOfType<LevelCounter>().Length);
        Assert.Equal(3, UnityEngine.Object.FindObjectsOfType<Button>().Length);
    }

    [Fact]
    public void AMoveSowsAndTheOtherSideIsToMove()
    {
        Start(Mode.TWOPLAYER);
        Scene.Command("click 2");
        Assert.True(Until(() => Counts().SequenceEqual(new[] { 4, 4, 0, 5, 5, 5, 5, 4, 4, 4, 4, 4, 0, 0 })));
        Assert.Equal(1, Scene.Model().current.player);
        Assert.Contains("sound: click", output.ToString());
    }

    [Fact]
    public void AClickThatIsNotAMoveIsPunishedAndMovesNothing()
    {
        Start(Mode.TWOPLAYER);
        Scene.Command("click 8");
        Scene.Run(2);
        Assert.Contains("sound: punishSound", output.ToString());
        Assert.All(Counts().Take(12), count => Assert.Equal(4, count));
        Assert.Equal(0, Scene.Model().current.player);
    }

    [Fact]
    public void TheComputerAnswersInOnePlayerMode()
    {
        Start(Mode.ONEPLAYER);
        Scene.Command("click 0");
        var model = Scene.Model();
        Assert.True(Until(() => model.previous != null && model.previous.player == 1 && !Counts().Skip(6).Take(6).All(c => c == 4)));
        Assert.Equal(0, model.current.player);
    }

    [Fact]
    public void ACaptureTakesTheCountersIntoTheMoversStore()
    {
        Start(Mode.TWOPLAYER, "0,0,0,0,3,1,1,2,4,4,4,4,12,13,0");
        Scene.Command("click 4");
        var counters = UnityEngine.Object.FindObjectsOfType<Counter>();
        Assert.True(Until(() => counters.Any(c => c.sprite.color.g == 0)));
        Assert.True(Until(() => Counts()[12] == 17 && counters.All(c => c.sprite.color.g == 1)));
        Assert.Equal(new[] { 0, 0, 0, 0, 0, 2, 0, 0, 4, 4, 4, 4, 17, 13 }, Counts());
    }

    [Fact]
    public void AWinInOnePlayerModeRaisesTheLevelAndStartsANewGame()
    {
        Start(Mode.ONEPLAYER, "0,0,0,0,0,1,1,5,0,0,0,0,23,18,0");
        Scene.Command("click 5");
        var model = Scene.Model();
        Assert.True(Until(() => model.level == 1 && Counts().Take(12).All(c => c == 4)));
        Assert.Equal(1, model.highest);
        Assert.Contains("sound: reward0Sound", output.ToString());
    }

    [Fact]
    public void TheMenuChangesTheModeResetsAndOpensThePage()
    {
        Start(Mode.TWOPLAYER);
        var model = Scene.Model();
        Menu("mode");
        Assert.Equal(Mode.ONEPLAYER, model.mode);
        Scene.Command("click 0");
        Assert.True(Until(() => model.previous != null && model.previous.player == 1));
        Scene.Run(2);
        Menu("reset");
        Assert.True(Until(() => Counts().Take(12).All(c => c == 4)));
        Menu("alratro");
        Assert.Contains("open: http://games.example", output.ToString());
        Menu("mode");
        Assert.Equal(Mode.TWOPLAYER, model.mode);
        Assert.True(Until(() => UnityEngine.Object.FindObjectsOfType<LevelCounter>().All(l => !l.renderer.enabled)));
    }

    [Fact]
    public void EscapeQuitsAndF11TogglesFullScreen()
    {
        Start(Mode.TWOPLAYER);
        Scene.Command("key F11");
        Assert.False(Engine.quit);
        Assert.True(Screen.fullScreen);
        Assert.Equal(2880, Screen.width);
        Scene.Command("key Escape");
        Assert.True(Engine.quit);
        Assert.Contains("quit", output.ToString());
    }

    [Fact]
    public void ARestartResumesTheSavedGame()
    {
        Start(Mode.TWOPLAYER);
        Scene.Command("click 3");
        Assert.True(Until(() => Counts()[3] == 0 && Counts()[7] == 5));
        Start(Mode.TWOPLAYER);
        Assert.Equal(new[] { 4, 4, 4, 0, 5, 5, 5, 5, 4, 4, 4, 4, 0, 0 }, Counts());
        Assert.Equal(1, Scene.Model().current.player);
    }

    [Fact]
    public void CountersComeToRestInsideTheirHouses()
    {
        Start(Mode.TWOPLAYER);
        Scene.Run(5);
        foreach (var counter in UnityEngine.Object.FindObjectsOfType<Counter>())
        {
            var bounds = counter.house.collider.bounds;
            var position = counter.transform.position;
            Assert.True(bounds.Contains(new Vector3(position.x, position.y, bounds.center.z)));
            Assert.True(counter.rigidbody.velocity.magnitude < 0.1f);
        }
    }

    [Fact]
    public void HSVColorModuleConvertsBothWays()
    {
        var red = HSVColorModule.HSV2RGB(0, 1, 1, 0.5f);
        Assert.Equal((1f, 0f, 0f, 0.5f), (red.r, red.g, red.b, red.a));
        var cyan = HSVColorModule.HSV2RGB(180, 1, 1, 1);
        Assert.Equal((0f, 1f, 1f), (cyan.r, cyan.g, cyan.b));
        var hsv = HSVColorModule.RGB2HSV(new Color(0, 0, 1));
        Assert.Equal((240f, 1f, 1f), (hsv.x, hsv.y, hsv.z));
        var grey = HSVColorModule.RGB2HSV(new Color(0.5f, 0.5f, 0.5f));
        Assert.Equal((-1f, 0f, 0.5f), (grey.x, grey.y, grey.z));
    }
}
