/*
 * Keeps the lobby menu in step with the Steam lobby. It shows the start-game button only to the
 * lobby owner and refills the party member slots whenever a user joins or leaves. Start wires
 * these lobby events and routes the button to GameClient.StartServer.
 */
using HeathenEngineering.SteamworksIntegration;
using HeathenEngineering.SteamworksIntegration.UI;
using Steamworks;
using UnityEngine;
using UnityEngine.UI;

public class LobbyMenuManager : SingletonMonobehaviour<LobbyMenuManager>
{
    [SerializeField] private GameObject buttonStartGame;
    
    [SerializeField] private PartyLobbyControl partyLobbyControl;
    
    private LobbyManager lobbyManager;
    
    private void Start()
    {
        lobbyManager = FindFirstObjectByType<LobbyManager>();
        
        lobbyManager.evtUserJoined.AddListener(OnUserJoined);
        lobbyManager.evtUserLeft.AddListener(OnUserLeft);

        API.Matchmaking.Client.EventLobbyEnterSuccess.AddListener(OnLobbyEnterSuccess);

        buttonStartGame.GetComponent<Button>().onClick.AddListener(GameClient.StartServer);
    }

    private void OnEnable()
    {
        UpdateStartGameButton();
        
        // The button state is checked again after one second, which picks up ownership that
        // changes after the menu is enabled.
        this.ExecuteAfterTime(delay: 1.0f, action: () =>
        {
            UpdateStartGameButton();
        });
    }

    private void OnLobbyEnterSuccess(LobbyEnter_t t)
    {
        UpdateStartGameButton();
    }
    
    private void OnUserJoined(UserData userData)
    {
        UpdateLobbyList();
    }
    
    private void OnUserLeft(UserData userData)
    {
        UpdateLobbyList();
    }

    private void UpdateStartGameButton()
    {
        // The button stays hidden before Start has found the lobby manager or while no lobby is
        // set.
        if (lobbyManager == null || lobbyManager.Lobby == (string)null)
        {
            buttonStartGame.SetActive(false);
        }
        else
        {
            buttonStartGame.SetActive(lobbyManager.Lobby.IsOwner);
        }
    }

    private void UpdateLobbyList()
    {
        // All slots are cleared and hidden first, so slots of departed members do not keep stale
        // data.
        foreach (LobbyMemberSlot slot in partyLobbyControl.playerSlots)
        {
            slot.LobbyManager = lobbyManager;
            slot.Member = null;
            slot.memberChanged?.Invoke();
            slot.gameObject.SetActive(false);
        }
        
        LobbyMemberData[] members = lobbyManager.Lobby.Members;
        
        for (int i = 0; i < members.Length; i++)
        {
            // Members fill the slots in order, so with 4 slots and 5 members the fifth member is
            // not shown.
            LobbyMemberSlot memberSlot = i < partyLobbyControl.playerSlots.Length ? partyLobbyControl.playerSlots[i] : null;
            if (memberSlot == null)
                break;

            LobbyMemberData member = members[i];
            memberSlot.LobbyManager = lobbyManager;
            memberSlot.Member = member;
            memberSlot.memberChanged?.Invoke();
            memberSlot.gameObject.SetActive(true);
        }
    }
}
