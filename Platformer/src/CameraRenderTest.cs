/*
 * Starts the scene on the title camera by deactivating the tagged main and UI cameras, then on the
 * "SwitchToGame" message reactivates both and deactivates the title camera.
 */
using UnityEngine;

// switches from the title screen camera to the game cameras
public class CameraRenderTest : MonoBehaviour
{
    GameObject mainCamera;
    GameObject uiCamera;
    GameObject titleCamera;

    void Start()
    {
        mainCamera = GameObject.FindWithTag("MainCamera");
        uiCamera = GameObject.FindWithTag("UICamera");
        titleCamera = GameObject.Find("titleScreen_camera");

        mainCamera.SetActive(false);
        uiCamera.SetActive(false);

        Messenger.AddListener("SwitchToGame", new Callback(SwitchToGame));
    }

    void SwitchToGame()
    {
        mainCamera.SetActive(true);
        uiCamera.SetActive(true);
        titleCamera.SetActive(false);
    }
}
