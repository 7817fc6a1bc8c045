using System;
using UnityEngine;
using UnityEngine.SceneManagement;

[RequireComponent(typeof(UnityEngine.UI.Button))]
public class SiegeModeButton : MonoBehaviour
{
    private void Start()
    {
        gameObject.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(() => {
            // The handler is subscribed before the load starts so it sees the editor scene arrive.
            UnityEngine.Events.UnityAction<Scene, LoadSceneMode> setSiegeMode = null;
            setSiegeMode = (scene, mode) => {
                if (scene.name == "CustomBattleEditor" && FindObjectOfType<CustomBattleEditor>() != null) {
                    // sceneLoaded comes before the editor's Start, which would set initialized, so the
                    // mode is set at once, and only for this load.
                    SceneManager.sceneLoaded -= setSiegeMode;
                    // Dropdown index 2 picks the siege game mode in the editor.
                    FindObjectOfType<CustomBattleEditor>().gamemodeDropdown.value = 2;
                    SceneManager.UnloadScene("MainMenu");
                }
            };
            SceneManager.sceneLoaded += setSiegeMode;
            AsyncOperation async = SceneManager.LoadSceneAsync("CustomBattleEditor", LoadSceneMode.Single);
            async.allowSceneActivation = true;
        });
    }
}
