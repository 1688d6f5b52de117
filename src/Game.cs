/*
 * Drives the display and input for a twelve-house sowing game whose rules and state live in a
 * Model component. Start measures the prefab sprites, spawns a pool of 48 counters, 12 houses, 2
 * score houses, 6 level markers and 3 buttons, then calls Setup to deal counters from
 * model.current. Update turns each mouse press into the HandleTouch coroutine, which either
 * selects a house (leading to HumanMove) or presses a button shown off to the right of the board.
 * A move runs as chained coroutines: model.Advance computes the result, Move animates the sowing
 * and captures, and EndMove either finishes the game or hands the turn to ComputerMove. The moving
 * flag makes Select ignore clicks while a move animates, and panning makes camera pans wait for
 * one another.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using UnityEngine;

[Serializable]
public class Game : MonoBehaviour
{

    /// <summary>
    /// The prefab sprites are measured in Start, and their bounds set houseWidth, scoreHouseHeight
    /// and counterRadius, so the layout scales with the art.
    /// </summary>
    public GameObject housePrefab;
    public GameObject scoreHousePrefab;
    public GameObject counterPrefab;
    /// <summary>
    /// Its first material's _Alpha float is set by Start and FadeInSprites, so every sprite drawn
    /// from this collection fades together. Button and level sprites are also created from it by
    /// name.
    /// </summary>
    public tk2dSpriteCollectionData spriteCollectionData;

    public AudioClip buttonSound;
    public AudioClip player0Sound;
    public AudioClip player1Sound;
    public AudioClip reward0Sound;
    public AudioClip reward1Sound;
    public AudioClip punishSound;
    public AudioClip panSound;


    /// <summary>
    /// Taken from the same GameObject in Start. It supplies the current and previous board state,
    /// the mode, the levels and the computer's search.
    /// </summary>
    protected Model model;

    /// <summary>
    /// volume starts at zero and FadeInSprites raises it to this value, so sounds played before the
    /// fade completes are quieter or silent.
    /// </summary>
    protected float maxVolume = 0.75f;
    protected float volume;

    protected int MAXWIDTH = 2880;
    protected int MAXHEIGHT = 1800;

    /// <summary>
    /// The screen size at the last Layout call. HandleResize compares these values with Screen each
    /// frame to detect a resize.
    /// </summary>
    protected float layoutWidth;
    protected float layoutHeight;

    /// <summary>
    /// World-space sizes read from sprite bounds. houseWidth is also the spacing unit for the score
    /// houses, level markers and the board grid.
    /// </summary>
    protected float houseWidth;
    protected float scoreHouseHeight;
    protected float counterRadius;

    /// <summary>
    /// Six houses wide, and two house rows plus two score houses tall. Layout fits this rectangle
    /// into the camera view.
    /// </summary>
    protected float boardWidth;
    protected float boardHeight;

    protected float buttonWidth;

    /// <summary>
    /// Indices 0-5 form player 0's row and 6-11 form player 1's, which matches the player*6 offsets
    /// used below. Score house i belongs to player i and has id 12+i.
    /// </summary>
    protected House[] houses = new House[12];
    protected House[] scoreHouses = new House[2];
    /// <summary>
    /// This is a fixed pool. Setup hands the counters out in order, so the counts in model.current
    /// must add up to 48 or fewer.
    /// </summary>
    protected Counter[] counters = new Counter[48];
    /// <summary>
    /// Index 0 changes the mode, 1 opens a page and 2 resets the game. All three sit one screen
    /// width to the right of the board, and the camera pans to reach them.
    /// </summary>
    protected Button[] buttons = new Button[3];

    protected LevelCounter[] levels = new LevelCounter[6];

    /// <summary>
    /// True while the camera is panned over to the buttons. HandleTouch reads it to decide whether
    /// a press picks houses or buttons.
    /// </summary>
    protected bool UIShown = false;
    /// <summary>
    /// Held true for the length of a human or computer move.
    /// </summary>
    protected bool moving = false;
    protected bool panning = false;

    /// <summary>
    /// Recorded by Setup. SetLevels blinks changed markers only once more than two seconds have
    /// passed since then, so a fresh deal does not blink them.
    /// </summary>
    protected float setupTime;

    /// <summary>
    /// When true, Start runs the scripted Promo sequence instead of the normal deal and resize
    /// watcher.
    /// </summary>
    protected bool MAKEAPROMO = false;

    public void Awake()
    {
    }

    /// <summary>
    /// Unity runs this as a coroutine because it returns IEnumerator. The cursor stays hidden and
    /// locked until a second after the first Setup call.
    /// </summary>
    public IEnumerator Start()
    {

        Screen.showCursor = false;
        Screen.lockCursor = true;

        // Load must run before Setup and before the mode button below reads model.mode.
        model = gameObject.GetComponent<Model>();
        model.Load();

        House house = null;

        tk2dSprite sprite = housePrefab.GetComponent<tk2dSprite>();
        // Bounds are read from the prefab assets themselves, before any instance exists.
        houseWidth = sprite.GetBounds().size.x;
        float houseHeight = sprite.GetBounds().size.y;

        sprite = scoreHousePrefab.GetComponent<tk2dSprite>();
        scoreHouseHeight = sprite.GetBounds().size.y;

        boardWidth = houseWidth * 6;
        boardHeight = (houseHeight * 2) + (scoreHouseHeight * 2);

        // adjust tk2d for oddness?
        Material spriteMat = spriteCollectionData.materials[0];
        // With zero alpha, every sprite from the collection's shared material stays invisible
        // until FadeInSprites raises it.
        spriteMat.SetFloat("_Alpha", 0f);

        // layout static stuff
        Layout();

        // fade in sprites!
        StartCoroutine(FadeInSprites());

        sprite = counterPrefab.GetComponent<tk2dSprite>();
        counterRadius = sprite.GetBounds().extents.x;
        // This is the world-space width of one screen pixel, found by converting two screen points
        // one pixel apart.
        float counterPadding = Vector3.Distance(camera.ScreenToWorldPoint(new Vector3(1, 0, 0)), camera.ScreenToWorldPoint(new Vector3(0, 0, 0)));

        Vector3 pos;
        for (int i = 0; i < 48; ++i)
        {
            pos = new Vector3(UnityEngine.Random.Range(-10f, 10f), UnityEngine.Random.Range(-10f, 10f), 0);
            // Each counter spawns at the origin and stays there until Setup passes it to
            // House.Attract.
            GameObject counterObject = (GameObject)Instantiate(counterPrefab, Vector3.zero, Quaternion.identity);
            Counter counter = counterObject.GetComponent<Counter>();
            counters[i] = counter;
            // pad the radius out a bit so they don't visibly clash
            counter.GetComponent<SphereCollider>().radius = counter.renderer.bounds.extents.x + counterPadding;
        }

        // Houses 0-5 run left to right in the lower row at y = -houseWidth, and houses 6-11 run
        // right to left in the row at y = 0, so the indices go anticlockwise round the board. With
        // houseWidth 1, house 0 is at x = -3, house 5 at x = 2, house 6 at x = 2 and house 11 at x
        // = 2 - 5 = -3. Each house gets its own depth, i+1.
        for (int i = 0; i < 12; ++i)
        {
            if (i < 6) pos = new Vector3((0-houseWidth*3) + houseWidth*i, 0-houseWidth, i+1);
            else pos = new Vector3((0+houseWidth*2) - houseWidth*(i%6), 0, i+1);
            GameObject houseObject = (GameObject)Instantiate(housePrefab, pos, Quaternion.identity);
            // HandleTouch hit-tests clicks against the bounds of these colliders.
            houseObject.collider.isTrigger = true;
            house = houseObject.GetComponent<House>();
            house.id = i;
            houses[i] = house;
        }

        // set up score counters
        // we currently position them dynamically based on view
        // so don't worry too much about numbers here
        for (int i = 12; i < 14; ++i)
        {
            // Score houses take depths 13 and 14, behind every house, and are placed later
            // relative to the view.
            GameObject houseObject = (GameObject)Instantiate(scoreHousePrefab, new Vector3(0, 0, i+1), Quaternion.identity);
            House scoreHouse = houseObject.GetComponent<House>();
            scoreHouses[i-12] = scoreHouse;
            scoreHouse.collider.isTrigger = true;
            // Score houses receive the counter radius here; the play houses are not given it.
            scoreHouse.counterRadius = counterRadius;
            scoreHouse.id = i;
        }

        // these are specified from our line of sight
        // so they need to be set after we know the camera extents
        float y = camera.ViewportToWorldPoint(Vector3.zero).y + houseWidth;
        // Score house 0 sits one house width above the bottom edge of the view, level with house
        // 3. Score house 1 sits one house width below the top edge, level with house 8.
        Transform t = scoreHouses[0].transform;
        float z = t.position.z;
        t.position = new Vector3(houses[3].transform.position.x, y, z);

        y = camera.ViewportToWorldPoint(Vector3.one).y - houseWidth;
        t = scoreHouses[1].transform;
        z = t.position.z;
        t.position = new Vector3(houses[8].transform.position.x, y, z);

        // upside down!
        Vector3 angles = t.eulerAngles;
        // Turning score house 1 by 180 degrees makes it face the opposite side of the board.
        angles.z = 180;
        t.eulerAngles = angles;

        // now to get our circle
        float wcWidth = houseWidth * 0.1f;
        // The level markers are arranged on an arc of this radius, measured from a center below
        // score house 0.
        float radius = houseWidth * 2.325f;
        float circumference = (Mathf.PI * radius) * 2;
        // This is the angle step between markers, in degrees, derived from the arc's
        // circumference. With houseWidth 1 it comes to -(2π·2.325·0.075)/6 ≈ -0.18. The negative
        // sign turns the markers clockwise about +z.
        float degrees = -((circumference * (wcWidth*0.75f)) / 6f);

        House sh = scoreHouses[0];
        // The arc center lies one radius below score house 0.
        Vector3 center = sh.transform.position;
        center.y -= radius;
        for (int i = 0; i < 6; ++i)
        {
            GameObject obj = new GameObject("Level "+i);
            LevelCounter level = (LevelCounter)obj.AddComponent(typeof(LevelCounter));
            levels[i] = level;
            level.spriteCollectionData = spriteCollectionData;
            level.transform.position = sh.transform.position;
            Vector3 levelPos = level.transform.position;
            // Every marker starts 1.8 house widths left of and 0.75 below score house 0, before it
            // is rotated.
            levelPos.x -= houseWidth * 1.8f;
            level.transform.position = levelPos;
            levelPos = level.transform.position;
            levelPos.y -= houseWidth * 0.75f;
            level.transform.position = levelPos;
            // The +1 is added to every angle, so marker 0 turns by one degree and each later
            // marker turns a further degrees.
            level.transform.RotateAround(center, new Vector3(0, 0, 1), degrees * i + 1);
        }      

        // now let's get three buttons
        string[] buttonNames = new string[] { "mode", "alratro", "reset" };
        Button button;
        for (int idx = 0; idx < buttonNames.Length; ++idx)
        {
            var name = buttonNames[idx];

            GameObject gob = new GameObject(name);
            // The GameObject name doubles as the sprite name looked up in the collection.
            tk2dSprite.AddComponent(gob, spriteCollectionData, name);
            button = gob.AddComponent<Button>();
            buttons[idx] = button;
            button.collider.isTrigger = true;

            // make a child if necessary
            if (idx == 0)
            {
                // Only the mode button gets a child sprite. It starts toggled when the loaded mode
                // is one-player, so it shows the current mode from the start.
                GameObject childgob = new GameObject("mode.sub");
                tk2dSprite.AddComponent(childgob, spriteCollectionData, "mode.sub");
                ButtonChild childbutton = childgob.AddComponent<ButtonChild>();
                childgob.transform.parent = gob.transform;
                button.AddChild(childbutton);

                // set child state
                if (model.mode == Mode.ONEPLAYER) childbutton.Toggle();
            }
        }

        // position them 
        float offset = Vector3.Distance(camera.ScreenToWorldPoint(new Vector3(camera.pixelWidth, 0, 0)), camera.ScreenToWorldPoint(Vector3.zero));
        // offset is the world width of the whole screen. The buttons therefore sit at a quarter, a
        // half and three quarters across the screen-width to the right of the starting view, at
        // mid height.
        pos = camera.ScreenToWorldPoint(new Vector3(camera.pixelWidth * 0.25f, camera.pixelHeight * 0.5f, 1));
        pos.x += offset;
        buttons[0].transform.position = pos;

        pos = camera.ScreenToWorldPoint(new Vector3(camera.pixelWidth * 0.5f, camera.pixelHeight * 0.5f, 1));
        pos.x += offset;
        buttons[1].transform.position = pos;

        pos = camera.ScreenToWorldPoint(new Vector3(camera.pixelWidth * 0.75f, camera.pixelHeight * 0.5f, 1));
        pos.x += offset;
        buttons[2].transform.position = pos;

        // set actions
        button = buttons[0].GetComponent<Button>();
        // Steps zero-player to one-player, one to two, and two back to one, so this button never
        // returns the game to zero-player. The 0.5 s pan back has finished before Setup redeals at
        // 1.5 s.
        Action modeAction = () =>
        {
            audio.PlayOneShot(buttonSound, volume);
            if (model.mode == Mode.ZEROPLAYER) model.ChangeMode(Mode.ONEPLAYER);
            else if (model.mode == Mode.ONEPLAYER) model.ChangeMode(Mode.TWOPLAYER);
            else if (model.mode == Mode.TWOPLAYER) model.ChangeMode(Mode.ONEPLAYER);
            // Invoke finds methods by their string names, so renaming HideUI, Setup, Reset or
            // LaunchComputerMove would silently stop these delayed calls.
            Invoke("HideUI", 0.75f);
            Invoke("Setup", 1.5f);
        };
        button.SetAction(modeAction);

        button = buttons[1].GetComponent<Button>();
        Action linkAction = () =>
        {
            audio.PlayOneShot(buttonSound, volume);
            // Opens the page externally, then pans the view back to the board.
            Application.OpenURL("http://games.example");
            Invoke("HideUI", 0.25f);
        };
        button.SetAction(linkAction);

        button = buttons[2].GetComponent<Button>();
        Action resetAction = () =>
        {
            audio.PlayOneShot(buttonSound, volume);
            Invoke("HideUI", 0.75f);
            // Reset clears the model and then redeals through Setup.
            Invoke("Reset", 1.5f);
        };
        button.SetAction(resetAction);


        // setup finished!
        // hide cursor and move the camera around
        if (MAKEAPROMO)
        {

            // The promo replaces both the resize watcher and the normal deal.
            StartCoroutine(Promo());

        }
        else
        {
            // This watcher runs for the lifetime of the component.
            StartCoroutine(HandleResize());

            yield return new WaitForSeconds(1.0f);
            // Setup runs one second after startup, and the cursor is released one second after
            // that.
            Setup();
            yield return new WaitForSeconds(1.0f);

            Screen.showCursor = true;
            Screen.lockCursor = false;
        }
    }

    public IEnumerator TakeScreenshot()
    {
        // Waiting for the end of the frame lets ReadPixels capture the fully rendered image.
        yield return new WaitForEndOfFrame();

        DateTime epochStart = new System.DateTime(1970, 1, 1, 0, 0, 0);
        // Ticks count 100-nanosecond units, so dividing by 10,000,000 gives whole seconds since
        // 1970 by local clock time. The result is used to give each file a distinct name.
        long timestamp = (System.DateTime.Now.Ticks - epochStart.Ticks) / 10000000;

        String filename = new System.Text.StringBuilder("/Users/player/Desktop/Screenshot.")
            .Append(timestamp)
            .Append(".png")
            .ToString();
        
        Texture2D screenshot = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
        // ReadPixels copies the whole screen from the lower-left corner into the texture, and
        // Apply uploads it before encoding.
        screenshot.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
        screenshot.Apply();

        System.IO.File.WriteAllBytes( filename, screenshot.EncodeToPNG() );

        // Destroying the texture after writing stops each screenshot from leaving a texture
        // behind.
        DestroyObject(screenshot);
        
        yield return null;        
        
    }

    public IEnumerator FadeInSprites()
    {
        // After a 1.5 s delay, the alpha rises from 0 to 1 over one second on a quartic ease-in,
        // while the volume eases from 0 to maxVolume on a quadratic curve.
        yield return new WaitForSeconds(1.5f);

        Material spriteMat = spriteCollectionData.materials[0];

        float startAlpha = 0f;
        float targetAlpha = 1f;
        float duration = 1.0f;

        float t=0;
        while (t < duration) 
        {
            yield return null;
            t += Time.deltaTime;
            float alpha = Easing.EaseInQuart(startAlpha, targetAlpha, t/duration);
            spriteMat.SetFloat("_Alpha", alpha);
            volume = Easing.EaseInQuad(0, maxVolume, t/duration);
            // The static Counter.volume makes counters play at the same fading level as this
            // component.
            Counter.volume = volume;
        }

        // On the last frame t/duration can exceed 1, so the alpha is pinned to exactly 1
        // afterwards.
        spriteMat.SetFloat("_Alpha", 1f);
    }


    /* Game Setup!
     * 
     * sets counters in all houses
     * 
     */


    public void Setup()
    {
        // Counters are dealt from the pool in order: house 0's count first, through house 11, then
        // score houses 0 and 1, all following model.current. With four in each house, counters 0-3
        // go to house 0 and 44-47 go to house 11.
        setupTime = Time.time;

        int idx = 0;
        for (int i = 0; i < 12; ++i)
        {
            House h = houses[i].GetComponent<House>();
            int count = model.current.houses[i];
            for (int j = 0; j < count; ++j)
            {
                Counter c = counters[idx++];
                h.Attract(c);
            }
        }

        for (int i = 0; i < 2; ++i)
        {
            House h = scoreHouses[i].GetComponent<House>();
            int count = model.current.scores[i];
            for (int j = 0; j < count; ++j)
            {
                Counter c = counters[idx++];
                h.Attract(c);
            }
        }

        for (int i = 0; i < 2; ++i)
        {
            // Score houses are dimmed only here. SetIllumination lights non-empty ones but never
            // dims them.
            if(model.current.scores[i] == 0)
            {
                scoreHouses[i].GetComponent<House>().Dim();
            }
        }

        SetIllumination();
        StartCoroutine(SetLevels());

        // The computer plays side 1 in one-player mode and both sides in zero-player mode. Its
        // search starts now, and ComputerMove also waits for the search to end before reading the
        // choice.
        if ((model.mode == Mode.ONEPLAYER && model.current.player == 1) || model.mode == Mode.ZEROPLAYER)
        {
            model.BeginSearch();
            Invoke("LaunchComputerMove", 1.5f);
        }
    }

    public void Layout()
    {
        // Picks the orthographic half-height that fits the whole board: either the board's height,
        // or the height needed for the board's width at this aspect. For a 6×4 board on a 1280×720
        // screen, aspect is 1.78 and 6/1.78 = 3.375, so max(4, 3.375)*0.5 = 2 and the height is
        // the limit.
        float width = Screen.width;
        float height = Screen.height;
        float aspect = width / height;
        float targetSize = Mathf.Max(boardHeight, boardWidth / aspect) * 0.5f;

        camera.orthographicSize = targetSize;

        layoutWidth = width;
        layoutHeight = height;
    }

    public void Reset()
    {
        // The model is cleared first, so Setup deals from its cleared state.
        model.Clear();
    
        this.Setup();
    }

    public void Update()
    {
        // A press starts HandleTouch, which follows the held button until release. Escape and F11
        // are checked only on frames without a new press.
        if (Input.GetMouseButtonDown(0))
        {
            StartCoroutine(HandleTouch());
        }
        else if (Input.GetKeyUp(KeyCode.Escape))
        {
            Application.Quit();
        }
        else if (Input.GetKeyUp(KeyCode.F11))
        {
            ToggleFullScreen();
        }
    }

    /// <summary>
    /// Follows one press until Fire1 is released, highlighting whatever is under the pointer, and
    /// acts on release. A house still under the pointer is selected and a button is pressed. A
    /// press that never hovered over anything toggles the UI, while one that hovered and then left
    /// does nothing.
    /// </summary>
    public IEnumerator HandleTouch()
    {
        Vector3 pos = new Vector3();

        // game in progress - select house mode
        bool miss = true;
        if (!UIShown)
        {
            House house = null;

            while (Input.GetButton("Fire1"))
            {
                // Each collider's center z replaces the point's z before the test, so
                // Bounds.Contains in effect checks only x and y.
                pos = camera.ScreenToWorldPoint(Input.mousePosition);

                // did we miss?
                if (house != null)
                {
                    // miss turns false once something has been hovered for at least one frame, so
                    // releasing over empty space after that does not toggle the UI.
                    miss = false;

                    pos.z = house.collider.bounds.center.z;

                    // Leaving the hovered house deactivates it, so the search below can pick a new
                    // one in the same frame.
                    if (!house.collider.bounds.Contains(pos))
                    {
                        house.Deactivate();
                        house = null;
                    }

                }

                if (house == null)
                {
                    // The first house found under the pointer wins, and the search stops there.
                    for (int i = 0; i < houses.Length; ++i)
                    {
                        pos.z = houses[i].collider.bounds.center.z;
                        if (houses[i].collider.bounds.Contains(pos))
                        {
                            house = houses[i];
                            house.Activate();
                            break;
                        }
                    }
                }
                yield return null;
            
            }
        
            // clicked away from houses

            if (house != null)
            {
                // Select ignores the choice while a move is running.
                Select(house.id);
                house.Deactivate();
            }
            else if (miss)
            {
                ToggleUI();
            }

        // ui shown - select button mode
        } else {

            Button button = null;

            miss = true;

            while (Input.GetButton("Fire1"))
            {
                pos = camera.ScreenToWorldPoint(Input.mousePosition);
                // Every button uses button 0's depth. Start placed all three at the same distance
                // from the camera.
                pos.z = buttons[0].collider.bounds.center.z;

                // did we miss?
                if (button != null)
                {
                    miss = false;
                    if (!button.collider.bounds.Contains(pos))
                    {
                        button.Deactivate();
                        button = null;
                    }
                }

                if (button == null)
                {
                    for (int i = 0; i < buttons.Length; ++i)
                        if (buttons[i].collider.bounds.Contains(pos))
                        {
                            button = buttons[i];
                            button.Activate();
                            break;
                        }
                }
                yield return null;
            
            }        

            if (button != null)
            {
                // The button's action runs first, then its highlight is cleared.
                button.Select();
                button.Deactivate();
            }
            else if (miss)
            {
                ToggleUI();
            }
        }
    }

    /// <summary>
    /// Checks once per frame for a new screen size and refits the camera whenever it changes.
    /// </summary>
    public IEnumerator HandleResize()
    {

        while (true)
        {
            yield return null;
            if (layoutWidth != Screen.width || layoutHeight != Screen.height) Layout();
        }

    }

    public void ToggleFullScreen()
    {

        // Uses the last listed resolution and flips the full-screen state. That resolution is
        // applied whether switching into or out of full screen.
        Resolution maxRes = Screen.resolutions[Screen.resolutions.Length - 1];
        bool tog = !Screen.fullScreen;

        Screen.SetResolution(maxRes.width, maxRes.height, tog);

    }

    public void GoFullScreen()
    {
        Resolution maxRes = Screen.resolutions[Screen.resolutions.Length - 1];
        Screen.SetResolution(maxRes.width, maxRes.height, true);
    }

    public void ToggleUI()
    {
        // Presses during a pan are ignored, so the UI state cannot flip mid-pan.
        if (panning) return;
        if (UIShown) HideUI();
        else ShowUI();
    }

    public void ShowUI()
    {
        // UIShown flips immediately, before the pan completes. The camera rests at z 0 over both
        // the board and the buttons.
        if (UIShown) return;

        Vector3 pos = buttons[1].transform.position;
        pos.z = 0f;
        StartCoroutine(Pan(pos, 0.5f));

        UIShown = true;
    }

    public void HideUI()
    {
        if (!UIShown) return;

        StartCoroutine(Pan(Vector3.zero, 0.5f));

        UIShown = false;
    }

    /// <summary>
    /// If another pan is running, waits for it to end, then lerps linearly from the current
    /// position. Vector3.Lerp clamps its fraction, so the last step lands exactly on the
    /// destination.
    /// </summary>
    public IEnumerator Pan(Vector3 destination, float duration)
    {

        while (panning) yield return null;

        Vector3 startPos = camera.transform.position;
        audio.PlayOneShot(panSound, volume);

        panning = true;

        float t=0;
        while (t < duration) 
        {
            t += Time.deltaTime;
            camera.transform.position = Vector3.Lerp(startPos, destination, t / duration);
            yield return null;
        }

        panning = false;
    }

    public void Select(int h)
    {
        // Clicks made during a move are dropped, not queued.
        if (moving) return;
        StartCoroutine(HumanMove(h));
    }

    /// <summary>
    /// Rejects the click with a sound and a Hurt effect if the computer plays both sides, if in
    /// one-player mode the house is not on the side to move, or if model.current says the move is
    /// illegal. Otherwise moving stays set through Move and EndMove.
    /// </summary>
    public IEnumerator HumanMove(int choice)
    {

        // punish player for clicking in one-player mode

        if (model.mode == Mode.ZEROPLAYER || (model.mode == Mode.ONEPLAYER && Board.GetSide(choice) != model.current.player) || !model.current.Valid(choice))
        {
                audio.PlayOneShot(punishSound, volume);
                houses[choice].Hurt();
            yield break;
        }

        moving = true;

        // yield return StartCoroutine waits until the inner coroutine has finished.
        yield return StartCoroutine(Move(choice));
        yield return StartCoroutine(EndMove());

        moving = false;

    }

    public void LaunchComputerMove()
    {
        StartCoroutine(ComputerMove());
    }

    public IEnumerator ComputerMove()
    {

        // moving is set before the delay, so human clicks are ignored for the whole computer turn.
        moving = true;
        yield return new WaitForSeconds(0.5f);
    
        while (model.searching) yield return null;
        int choice = model.computerChoice;

        // A negative choice plays no move: the six houses of the side to move blink twice, 0.05 s
        // apart, and EndMove still runs.
        if (choice < 0)
        {
            for (int i = 0; i < 2; ++i)
            {
                for (int h = 0; h < 6; ++h)
                {
                    int idx = (model.current.player * 6) + h;
                    houses[idx].Blink();
                }
                yield return new WaitForSeconds(0.05f);
            }

        } else {
            houses[choice].Blink();
            yield return new WaitForSeconds(0.25f);
            yield return StartCoroutine(Move(choice));
        }

        yield return StartCoroutine(EndMove());
        moving = false;

    }
    public IEnumerator Move(int choice)
    {
        // Advance runs before any animation, so model.previous holds the board before the move and
        // model.current holds the result. The animation replays the sowing from the previous
        // counts and reads captures and grandSlam from current.
        model.Advance(choice);
        int player = model.previous.player;
        int count = model.previous.houses[choice];
        House house = houses[choice];
        int next = choice;

        if (player == 0) audio.PlayOneShot(player0Sound, volume);
        else audio.PlayOneShot(player1Sound, volume);

        House nextHouse = null;
        // Sowing runs round indices 0-11 and skips the starting house, so twelve or more counters
        // lap the board without refilling it. For example, choice 10 with 3 counters drops one
        // each into houses 11, 0 and 1.
        while (count > 0)
        {
            next++;
            if (next == 12) next = 0;
            if (next == choice) continue;

            nextHouse = houses[next];

            // Counters always come out of the chosen house, and it is empty once the last one is
            // sown.
            Counter counter = house.counters.Pop();
            nextHouse.Attract(counter);

            // is this huge or what?
            // CHECK FOR CAPTURE
            if (Board.GetSide(nextHouse.id) != player && house.counters.Count == 0 && (new int[] { 2, 3 }).Contains(nextHouse.counters.Count) && !model.current.grandSlam)
            {
                // This counter shows the capture effect when the last one sown lands on the
                // opponent's side and leaves 2 or 3 there, unless the move is a grand slam. The
                // captured counters move later.
                counter.Capture();
            }
            yield return new WaitForSeconds(0.25f);
            count--;
        }

        yield return new WaitForSeconds(0.25f);

        // On a grand slam nothing is taken. The houses blink with the punish sound, walking back
        // from the last sown house to the first index of its row, 0 or 6.
        if (model.current.grandSlam)
        {
            yield return new WaitForSeconds(0.05f);
            while (true)
            {
                nextHouse = houses[next];
                audio.PlayOneShot(punishSound, volume);
                nextHouse.Blink();
                yield return new WaitForSeconds(0.05f);
                next--;
                if (next == -1 || next == 5) break;
            }
            yield return new WaitForSeconds(0.25f);
        }
        else
        {
            House scoreHouse = scoreHouses[player];
            AudioClip csound = reward0Sound; if (player == 1) csound = reward1Sound;

            // Walks back from the last sown house, moving captures[next] counters from each house
            // into the mover's score house. It stops at the first house with no capture or at the
            // start of the row. If houses 8, 7 and 6 have captures of 3, 2 and 0, five counters
            // move and the walk stops at 6.
            while (true)
            {
                int booty = model.current.captures[next];
                if (booty == 0) break;

                nextHouse = houses[next];
                nextHouse.Hurt();

                for (int i = 0; i < booty; ++i)
                {
                    Counter counter = nextHouse.counters.Pop();
                    counter.Capture();
                    scoreHouse.Attract(counter);
                    audio.PlayOneShot(csound, volume);

                    yield return new WaitForSeconds(0.05f);

                }

                yield return new WaitForSeconds(0.25f);
                next--;
                if (next == -1 || next == 5) break;         
            }
        }
    }

    /// <summary>
    /// Passed as a callback to the score-house and level-marker blinks.
    /// </summary>
    public void Playreward0Sound()
    {
        audio.PlayOneShot(reward0Sound, volume);

    }

    public void Playreward1Sound()
    {
        audio.PlayOneShot(reward1Sound, volume);

    }

    public IEnumerator EndMove()
    {

        // On a finished game, the board ends, the winner is shown, levels update in one-player
        // mode, and after two seconds Reset starts a fresh game.
        if (model.current.finished)
        {

            yield return new WaitForSeconds(0.5f);

            // In a cycle or an impasse, each side's remaining counters go into that side's own
            // score house.
            if ((new EndCase[] { EndCase.CYCLE, EndCase.IMPASSE }).Contains(model.current.endCase))
            {

                for (int side = 0; side < 2; ++ side)
                {
                    House scorehouse = scoreHouses[side];

                    for (int i = 0; i < 6; ++i)
                    {
                        House house = houses[(side*6) + i];
                        while (house.counters.Count > 0) scorehouse.Attract(house.counters.Pop());
                    }
                }

                yield return new WaitForSeconds(0.5f);
            }

            // A result of -1 is treated as no winner: nothing blinks, and the level stays as it
            // is.
            int winner = model.current.Winner();
            if (winner != -1)
            {
                House scoreHouse = scoreHouses[winner];
                Action cb = Playreward0Sound;
                if (winner == 1) cb = Playreward1Sound;
                // The blink runs on the score house's own coroutine runner, and this yield waits
                // for all 12 red blinks to finish.
                yield return scoreHouse.StartCoroutine(scoreHouse.BlinkCoro(Color.red, 12, cb));
            }

            if (model.mode == Mode.ONEPLAYER)
            {
                // Player 0 is the human in one-player mode, so a win raises the level and a loss
                // lowers it.
                if (winner == 0) model.LevelUp();
                else if (winner == 1) model.LevelDown();

                yield return new WaitForSeconds(0.25f);
                yield return StartCoroutine(SetLevels());
            }
            yield return new WaitForSeconds(2);
            this.Reset();

        } else {

            yield return new WaitForSeconds(0.5f);

            SetIllumination();

            if ((model.mode == Mode.ONEPLAYER && model.current.player == 1) || model.mode == Mode.ZEROPLAYER)
            {
                model.BeginSearch();
                // The computer replies 0.5 s after a move, compared with 1.5 s after a fresh deal
                // in Setup.
                Invoke("LaunchComputerMove", 0.5f);
            }
        }

    }

    /// <summary>
    /// The markers are hidden in two-player mode. Otherwise marker i shows 2 below the current
    /// level, 1 below the highest level reached, and 0 beyond that. With level 2 and highest 4, the
    /// markers read 2, 2, 1, 1, 0, 0.
    /// </summary>
    public IEnumerator SetLevels()
    {

        // hide if in two player mode
        if (model.mode == Mode.TWOPLAYER)
        {
            for (int i = 0; i < 6; ++i)
            {
                LevelCounter lv = levels[i];
                lv.Hide();
            }

            yield break;

        }

        // show levels, mark if we advanced
        for (int i = 0; i < 6; ++i)
        {
            LevelCounter lv = levels[i];
            lv.Show();
        }

        bool changed = false;

        int current = model.level;
        int highest = model.highest;
        for (int i = 0; i < 6; ++i)
        {
            LevelCounter lv = levels[i];
            int level;
            if (i < current) level = 2;
            else if (i < highest) level = 1;
            else level = 0;

            // A true result from SetLevel is taken as a change. Each changed marker blinks in
            // turn, 0.05 s apart.
            if(lv.SetLevel(level) && (Time.time - setupTime > 2f))
            {
                changed = true;
                lv.Blink(Color.red, 6, Playreward0Sound);
                yield return new WaitForSeconds(0.05f);
            }

        }

        if (changed) yield return new WaitForSeconds(0.25f);

        yield break;

    }

    public void SetIllumination()
    {

        // Lights each house of the side to move that holds a legal move, and dims the side's other
        // houses and every house of the opponent.
        int player = model.current.player;
        for (int i = 0; i < 6; ++i)
        {
            int h = (player*6)+i;
            if (model.current.Valid(h)) houses[h].Light();
            else houses[h].Dim();

            h = ((1-player)*6)+i;
            houses[h].Dim();

        }

        for (int i = 0; i < 2; ++i)
        {
            if (model.current.scores[i] > 0)
            {
                scoreHouses[i].Light();
            }
        }

    }
    public IEnumerator Promo()
    {

        // A scripted sequence: it loads preset state 5, zooms in on house 8, focuses on 7, 6 and 5
        // with shrinking durations, zooms out, and plays house 5.
        yield return new WaitForSeconds(0.25f);

        model.highest = 1;
        model.level = 1;
        SetLevels();
        model.Load(5);
        Setup();
        
        FocusInstant(8);

        yield return new WaitForSeconds(5);

        float zoomTime = 0.444f;
        // left starts at 2.664, so the focus durations are 2.22, 1.776 and 1.332, and the final
        // zoom out takes 0.888.
        float left = zoomTime * 6;
        foreach (int h in new int[] { 7, 6, 5})
        {
            yield return StartCoroutine(Focus(h, left-=zoomTime));
            yield return new WaitForSeconds(zoomTime);
        }

        yield return StartCoroutine(Focus(left-=zoomTime));

        yield return new WaitForSeconds(zoomTime);

        houses[5].Blink();

        yield return new WaitForSeconds(zoomTime);

        // The move runs directly, not through HumanMove, so the legality checks and the moving
        // flag are bypassed.
        yield return StartCoroutine(Move(5));
        yield return StartCoroutine(EndMove());

        yield return new WaitForSeconds(5);

    }

    /// <summary>
    /// Centers the camera on house h, keeping its z, and sets the half-height to half the house
    /// width, so the view is exactly one house width tall.
    /// </summary>
    public void FocusInstant(int h)
    {
        House house = houses[h];
        float x = house.renderer.bounds.center.x;
        float y = house.renderer.bounds.center.y;
        Vector3 cameraPos = camera.transform.position;
        cameraPos.x = x;
        cameraPos.y = y;
        camera.transform.position = cameraPos;
        camera.orthographicSize = house.renderer.bounds.size.x * 0.5f;

    }

    /// <summary>
    /// The zoom is applied at once, then x and y ease from the current position to the house's
    /// center on a sine in-out curve.
    /// </summary>
    public IEnumerator Focus(int h, float duration)
    {
        House house = houses[h];
        camera.orthographicSize = house.renderer.bounds.size.x * 0.5f;

        Vector3 start = camera.transform.position;
        Vector3 target = house.renderer.bounds.center;
        audio.PlayOneShot(panSound, volume);

        double t = 0;
        while (t < duration) 
        {
            t += Time.deltaTime;
            float x = Easing.EaseInOutSine(start.x, target.x, (float)(t / duration));
            Vector3 cameraPos = camera.transform.position;
            cameraPos.x = x;
            camera.transform.position = cameraPos;
            float y = Easing.EaseInOutSine(start.y, target.y, (float)(t / duration));
            cameraPos = camera.transform.position;
            cameraPos.y = y;
            camera.transform.position = cameraPos;
            yield return null;
        }
    }

    /// <summary>
    /// Zooms back out to the same half-height Layout computes and eases the camera back to x 0, y
    /// 0, keeping its z.
    /// </summary>
    public IEnumerator Focus(float duration)
    {

        float startSize = camera.orthographicSize;
        float width = Screen.width;
        float height = Screen.height;
        float aspect = width / height;
        float targetSize = Mathf.Max(boardHeight, boardWidth / aspect) * 0.5f;

        Vector3 startPos = camera.transform.position;
        Vector3 targetPos = Vector3.zero;
        audio.PlayOneShot(panSound, volume);

        double t = 0;
        while (t < duration) 
        {
            t += Time.deltaTime;
            camera.orthographicSize = Easing.EaseInOutSine(startSize, targetSize, (float)(t / duration));
            float cameraX = Easing.EaseInOutSine(startPos.x, targetPos.x, (float)(t / duration));
            Vector3 cameraPos = camera.transform.position;
            cameraPos.x = cameraX;
            camera.transform.position = cameraPos;
            float cameraY = Easing.EaseInOutSine(startPos.y, targetPos.y, (float)(t / duration));
            cameraPos = camera.transform.position;
            cameraPos.y = cameraY;
            camera.transform.position = cameraPos;
            yield return null;
        }
    }

}
