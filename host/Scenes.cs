// The scenes the code loads, as the scene files would hold them: the objects each scene starts
// with, wired the way the scene wires them (only what the game's code reads). Public so the
// tests build the same scenes.
using System.Collections.Generic;
using UnityEngine;

public static class Scenes
{
    public const string MainMenu = "mainmenu";
    public const string FirstLevel = "level_01";
    public const string SecondLevel = "level_02";

    /// <summary>
    /// Each scene is a factory, so every load builds new objects; the builders' return values are
    /// dropped here.
    /// </summary>
    public static void register()
    {
        Engine.RegisterScene(MainMenu, () => buildMainMenu());
        Engine.RegisterScene(FirstLevel, () => buildLevel(FirstLevel));
        Engine.RegisterScene(SecondLevel, () => buildLevel(SecondLevel));
    }

    // Objects are made inactive, wired, then switched on together, as a loaded scene wakes only
    // once every reference is in place.
    class Builder
    {
        /// <summary>
        /// Only roots are tracked. Children share their root's inactive state, so activating the
        /// roots wakes everything.
        /// </summary>
        readonly List<GameObject> mRoots = new List<GameObject>();

        public GameObject root(string name, Vector3 position)
        {
            GameObject go = new GameObject(name);
            // Deactivating before any component is added means Unity holds each component's Awake
            // and OnEnable until wake, after all fields are wired.
            go.SetActive(false);
            go.transform.position = position;
            mRoots.Add(go);
            return go;
        }

        public GameObject child(GameObject parent, string name, Vector3 localPosition)
        {
            GameObject go = new GameObject(name);
            go.transform.parent = parent.transform;
            go.transform.localPosition = localPosition;
            // The layer is copied only at creation. Children made after uiCamera sets its layer,
            // such as the whole main menu, land on the UI layer.
            go.layer = parent.layer;
            return go;
        }

        public void wake()
        {
            // Roots activate in creation order, so the cameras wake before the controllers made
            // after them.
            foreach (GameObject go in mRoots) go.SetActive(true);
        }
    }

    static int uiLayer { get { return LayerMask.NameToLayer("UI Layer"); } }

    static Camera camera(GameObject go, int cullingMask)
    {
        Camera cam = go.AddComponent<Camera>();
        cam.orthographic = true;
        cam.cullingMask = cullingMask;
        go.AddComponent<tk2dCamera>();
        return cam;
    }

    static GameObject uiCamera(Builder b)
    {
        GameObject go = b.root("UICamera", new Vector3(0f, 0f, -10f));
        go.layer = uiLayer;
        // This camera renders only the UI layer. Its depth of 1 draws it over the level's game
        // camera and the background camera at -1.
        camera(go, 1 << uiLayer).depth = 1f;
        return go;
    }

    // The scene's screenshot object (key O); named otherwise, as its Start takes the name "ScreenshotManager" to tell a copy.
    static void screenshots(Builder b) { b.root("Screenshots", Vector3.zero).AddComponent<ScreenshotManager>(); }

    static tk2dTextMesh label(Builder b, GameObject parent, string text)
    {
        // Each label is its own child named "Label", and its text is what Program's click and
        // print match and show.
        tk2dTextMesh mesh = b.child(parent, "Label", Vector3.zero).AddComponent<tk2dTextMesh>();
        mesh.text = text;
        return mesh;
    }

    // A menu entry: the tk2dUIItem sends its click to the controller, as set in the scene.
    static SelectableMenuItem menuItem(Builder b, GameObject parent, string name, string text, Vector3 pos, GameObject target, string clickMethod)
    {
        // The item takes the parent's layer. The click reaches clickMethod on target by message,
        // so the name string must match a method on that object.
        GameObject go = b.child(parent, name, pos);
        tk2dUIItem item = go.AddComponent<tk2dUIItem>();
        item.sendMessageTarget = target;
        item.SendMessageOnClickMethodName = clickMethod;
        SelectableMenuItem menuItem = go.AddComponent<SelectableMenuItem>();
        menuItem._textMeshes = new[] { label(b, go, text) };
        return menuItem;
    }

    /// <summary>
    /// Items are chained up and down in the given order. The ends get null, so selection does not
    /// wrap around.
    /// </summary>
    static void linkVertical(params SelectableMenuItem[] items)
    {
        for (int i = 0; i < items.Length; i++)
        {
            items[i]._itemUp = i > 0 ? items[i - 1] : null;
            items[i]._itemDown = i < items.Length - 1 ? items[i + 1] : null;
        }
    }

