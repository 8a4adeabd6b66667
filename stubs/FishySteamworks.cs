// Stand-in for the FishySteamworks transport (FishySteamworks): the server runs in this process, and the client can
// reach it only at the signed-in Steam user's id; once connected, the player is spawned as FishNet's player spawner
// does.
using System;
using System.Collections;
using System.Linq;
using FishNet.Connection;
using FishNet.Managing;
using FishNet.Managing.Server;
using FishNet.Object;
using FishNet.Transporting;
using HeathenEngineering.SteamworksIntegration;
using UnityEngine;

namespace FishySteamworks
{
    public class FishySteamworks : MonoBehaviour
    {
        [SerializeField] private GameObject playerPrefab;
        private string clientAddress;

        public NetworkManager NetworkManager => GetComponent<NetworkManager>();
        public ulong LocalUserSteamID => UserData.Get().id;
        public event Action<ClientConnectionStateArgs> OnClientConnectionState;

        public void SetClientAddress(string address) => clientAddress = address;

        public bool StartConnection(bool server)
        {
            if (!server)
            {
                StartCoroutine(Connect());
                return true;
            }
            ServerManager serverManager = NetworkManager.ServerManager;
            serverManager.Started = true;
            foreach (NetworkObject networkObject in Host.Live().OfType<NetworkObject>().ToArray()) serverManager.Spawn(networkObject.gameObject);
            return true;
        }

        private IEnumerator Connect()
        {
            yield return null;
            OnClientConnectionState?.Invoke(new ClientConnectionStateArgs(LocalConnectionState.Starting));
            yield return null;
            ServerManager serverManager = NetworkManager.ServerManager;
            // Connects only when the address is the local user's own Steam id, whereas the real
            // transport can reach another host's Steam id over Steam networking.
            if (!serverManager.Started || clientAddress != LocalUserSteamID.ToString())
            {
                OnClientConnectionState?.Invoke(new ClientConnectionStateArgs(LocalConnectionState.Stopped));
                yield break;
            }
            OnClientConnectionState?.Invoke(new ClientConnectionStateArgs(LocalConnectionState.Started));
            var localClient = new NetworkConnection(0, true);
            serverManager.StartClient(localClient);
            serverManager.Spawn(Instantiate(playerPrefab, playerPrefab.transform.position, playerPrefab.transform.rotation), localClient);
        }
    }
}
