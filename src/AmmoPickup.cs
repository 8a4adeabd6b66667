/*
 * Turns an object into a server-side ammo pickup: when the server starts it, the attached
 * Interactable is labelled and wired up, and an interaction by a player gives that player the
 * rounds and then despawns the pickup.
 */
using UnityEngine;
using UnityEngine.Serialization;
using FishNet.Connection;
using FishNet.Managing;
using FishNet.Object;

[RequireComponent(typeof(Interactable))]
public class AmmoPickup : NetworkBehaviour
{
    [SerializeField]
    private int pickupRounds = 24;
    private Interactable interactable;

    public override void OnStartServer()
    {
        interactable = GetComponent<Interactable>();
        interactable.OnInteract += OnInteract;
        interactable.Name.Value = $"Ammo ({pickupRounds})";
        interactable.InteractionName.Value = "Pick up";
    }

    private void OnServerInitialized()
    {
        Spawn(gameObject);
        RemoveOwnership();
    }

    private void OnDestroy()
    {
        if (interactable != null)
            interactable.OnInteract -= OnInteract;
    }

    [Server]
    private void OnInteract(InteractionController interactor)
    {
        if (interactor.TryGetComponent<PlayerController>(out var playerController))
        {
            playerController.GiveAmmo(pickupRounds);
            Despawn();
        }
    }
}
