using UnityEngine;
using UnityEngine.UI;

public class CameraSettings : MonoBehaviour {
    [Header("SceneObjects")]
    /// <summary>
    /// Our camera gameobject.
    /// </summary>
    public GameObject cameraObject;

    [Header("UI")]
    /// <summary>
    /// The button to restore the default camera settings.
    /// </summary>
    public Button restoreButton;
    /// <summary>
    /// Moves the camera up.
    /// </summary>
    public Button posUp;
    /// <summary>
    /// Moves the camera down.
    /// </summary>
    public Button posDown;
    /// <summary>
    /// Moves the camera to the front of the screen.
    /// This is rotated 90 degrees so in this case its left.
    /// </summary>
    public Button posFront;
    /// <summary>
    /// Moves the camera to the back of the screen.
    /// This is rotated 90 degress so in this cace its right.
    /// </summary>
    public Button posBack;
    /// <summary>
    /// Rotates the camera up.
    /// </summary>
    public Button rotUp;
    /// <summary>
    /// Rotates the camera down.
    /// </summary>
    public Button rotDown;

    /// <summary>
    /// With no saved keys the default position and rotation are used.
    /// </summary>
    void Start() {
        cameraObject.transform.localPosition = new Vector3(PlayerPrefs.GetFloat("cameraPosX", defaultCameraPosition.x), PlayerPrefs.GetFloat("cameraPosY", defaultCameraPosition.y), PlayerPrefs.GetFloat("cameraPosZ", defaultCameraPosition.z));
        cameraObject.transform.localRotation = Quaternion.Euler(PlayerPrefs.GetFloat("cameraRotX", defaultCameraRotation.x), PlayerPrefs.GetFloat("cameraRotY", defaultCameraRotation.y), PlayerPrefs.GetFloat("cameraRotZ", defaultCameraRotation.z));

        restoreButton.onClick.AddListener(() => {
            cameraObject.transform.localPosition = defaultCameraPosition;
            cameraObject.transform.localRotation = Quaternion.Euler(defaultCameraRotation);
            saveCurrentSettings();
        });

        posUp.onClick.AddListener(() => {
            // Each press moves 0.01 units and saves at once, so the stored view always matches the
            // last change.
            cameraObject.transform.localPosition = new Vector3(cameraObject.transform.localPosition.x, cameraObject.transform.localPosition.y + .01f, cameraObject.transform.localPosition.z);
            saveCurrentSettings();
        });
        posDown.onClick.AddListener(() => {
            cameraObject.transform.localPosition = new Vector3(cameraObject.transform.localPosition.x, cameraObject.transform.localPosition.y - .01f, cameraObject.transform.localPosition.z);
            saveCurrentSettings();
        });

        posFront.onClick.AddListener(() => {
            cameraObject.transform.localPosition = new Vector3(cameraObject.transform.localPosition.x - .01f, cameraObject.transform.localPosition.y, cameraObject.transform.localPosition.z);
            saveCurrentSettings();
        });
        posBack.onClick.AddListener(() => {
            cameraObject.transform.localPosition = new Vector3(cameraObject.transform.localPosition.x + .01f, cameraObject.transform.localPosition.y, cameraObject.transform.localPosition.z);
            saveCurrentSettings();
        });

        rotUp.onClick.AddListener(() => {
            // Tilts by 0.1 degrees. eulerAngles comes back in 0 to 360, so tilting past zero wraps
            // around, e.g. -0.1 becomes 359.9.
            cameraObject.transform.localRotation = Quaternion.Euler(cameraObject.transform.localRotation.eulerAngles.x - .1f, cameraObject.transform.localRotation.eulerAngles.y, cameraObject.transform.localRotation.eulerAngles.z);
            saveCurrentSettings();
        });
        rotDown.onClick.AddListener(() => {
            cameraObject.transform.localRotation = Quaternion.Euler(cameraObject.transform.localRotation.eulerAngles.x + .1f, cameraObject.transform.localRotation.eulerAngles.y, cameraObject.transform.localRotation.eulerAngles.z);
            saveCurrentSettings();
        });
    }

    /// <summary>
    /// Checks the camera possition and ensures
    /// that the values are always within the bounds.
    /// </summary>
    void Update() {
        // Clamps Camera.main, not cameraObject, to x between 1 and 5 and y between 2 and 7. The
        // clamped value is saved only on the next button press.
        if (Camera.main.transform.localPosition.x > 5)
            Camera.main.transform.localPosition = new Vector3(5, Camera.main.transform.localPosition.y, Camera.main.transform.localPosition.z);
        if (Camera.main.transform.localPosition.x < 1)
            Camera.main.transform.localPosition = new Vector3(1, Camera.main.transform.localPosition.y, Camera.main.transform.localPosition.z);

        if (Camera.main.transform.localPosition.y > 7)
            Camera.main.transform.localPosition = new Vector3(Camera.main.transform.localPosition.x, 7, Camera.main.transform.localPosition.z);
        if (Camera.main.transform.localPosition.y < 2)
            Camera.main.transform.localPosition = new Vector3(Camera.main.transform.localPosition.x, 2, Camera.main.transform.localPosition.z);
    }

    /// <summary>
    /// Stores six floats under the same keys Start reads.
    /// </summary>
    void saveCurrentSettings() {
        PlayerPrefs.SetFloat("cameraPosX", cameraObject.transform.localPosition.x);
        PlayerPrefs.SetFloat("cameraPosY", cameraObject.transform.localPosition.y);
        PlayerPrefs.SetFloat("cameraPosZ", cameraObject.transform.localPosition.z);

        PlayerPrefs.SetFloat("cameraRotX", cameraObject.transform.localRotation.eulerAngles.x);
        PlayerPrefs.SetFloat("cameraRotY", cameraObject.transform.localRotation.eulerAngles.y);
        PlayerPrefs.SetFloat("cameraRotZ", cameraObject.transform.localRotation.eulerAngles.z);
    }

    /// <summary>
    /// The default camera position.
    /// </summary>
    public static readonly Vector3 defaultCameraPosition = new Vector3(4.19f, 3.91f, 0);
    /// <summary>
    /// The default camera rotation.
    /// </summary>
    public static readonly Vector3 defaultCameraRotation = new Vector3(25, 270, 0);
}
