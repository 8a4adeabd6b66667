/*
 * Drives a single-transform door through an Interactable set in the inspector. On server start it
 * drops ownership, records the current rotation and subscribes ToggleDoors, which flips the target
 * between the start rotation and an offset from it. FixedUpdate then turns the transform toward
 * that target when this instance has authority.
 */
using FishNet.Managing;
using FishNet.Object;
using UnityEngine;
using UnityEngine.Serialization;

public class DoorNew : NetworkBehaviour
{
    [SerializeField]
    private Interactable interactable;
    [SerializeField]
    private Vector3 openAngleOffset;
    [SerializeField]
    private float speed = 250f;
    private Quaternion originalRotation;
    private Quaternion targetRotation;
    private bool open = false;

    [ServerRpc(RequireOwnership = false)]
    private void ToggleDoors(InteractionController interactor)
    {
        open = !open;

        if (open)
        {
            interactable.InteractionName.Value = "Close";
            // The offset is applied in the door's local axes, relative to its starting rotation.
            targetRotation = originalRotation * Quaternion.Euler(openAngleOffset);
        }
        else
        {
            interactable.InteractionName.Value = "Open";
            targetRotation = originalRotation;
        }
    }

    public override void OnStartServer()
    {
        Debug.Log("DoorNew.OnStartServer");

        RemoveOwnership();

        originalRotation = transform.rotation;
        targetRotation = transform.rotation;
        interactable.OnInteract += ToggleDoors;
        interactable.InteractionName.Value = open ? "Close" : "Open";
    }

    public override void OnStartClient()
    {
        Debug.Log("DoorNew.OnStartClient");
    }

    private void FixedUpdate()
    {
        if (HasAuthority)
        {
            // The 0.01 degree margin stops updates once the door has effectively arrived; at speed
            // 250 and a 0.02 s step, a 90 degree swing takes 18 steps.
            if (Quaternion.Angle(transform.rotation, targetRotation) > 0.01f)
            {
                transform.rotation = Quaternion.RotateTowards(transform.rotation, targetRotation, speed * Time.deltaTime);
            }
        }
    }
}
