/*
 * Runs a server-side door that swings one or more transforms between their starting rotations and
 * an opened pose when its Interactable is used. Start records each transform's rotation,
 * ToggleDoors flips the open flag and recomputes the targets, and FixedUpdate turns every
 * transform toward its target a little on each physics step.
 */
using FishNet.Managing;
using FishNet.Object;
using UnityEngine;

[RequireComponent(typeof(Interactable))]
public class Door : NetworkBehaviour
{
    private Interactable interactable;

    [SerializeField]
    private Transform[] transforms;

    /// <summary>
    /// Indexed in step with transforms, so it needs at least one entry per transform.
    /// </summary>
    [SerializeField]
    private Vector3[] openAngleOffsets;

    [SerializeField]
    private float speed = 5.0f;

    private Quaternion[] originalRotations;
    private Quaternion[] targetRotations;
    private bool open = false;

    [ServerRpc(RequireOwnership = false)]
    private void ToggleDoors(InteractionController interactor)
    {
        open = !open;

        if (open)
        {
            interactable.InteractionName.Value = "Close";

            for (int i = 0; i < transforms.Length; i++)
            {
                // Multiplying on the right applies the offset in the door's own starting axes
                // rather than in world axes.
                targetRotations[i] = originalRotations[i] * Quaternion.Euler(openAngleOffsets[i]);
            }
        }
        else
        {
            interactable.InteractionName.Value = "Open";

            for (int i = 0; i < transforms.Length; i++)
            {
                targetRotations[i] = originalRotations[i];
            }
        }
    }

    [Server]
    private void Start()
    {
        originalRotations = new Quaternion[transforms.Length];
        targetRotations = new Quaternion[transforms.Length];

        for (int i = 0; i < transforms.Length; i++)
        {
            Quaternion originalRot = transforms[i].rotation;
            originalRotations[i] = originalRot;
            targetRotations[i] = originalRot;
        }

        interactable = GetComponent<Interactable>();
        interactable.OnInteract += ToggleDoors;
        interactable.InteractionName.Value = open ? "Close" : "Open";
    }

    [Server]
    private void FixedUpdate()
    {
        for (int i = 0; i < transforms.Length; i++)
        {
            Transform t = transforms[i];
            Quaternion target = targetRotations[i];

            if (Quaternion.Angle(t.rotation, target) > 0.01f)
            {
                // Inside FixedUpdate, Time.deltaTime is the fixed step, so speed is in degrees per
                // second: a speed of 5 at a 0.02 s step turns 0.1 degree per step.
                t.rotation = Quaternion.RotateTowards(t.rotation, target, speed * Time.deltaTime);
            }
        }
    }
}
