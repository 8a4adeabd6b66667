/*
 * Builds the whole game scene in code and hands it to Host to load. Make creates and parents
 * objects, Add attaches a component and writes its serialized fields by name through Host.Set, and
 * Box adds a collider on a chosen layer. Build wires the Steam lobby objects, the canvas menus,
 * the network manager, shooting, the interactables and the post effect. Player assembles the
 * networked player prefab that FishySteamworks spawns for the local client.
 */
using FishNet.Managing;
using FishNet.Object;
using FishNet.Object.Synchronizing;
using HeathenEngineering.SteamworksIntegration;
using HeathenEngineering.SteamworksIntegration.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

// The game's scene, built in code as the engine would load it: serialized fields are set before Awake.
public static class Scene
{
    /// <summary>
    /// These layers are also used as bit masks below. Layer 8 gives 1 &lt;&lt; 8 = 256, the
    /// wallbang mask for BulletRaycast, and layer 9 gives 512, the interaction mask.
    /// </summary>
    public const int WallbangLayer = 8;
    public const int InteractableLayer = 9;

    public static void Load() => Host.LoadScene(Build);

    /// <summary>
    /// The parent is set before localPosition, so the position is relative to the parent, or to
    /// world space when there is no parent.
    /// </summary>
    private static GameObject Make(string name, Transform parent = null, Vector3 localPosition = default)
    {
        var go = new GameObject(name);
        go.transform.parent = parent;
        go.transform.localPosition = localPosition;
        return go;
    }

    /// <summary>
    /// Fields are written by name after AddComponent. Each name string must match the component's
    /// own field, and the compiler does not check these strings.
    /// </summary>
    private static T Add<T>(GameObject go, params (string field, object value)[] fields) where T : Component
    {
        T component = go.AddComponent<T>();
        foreach ((string field, object value) in fields) Host.Set(component, field, value);
        return component;
    }

    /// <summary>
    /// The position is local to the parent when one is given. Size sets the collider's full
    /// extents, centred on the object.
    /// </summary>
    private static GameObject Box(string name, Vector3 position, Vector3 size, int layer = 0, Transform parent = null)
    {
        GameObject go = Make(name, parent, position);
        go.layer = layer;
        go.AddComponent<BoxCollider>().size = size;
        return go;
    }

    private static void Build()
    {
        Add<GameClient>(Make("GameClient"), ("prewarmShaders", new ShaderVariantCollection()));
        GameObject steam = Make("Steam");
        // LobbyManager and InviteManager share the Steam object. Program's invite command finds
        // the InviteManager by type.
        LobbyManager lobbyManager = Add<LobbyManager>(steam);
        Add<InviteManager>(steam);

        GameObject canvas = Make("Canvas");
        GameObject mainMenu = Make("Main Menu", canvas.transform);
        // The menu buttons call the LobbyManager directly through onClick. The Start Game button
        // is instead given to LobbyMenuManager by reference.
        Add<Button>(Make("Create", mainMenu.transform)).onClick.AddListener(lobbyManager.Create);
        GameObject lobbyMenu = Make("Lobby Menu", canvas.transform);
        Add<Button>(Make("Leave", lobbyMenu.transform)).onClick.AddListener(lobbyManager.Leave);
        GameObject startGame = Make("Start Game", lobbyMenu.transform);
        Add<Button>(startGame);
        GameObject slots = Make("Slots", lobbyMenu.transform);
        var playerSlots = new LobbyMemberSlot[4];
        // Builds the four slots "Slot 1" to "Slot 4". PartyLobbyControl gets them as its
        // playerSlots array, and Program.Show prints each one that holds a member.
        for (int i = 0; i < playerSlots.Length; i++) playerSlots[i] = Add<LobbyMemberSlot>(Make("Slot " + (i + 1), slots.transform));
        Add<LobbyMenuManager>(lobbyMenu, ("buttonStartGame", startGame), ("partyLobbyControl", Add<PartyLobbyControl>(slots, ("playerSlots", playerSlots))));
        GameObject emptyMenu = Make("Empty Menu", canvas.transform);
        Add<TextMeshProUGUI>(Make("EmptyMenuContext (TMP)", emptyMenu.transform));
        // Each of the three menus has a name ending in "Menu", which is how Program.Show reports
        // which menus are active.
        Add<MenuManager>(Make("MenuManager"), ("mainMenuObject", mainMenu), ("lobbyMenuObject", lobbyMenu), ("emptyMenuObject", emptyMenu));
        Add<RawImage>(Make("GameView", canvas.transform));
        Add<TextMeshProUGUI>(Make("ContextInfo (TMP)", canvas.transform));
        Add<TextMeshProUGUI>(Make("BottomRight (TMP)", canvas.transform));
        TextMeshProUGUI debugText = Add<TextMeshProUGUI>(Make("Debug (TMP)", canvas.transform));
        GameObject fingergun = Make("Fingergun", canvas.transform);
        Add<MeshRenderer>(fingergun).material = new Material();
        fingergun.AddComponent<FingergunAnimator>();

        GameObject networkManager = Make("NetworkManager");
        Add<NetworkManager>(networkManager);
        // The player prefab is built once here and given to the transport, which instantiates and
        // spawns it when the local client connects.
        Add<FishySteamworks.FishySteamworks>(networkManager, ("playerPrefab", Player()));
        Add<DebugUI>(Make("DebugUI"), ("debugUI", debugText));

        GameObject trace = Host.Prefab("Bullet Trace");
        trace.AddComponent<LineRenderer>();
        // A solid mask of 1 covers layer 0 only, where the player model and target sit, and the
        // wallbang mask of 256 covers layer 8 only, where the Wall sits.
        Add<BulletRaycast>(Make("BulletRaycast"),
            ("defaultSolidMask", (LayerMask)1), ("defaultWallbangMask", (LayerMask)(1 << WallbangLayer)),
            ("bulletholeQuad", Host.Prefab("Bullethole")), ("bulletTracePrefab", trace));

        // The door's NetworkObject lets it be spawned when the server starts, and the interactable
        // layer puts it inside the interaction mask. Its name is set directly as a SyncVar.
        GameObject door = Box("Door", new Vector3(-2f, 1.6f, 0f), new Vector3(0.2f, 2f, 2f), InteractableLayer);
        door.AddComponent<NetworkObject>();
        Host.Set(door.AddComponent<Interactable>(), "Name", new SyncVar<string>("Double Door"));
        // Two leaves pair up with two offsets by index, so the left leaf turns +90° and the right
        // leaf -90°, at speed 90.
        Add<Door>(door, ("transforms", new[] { Make("Leaf L", door.transform).transform, Make("Leaf R", door.transform).transform }),
            ("openAngleOffsets", new[] { new Vector3(0f, 90f, 0f), new Vector3(0f, -90f, 0f) }), ("speed", 90f));
        GameObject doorNew = Box("DoorNew", new Vector3(0f, 1.6f, 2f), new Vector3(1f, 2f, 0.2f), InteractableLayer);
        doorNew.AddComponent<NetworkObject>();
        // Unlike Door, DoorNew is handed its Interactable as a field, created inline on the same
        // object.
        Add<DoorNew>(doorNew, ("interactable", Add<Interactable>(doorNew, ("Name", new SyncVar<string>("Door")))), ("openAngleOffset", new Vector3(0f, 90f, 0f)));
        GameObject ammo = Box("AmmoPickup", new Vector3(2f, 1.6f, 0f), new Vector3(0.4f, 0.4f, 0.4f), InteractableLayer);
        ammo.AddComponent<NetworkObject>();
        ammo.AddComponent<AmmoPickup>();
        // The Wall sits on the wallbang layer at z 10, and the Target with a Rigidbody sits behind
        // it at z 15, both at eye height 1.6.
        Box("Wall", new Vector3(0f, 1.6f, 10f), new Vector3(4f, 4f, 0.1f), WallbangLayer);
        Box("Target", new Vector3(0f, 1.6f, 15f), Vector3.one).AddComponent<Rigidbody>();
        Make("Flickering Light").AddComponent<FlickeringLight>();

        FullscreenPostRendererFeature feature = new();
        // The feature's material is set before the feature joins Host.Renderer's feature list.
        Host.Set(feature, "material", new Material());
        Host.Renderer.rendererFeatures.Add(feature);
    }

