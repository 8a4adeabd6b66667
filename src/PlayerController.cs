/*
 * Runs a networked first-person player. On client start, every copy of the player hooks handlers
 * to synced values, so flashlight, name, muzzle flash and death show on all machines. Only the
 * owning client binds input, turns on the camera and effects, hides its own body and registers
 * itself with the hands UI and the fingergun animator. Firing and reloading run on the owner only.
 * Grenades and death go through server RPCs that spawn networked objects. Shared state lives in
 * synced values written through server RPCs, while ammo counts and cooldown timers stay on the
 * owner.
 */
using FishNet;
using FishNet.Connection;
using FishNet.Managing.Scened;
using FishNet.Object;
using FishNet.Object.Synchronizing;
using FishNet.Transporting;
using HeathenEngineering.SteamworksIntegration;
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;

/*
Base Scripting Tutorial https://docs.unity3d.com/Manual/VariablesAndTheInspector.html
View Input System documentation: https://docs.unity3d.com/Packages/com.unity.inputsystem@1.11/manual/index.html
Input System How To https://docs.unity3d.com/Packages/com.unity.inputsystem@1.11/manual/HowDoesItWork.html
Note that the Input Actions has been set up already for you, as well as the C# class PlayerInput.
*/

[RequireComponent(typeof(PlayerMovement))]
public class PlayerController : NetworkBehaviour
{
    #region Variables
    private PlayerMovement playerMovement;

    public const float MaxHealth = 100;

    [Header("Visual")]
    public Camera playerCamera;
    [SerializeField] GameObject playerModel;
    [SerializeField] bool showLocalPlayerModel;
    [SerializeField] Animator animator;
    [SerializeField] TextMeshProUGUI playerNameUI;
    [SerializeField] GameObject ragdollPrefab;
    [SerializeField] GameObject clientEffects;
    UIHandsController uiHandsController;
    FingergunAnimator fingergunAnimator;
    [SerializeField] Material invisibleShadowCasterMaterial;

    [Header("Gameplay")]
    [SerializeField] Light flashlightSpotlight;
    [SerializeField] Light muzzleflashLight;
    [SerializeField] float muzzleFlashTime = 0.03f;
    [SerializeField] float fireDelay = 0.5f;
    /// <summary>
    /// The most negative float makes the first cooldown check in Input_AttackPrimary pass, since
    /// Time.time is never below it plus fireDelay.
    /// </summary>
    float lastFireTime = -float.MaxValue;
    [SerializeField] float maxBulletSpread = 5f;
    [SerializeField] float bulletHitForce = 10f;
    [SerializeField] GameObject grenadePrefab;
    [SerializeField] float grenadeSpawnOffset;
    [SerializeField] float grenadeThrowSpeed;
    [SerializeField] float grenadePlayerVelocityMultiplier;
    [SerializeField] float grenadeDelay = 15f;
    /// <summary>
    /// Same start value as lastFireTime, so the first grenade is never blocked.
    /// </summary>
    float lastGrenadeTime = -float.MaxValue;

    /// <summary>
    /// Ammo exists only on the owning client and is never synced; the magazine starts full at 8
    /// with 24 in reserve.
    /// </summary>
    private int ammoMag = 8;
    private int ammoMagCapacity = 8;
    private int ammoReserve = 24;
    TextMeshProUGUI ammoUI;

    /// <summary>
    /// A value at or below zero is treated as death by the OnChange handler in OnStartClient.
    /// </summary>
    public readonly SyncVar<float> Health = new(MaxHealth);
    public readonly SyncVar<ulong> SteamID = new(new SyncTypeSettings(1f));
    public readonly SyncVar<bool> FlashlightOn = new(false);
    /// <summary>
    /// Listeners only care that the value changed: each new time written by the owner triggers the
    /// muzzle-flash handler set up in OnStartClient.
    /// </summary>
    public readonly SyncVar<float> LastPlayerModelWeaponFireTime = new(-float.MaxValue);
    #endregion

