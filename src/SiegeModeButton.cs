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
            SceneManager.sceneLoaded += (arg0, arg1) => {
                if (arg0.name == "CustomBattleEditor" && FindObjectOfType<CustomBattleEditor>() != null) {
                    // The wait is capped at 1000 checks; if the editor is still not initialized,
                    // the mode is left unchanged.
                    int timeLeft = 1000;
                    while(!FindObjectOfType<CustomBattleEditor>().initialized) {
                        timeLeft--;
                        if (timeLeft == 0) {
                            break;
                        }
                    }
                    if (FindObjectOfType<CustomBattleEditor>().initialized) {
                        // Dropdown index 2 picks the siege game mode in the editor.
                        FindObjectOfType<CustomBattleEditor>().gamemodeDropdown.value = 2;
                        SceneManager.UnloadScene("MainMenu");
                    }
                }
            };
            AsyncOperation async = SceneManager.LoadSceneAsync("CustomBattleEditor", LoadSceneMode.Single);
            async.allowSceneActivation = true;
        });
    }
}
