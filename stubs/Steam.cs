// Stand-in for Steam and Heathen's Steamworks integration (Steamworks, HeathenEngineering.SteamworksIntegration,
// .UI): a signed-in user, other users known by id, and lobbies held in this process. SteamHost is Steam's own side:
// it signs the user in and plays the remote friends, who join or leave the user's lobby, take invites and invite the
// user to their own lobby as the overlay does.
using System;
using System.Collections.Generic;
using System.Linq;
using HeathenEngineering.SteamworksIntegration;
using UnityEngine;
using UnityEngine.Events;

namespace Steamworks
{
    public struct LobbyEnter_t { }

    public struct LobbyGameCreated_t { }

    public static class SteamHost
    {
        internal class Lobby
        {
            public ulong owner, gameServer;
            public readonly List<ulong> members = new();
            public readonly HashSet<ulong> ready = new();
        }

        internal static readonly Dictionary<ulong, string> names = new();
        internal static readonly Dictionary<ulong, Lobby> lobbies = new();
        internal static readonly Dictionary<ulong, List<ulong>> invites = new();
        internal static ulong user;
        internal static event Action<LobbyData, UserData, bool> MemberChanged;

        public static void SignIn(ulong id, string name)
        {
            names.Clear();
            lobbies.Clear();
            invites.Clear();
            API.Overlay.Client.EventGameLobbyJoinRequested.RemoveAllListeners();
            API.Matchmaking.Client.EventLobbyEnterSuccess.RemoveAllListeners();
            API.Matchmaking.Client.EventLobbyLeave.RemoveAllListeners();
            API.Matchmaking.Client.EventLobbyGameCreated.RemoveAllListeners();
            user = id;
            names[id] = name;
        }

        public static UserData Friend(ulong id, string name)
        {
            names[id] = name;
            return UserData.Get(id);
        }

        public static void JoinLobby(UserData friend)
        {
            ulong lobby = lobbies.FirstOrDefault(l => l.Value.members.Contains(user)).Key;
            if (lobby != 0) Enter(new LobbyData { id = lobby }, friend.id);
        }

        public static void LeaveLobby(UserData friend)
        {
            foreach (ulong lobby in lobbies.Where(l => l.Value.members.Contains(friend.id)).Select(l => l.Key).ToArray())
                Exit(new LobbyData { id = lobby }, friend.id);
        }

        public static void InviteUser(UserData friend)
        {
            LobbyData lobby = Create(friend.id);
            Enter(lobby, friend.id);
            API.Overlay.Client.EventGameLobbyJoinRequested.Invoke(lobby, friend);
        }

        public static void AcceptInvite(UserData friend)
        {
            LobbyData lobby = Invites(friend).FirstOrDefault();
            if (lobby.id == 0) return;
            invites[friend.id].Remove(lobby.id);
            Enter(lobby, friend.id);
        }

        public static LobbyData[] Invites(UserData friend)
            => invites.TryGetValue(friend.id, out List<ulong> lobbyIds) ? lobbyIds.Select(id => new LobbyData { id = id }).ToArray() : new LobbyData[0];

        internal static LobbyData Create(ulong owner)
        {
            // Lobby ids here are small numbers (1, 2, 3, and so on, from the lobby count), whereas
            // Steam lobby ids are 64-bit Steam ids.
            ulong id = (ulong)lobbies.Count + 1;
            lobbies[id] = new Lobby { owner = owner };
            return new LobbyData { id = id };
        }

        internal static void Enter(LobbyData lobby, ulong member)
        {
            if (lobby.State.members.Contains(member)) return;
            lobby.State.members.Add(member);
            MemberChanged?.Invoke(lobby, UserData.Get(member), true);
        }

        internal static void Exit(LobbyData lobby, ulong member)
        {
            if (lobby.State.members.Remove(member)) MemberChanged?.Invoke(lobby, UserData.Get(member), false);
        }
    }
}

namespace HeathenEngineering.SteamworksIntegration
{
    using Steamworks;

    public struct UserData
    {
        public ulong id;

        public string Name => SteamHost.names.TryGetValue(id, out string name) ? name : "[unknown]";

        public static UserData Get() => Get(SteamHost.user);
        public static UserData Get(ulong id) => new() { id = id };
    }

