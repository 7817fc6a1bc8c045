/*
 * Free-fly camera: holding the right mouse button turns yaw and pitch from mouse motion, the
 * Vertical and Horizontal axes move along the camera's forward and right, Q and E climb and
 * descend, and Shift or Control speed up or slow down horizontal movement.
 */
using UnityEngine;

public class FlyCamera : MonoBehaviour {

    private const float cameraSensitivity = 90;
    private const float climbSpeed = 4;
    private const float normalMoveSpeed = 10;
    private const float slowMoveFactor = 0.5f;
    private const float fastMoveFactor = 5;

    /// <summary>
    /// Movement and rotation are scaled by a fixed 1/60 s rather than Time.deltaTime, so speed per
    /// second follows the frame rate: at 120 fps normal speed is 10 × 120 / 60 = 20 units a second.
    /// </summary>
    private const float targetDeltaTime = 1f / 60f;

    private float rotX = 0.0f;
    private float rotY = 0.0f;

    private void Start() {
    }

    private void Update() {
        if (Input.GetKey(KeyCode.Mouse1)) {
            rotX += Input.GetAxis("Mouse X") * cameraSensitivity * targetDeltaTime;
            rotY += Input.GetAxis("Mouse Y") * cameraSensitivity * targetDeltaTime;
            // Pitch is clamped to ±90 degrees so the view cannot flip over the top; yaw is
            // unbounded.
            rotY = Mathf.Clamp(rotY, -90, 90);
        }

        // Rotation is rebuilt from the stored angles every frame, yaw about world up then pitch
        // about the local left axis, overwriting any rotation set elsewhere.
        transform.localRotation = Quaternion.AngleAxis(rotX, Vector3.up);
        transform.localRotation *= Quaternion.AngleAxis(rotY, Vector3.left);

        float moveSpeed = normalMoveSpeed;

        // Shift wins when both modifiers are held: 10 × 5 = 50, against 10 × 0.5 = 5 with Control
        // alone.
        if (Input.GetKey(KeyCode.LeftShift)) {
            moveSpeed *= fastMoveFactor;
        } else if (Input.GetKey(KeyCode.LeftControl)) {
            moveSpeed *= slowMoveFactor;
        }

        transform.position += transform.forward * moveSpeed * Input.GetAxisRaw("Vertical") * targetDeltaTime;
        transform.position += transform.right * moveSpeed * Input.GetAxisRaw("Horizontal") * targetDeltaTime;

        // Climbing uses its own fixed speed and ignores the Shift and Control factors.
        if (Input.GetKey(KeyCode.Q)) {
            transform.position += transform.up * climbSpeed * targetDeltaTime;
        }
        if (Input.GetKey(KeyCode.E)) {
            transform.position -= transform.up * climbSpeed * targetDeltaTime;
        }
    }
}
