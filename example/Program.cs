// Unity's part of starting the game: builds the scene that Game expects (the camera's object with Game, Model and
// an AudioSource; the prefabs; blank placeholder sprites; named audio clips), runs the engine stand-in's frame loop
// and takes the player's clicks and keys as typed commands, one a line.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using UnityEngine;

/// <summary>
/// When false, Frame returns as soon as the engine frame is done, so frames run as fast as they
/// can. Main sets it so that frames keep to 60 a second of wall-clock time.
/// </summary>
public static class Scene
{
    public static bool realTime;
    /// <summary>
    /// Build sets this, and Model and Click(target) read it, so neither may run before Build.
    /// </summary>
    static Camera camera;
    static readonly Stopwatch clock = new Stopwatch();
    /// <summary>
    /// Counts the frames paced since the clock first started. Frame n is due n/60 s after that
    /// start.
    /// </summary>
    static long frames;

    public static Game Build()
    {
        // Empties the engine's scene, timers and coroutines and drops its cached PlayerPrefs, so
        // calling Build again starts over from the saved file.
        Engine.Reset();
        Screen.width = 1440;
        Screen.height = 900;
        Screen.resolutions = new[] { new Resolution { width = 1440, height = 900 }, new Resolution { width = 2880, height = 1800 } };

        // one material, and a blank placeholder sprite of a fixed size for each name asked for
        var sprites = new (string name, float width, float height)[] {
            ("house", 2, 2), ("scorehouse", 12, 6), ("counter", 0.5f, 0.5f), ("mode", 4, 2), ("mode.sub", 1, 1),
            ("alratro", 4, 2), ("reset", 4, 2), ("level", 0.5f, 0.5f) };
        // Prefab names each sprite after its object, so the house, scorehouse and counter objects
        // below need entries with those names here.
        var collection = new tk2dSpriteCollectionData
        {
            materials = new[] { new Material() },
            spriteDefinitions = sprites.Select(s => new tk2dSpriteDefinition { name = s.name, size = new Vector3(s.width, s.height, 0) }).ToArray()
        };

        // This object is made in the scene like any other, then Prefab takes it out, so only its
        // copies take part in frames.
        var counter = new GameObject("counter");
        counter.AddComponent<SphereCollider>();
        counter.AddComponent<Rigidbody>();
        counter.AddComponent<TrailRenderer>();
        counter.AddComponent<AudioSource>().clip = new AudioClip("click");

        var main = new GameObject("Main Camera");
        main.transform.position = new Vector3(0, 0, -10);
        camera = main.AddComponent<Camera>();
        main.AddComponent<AudioSource>();
        // AddComponent runs Awake at once here, so the AudioSource and Model already exist when
        // Game's Awake runs. The prefab fields below are set after that Awake but before Game's
        // Start, which the first Frame calls.
        main.AddComponent<Model>();
        var game = main.AddComponent<Game>();
        game.housePrefab = Prefab(new GameObject("house"), collection, typeof(House));
        game.scoreHousePrefab = Prefab(new GameObject("scorehouse"), collection, typeof(House));
        game.counterPrefab = Prefab(counter, collection, typeof(Counter));
        game.spriteCollectionData = collection;
        // Every public AudioClip field of Game gets a clip named after the field, so each printed
        // sound line names the field that played.
        foreach (var field in typeof(Game).GetFields().Where(f => f.FieldType == typeof(AudioClip)))
            field.SetValue(game, new AudioClip(field.Name));
        return game;
    }

    static GameObject Prefab(GameObject prefab, tk2dSpriteCollectionData collection, Type script)
    {
        tk2dSprite.AddComponent(prefab, collection, prefab.name);
        prefab.AddComponent(script);
        // Taken out of the scene, the object stays only as a template for Instantiate, which
        // copies each component after its Transform, the script included.
        Engine.Asset(prefab);
        return prefab;
    }

    // houses 0-11 and the stores 12 and 13, as they are shown
    public static House[] Houses() =>
        UnityEngine.Object.FindObjectsOfType<House>().Where(h => h.GetType() == typeof(House)).OrderBy(h => h.id).ToArray();

