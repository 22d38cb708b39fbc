/*
 * Builds the game's two scenes in code and registers them with Host under indexes 0 and 1, so that
 * loading an index runs BuildMenu or BuildMaze. The small helpers each make one GameObject, place
 * it in world space and add one component, and the two builders chain them into hierarchies.
 * BuildMenu wires the camera, music, intro video and menu buttons; BuildMaze lays out floor and
 * walls, the player with camera and HUD, masks, torches, traps, enemies, end screens and audio.
 * Button listeners bind to methods of components made earlier in the same builder, so a component
 * must exist before the button that calls it.
 */
using TMPro;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.Video;

/// <summary>
/// The game's two scenes, built in code as their scene files hold them: objects, tags, layers,
/// positions, components and serialized fields. Menu is build index 0, Maze build index 1.
/// </summary>
public static class Scenes
{
    /// <summary>
    /// Layer numbers, used both for GameObject.layer and as bit masks: 1 &lt;&lt; Ground is 256 and
    /// 1 &lt;&lt; Wall is 512. Layer 2 is Unity's Ignore Raycast layer, which the default raycast
    /// mask leaves out.
    /// </summary>
    public const int IgnoreRaycast = 2, Ground = 8, Wall = 9;

    /// <summary>
    /// Play.Start loads index 0, so Menu must stay at 0; the builders are handed over as delegates
    /// and run only when their scene is loaded.
    /// </summary>
    public static void Register()
    {
        Host.RegisterScene(0, "Menu", BuildMenu);
        Host.RegisterScene(1, "Maze", BuildMaze);
    }

    // ---------------- helpers ----------------

    static GameObject Obj(string name, Vector3 position, Transform parent = null)
    {
        var go = new GameObject(name);
        // The parent is set before the position, and position is world space, so children such as
        // Visual, the arrows and the health canvas are given world coordinates, not offsets from
        // their parent.
        if (parent != null) go.transform.SetParent(parent);
        go.transform.position = position;
        return go;
    }

    static GameObject Box(string name, Vector3 position, Vector3 size, int layer, Transform parent = null)
    {
        var go = Obj(name, position, parent);
        go.layer = layer;
        // Only the collider's size is set and its center stays at the object's origin, so a box
        // spans position plus or minus half its size; Floor at y -0.5 with height 1 has its top at
        // y 0.
        go.AddComponent<BoxCollider>().size = size;
        return go;
    }

    static GameObject Ui(string name, Transform parent) => Obj(name, Vector3.zero, parent);

    static TextMeshProUGUI Text(string name, Transform parent, string text = "")
    {
        var t = Ui(name, parent).AddComponent<TextMeshProUGUI>();
        t.text = text;
        return t;
    }

    static Slider Bar(string name, Transform parent, float max)
    {
        var slider = Ui(name, parent).AddComponent<Slider>();
        slider.maxValue = max;
        // Bars start full: value equals maxValue, 1 for the HUD bars and 3 for an enemy's health
        // bar.
        slider.value = max;
        var fill = Ui(name + "Fill", slider.transform);
        fill.AddComponent<Image>();
        // The fill is a child of the slider named after it plus "Fill", e.g. HealthBarFill.
        slider.fillRect = fill.transform;
        return slider;
    }

    static Button Button(string name, Transform parent, UnityAction onClick = null)
    {
        var b = Ui(name, parent).AddComponent<Button>();
        // With no listener the button does nothing here; the end screens pass none and hand their
        // buttons to the screen script instead.
        if (onClick != null) b.onClick.AddListener(onClick);
        return b;
    }

    static AudioSource Source(string name, Transform parent)
    {
        return Obj(name, Vector3.zero, parent).AddComponent<AudioSource>();
    }

    static Animator Animated(string name, Vector3 position)
    {
        return Obj(name, position).AddComponent<Animator>();
    }

    // ---------------- Menu ----------------

