/*
 * Resolves a fired bullet as an instant ray and produces its effects. FireBullet casts once
 * against solid layers and once against wallbang layers, with the second cast cut off at the solid
 * hit. It then spawns decals, applies damage and physics force at the solid hit, and draws a
 * pooled line trace through every hit point. All settings come from the singleton instance, so the
 * static methods depend on _instance being set by Awake before any shot.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Serialization;

public class BulletRaycast : SingletonMonobehaviour<BulletRaycast>
{
    [Header("Raycast Settings")]
    [SerializeField]
    private float defaultMaxDistance = 500.0f;
    [SerializeField]
    private int defaultMaxWallbangs = 3;
    [SerializeField]
    private LayerMask defaultSolidMask;
    [SerializeField]
    private LayerMask defaultWallbangMask;
    [SerializeField]
    private float bulletHitForce = 50.0f;

    [Header("Hit Debug Objects")]
    [SerializeField]
    private GameObject hitDebugObject;
    [SerializeField]
    private bool spawnHitDebugObject = false;
    [SerializeField]
    private GameObject wallbangDebugObject;
    [SerializeField]
    private bool spawnWallbangDebugObject = false;

    [Header("Bullet Decals")]
    [SerializeField]
    private GameObject bulletholeQuad;

    [Header("Bullet Traces")]
    [SerializeField]
    private GameObject bulletTracePrefab;

    [SerializeField]
    private Vector3 bulletTraceOriginOffset;

    [SerializeField]
    private float bulletTraceLifetime = 0.2f;

    [SerializeField]
    private int bulletTracePoolSize = 10;

    private ObjectPool<LineRenderer> bulletTracePool;

    void Awake()
    {
        EnsureSingleton();

        // Gives the trace pool a factory that clones bulletTracePrefab and disables its
        // LineRenderer, so a fresh line draws nothing until SpawnBulletTrace enables it.
        bulletTracePool = new ObjectPool<LineRenderer>(bulletTracePoolSize, () =>
        {
            GameObject go = Instantiate(bulletTracePrefab, Vector3.zero, Quaternion.identity);

            LineRenderer line = go.GetComponent<LineRenderer>();
            line.enabled = false;

            return line;
        });
    }

    public static bool FireBullet(Vector3 origin, Vector3 direction)
    {
        // Normalizing keeps the hit force and the far end of a missed trace independent of the
        // length of the caller's vector.
        direction.Normalize();

        bool hitResult = Raycast(origin, direction, out RaycastHit solid, out RaycastHit[] wallbangs);

        if (hitResult)
        {
            SpawnBulletDecal(solid, direction);

            if (_instance.spawnHitDebugObject)
            {
                GameObject spawned = Instantiate(_instance.hitDebugObject, solid.point, Quaternion.identity);
                spawned.name = "Hit (Solid): " + solid.transform.name;
            }

            // Searching parents lets a hit on any child collider of a player count, and each solid
            // hit removes a flat 26 health.
            PlayerController player = solid.transform.gameObject.GetComponentInParent<PlayerController>();

            if (player is not null)
            {
                player.SetHealth(player.Health.Value - 26f);
            }
            
            if (solid.rigidbody != null)
            {
                solid.rigidbody.AddForceAtPosition(direction * _instance.bulletHitForce, solid.point);
            }
        }

        // Wallbang hits get decals and debug markers but no damage or force.
        foreach (RaycastHit wallbang in wallbangs)
        {
            SpawnBulletDecal(wallbang, direction);

            if (_instance.spawnWallbangDebugObject)
            {
                GameObject spawned = Instantiate(_instance.wallbangDebugObject, wallbang.point, Quaternion.identity);
                spawned.name = "Hit (Wallbang): " + wallbang.transform.name;
            }
        }

        SpawnBulletTrace(origin, direction, wallbangs, hitResult, solid);

        return hitResult;
    }

    private static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit solidHit, out RaycastHit[] wallbangHits)
    {
        return Raycast(origin, direction, _instance.defaultMaxDistance, _instance.defaultMaxWallbangs, _instance.defaultSolidMask, _instance.defaultWallbangMask, out solidHit, out wallbangHits);
    }

    /// <summary>
    /// Returns whether a solid surface was hit; wallbangHits holds at most maxWallbangs hits on
    /// wallbangMask, ordered nearest first, none farther than the solid hit.
    /// </summary>
    private static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int maxWallbangs, LayerMask solidMask, LayerMask wallbangMask, out RaycastHit solidHit, out RaycastHit[] wallbangHits)
    {
        wallbangHits = new RaycastHit[] { };

        bool solidDidHit = Physics.Raycast(origin, direction, out solidHit, maxDistance, solidMask);

        if (solidDidHit)
        {
            // Cutting the range to the solid hit means surfaces behind the one that stops the
            // bullet are not reported as wallbangs.
            maxDistance = solidHit.distance;
        }

        // RaycastAll returns its hits in no guaranteed order.
        RaycastHit[] wallbangs = Physics.RaycastAll(origin, direction, maxDistance, wallbangMask);

        if (wallbangs.Length > 1)
        {
            // closest goes first
            Array.Sort(wallbangs, (a, b) => a.distance.CompareTo(b.distance));
        }

        // Keeps only the nearest hits: with 5 hits and maxWallbangs 3, the three closest are
        // copied.
        int amountOfWallbangsToConsider = Mathf.Min(maxWallbangs, wallbangs.Length);
        wallbangHits = new RaycastHit[amountOfWallbangsToConsider];
        Array.Copy(wallbangs, wallbangHits, amountOfWallbangsToConsider);

        return solidDidHit;
    }

    private static void SpawnBulletDecal(RaycastHit hit, Vector3 rayDir)
    {
        // Turns the quad's forward axis onto the surface normal so it lies flat on the surface
        // that was hit.
        GameObject spawnedBulletDecal = Instantiate(_instance.bulletholeQuad, hit.point, Quaternion.FromToRotation(Vector3.forward, hit.normal));

        // default decal hole pattern to be rotated in all 360 dir
        spawnedBulletDecal.transform.localEulerAngles += new Vector3(0, 0, UnityEngine.Random.Range(0, 360));

        // make the decal move with the transform of what it hit
        // (e.g. if spawned on a rigidbody)
        spawnedBulletDecal.transform.parent = hit.transform;
    }

    private static void SpawnBulletTrace(Vector3 origin, Vector3 direction, RaycastHit[] wallbangHits, bool solidDidHit, RaycastHit solidHit)
    {
        LineRenderer lineRenderer;

        // Builds a frame around the shot direction so bulletTraceOriginOffset is read as right, up
        // and forward relative to the shot; an x offset moves the start of the trace sideways from
        // the ray.
        Vector3 rightFacingDir = Vector3.Cross(Vector3.up, direction).normalized;
        Vector3 upFacingDir = Vector3.Cross(direction, rightFacingDir).normalized;

        Vector3 adjustedTraceOrigin = origin + rightFacingDir * _instance.bulletTraceOriginOffset.x + upFacingDir * _instance.bulletTraceOriginOffset.y + direction * _instance.bulletTraceOriginOffset.z;

        var linePositions = new System.Collections.Generic.List<Vector3>();
        linePositions.Add(adjustedTraceOrigin);
        linePositions.AddRange(wallbangHits.Select(h => h.point));

        // A miss ends the trace at defaultMaxDistance along the ray, measured from the unshifted
        // origin.
        if (solidDidHit)
            linePositions.Add(solidHit.point);
        else
            linePositions.Add(origin + direction * _instance.defaultMaxDistance);

        lineRenderer = _instance.bulletTracePool.GetOldestObject();
        lineRenderer.enabled = true;
        lineRenderer.positionCount = linePositions.Count;
        lineRenderer.SetPositions(linePositions.ToArray());

        // Hands a callback that hides this line again, together with bulletTraceLifetime, to
        // Util.ExecuteAfterTime.
        Util.ExecuteAfterTime(_instance, _instance.bulletTraceLifetime, () => lineRenderer.enabled = false);
    }
}
