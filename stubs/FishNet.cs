// Stand-in for the FishNet network library (FishNet): the server and the local client in one process (host mode),
// where a server RPC is a plain call that runs at once and a SyncVar's change is seen at once.
using System;
using System.Collections.Generic;
using FishNet.Connection;
using FishNet.Managing;
using FishNet.Managing.Server;
using FishNet.Managing.Timing;
using FishNet.Object;
using UnityEngine;

namespace FishNet
{
    public static class InstanceFinder
    {
        public static NetworkManager NetworkManager => UnityEngine.Object.FindFirstObjectByType<NetworkManager>();
        public static ServerManager ServerManager => NetworkManager.ServerManager;
    }
}

namespace FishNet.Managing
{
    public class NetworkManager : MonoBehaviour
    {
        public TimeManager TimeManager { get; } = new();
        public ServerManager ServerManager { get; } = new();
    }
}

namespace FishNet.Managing.Timing
{
    public class TimeManager
    {
        /// <summary>
        /// Always 0 in this stub, whereas FishNet measures round-trip time from pings.
        /// </summary>
        public long RoundTripTime { get; }
        public ushort TickRate { get; } = 30;
    }
}

namespace FishNet.Managing.Server
{
    public class ServerManager
    {
        internal readonly Dictionary<int, NetworkObject> Spawned = new();
        internal bool Started;
        internal NetworkConnection LocalClient;
        private int nextObjectId;

        /// <summary>
        /// Spawns without checking Started, whereas FishNet refuses to spawn while the server is
        /// not active. Object ids come from a counter starting at 0.
        /// </summary>
        public void Spawn(GameObject go, NetworkConnection ownerConnection = null)
        {
            NetworkObject networkObject = go.GetComponent<NetworkObject>();
            networkObject.server = this;
            networkObject.ObjectId = nextObjectId++;
            networkObject.Owner = ownerConnection;
            networkObject.behaviours = go.GetComponentsInChildren<NetworkBehaviour>(true);
            Spawned[networkObject.ObjectId] = networkObject;
            foreach (NetworkBehaviour behaviour in networkObject.behaviours) behaviour.OnStartServer();
            if (LocalClient != null) networkObject.StartClient();
        }

        internal void StartClient(NetworkConnection localClient)
        {
            LocalClient = localClient;
            foreach (NetworkObject networkObject in new List<NetworkObject>(Spawned.Values)) networkObject.StartClient();
        }
    }
}

namespace FishNet.Connection
{
    public class NetworkConnection
    {
        public int ClientId { get; }
        public bool IsLocalClient { get; }

        public NetworkConnection(int clientId, bool isLocalClient)
        {
            ClientId = clientId;
            IsLocalClient = isLocalClient;
        }
    }
}

namespace FishNet.Transporting
{
    public enum LocalConnectionState { Stopped, Starting, Started, Stopping }

    public struct ClientConnectionStateArgs
    {
        public LocalConnectionState ConnectionState;

        public ClientConnectionStateArgs(LocalConnectionState connectionState) => ConnectionState = connectionState;
    }
}

namespace FishNet.Object
{
    public class NetworkObject : MonoBehaviour
    {
        internal ServerManager server;
        internal NetworkBehaviour[] behaviours = new NetworkBehaviour[0];

        public int ObjectId { get; internal set; } = -1;
        public NetworkConnection Owner { get; internal set; }
        public bool IsServerInitialized => server != null;

        internal void StartClient()
        {
            foreach (NetworkBehaviour behaviour in behaviours) behaviour.OnStartClient();
        }

        public void Despawn()
        {
            server?.Spawned.Remove(ObjectId);
            server = null;
            Destroy(gameObject);
        }
    }