    #region Server RPCs
    /// <summary>
    /// RunLocally applies the value on the calling client at once as well as on the server, so the
    /// owner's own reads don't wait for the round trip.
    /// </summary>
    [ServerRpc(RunLocally = true)] public void SetHealth(float value) { Health.Value = value; }
    [ServerRpc(RunLocally = true)] public void SetSteamID(ulong value) { SteamID.Value = value; }
    [ServerRpc(RunLocally = true)] void SetFlashlightOn(bool value) { FlashlightOn.Value = value; }
    /// <summary>
    /// Not run locally, because the owner already flashes its muzzle light in Input_AttackPrimary;
    /// the server write then reaches the other clients through OnChange.
    /// </summary>
    [ServerRpc] void SetLastPlayerModelWeaponFireTime(float value) { LastPlayerModelWeaponFireTime.Value = value; }
    [ServerRpc]
    void ThrowGrenade(Vector3 position, Quaternion rotation, Vector3 velocity)
    {
        GameObject grenadeObject = Instantiate(grenadePrefab, position, rotation);
        Rigidbody rb = grenadeObject.GetComponent<Rigidbody>();
        // The throw vector is applied as a force in the default force mode, and each axis gets a
        // random spin between -5 and 5 before the object is spawned on the network.
        rb.AddForce(velocity);
        rb.angularVelocity = new Vector3(UnityEngine.Random.Range(-5f, 5f), UnityEngine.Random.Range(-5f, 5f), UnityEngine.Random.Range(-5f, 5f));
        InstanceFinder.ServerManager.Spawn(grenadeObject);
    }
    [ServerRpc]
    void Die()
    {
        // The ragdoll takes the player's current position and rotation, is spawned for all
        // clients, and then the player object itself is despawned.
        GameObject ragdollObject = Instantiate(ragdollPrefab, transform.position, transform.rotation);
        InstanceFinder.ServerManager.Spawn(ragdollObject);
        Despawn();
    }
    #endregion

    #region Client RPCs

    #endregion

    #region Lifecycle Events
    public override void OnStartClient()
    {
        // All
        playerCamera.gameObject.SetActive(false);
        clientEffects.SetActive(false);

        playerMovement = GetComponent<PlayerMovement>();

        Debug.Log("Player spawned in: " + OwnerId.ToString());

        LastPlayerModelWeaponFireTime.OnChange += (prev, next, asServer) =>
        {
            // Client visual effects
            muzzleflashLight.enabled = true;
            // Turns the light back off after muzzleFlashTime, 0.03 s by default.
            Util.ExecuteAfterTime(this, muzzleFlashTime, () => muzzleflashLight.enabled = false);
        };

        // While the flashlight is initialised for all clients, this addresses the issue of late-joiners losing the flashlight state.
        flashlightSpotlight.enabled = FlashlightOn.Value;
        FlashlightOn.OnChange += (prev, next, asServer) =>
        {
            flashlightSpotlight.enabled = next;
        };

        SteamID.OnChange += (prev, next, asServer) =>
        {
            // Looks up the Steam user for the new ID and uses the name for the label above the
            // player and for the object's name.
            UserData userData = UserData.Get(next);
            playerNameUI.text = userData.Name;
            transform.name = "Player (" + userData.Name + ")";
            Debug.Log("SteamID updated for player. New value: " + next + ", name: " + userData.Name);
        };

        Health.OnChange += (prev, next, asServer) =>
        {
            // Runs on each client that sees the change, so any client seeing health at zero or
            // below requests death.
            if (next <= 0) Die();
        };

        if (IsOwner)
        {
            Debug.Log("Setting active player for this client.");
            Cursor.lockState = CursorLockMode.Locked;

            BindInputEvents();
            playerCamera.gameObject.SetActive(true);
            clientEffects.SetActive(true);
            GetComponentInChildren<DynamicRenderTexture>().Initialize();

            if (!showLocalPlayerModel)
            {
                // The owner's body stays only as a shadow caster: each renderer moves to the given
                // light layer, and its materials are replaced by the single invisible
                // shadow-casting material, so the owner sees their shadow but not the model.
                Renderer[] playermodelRenderers = playerModel.GetComponentsInChildren<Renderer>();
                foreach (Renderer r in playermodelRenderers)
                {
                    r.renderingLayerMask = RenderingLayerMask.GetMask("Light Layer 1");
                    r.materials = new Material[1] { invisibleShadowCasterMaterial };
                }
                // The hidden body's colliders are turned off on this client as well.
                Collider[] playermodelColliders = playerModel.GetComponentsInChildren<Collider>();
                foreach (Collider col in playermodelColliders)
                {
                    col.enabled = false;
                }
            }

            uiHandsController = FindFirstObjectByType<UIHandsController>();
            if (uiHandsController != null)
            {
                uiHandsController.player = this;
            }

            fingergunAnimator = FindFirstObjectByType<FingergunAnimator>();
            fingergunAnimator.SetActivePlayer(this);

            muzzleflashLight.enabled = false;

            // Update writes this text every frame, so an object with this name must exist in the
            // scene.
            ammoUI = Util.FindByName<TextMeshProUGUI>("BottomRight (TMP)");

            ulong steamId = GameClient.FishySteamworks.LocalUserSteamID;
            // Runs locally and on the server; the server write then fires the SteamID handler on
            // the other clients.
            SetSteamID(steamId);
            Debug.Log("Steam ID for local user is: " + steamId + ", name: " + UserData.Get(steamId).Name);

            MenuManager.CloseAllMenus();
        }
    }
    #endregion

    #region Unity Events
    void Update()
    {
        if (IsOwner)
        {
            playerMovement.ApplyInput();

            // At spawn this shows "8 / 24".
            ammoUI.text = $"{ammoMag} / {ammoReserve}";
        }
    }
    #endregion