    static void BuildMenu()
    {
        var cameraObj = Obj("Main Camera", new Vector3(0f, 1f, -10f));
        // The MainCamera tag is what Camera.main finds; each scene makes its own tagged camera.
        cameraObj.tag = "MainCamera";
        cameraObj.AddComponent<Camera>();

        var music = Source("Music", null);
        music.clip = new AudioClip("MenuMusic", 60f);
        music.loop = true;

        var video = Obj("IntroVideo", Vector3.zero);
        var player = video.AddComponent<VideoPlayer>();
        player.clip = new VideoClip("IntroClip", 3.0);
        var menuController = video.AddComponent<MenuController>();
        menuController.bgMusic = music;

        var display = Ui("VideoDisplay", null).AddComponent<RawImage>();

        var menu = Ui("Menu", null);
        // The transition is added before the buttons so that Zoom can bind to its
        // StartZoomAndLoad, just as Play and Exit bind to the MenuController made above.
        var transition = cameraObj.AddComponent<MenuCameraTransition>();
        Button("Play", menu.transform, menuController.StartGame);
        Button("Exit", menu.transform, menuController.QuitGame);
        Button("Zoom", menu.transform, transition.StartZoomAndLoad);

        // AutoCameraZoom receives the video player, the raw image and the menu root built above.
        var zoom = cameraObj.AddComponent<AutoCameraZoom>();
        zoom.introVideo = player;
        zoom.videoDisplay = display;
        zoom.mainMenuUI = menu;

        Obj("GameManager", Vector3.zero).AddComponent<GameManager>();
    }

    // ---------------- Maze ----------------