    /// <summary>
    /// Returns the player prefab. Its CameraTarget sits at eye height 1.6 and carries the camera,
    /// flashlight and muzzle flash. The model box is centred at 0.9 with a height of 1.8, so it
    /// spans y 0 to 1.8.
    /// </summary>
    private static GameObject Player()
    {
        GameObject player = Host.Prefab("Player");
        player.AddComponent<NetworkObject>();
        GameObject cameraTarget = Make("CameraTarget", player.transform, new Vector3(0f, 1.6f, 0f));
        GameObject camera = Make("Camera", cameraTarget.transform);
        // The camera's render target is managed by DynamicRenderTexture with a targetDPI of 24.
        Add<DynamicRenderTexture>(camera, ("camera", camera.AddComponent<Camera>()), ("targetDPI", 24f));
        GameObject model = Box("Model", new Vector3(0f, 0.9f, 0f), new Vector3(0.6f, 1.8f, 0.6f), 0, player.transform);
        model.AddComponent<MeshRenderer>();

        // Smoke and grenade are separate networked prefabs, and the grenade is given the smoke
        // prefab together with its 2-second detonation time.
        GameObject smoke = Host.Prefab("Smoke");
        smoke.AddComponent<NetworkObject>();
        smoke.AddComponent<SmokeController>();
        GameObject grenade = Host.Prefab("Grenade");
        grenade.AddComponent<NetworkObject>();
        grenade.AddComponent<Rigidbody>();
        Add<GrenadeController>(grenade, ("detonationTime", 2f), ("smokePrefab", smoke));
        GameObject ragdoll = Host.Prefab("Ragdoll");
        ragdoll.AddComponent<NetworkObject>();

        Add<PlayerController>(player, ("playerCamera", camera.GetComponent<Camera>()), ("playerModel", model),
            ("animator", model.AddComponent<Animator>()), ("playerNameUI", Add<TextMeshProUGUI>(Make("Name (TMP)", player.transform))),
            ("ragdollPrefab", ragdoll), ("clientEffects", Make("Effects", player.transform)), ("invisibleShadowCasterMaterial", new Material()),
            ("flashlightSpotlight", Add<Light>(Make("Flashlight", cameraTarget.transform))), ("muzzleflashLight", Add<Light>(Make("Muzzleflash", cameraTarget.transform))),
            ("grenadePrefab", grenade), ("grenadeSpawnOffset", 0.5f), ("grenadeThrowSpeed", 10f), ("grenadePlayerVelocityMultiplier", 1f));
        // PlayerMovement is not added in this method, so this line relies on one already being on
        // the player after the components above are added.
        Host.Set(player.GetComponent<PlayerMovement>(), "cameraTarget", cameraTarget.transform);
        // The interaction mask 512 reaches layer 9 only, so the door, DoorNew and the ammo pickup
        // can be interacted with, and the Wall and Target cannot.
        Add<InteractionController>(player, ("interactableLayerMask", (LayerMask)(1 << InteractableLayer)), ("interactionDistance", 3f), ("interactionWidth", 0.5f));
        return player;
    }
}
