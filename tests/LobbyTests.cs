/*
 * These tests check the lobby flow through Game and the SteamHost double: the start menu, creating
 * a lobby, joining by overlay invite or direct invite, member slots, leaving, and starting the
 * match. Each test begins with Game.Start, so Bob, user 1, is the local player. Shown counts a
 * menu as visible when GameObject.Find returns an object of that name. The last test drives the
 * FishySteamworks transport directly to check who may start a server and which server a client
 * reaches.
 */
using System.Collections.Generic;
using FishNet.Transporting;
using HeathenEngineering.SteamworksIntegration;
using HeathenEngineering.SteamworksIntegration.UI;
using Steamworks;
using UnityEngine;
using Xunit;

public class LobbyTests
{
    private static bool Shown(string name) => GameObject.Find(name) != null;

    [Fact]
    public void StartOpensTheMainMenuOnly()
    {
        Game.Start();
        Assert.True(Shown("Main Menu"));
        Assert.False(Shown("Lobby Menu") || Shown("Empty Menu"));
        // Starting the game also turns on vertical sync at one sync per frame.
        Assert.Equal(1, QualitySettings.vSyncCount);
    }

    [Fact]
    public void CreatingALobbyMakesTheHostReadyWithTheStartButton()
    {
        Game.Start();
        Game.Click("Create");
        Assert.True(Game.Find<GameClient>().IsHost);
        Assert.True(Game.Find<LobbyManager>().IsPlayerReady);
        Assert.True(Shown("Lobby Menu") && !Shown("Main Menu"));
        Host.Run(1f);
        Assert.True(Shown("Start Game"));
    }

    [Fact]
    public void AFriendsOverlayInviteJoinsTheirLobbyWithoutTheStartButton()
    {
        Game.Start();
        SteamHost.InviteUser(SteamHost.Friend(2, "Alice"));
        Host.Run(1f);
        Assert.False(Game.Find<GameClient>().IsHost);
        // Alice, id 2, owns the lobby, so Bob joined hers rather than hosting his own.
        Assert.Equal(2ul, Game.Find<LobbyManager>().Lobby.Owner.user.id);
        Assert.True(Shown("Lobby Menu") && !Shown("Start Game"));
    }

    [Fact]
    public void TheMemberListHasOneSlotPerMember()
    {
        Game.Start();
        Game.Click("Create");
        UserData alice = SteamHost.Friend(2, "Alice");
        SteamHost.JoinLobby(alice);
        LobbyMemberSlot[] slots = Game.Find<PartyLobbyControl>().playerSlots;
        // Slots fill in join order, with the host Bob first and then Alice. With two members the
        // third slot stays inactive.
        Assert.Equal(new[] { "Bob", "Alice" }, new[] { slots[0].Member.Value.user.Name, slots[1].Member.Value.user.Name });
        Assert.False(slots[2].gameObject.activeSelf);

        SteamHost.LeaveLobby(alice);
        Assert.False(slots[1].gameObject.activeSelf);
        Assert.Null(slots[1].Member);
    }

    [Fact]
    public void AnInvitedFriendCanJoin()
    {
        Game.Start();
        Game.Click("Create");
        UserData alice = SteamHost.Friend(2, "Alice");
        Game.Find<InviteManager>().Invite(alice);
        // The invite Alice received carries exactly the lobby Bob created.
        Assert.Equal(Game.Find<LobbyManager>().Lobby, Assert.Single(SteamHost.Invites(alice)));
        SteamHost.AcceptInvite(alice);
        Assert.Equal(2, Game.Find<LobbyManager>().Lobby.Members.Length);
    }

    [Fact]
    public void LeavingTheLobbyGoesBackToTheMainMenu()
    {
        Game.Start();
        Game.Click("Create");
        Game.Click("Leave");
        Assert.True(Shown("Main Menu") && !Shown("Lobby Menu"));
    }

    [Fact]
    public void TheHostsStartButtonConnectsAndSpawnsThePlayer()
    {
        Game.Start();
        Game.Click("Create");
        Host.Run(1f);
        Game.Click("Start Game");
        // The lobby's game server id is the host's own user id, 1.
        Assert.Equal(1ul, Game.Find<LobbyManager>().Lobby.GameServer.id);
        // The connecting message shows until the 0.1 s run lets the client connect. After that the
        // player is spawned as owned and both menus are gone.
        Assert.Equal("Connecting to server...", Game.Text("EmptyMenuContext (TMP)"));
        Host.Run(0.1f);
        Assert.True(Game.Find<PlayerController>().IsOwner);
        Assert.False(Shown("Empty Menu") || Shown("Lobby Menu"));
    }

    [Fact]
    public void OnlyTheHostCanStartAndOnlyItsOwnServerAcceptsTheClient()
    {
        Game.Start();
        SteamHost.InviteUser(SteamHost.Friend(2, "Alice"));
        // Bob does not own Alice's lobby, so starting a server sets no game server id, which stays
        // 0, and the door gets no authority.
        GameClient.StartServer();
        Assert.Equal(0ul, Game.Find<LobbyManager>().Lobby.GameServer.id);
        Assert.False(Game.Find<DoorNew>().HasAuthority);

        var transport = Game.Find<FishySteamworks.FishySteamworks>();
        var states = new List<LocalConnectionState>();
        transport.OnClientConnectionState += args => states.Add(args.ConnectionState);
        // A server is started, then a client is aimed at user 2, Alice. The client reaches only
        // Starting before Stopped, and no player spawns.
        transport.StartConnection(true);
        transport.SetClientAddress("2");
        transport.StartConnection(false);
        Host.Run(0.1f);
        Assert.Equal(new[] { LocalConnectionState.Starting, LocalConnectionState.Stopped }, states);
        Assert.Null(Game.Find<PlayerController>());
    }
}