    public struct LobbyMemberData
    {
        public UserData user;
    }

    public struct LobbyGameServer
    {
        public ulong id;
    }

    public struct LobbyData
    {
        public ulong id;

        internal SteamHost.Lobby State => SteamHost.lobbies[id];
        public LobbyMemberData Owner => new() { user = UserData.Get(State.owner) };
        public bool IsOwner => State.owner == SteamHost.user;
        public LobbyMemberData[] Members => State.members.Select(m => new LobbyMemberData { user = UserData.Get(m) }).ToArray();
        public LobbyGameServer GameServer => new() { id = State.gameServer };

        /// <summary>
        /// Records the current user as the server id without any IP or port. The created event
        /// fires only if that user is a member, whereas Steam sets the server through the lobby's
        /// game-server data and notifies the members.
        /// </summary>
        public void SetGameServer()
        {
            State.gameServer = SteamHost.user;
            if (State.members.Contains(SteamHost.user)) API.Matchmaking.Client.EventLobbyGameCreated.Invoke(new LobbyGameCreated_t());
        }

        public static bool operator ==(LobbyData lobby, string id) => id == null ? lobby.id == 0 : lobby.id.ToString() == id;
        public static bool operator !=(LobbyData lobby, string id) => !(lobby == id);
        public override bool Equals(object obj) => obj is LobbyData other && other.id == id;
        public override int GetHashCode() => id.GetHashCode();
    }

    public static class API
    {
        public static class Overlay
        {
            public static class Client
            {
                public static readonly UnityEvent<LobbyData, UserData> EventGameLobbyJoinRequested = new();
            }
        }

        public static class Matchmaking
        {
            public static class Client
            {
                public static readonly UnityEvent<LobbyEnter_t> EventLobbyEnterSuccess = new();
                public static readonly UnityEvent<LobbyData> EventLobbyLeave = new();
                public static readonly UnityEvent<LobbyGameCreated_t> EventLobbyGameCreated = new();
            }
        }
    }

    public class LobbyManager : MonoBehaviour
    {
        public UnityEvent<UserData> evtUserJoined = new();
        public UnityEvent<UserData> evtUserLeft = new();

        public LobbyData Lobby { get; set; }

        public bool IsPlayerReady
        {
            get => Lobby.State.ready.Contains(SteamHost.user);
            set
            {
                if (value) Lobby.State.ready.Add(SteamHost.user);
                else Lobby.State.ready.Remove(SteamHost.user);
            }
        }

        public void Create() => Join(SteamHost.Create(SteamHost.user));

        public void Join(LobbyData lobby)
        {
            Lobby = lobby;
            SteamHost.Enter(lobby, SteamHost.user);
            API.Matchmaking.Client.EventLobbyEnterSuccess.Invoke(new LobbyEnter_t());
        }

        public void Leave()
        {
            LobbyData lobby = Lobby;
            Lobby = default;
            SteamHost.Exit(lobby, SteamHost.user);
            API.Matchmaking.Client.EventLobbyLeave.Invoke(lobby);
        }

        /// <summary>
        /// Only records the lobby id in this process's invite list. Nothing is sent through Steam,
        /// unlike a Steam lobby invite, and the invited user gets no notification.
        /// </summary>
        public void Invite(UserData user)
        {
            if (!SteamHost.invites.ContainsKey(user.id)) SteamHost.invites[user.id] = new List<ulong>();
            SteamHost.invites[user.id].Add(Lobby.id);
        }

        private void OnEnable() => SteamHost.MemberChanged += OnMemberChanged;
        private void OnDisable() => SteamHost.MemberChanged -= OnMemberChanged;

        private void OnMemberChanged(LobbyData lobby, UserData user, bool joined)
        {
            if (lobby.id != Lobby.id || user.id == SteamHost.user) return;
            if (joined) evtUserJoined.Invoke(user);
            else evtUserLeft.Invoke(user);
        }
    }
}

namespace HeathenEngineering.SteamworksIntegration.UI
{
    public class PartyLobbyControl : MonoBehaviour
    {
        public LobbyMemberSlot[] playerSlots;
    }

    public class LobbyMemberSlot : MonoBehaviour
    {
        public LobbyManager LobbyManager;
        public LobbyMemberData? Member;
        public UnityEvent memberChanged = new();
    }
}