    public static Model Model() => camera.GetComponent<Model>();

    public static void Frame()
    {
        Engine.Frame();
        if (!realTime) return;
        if (!clock.IsRunning) clock.Start();
        // This is the time in milliseconds until the frame is due. Frame 3 is due at 50 ms, so
        // with 30 ms elapsed it sleeps 20. A late frame gets no sleep, and the frames after it run
        // back to back until they catch up.
        long due = (long)(++frames * 1000 / 60.0) - clock.ElapsedMilliseconds;
        if (due > 0) Thread.Sleep((int)due);
    }

    public static void Run(float seconds)
    {
        // Runs one frame per 1/60 s, so 1.5 seconds runs 90 frames, or fewer if the game quits.
        for (int i = 0; i < seconds * 60 && !Engine.quit; ++i) Frame();
    }

    // presses the mouse there for one frame and releases it
    public static void Click(Vector3 screen)
    {
        Input.mousePosition = screen;
        // Engine.Frame clears mouseButtonDown at its end, so one frame sees the press while the
        // button is held, and the next frame sees the release.
        Input.mouseButton = Input.mouseButtonDown = true;
        Frame();
        Input.mouseButton = false;
        Frame();
    }

    public static void Click(string target)
    {
        // Only ids 0-11 match by number, so a store's number is looked up as an object name
        // instead.
        var house = Houses().FirstOrDefault(h => h.id < 12 && h.id.ToString() == target);
        // A null or destroyed house converts to false. An unknown name throws, and Main prints the
        // error.
        var obj = (house ? house.gameObject : GameObject.Find(target)) ?? throw new ArgumentException("no house or button " + target);
        Click(camera.WorldToScreenPoint(obj.collider.bounds.center));
    }

    public static string Show()
    {
        var houses = Houses();
        var model = Model();
        string Row(int first) => string.Join(" ", houses.Skip(first).Take(6).Select(h => h.counters.Count));
        return $"board: {Row(0)} | {Row(6)}  stores: {houses[12].counters.Count} {houses[13].counters.Count}  " +
            $"to move: {model.current.player}  mode: {model.mode}  level: {model.level}/{model.highest}";
    }

    public static void Command(string line)
    {
        // Empty entries are dropped, so a blank line yields no words and reaches case null.
        var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // Parses with the invariant culture, so a decimal point reads the same in every locale. A
        // missing or malformed number throws.
        float Number(int i) => float.Parse(words[i], CultureInfo.InvariantCulture);
        switch (words.FirstOrDefault())
        {
            // A click with other than one or two arguments falls through to the help text.
            case "click" when words.Length == 3: Click(new Vector3(Number(1), Number(2), 0)); break;
            case "click" when words.Length == 2: Click(words[1]); break;
            // keysUp is cleared at the end of the frame, so only that one frame sees the key
            // release. An unknown key name throws.
            case "key": Input.keysUp.Add(Enum.Parse<KeyCode>(words[1])); Frame(); break;
            case "resize": Screen.width = (int)Number(1); Screen.height = (int)Number(2); Frame(); break;
            case "wait": Run(Number(1)); Console.WriteLine(Show()); break;
            case null: break;
            default: Console.WriteLine("commands: click H (0-11) | click mode|alratro|reset | click X Y | key Escape|F11 | resize W H | wait S"); break;
        }
    }

    static void Main()
    {
        realTime = true;
        Build();
        // Console input is read on a background thread, so waiting for a line never stops the
        // frames.
        var lines = new BlockingCollection<string>();
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null) lines.Add(line);
            // Marks the end of input. IsCompleted turns true once every queued line has been
            // taken, which ends the loop below.
            lines.CompleteAdding();
        }) { IsBackground = true }.Start();

        while (!Engine.quit && !lines.IsCompleted)
        {
            // A frame runs only while no line is waiting. Otherwise a command runs instead, and it
            // may run frames itself. Any exception it throws is printed after a question mark, and
            // the loop goes on.
            if (!lines.TryTake(out var line)) Frame();
            else try { Command(line); } catch (Exception e) { Console.WriteLine("? " + e.Message); }
        }
    }
}
