/*
 * Survives scene loads and, after each level loads, restores normal time: timeScale 1 and a fixed
 * step of 0.02 seconds.
 */
using UnityEngine;

public class SceneTimeFix : MonoBehaviour {

	// Use this for initialization
	void Start () {
        DontDestroyOnLoad(gameObject);
	}

    void OnLevelWasLoaded()
    {
        print("Level loaded, reset Time");
        Time.timeScale = 1.0f;
        Time.fixedDeltaTime = Time.timeScale * 0.02F;
    }
}