    static void BuildMaze()
    {
        // The ground and the maze walls
        Box("Floor", new Vector3(0f, -0.5f, 5f), new Vector3(60f, 1f, 70f), Ground);
        // The north wall is two halves 17 wide at z 14, spanning x -20 to -3 and 3 to 20; the
        // 6-wide gap from x -3 to 3 is closed by the Cage, a box of the same size at the same z.
        var walls = Obj("Walls", Vector3.zero).transform;
        Box("WallNorthWest", new Vector3(-11.5f, 1.5f, 14f), new Vector3(17f, 3f, 0.5f), Wall, walls);
        Box("WallNorthEast", new Vector3(11.5f, 1.5f, 14f), new Vector3(17f, 3f, 0.5f), Wall, walls);
        Box("WallSouth", new Vector3(0f, 1.5f, -7f), new Vector3(6f, 3f, 0.5f), Wall, walls);
        // West and East walls stand at x -20 and 20 and run 70 long centred on z 5, from z -30 to
        // 40, the same depth as the floor.
        Box("WallWest", new Vector3(-20f, 1.5f, 5f), new Vector3(0.5f, 3f, 70f), Wall, walls);
        Box("WallEast", new Vector3(20f, 1.5f, 5f), new Vector3(0.5f, 3f, 70f), Wall, walls);

        // The player, with the camera behind
        var cameraObj = Obj("Main Camera", new Vector3(0f, 1.6f, -5f));
        cameraObj.tag = "MainCamera";
        cameraObj.AddComponent<Camera>();

        var player = Obj("Player", Vector3.zero);
        player.tag = "Player";
        var cc = player.AddComponent<CharacterController>();
        // The controller's centre sits one unit above the player's origin, which stands on the
        // floor top at y 0.
        cc.center = new Vector3(0f, 1f, 0f);
        player.AddComponent<Animator>();
        // 1 << Ground is 256, so only objects on the Floor's layer count as ground.
        player.AddComponent<ThirdPersonController>().Set("groundLayers", 1 << Ground);
        player.AddComponent<PlayerHealth>();
        player.AddComponent<PlayerPunch>();
        player.AddComponent<WarMaskAbility>();
        var body = Obj("PlayerBody", new Vector3(0f, 1f, 0f), player.transform);
        var faceMasks = new GameObject[3];
        // Three face masks at the same head-height spot in front of the body, handed to
        // CharacterMaskDisplay in order FaceMask1 to FaceMask3.
        for (int i = 0; i < 3; i++) faceMasks[i] = Obj($"FaceMask{i + 1}", new Vector3(0f, 1.7f, 0.3f), player.transform);
        player.AddComponent<CharacterMaskDisplay>().Set("characterMasks", faceMasks);

        // collisionLayers is 512, the Wall layer, which takes in the maze walls and the Cage.
        var thirdPersonCamera = cameraObj.AddComponent<ThirdPersonCamera>()
            .Set("target", player.transform)
            .Set("collisionLayers", 1 << Wall);
        // Neither of its serialized references is set, so in Awake it takes ThirdPersonController
        // from this object and searches the scene for the ThirdPersonCamera added just above.
        player.AddComponent<PlayerInputHandler>();

        // HUD and restart screen
        var hud = Ui("HUD", null);
        // CanvasManager sits on the HUD root; the gameplay UI and the restart screen are its
        // children and are passed to it below.
        var canvasManager = hud.AddComponent<CanvasManager>();
        var gameplay = Ui("GameplayUI", hud.transform);
        var healthBar = Bar("HealthBar", gameplay.transform, 1f);
        var maskText = Text("MaskText", gameplay.transform, "Masks: 0/3");
        var restart = Ui("RestartScreen", hud.transform);
        Text("RestartText", restart.transform, "YOU DIED");
        // The restart screen's three buttons call the CanvasManager made above: restart, quit, or
        // hide the screen and go on.
        Button("Restart", restart.transform, canvasManager.RestartGame);
        Button("Quit", restart.transform, canvasManager.QuitGame);
        Button("Resume", restart.transform, canvasManager.HideRestartScreen);
        canvasManager.Set("restartScreen", restart).Set("gameplayUI", gameplay)
            .Set("healthSlider", healthBar).Set("maskCollectionText", maskText);

        // The invisible mask's UI
        var invisibleUi = Ui("InvisibleMaskUI", gameplay.transform);
        // The uses text starts empty, unlike the mask texts, which start at "Masks: 0/3".
        var usesText = Text("UsesText", invisibleUi.transform);
        var cooldownSlider = Bar("CooldownSlider", invisibleUi.transform, 1f);
        var cooldownPanel = Ui("CooldownPanel", invisibleUi.transform);
        Text("CooldownText", cooldownPanel.transform, "Cooling down");
        player.AddComponent<InvisibleMaskAbility>()
            .Set("objectsToHide", new[] { body })
            .Set("usesText", usesText).Set("cooldownSlider", cooldownSlider).Set("cooldownPanel", cooldownPanel);

        // Masks worn: MaskManager, its fragments and a mask-reactive object
        var maskManager = Obj("MaskManager", Vector3.zero).AddComponent<MaskManager>();
        // These buttons give the mask switch and the punch a UI route; Punch comes from the
        // PlayerPunch already on the player.
        Button("NextMask", gameplay.transform, maskManager.NextMask);
        Button("PreviousMask", gameplay.transform, maskManager.PreviousMask);
        Button("Punch", gameplay.transform, player.GetComponent<PlayerPunch>().Punch);
        for (int i = 0; i < 2; i++)
        {
            // Two Ghost fragments at x -10, z 0 and z 3.
            var fragment = Obj($"GhostFragment{i + 1}", new Vector3(-10f, 0.5f, 3f * i));
            fragment.layer = IgnoreRaycast;
            // A trigger collider reports overlaps without blocking movement, and layer 2 keeps the
            // fragment out of default raycasts.
            fragment.AddComponent<SphereCollider>().isTrigger = true;
            Obj("Visual", fragment.transform.position, fragment.transform);
            fragment.AddComponent<MaskFragment>().Set("belongsToMask", MaskType.Ghost);
        }
        var bridge = Obj("GhostBridge", new Vector3(-14f, 0f, 0f));
        var bridgeVisual = Obj("GhostBridgeVisual", bridge.transform.position, bridge.transform);
        // The bridge's reactive script gets its Visual child and MaskType.Ghost.
        bridge.AddComponent<MaskReactiveObject>().Set("visibleInMask", MaskType.Ghost).Set("visual", bridgeVisual);

        // The three masks to collect, and the cage they open
        var cage = Box("Cage", new Vector3(0f, 1.5f, 14f), new Vector3(6f, 3f, 0.5f), Wall);
        var masks = new GameObject[3];
        Vector3[] maskSpots = { new Vector3(0f, 1f, 5f), new Vector3(6f, 1f, 5f), new Vector3(12f, 1f, 5f) };
        for (int i = 0; i < 3; i++)
        {
            // The three masks sit in a row at z 5, x 0, 6 and 12, between the start and the first
            // enemy at z 9.5.
            masks[i] = Obj($"Mask{i + 1}", maskSpots[i]);
            masks[i].layer = IgnoreRaycast;
            // maskOrder runs 1, 2, 3 from i + 1.
            masks[i].AddComponent<MaskCollectable>().Set("maskOrder", i + 1);
        }
        var collectionText = Text("CollectionText", gameplay.transform, "Masks: 0/3");
        var collection = Obj("MaskCollectionManager", Vector3.zero).AddComponent<MaskCollectionManager>();
        // mapMaskObjects is a public field and is set directly rather than through Set.
        collection.mapMaskObjects = masks;
        collection.Set("objectToActivateOnThirdMask", cage).Set("collectionText", collectionText);

        // Torches that the second mask lights
        var torches = new GameObject[3];
        Vector3[] torchSpots = { new Vector3(-6f, 3f, 10f), new Vector3(6f, 3f, 10f), new Vector3(0f, 3f, 18f) };
        for (int i = 0; i < 3; i++)
        {
            torches[i] = Obj($"Torch{i + 1}", torchSpots[i]);
            torches[i].AddComponent<Light>();
        }
        // The three torches at height 3, two at z 10 and one at z 18, go to DareMaskAbility as its
        // area lights.
        Obj("DareMaskAbility", Vector3.zero).AddComponent<DareMaskAbility>().areaLightObjects = torches;

        // Traps
        var trap = Obj("ArrowTrap", new Vector3(6f, 0f, -3f));
        // Two arrows one unit up, at z -3 and z -4, both children of the trap.
        var trapArrows = new[] { Obj("TrapArrow1", new Vector3(6f, 1f, -3f), trap.transform), Obj("TrapArrow2", new Vector3(6f, 1f, -4f), trap.transform) };
        // Only the trap's arrows get a Renderer; the controller's arrow gets none.
        foreach (var arrow in trapArrows) { arrow.layer = IgnoreRaycast; arrow.AddComponent<Renderer>(); }
        trap.AddComponent<ArrowTrap>().Set("arrows", trapArrows);

        var controller = Obj("ArrowTrapController", new Vector3(10f, 0f, -3f));
        var controllerArrows = new[] { Obj("ControllerArrow1", new Vector3(10f, 1f, -3f), controller.transform) };
        foreach (var arrow in controllerArrows) arrow.layer = IgnoreRaycast;
        controller.AddComponent<ArrowTrapController>().Set("arrows", controllerArrows);

        var brickTrap = Obj("FallingBrickTrap", new Vector3(-8f, 0f, -6f));
        var bricks = new GameObject[3];
        for (int i = 0; i < 3; i++)
            bricks[i] = Box($"Brick{i + 1}", new Vector3(-8.8f + 0.8f * i, 3.5f, -6f), new Vector3(0.5f, 0.3f, 0.5f), 0, brickTrap.transform);
        brickTrap.AddComponent<FallingBrickTrap>().Set("bricks", bricks);

        var hazard = Box("Hazard", new Vector3(-4f, 0.5f, -2.5f), new Vector3(2f, 1f, 2f), IgnoreRaycast);
        // The hazard box is 2 by 1 by 2 centred at y 0.5, so it fills y 0 to 1 on the floor.
        hazard.AddComponent<HazardDamage>().Set("damage", 10);

        // Animated returns the Animator, so .gameObject is used to put the demo script on the same
        // object.
        Animated("SpikeTrap", new Vector3(12f, 0f, -6f)).gameObject.AddComponent<SpikeTrapDemo>();
        Animated("TrapDoor", new Vector3(15f, 0f, -6f)).gameObject.AddComponent<TrapDoorDemo>();

        // An enemy on the way north, facing the start, and the boss behind the cage
        Enemy("Enemy", new Vector3(0f, 0f, 9.5f), false).transform.rotation = Quaternion.Euler(0f, 180f, 0f);
        // The boss stands at z 26, north of the Cage's wall at z 14.
        Enemy("Boss", new Vector3(4f, 0f, 26f), true);

        // Game over and victory screens
        EndScreen<GameOverScreen>("GameOver", "gameOver");
        // The prefix becomes the field names: "victory" gives victoryPanel and victoryText.
        EndScreen<VictoryScreen>("Victory", "victory");

        // Sound
        var audio = Obj("AudioManager", Vector3.zero);
        // The three AudioSources are children of the AudioManager object and the clips are created
        // here with names and lengths.
        audio.AddComponent<AudioManager>()
            .Set("effectsSource", Source("Effects", audio.transform))
            .Set("runningSource", Source("RunningLoop", audio.transform))
            .Set("enemyWalkingSource", Source("EnemyWalkingLoop", audio.transform))
            .Set("maskCollectClip", new AudioClip("MaskCollect", 1f))
            .Set("fallingBrickClip", new AudioClip("FallingBricks", 2f))
            .Set("cageOpenClip", new AudioClip("CageOpen", 2f))
            .Set("monsterRoarClip", new AudioClip("MonsterRoar", 3f))
            .Set("runningClip", new AudioClip("Running", 1f))
            .Set("enemyWalkingClip", new AudioClip("EnemyWalking", 1f));

        // The Maze has its own GameManager, as the Menu does.
        Obj("GameManager", Vector3.zero).AddComponent<GameManager>();
    }

