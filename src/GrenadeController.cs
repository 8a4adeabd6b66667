using FishNet;
using FishNet.Object;
using Scripts.Utils;
using UnityEngine;

public class GrenadeController : MonoBehaviour
{
    [SerializeField] private float detonationTime;
    [SerializeField] private GameObject smokePrefab;

    // Start is called before the first frame update
    void Start()
    {
        NetworkObject networkObject = GetComponent<NetworkObject>();
        // Only the server spawns the smoke. With a detonation time of zero or less, no smoke spawns
        // and the grenade is never despawned here.
        if (detonationTime > 0 && networkObject.IsServerInitialized)
        {
            Util.ExecuteAfterTime(this, detonationTime, () =>
            {
                GameObject spawnedInstance = Instantiate(smokePrefab, transform.position, Quaternion.identity);
                InstanceFinder.ServerManager.Spawn(spawnedInstance);

                // The grenade stays for 3 seconds after the smoke spawns before it is despawned.
                Util.ExecuteAfterTime(this, 3, () => networkObject.Despawn());
            });
        }
    }
}