    public static MainMenuController buildMainMenu()
    {
        Builder b = new Builder();
        GameObject cam = uiCamera(b);
        // Tagging the UI camera MainCamera lets Camera.main find it in the menu, where there is no
        // game camera.
        cam.tag = "MainCamera";
        screenshots(b);

        // A local z of 10 under the camera at z -10 puts the menu at world z 0.
        GameObject menuObj = b.child(cam, "MainMenu", new Vector3(0f, 0f, 10f));
        MainMenuController menu = menuObj.AddComponent<MainMenuController>();
        menu.InitialLevelName = FirstLevel;
        menu.GoogleAnalyticsId = "UA-00000000-1";
        menu.KickstarterLink = "https://www.kickstarter.com/";
        menu._music = Resources.Load<AudioClip>("music/main_menu");
        GameObject footer = b.child(menuObj, "Footer", new Vector3(0f, -3f, 0f));
        // The build version label starts with no text.
        menu._buildVersionLabel = label(b, footer, "");
        menu._logo = b.child(menuObj, "Logo", new Vector3(0f, 2f, 0f)).AddComponent<tk2dSprite>();
        menu._selectText = b.child(menuObj, "SelectText", new Vector3(0f, 2f, 0f)).AddComponent<tk2dSprite>();
        menu._characterSelectionAppearTime = 0.5f;
        menu._characterSelectionDisappearUpOffset = 3f;
        menu._characterSelectionDisappearDownOffset = -3f;
        menu._selectTextScaleSpeed = 1f;
        menu._selectTextMinScale = 0.9f;
        menu._selectTextMaxScale = 1.1f;

        GameObject mainItems = b.child(menuObj, "MainItems", Vector3.zero);
        SelectionController selection = mainItems.AddComponent<SelectionController>();
        selection._switchSound = Resources.Load<AudioClip>("sounds/menu_switch");
        SelectableMenuItem newGame = menuItem(b, mainItems, "NewGame", "New Game", new Vector3(0f, 0.5f, 0f), menuObj, "onNewGamePressed");
        SelectableMenuItem resume = menuItem(b, mainItems, "Resume", "Resume", new Vector3(0f, 0f, 0f), menuObj, "onResumePressed");
        SelectableMenuItem options = menuItem(b, mainItems, "Options", "Options", new Vector3(0f, -0.5f, 0f), menuObj, "onOptionsPressed");
        SelectableMenuItem exit = menuItem(b, mainItems, "Exit", "Exit", new Vector3(0f, -1f, 0f), menuObj, "onExitPressed");
        SelectableMenuItem kickstarter = menuItem(b, mainItems, "Kickstarter", "Kickstarter", new Vector3(3f, -2f, 0f), menuObj, "onKickstarterButtonClicked");
        // Kickstarter sits at the right of the screen but comes after Exit in up/down order.
        linkVertical(newGame, resume, options, exit, kickstarter);
        selection._items = new[] { newGame, resume, options, exit, kickstarter };
        menu._selectionController = selection;
        menu._itemNewGame = newGame;
        menu._itemResume = resume;
        menu._optionsMenuPrefab = Resources.Load<GameObject>("options_menu");

        GameObject characters = b.child(menuObj, "CharacterSelection", new Vector3(0f, -0.5f, 0f));
        SelectionController characterSelection = characters.AddComponent<SelectionController>();
        characterSelection._switchSound = selection._switchSound;
        // The characters are linked only left and right, Bob to Kate.
        SelectableMenuItem bob = menuItem(b, characters, "Bob", "Bob", new Vector3(-1.5f, 0f, 0f), menuObj, "onBobSelected");
        SelectableMenuItem kate = menuItem(b, characters, "Kate", "Kate", new Vector3(1.5f, 0f, 0f), menuObj, "onKateSelected");
        bob._itemRight = kate;
        kate._itemLeft = bob;
        foreach (SelectableMenuItem character in new[] { bob, kate })
        {
            // Each character gets a highlight child that points back to its item, with its one
            // sprite on itself.
            SelectableMenuItemObject highlight = b.child(character.gameObject, "Highlight", Vector3.zero).AddComponent<SelectableMenuItemObject>();
            highlight._parent = character;
            highlight._selectedAlpha = 1f;
            highlight._fadeTime = 0.2f;
            highlight._animFadeTime = 0.5f;
            highlight._animMinAlpha = 0.5f;
            highlight._animMaxAlpha = 1f;
            highlight._sprites = new tk2dBaseSprite[] { highlight.gameObject.AddComponent<tk2dSprite>() };
        }
        characterSelection._items = new[] { bob, kate };
        characterSelection._startMenuItem = bob;
        menu._characterSelectionController = characterSelection;
        menu._bobItem = bob;
        menu._kateItem = kate;
        // The logo is the only upward object and the footer the only downward one, paired with the
        // offsets of 3 and -3 set above.
        menu._characterSelectionDisappearUpObjects = new[] { menu._logo.gameObject };
        menu._characterSelectionDisappearDownObjects = new[] { footer };

        b.wake();
        return menu;
    }

