using UnityEngine;

public class PlayerMovement : MonoBehaviour
{
    [SerializeField] private Transform cameraTarget;
    [SerializeField] private float walkSpeed = 4.0f;
    [SerializeField] private float sprintMultiplier = 2.0f;
    [SerializeField] private float lookSensitivity = 0.1f;
    [SerializeField] private float maxPitch = 89.0f;

    private float pitch;
    private Vector3 lastPosition;

    public Transform CameraTarget => cameraTarget;

    /// <summary>
    /// The move input in local space (x and z), at most 1 long and without the sprint factor.
    /// </summary>
    public Vector3 LocalLocomotion { get; private set; }
    public bool Input_Sprint_Value { get; private set; }
    public Vector3 Velocity { get; private set; }
    public Vector3 RealVelocity { get; private set; }

    private void Start()
    {
        lastPosition = transform.position;
    }

    /// <summary>
    /// Called by the owner each Update. Look turns the body (yaw) and the camera target (pitch), Move moves the body.
    /// </summary>
    public void ApplyInput()
    {
        Vector2 look = PlayerInput.Player_Look.ReadValue<Vector2>();
        transform.rotation = transform.rotation * Quaternion.Euler(0f, look.x * lookSensitivity, 0f);
        pitch = Mathf.Clamp(pitch - look.y * lookSensitivity, -maxPitch, maxPitch);
        cameraTarget.localRotation = Quaternion.Euler(pitch, 0f, 0f);

        Vector2 move = PlayerInput.Player_Move.ReadValue<Vector2>();
        Vector3 locomotion = new(move.x, 0f, move.y);
        if (locomotion.magnitude > 1f)
            locomotion.Normalize();
        LocalLocomotion = locomotion;

        Input_Sprint_Value = PlayerInput.Player_Sprint.IsPressed();
        float speed = Input_Sprint_Value ? walkSpeed * sprintMultiplier : walkSpeed;
        Velocity = transform.TransformDirection(locomotion) * speed;
        transform.position += Velocity * Time.deltaTime;

        RealVelocity = (transform.position - lastPosition) / Time.deltaTime;
        lastPosition = transform.position;
    }
}
