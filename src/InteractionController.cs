/*
 * Lets the owning player find and use Interactables in front of the camera. OnStartClient binds
 * the interact input and caches the components, the context label and a fixed hit buffer. Each
 * owner frame, a box cast picks the interactable nearest the screen centre, stores it and writes a
 * key prompt to the label. The interact input then sends a server call to that stored target.
 */
using FishNet.Object;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;

public class InteractionController : NetworkBehaviour
{
    [SerializeField] private LayerMask interactableLayerMask;
    [SerializeField] private float interactionDistance;
    [SerializeField] private float interactionWidth;
    [SerializeField] private int maxConcurrentHits = 10;
    private PlayerMovement playerMovement;
    private PlayerController playerController;
    private Camera playerCamera;

    private RaycastHit[] hitBuffer;
    
    private Interactable currentInteractable;
    private TextMeshProUGUI contextInfoUI;

    public override void OnStartClient()
    {
        // The input is bound on every client copy, but only the owner's Update sets
        // currentInteractable, so taps on other copies find it null and do nothing.
        BindInputEvents();
        
        if (!TryGetComponent<PlayerMovement>(out playerMovement)) Debug.LogError("Missing PlayerMovement on InteractionController object.");
        if (!TryGetComponent<PlayerController>(out playerController)) Debug.LogError("Missing PlayerController on InteractionController object.");
        
        playerCamera = playerController.playerCamera;
        // BoxCastNonAlloc fills at most this many hits, and any further hits are dropped.
        hitBuffer = new RaycastHit[maxConcurrentHits];
        contextInfoUI = Util.FindByName<TextMeshProUGUI>("ContextInfo (TMP)");
    }

    private void Update()
    {
        // Only the owning client runs the cast and writes the shared context label.
        if (!IsOwner) return;
        
        if (InteractableCast(out currentInteractable))
        {
            string key = PlayerInput.GetDisplayString(PlayerInput.Player_InteractTap);
            contextInfoUI.text = $"[{key}] {currentInteractable.InteractionName.Value}\n{currentInteractable.Name.Value}";
        }
        else
        {
            contextInfoUI.text = string.Empty;
        }
    }
    
    private bool InteractableCast(out Interactable mostRelevantInteractable)
    {
        int hitCount = Physics.BoxCastNonAlloc(
            playerMovement.CameraTarget.position,
            new Vector3(interactionWidth / 2, interactionWidth / 2, interactionWidth / 2),
            playerMovement.CameraTarget.forward,
            hitBuffer,
            playerMovement.CameraTarget.rotation,
            interactionDistance,
            interactableLayerMask
        );

        if (hitCount <= 0)
        {
            mostRelevantInteractable = null;
            return false;
        }

        // Hits are ranked by how far their contact point projects from the screen centre, not by
        // world distance, so the object nearest the crosshair wins. On a 1920x1080 screen the
        // centre is (960, 540).
        Vector2 screenCenter = new(Screen.width / 2f, Screen.height / 2f);
        Interactable closestInteractable = null;
        float closestScreenDistance = float.MaxValue;

        for (int i = 0; i < hitCount; i++)
        {
            var hitTransform = hitBuffer[i].transform;
            // Hits without an Interactable component are skipped; if none remain, the method
            // returns false with a null result.
            if (hitTransform.TryGetComponent(out Interactable interactable))
            {
                Vector3 screenPoint = playerCamera.WorldToScreenPoint(hitBuffer[i].point);
                Vector2 hitPos = new Vector2(screenPoint.x, screenPoint.y);

                float screenDistance = Vector2.Distance(hitPos, screenCenter);

                if (screenDistance < closestScreenDistance)
                {
                    closestScreenDistance = screenDistance;
                    closestInteractable = interactable;
                }
            }
        }

        mostRelevantInteractable = closestInteractable;
        return closestInteractable != null;
    }
    
    [Client]
    private void Input_InteractTap(InputAction.CallbackContext ctx)
    {
        if (currentInteractable != null)
        {
            currentInteractable.InteractWith(this);
        }
    }
    
    private void OnDestroy()
    {
        UnbindInputEvents();
    }
    
    private void BindInputEvents()
    {
        PlayerInput.Player_InteractTap.performed += Input_InteractTap;
    }
    
    private void UnbindInputEvents()
    {
        PlayerInput.Player_InteractTap.performed -= Input_InteractTap;
    }
}
