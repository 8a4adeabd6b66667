/*
 * Forwards invites for a Steam user to the LobbyManager found in the scene at Start.
 */
using HeathenEngineering.SteamworksIntegration;
using UnityEngine;

public class InviteManager : MonoBehaviour
{
    private LobbyManager lobbyManager;

    private void Start()
    {
        lobbyManager = FindFirstObjectByType<LobbyManager>();
    }

    public void Invite(UserData userData)
    {
        lobbyManager.Invite(userData);
    }
}