    #region Player Controls
    void Input_AttackPrimary(InputAction.CallbackContext ctx)
    {
        if (ammoMag < 1) return;
        // With fireDelay 0.5, a shot at t = 10.0 blocks further shots until t = 10.5.
        if (Time.time < lastFireTime + fireDelay)
            return;
        ammoMag--;

        lastFireTime = Time.time;
        fingergunAnimator.Fire();
        muzzleflashLight.enabled = true;
        Util.ExecuteAfterTime(this, muzzleFlashTime, () => muzzleflashLight.enabled = false);

        SetLastPlayerModelWeaponFireTime(Time.time);

        // Calculate bullet spread
        Vector3 localVelocity = playerMovement.LocalLocomotion;
        float locomotionSpeed = localVelocity.magnitude;
        // Spread grows with movement speed and doubles while sprinting; for example
        // maxBulletSpread 5 at speed 2 while sprinting gives 5 × 4 = 20 degrees, and a player
        // standing still fires with no spread.
        if (playerMovement.Input_Sprint_Value)
        {
            locomotionSpeed *= 2;
        }
        float spread = maxBulletSpread * locomotionSpeed;

        // Each axis gets its own uniform offset in [-spread, spread], used as X and Y Euler angles
        // in degrees.
        float spreadX = UnityEngine.Random.Range(-spread, spread);
        float spreadY = UnityEngine.Random.Range(-spread, spread);

        Quaternion spreadRotation = Quaternion.Euler(spreadX, spreadY, 0f);
        Vector3 spreadDirection = spreadRotation * playerMovement.CameraTarget.forward;

        // The hit is resolved by BulletRaycast on this client, starting at the camera target.
        BulletRaycast.FireBullet(playerMovement.CameraTarget.position, spreadDirection);
    }
    void Input_AttackSecondary(InputAction.CallbackContext ctx)
    {
        // The cooldown is 15 s by default and is tracked only on this client.
        if (Time.time < lastGrenadeTime + grenadeDelay)
        {
            return;
        }

        lastGrenadeTime = Time.time;

        // Spawn position slightly in front of player
        Vector3 spawnPosition = playerMovement.CameraTarget.transform.position 
            + (playerMovement.CameraTarget.transform.forward * grenadeSpawnOffset);

        Quaternion spawnRotation = Quaternion.identity; // Grenades don't need rotation

        // Add player velocity to grenade throw velocity
        Vector3 throwVelocity = playerMovement.RealVelocity * grenadePlayerVelocityMultiplier 
                              + (playerMovement.CameraTarget.transform.forward * grenadeThrowSpeed);

        // The owner works out the spawn point and velocity from its own movement and camera, and
        // the server only instantiates with them; standing still leaves just forward times
        // grenadeThrowSpeed.
        ThrowGrenade(spawnPosition, spawnRotation, throwVelocity);
    }
    void Input_Reload(InputAction.CallbackContext ctx)
    {
        if (ammoMag >= ammoMagCapacity) return;
        if (ammoReserve < 1) return;
        // With 3 in the magazine and 2 in reserve, 5 are needed but only 2 move, leaving 5 / 0.
        int bulletsNeeded = ammoMagCapacity - ammoMag;
        int bulletsToAdd = Mathf.Min(ammoReserve, bulletsNeeded);
        ammoMag += bulletsToAdd;
        ammoReserve -= bulletsToAdd;
    }
    void Input_ToggleFlashlight(InputAction.CallbackContext ctx)
    {
        // Because the RPC runs locally, the owner's value flips at once, so a second press reads
        // the value the first one already flipped.
        SetFlashlightOn(!FlashlightOn.Value);
    }
    #endregion

    /// <summary>
    /// Adds to the reserve only, with no cap; the magazine fills only through Input_Reload.
    /// </summary>
    public void GiveAmmo(int amount) => ammoReserve += amount;

    #region Input Utility
    private void OnDestroy()
    {
        // Runs for every copy, including ones that never bound input; in C#, removing a handler
        // that was never added does nothing.
        UnbindInputEvents();
    }

    private void BindInputEvents()
    {
        // The input actions are shared, so these handlers are attached only for the owner, from
        // OnStartClient.
        PlayerInput.Player_AttackPrimary.performed += Input_AttackPrimary;
        PlayerInput.Player_AttackSecondary.performed += Input_AttackSecondary;
        PlayerInput.Player_Reload.performed += Input_Reload;
        PlayerInput.Player_ToggleFlashlight.performed += Input_ToggleFlashlight;
    }
    private void UnbindInputEvents()
    {
        PlayerInput.Player_AttackPrimary.performed -= Input_AttackPrimary;
        PlayerInput.Player_AttackSecondary.performed -= Input_AttackSecondary;
        PlayerInput.Player_Reload.performed -= Input_Reload;
        PlayerInput.Player_ToggleFlashlight.performed -= Input_ToggleFlashlight;
    }
    #endregion
}