    /// <summary>A screen script with its panel, text, and Restart and Quit buttons.</summary>
    static void EndScreen<T>(string name, string field) where T : Component
    {
        // The panel is a root UI object, not a child of the HUD.
        var panel = Ui(name + "Panel", null);
        Obj(name + "Screen", Vector3.zero).AddComponent<T>()
            .Set(field + "Panel", panel).Set(field + "Text", Text(name + "Text", panel.transform))
            .Set("restartButton", Button(name + "Restart", panel.transform))
            .Set("quitButton", Button(name + "Quit", panel.transform));
    }

    static GameObject Enemy(string name, Vector3 position, bool boss)
    {
        var enemy = Obj(name, position);
        enemy.tag = "Enemy";
        enemy.AddComponent<NavMeshAgent>();
        enemy.AddComponent<CapsuleCollider>();
        enemy.AddComponent<Animator>();
        // The health canvas is a child of the enemy, 2.3 above its position.
        var canvas = Obj(name + "HealthCanvas", position + new Vector3(0f, 2.3f, 0f), enemy.transform);
        var healthCanvas = canvas.AddComponent<Canvas>();
        canvas.AddComponent<BillboardCanvas>();
        var bar = Bar(name + "HealthBar", canvas.transform, 3f);
        enemy.AddComponent<EnemyHealth>().Set("healthSlider", bar).Set("healthCanvas", healthCanvas)
            .Set("requireWarMask", boss).Set("maxHealth", boss ? 3 : 5);
        // obstacleMask is 512, the Wall layer.
        enemy.AddComponent<EnemyAI>().Set("isBoss", boss).Set("obstacleMask", 1 << Wall);
        return enemy;
    }
}
