/*
 * Plays background music that carries over between scenes. A random clip comes from audioClips, or
 * the active scene's clip from fixedSceneMusic when that scene has an entry, and a timer set to
 * the clip's length picks the next one when it ends. Update runs that timer, stops playback while
 * the music setting is off, lets F11 skip to another clip and applies the volume setting every
 * frame. After a scene load, a scene with a fixed entry switches at once if its clip differs from
 * the current one.
 */
using UnityEngine;
using System.Linq;

[RequireComponent(typeof(AudioSource))]
public class AmbientMusic : MonoBehaviour {

    [System.Serializable]
    public class FixedSceneMusic
    {
        public string sceneName;
        public AudioClip clip;
    }

    public AudioClip[] audioClips;
    public FixedSceneMusic[] fixedSceneMusic;

    private AudioSource source;
    /// <summary>
    /// Seconds until nextAudioClip runs again; it counts down in unscaled time, so a timeScale of 0
    /// does not hold it.
    /// </summary>
    private float timer;

	void Awake ()
    {
        // Keeps this object alive through scene loads, so the music does not restart with each
        // scene.
        DontDestroyOnLoad(gameObject);
        source = gameObject.GetComponent<AudioSource>();
	}
	
	void Update ()
    {
        if (timer > 0)
            timer -= Time.unscaledDeltaTime;
        else
            nextAudioClip();

        // With music off, any clip that nextAudioClip started is stopped on the same frame, and
        // the next try is put 5 s away.
        if (!Settings.music && source.isPlaying)
        {
            source.Stop();
            timer = 5f;
        }

        if (Input.GetKeyDown(KeyCode.F11))
            nextAudioClip();

        source.volume = Settings.musicVolume;
	}

    void nextAudioClip()
    {
        if (UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "LoadingScene")
            return;

        if (!Settings.music) timer = 5f;

        try
        {
            // A random clip is picked first and replaced below if the scene has a fixed entry;
            // Next's upper bound is exclusive, so the index stays in range.
            AudioClip c = audioClips[new System.Random().Next(0, audioClips.Length)];

            if (fixedSceneMusic.FirstOrDefault(n => n.sceneName == UnityEngine.SceneManagement.SceneManager.GetActiveScene().name) != null)
            {
                c = fixedSceneMusic.FirstOrDefault(n => n.sceneName == UnityEngine.SceneManagement.SceneManager.GetActiveScene().name).clip;
                // A scene entry with no clip means silence in that scene: stop, and check again in
                // 5 s.
                if (c == null)
                {
                    timer = 5f;
                    source.Stop();
                    return;
                }
            }

            source.clip = c;
            // The next pick happens when this clip ends; for example, a 180 s clip sets the timer
            // to 180.
            timer = c.length;
            source.Play();
        }
        catch
        {
            Debug.LogWarning("Ambient Music Error occured, try again to set clip in 30 seconds");
            // An empty clip list or a missing clip throws; the timer retries after 30 s.
            timer = 30f;
        }
    }

    /// <summary>
    /// Only scenes with a fixed entry force a change, and only if their clip isn't already loaded;
    /// other scenes keep the current clip until its timer runs out.
    /// </summary>
    void OnLevelWasLoaded()
    {
        if(fixedSceneMusic.FirstOrDefault(n => n.sceneName == UnityEngine.SceneManagement.SceneManager.GetActiveScene().name) != null)
        {
            if (source.clip != fixedSceneMusic.FirstOrDefault(n => n.sceneName == UnityEngine.SceneManagement.SceneManager.GetActiveScene().name).clip)
                nextAudioClip();
        }
    }
}
