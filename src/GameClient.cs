/*
 * Drives the Steam lobby and FishNet connection flow. Start caches the lobby manager and the
 * FishySteamworks transport, listens for lobby events and opens the main menu. Entering a lobby
 * records whether the local user owns it and shows the lobby menu. The host's StartServer starts
 * the server transport and publishes it as the lobby's game server; the game-created event that
 * follows makes members connect to that server's ID as clients.
 */
using FishNet.Transporting;
using HeathenEngineering.SteamworksIntegration;
using Steamworks;
using UnityEngine;

public class GameClient : SingletonMonobehaviour<GameClient>
{
    private LobbyManager lobbyManager;
    public bool IsHost { get; private set; } = false;

    public static FishySteamworks.FishySteamworks FishySteamworks;
    
    private string _hostHex;

    [SerializeField] private ShaderVariantCollection prewarmShaders;

    private void Awake()
    {
        EnsureSingleton();
    }
    
    private void Start()
    {
        // Displays at 144 Hz or below sync on every refresh, while faster ones sync every second
        // refresh, so 240 Hz gives 120 fps.
        if (Screen.currentResolution.refreshRateRatio.value <= 144)
            QualitySettings.vSyncCount = 1;
        else
            QualitySettings.vSyncCount = 2;
        
        lobbyManager = FindFirstObjectByType<LobbyManager>();
        FishySteamworks = FindFirstObjectByType<FishySteamworks.FishySteamworks>();

        API.Overlay.Client.EventGameLobbyJoinRequested.AddListener(OnSteamOverlayJoin);
        API.Matchmaking.Client.EventLobbyEnterSuccess.AddListener(OnLobbyEnterSuccess);
        API.Matchmaking.Client.EventLobbyLeave.AddListener(OnLobbyLeave);
        API.Matchmaking.Client.EventLobbyGameCreated.AddListener(OnLobbyGameCreated);

        MenuManager.OpenMainMenu();
    }

    public static void StartServer()
    {
        // Callers who are not the host only get a log message.
        if (!_instance.IsHost)
        {
            Debug.Log("Only the host can start the game.");
            return;
        }
        
        FishySteamworks.StartConnection(true);
        // This runs after the server transport has started, so members reacting to the
        // game-created event connect to a server that is already running.
        _instance.lobbyManager.Lobby.SetGameServer();
    }

    private void OnSteamOverlayJoin(LobbyData lobbyData, UserData userData)
    {
        lobbyManager.Join(lobbyData);
    }

    private void OnLobbyEnterSuccess(LobbyEnter_t t)
    {
        LobbyMemberData owner = lobbyManager.Lobby.Owner;
        UserData myData = UserData.Get();
        
        // Host status comes from comparing the lobby owner's Steam ID with the local user's ID.
        IsHost = owner.user.id == myData.id;

        lobbyManager.IsPlayerReady = true;
        MenuManager.OpenLobbyMenu();
    }
    
    private void OnLobbyLeave(LobbyData lobbyData)
    {
        MenuManager.OpenMainMenu();
    }
    
    private void OnLobbyGameCreated(LobbyGameCreated_t t)
    {
        Debug.Log("OnLobbyGameCreated");
        MenuManager.OpenEmptyMenu();
        MenuManager.SetEmptyMenuText("Prewarming shaders...");
        MenuManager.SetEmptyMenuText("Connecting to server...");
        // The game server's Steam ID, converted to a string, serves as the client address.
        FishySteamworks.SetClientAddress(lobbyManager.Lobby.GameServer.id.ToString());
        FishySteamworks.StartConnection(false);
        FishySteamworks.OnClientConnectionState += (args) =>
        {
            Debug.Log("OnClientConnectionState " + args.ConnectionState.ToString());
        };
    }
}
