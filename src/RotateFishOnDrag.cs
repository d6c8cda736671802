/*
 * Rotates the object from pointer drags that start on Glass, and zooms a camera with a two-finger
 * pinch. Drag movement is normalized to the screen size and kept as a velocity that is applied
 * every frame: horizontal movement turns around the local Y axis and vertical movement turns
 * around the world X axis. Once the drag ends, the velocity eases back to zero, so the fish keeps
 * turning for a moment. StopRotation ends that coast at once.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class RotateFishOnDrag : MonoBehaviour {
    public Camera ZoomCamera;
    public GameObject Glass;

    public float RotationMultiplier = -360.0f, SpinMultiplier = 540.0f;

    public float SlowDownSmoothTime = 0.2f;

    private bool Dragging;
    private Vector3 LastPosition;
    private Vector3 Velocity, VelocityVelocity;

    public float MinZoomFOV = 45f, MaxZoomFOV = 20f, ZoomSpeed = 0.125f;

    public bool FlipYAxis;

    // Use this for initialization
    void Start()
    {
        if (ZoomCamera == null)
        {
            ZoomCamera = Camera.main;
        }
    }

    private void Update()
    {
        if (Input.GetMouseButtonDown(0))
        {
            // A drag only starts when the press has selected the Glass object.
            if (EventSystem.current.currentSelectedGameObject == Glass)
            {
                Dragging = true;
                LastPosition = Input.mousePosition;
                LastPosition.x /= Screen.width;
                LastPosition.y /= Screen.height;
                if (FlipYAxis) { LastPosition.y = -LastPosition.y; }
                VelocityVelocity = Vector3.zero;
                Velocity = Vector3.zero;
            }
        }
        else if (Input.GetMouseButtonUp(0))
            Dragging = false;
        else if (Input.touchCount < 2 && Dragging)
        {
            // Dragging: the rotation velocity follows the normalized pointer movement

            Vector3 CurrentPosition = Input.mousePosition;
            CurrentPosition.x /= Screen.width;
            CurrentPosition.y /= Screen.height;
            if (FlipYAxis) { CurrentPosition.y = -CurrentPosition.y; }
            Vector3 MouseDelta = CurrentPosition - LastPosition;
            LastPosition = CurrentPosition;
            // With zero smooth time, the velocity follows this frame's pointer delta almost at
            // once.
            Velocity = Vector3.SmoothDamp(Velocity, MouseDelta, ref VelocityVelocity, 0f);
        }
        else if (Input.touchCount >= 2)
        {
            Dragging = false;

            // Store both touches.
            Touch touchZero = Input.GetTouch(0);
            Touch touchOne = Input.GetTouch(1);

            // Find the position in the previous frame of each touch.
            Vector2 touchZeroPrevPos = touchZero.position - touchZero.deltaPosition;
            Vector2 touchOnePrevPos = touchOne.position - touchOne.deltaPosition;

            // Find the magnitude of the vector (the distance) between the touches in each frame.
            float prevTouchDeltaMag = (touchZeroPrevPos - touchOnePrevPos).magnitude;
            float touchDeltaMag = (touchZero.position - touchOne.position).magnitude;

            // Find the difference in the distances between each frame.
            float deltaMagnitudeDiff = prevTouchDeltaMag - touchDeltaMag;

            // Fingers moving closer give a positive difference and widen the view: 200 px to 180
            // px adds 20 × 0.125 = 2.5 degrees.
            ZoomCamera.fieldOfView += deltaMagnitudeDiff * ZoomSpeed;

            // Keep the field of view within the zoom limits.
            ZoomCamera.fieldOfView = Mathf.Clamp(ZoomCamera.fieldOfView, MaxZoomFOV, MinZoomFOV);
        }
        else
        {
            Velocity = Vector3.SmoothDamp(Velocity, Vector3.zero, ref VelocityVelocity, SlowDownSmoothTime);
        }

        // Example: a move of 1% of the screen width turns the object by 0.01 × -360 = -3.6 degrees
        // in that frame.
        transform.Rotate(0f, Velocity.x * RotationMultiplier, 0f);
        transform.Rotate(Velocity.y * SpinMultiplier, 0f, 0f, Space.World);
    }

    public void StopRotation()
    {
        Velocity = Vector3.zero;
        VelocityVelocity = Vector3.zero;
    }
}
