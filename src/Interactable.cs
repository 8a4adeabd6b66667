/*
 * Networked object that shares a display name and an action label with all clients. It raises
 * OnInteract on the server whenever any client calls InteractWith, since ownership is not
 * required.
 */
using FishNet.CodeGenerating;
using FishNet.Object;
using FishNet.Object.Synchronizing;

public class Interactable : NetworkBehaviour
{
    [AllowMutableSyncType] public SyncVar<string> Name = new("Interactable");
    [AllowMutableSyncType] public SyncVar<string> InteractionName = new("Interact");
    public delegate void InteractionEvent(InteractionController interactor);
    public event InteractionEvent OnInteract;
    
    [ServerRpc(RequireOwnership = false)]
    public void InteractWith(InteractionController interactor)
    {
        OnInteract?.Invoke(interactor);
    }
}
