using FishNet.Object;
using Scripts.Utils;
using UnityEngine;

public class SmokeController : MonoBehaviour
{
    [SerializeField] private float lifetimeSeconds = 25f;

    private void Start()
    {
        NetworkObject networkObject = GetComponent<NetworkObject>();
        // The server despawns this network object lifetimeSeconds after Start, which is 25 by default.
        if (networkObject.IsServerInitialized)
            Util.ExecuteAfterTime(this, lifetimeSeconds, () => networkObject.Despawn());
    }
}