    public abstract class NetworkBehaviour : MonoBehaviour
    {
        public NetworkObject NetworkObject => GetComponentInParent<NetworkObject>();
        public bool IsOwner => NetworkObject.Owner?.IsLocalClient == true;
        public bool HasAuthority => IsOwner || (NetworkObject.IsServerInitialized && NetworkObject.Owner == null);
        public int OwnerId => NetworkObject.Owner?.ClientId ?? -1;
        internal int ComponentIndex => Array.IndexOf(NetworkObject.behaviours, this);

        public virtual void OnStartServer() { }
        public virtual void OnStartClient() { }

        public void Spawn(GameObject go, NetworkConnection ownerConnection = null) => InstanceFinder.ServerManager.Spawn(go, ownerConnection);
        public void Despawn() => NetworkObject.Despawn();
        public void RemoveOwnership() => NetworkObject.Owner = null;
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class ServerRpcAttribute : Attribute
    {
        public bool RunLocally;
        public bool RequireOwnership = true;
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class ServerAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Method)]
    public class ClientAttribute : Attribute { }
}

namespace FishNet.Object.Synchronizing
{
    public struct SyncTypeSettings
    {
        public float SendRate;

        public SyncTypeSettings(float sendRate) => SendRate = sendRate;
    }

    public class SyncVar<T>
    {
        public delegate void OnChanged(T prev, T next, bool asServer);

        public event OnChanged OnChange;
        private T _value;

        public SyncVar(T value) => _value = value;
        /// <summary>
        /// The settings are ignored and the value stays at its default, whereas FishNet applies
        /// them, such as the send rate.
        /// </summary>
        public SyncVar(SyncTypeSettings settings) { }

        public T Value
        {
            get => _value;
            set
            {
                T prev = _value;
                if (EqualityComparer<T>.Default.Equals(prev, value)) return;
                _value = value;
                // OnChange fires once here with asServer true. In FishNet host mode, it also fires
                // for the client side with asServer false.
                OnChange?.Invoke(prev, value, true);
            }
        }
    }
}

namespace FishNet.CodeGenerating
{
    [AttributeUsage(AttributeTargets.Field)]
    public class AllowMutableSyncTypeAttribute : Attribute { }
}

namespace FishNet.Serializing
{
    public class Writer
    {
        private readonly List<byte> bytes = new();

        public void WriteNetworkBehaviour(NetworkBehaviour nb)
        {
            bytes.AddRange(BitConverter.GetBytes(nb == null ? -1 : nb.NetworkObject.ObjectId));
            bytes.Add((byte)(nb == null ? 0 : nb.ComponentIndex));
        }

        public byte[] GetBuffer() => bytes.ToArray();
    }

    public class Reader
    {
        private readonly byte[] bytes;
        private int position;

        public Reader(byte[] bytes) => this.bytes = bytes;

        public NetworkBehaviour ReadNetworkBehaviour()
        {
            int objectId = BitConverter.ToInt32(bytes, position);
            byte componentIndex = bytes[position + 4];
            position += 5;
            return InstanceFinder.ServerManager.Spawned.TryGetValue(objectId, out NetworkObject networkObject)
                ? networkObject.behaviours[componentIndex]
                : null;
        }
    }

    public static class GenericWriter<T>
    {
        public static Action<Writer, T> Write { get; private set; }

        public static void SetWrite(Action<Writer, T> write) => Write = write;
    }

    public static class GenericReader<T>
    {
        public static Func<Reader, T> Read { get; private set; }

        public static void SetRead(Func<Reader, T> read) => Read = read;
    }
}

// Namespaces that scripts only import: one exists in another assembly only through a type, hence the markers.
namespace FishNet.Component.Transforming { internal static class Marker { } }

namespace FishNet.Object.Helping { internal static class Marker { } }

namespace FishNet.Managing.Scened { internal static class Marker { } }

namespace FishNet.Serializing.Helping { internal static class Marker { } }

namespace FishNet.Broadcast { internal static class Marker { } }

namespace FishNet.Utility.Template { internal static class Marker { } }
