/*
 * Sways the weapon model around its local origin while the assigned player moves or stands still,
 * and swaps the displayed sprite frame when firing. Update does nothing until SetActivePlayer
 * supplies the player's controller and movement. Fire writes frame indices into the material's
 * _TexPos vector, directly and through delayed calls.
 */
using UnityEngine;

public class FingergunAnimator : MonoBehaviour
{
    [SerializeField] private float bobbingFrequency = 5.0f;
    [SerializeField] private Vector2 bobbingAmplitude = new(0.05f, 0.1f);
    
    [SerializeField] private float bobbingFrequencyIdle = 5.0f;
    [SerializeField] private Vector2 bobbingAmplitudeIdle = new(0.0f, 0.01f);
    [SerializeField] private float bobbingSmoothSpeed = 10.0f;
    
    private PlayerController playerController;
    private PlayerMovement playerMovement;
    
    private bool activePlayer = false;
    private Material material;

    public void SetActivePlayer(PlayerController playerController)
    {
        this.playerController = playerController;
        this.playerMovement = playerController.GetComponent<PlayerMovement>();
        activePlayer = true;
    }
    
    private void Start()
    {
        material = GetComponent<MeshRenderer>().material;
    }
    
    private void Update()
    {
        if (!activePlayer) return;
        
        var vel = playerMovement.Velocity;
        Vector3 localVelocity = playerController.transform.InverseTransformDirection(vel);
        // Vertical speed is dropped, so jumping or falling with no horizontal movement uses the
        // idle sway.
        localVelocity.y = 0;
        
        float time = Time.time;
        
        Vector3 targetPosition;

        if (localVelocity.magnitude > 0.1f)
        {
            float offsetX = Mathf.Sin(time * bobbingFrequency) * bobbingAmplitude.x;
            // The vertical wave runs at twice the horizontal frequency, so the offset traces a
            // figure-eight.
            float offsetY = Mathf.Sin(time * bobbingFrequency * 2) * bobbingAmplitude.y;
            
            targetPosition = new Vector3(offsetX, offsetY, 0f);
        }
        else
        {
            float idleOffsetX = Mathf.Sin(time * bobbingFrequencyIdle) * bobbingAmplitudeIdle.x;
            float idleOffsetY = Mathf.Sin(time * bobbingFrequencyIdle * 2) * bobbingAmplitudeIdle.y;
            
            targetPosition = new Vector3(idleOffsetX, idleOffsetY, 0f);
        }

        // Each frame moves a fraction bobbingSmoothSpeed * deltaTime of the remaining gap. At 60
        // fps, 10 * 0.016 closes 16% per frame, which eases the switch between the moving and idle
        // paths.
        transform.localPosition = Vector3.Lerp(transform.localPosition, targetPosition, bobbingSmoothSpeed * Time.deltaTime);
    }
    
    private void SetTextureIndex(int textureIndex)
    {
        // This guards against Fire being called before Start has fetched the material.
        if (material == null) return;
        material.SetVector("_TexPos", new Vector4(textureIndex, 0));
    }
    
    public void Fire()
    {
        // Frame 1 is set at once, and frames 2 and 0 are passed to ExecuteAfterTime with delays of
        // 0.05 and 0.25 seconds.
        SetTextureIndex(1);
        this.ExecuteAfterTime(0.05f, () => SetTextureIndex(2));
        this.ExecuteAfterTime(0.25f, () => SetTextureIndex(0));
    }
}