    // A level as its scene starts: game camera following the player, parallax camera, UI camera,
    // GameController, the spawn points the SpawnManager looks for (an exit beside those that
    // are passages to another level; ExitsManager finds its way by the parent's name), ground.
    // level_02 has its entrance; any other name gets level_01's layout.
    public static GameController buildLevel(string levelName = FirstLevel)
    {
        Builder b = new Builder();
        int ui = uiLayer;

        GameObject background = b.root("BackgroundCam", new Vector3(0f, 0f, -10f));
        // A culling mask of 0 renders no layer. The camera exists for its tk2dCamera, which
        // CameraFollow gets as its parallax camera.
        camera(background, 0).depth = -1f;

        GameObject game = b.root("GameCamera", new Vector3(0f, 1f, -10f));
        game.tag = "MainCamera";
        // The game camera renders every layer except the UI layer, which the UI camera draws.
        Camera gameCamera = camera(game, ~(1 << ui));
        CameraFollow follow = game.AddComponent<CameraFollow>();
        follow._parallaxCamera = background.GetComponent<tk2dCamera>();
        follow._viewRect = new Rect(-1f, -1f, 2f, 2f);
        follow._offset = new Vector2(0f, 1f);
        follow._moveSpeed = 5f;
        follow._zoomSpeed = 2f;

        GameObject uiCam = uiCamera(b);
        screenshots(b);

        GameController controller = b.root("GameController", Vector3.zero).AddComponent<GameController>();
        controller._UICamera = uiCam.GetComponent<Camera>();
        controller._gameCamera = gameCamera;

        // level_01's "start" has no exit, and "exit_east" at x 14 has its exit area at x 16.
        // level_02's "entrance" has its exit 2 to its left, at x -2.
        if (levelName == SecondLevel) spawn(b, "entrance", 0f, 1f, -2f);
        else
        {
            spawn(b, "start", 0f, 1f, 0f);
            spawn(b, "exit_east", 14f, -1f, 2f);
        }

        // The pool of one-shot effect animations (scream, jump puffs, muzzle flashes).
        GameObject effects = b.root("SimpleAnimations", Vector3.zero);
        GameObject fx = b.child(effects, "fx", Vector3.zero);
        // The template's own inactive flag stays off after wake, so it stays hidden; the same
        // template fills all three slots.
        fx.SetActive(false);
        fx.AddComponent<MeshRenderer>();
        fx.AddComponent<SkeletonAnimation>();
        effects.AddComponent<SimpleAnimationController>()._animationPrefabs = new[] { fx, fx, fx };

        GameObject ground = b.root("Ground", new Vector3(0f, -0.5f, 0f));
        ground.layer = LayerMask.NameToLayer("Ground");
        // The box is 200 wide and 1 tall, centred at y -0.5, so its top is at y 0, where spawns
        // stand and moveBodies lands bodies.
        ground.AddComponent<BoxCollider2D>().size = new Vector2(200f, 1f);

        b.wake();
        return controller;
    }

    static void spawn(Builder b, string id, float x, float enterSide, float exitOffset)
    {
        GameObject go = b.root(id, new Vector3(x, 0f, 0f));
        PlayerSpawn spawn = go.AddComponent<PlayerSpawn>();
        spawn._spawnId = id;
        spawn._playerEnterAnim = PlayerController.AnimationType.Stopped;
        spawn._playerEnterKeyAnim = PlayerController.AnimationType.Stopped_Key;
        spawn._enterSide = enterSide;
        // An offset of 0 means the spawn has no exit area.
        if (exitOffset == 0f) return;
        GameObject exit = b.child(go, "Exit", new Vector3(exitOffset, 1f, 0f));
        exit.AddComponent<ExitArea>();
        BoxCollider2D area = exit.AddComponent<BoxCollider2D>();
        // The exit is a 1 by 3 trigger raised 1 above the spawn. moveBodies reports a body
        // entering it with OnTriggerEnter2D.
        area.isTrigger = true;
        area.size = new Vector2(1f, 3f);
    }
}
