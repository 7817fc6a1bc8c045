/*
 * Drives arena ambience from a mood between 0 and 1: each enemy kill raises mood by 0.2 and spikes
 * the second chorus wet mix, and every frame the chorus mixes ease toward mood, the source volume
 * follows it and mood slowly decays.
 */
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
[RequireComponent(typeof(AudioChorusFilter))]
public class GladiatorArenaAmbience : MonoBehaviour {
    AudioSource source;
    AudioChorusFilter filter;

    [Range(0, 1)]
    public float mood;

    void Start () {
        source = gameObject.GetComponent<AudioSource>();
        filter = gameObject.GetComponent<AudioChorusFilter>();

        KillNotifier.onEnemyKilled += KillNotifier_onEnemyKilled;
    }

    void OnDestroy() {
        KillNotifier.onEnemyKilled -= KillNotifier_onEnemyKilled;
    }

    private void KillNotifier_onEnemyKilled(object sender, System.EventArgs e) {
        // Mood is capped at 1, so five kills from zero reach the maximum.
        mood += 0.2f;
        if(mood > 1) {
            mood = 1;
        }

        addMoodSpike();
    }

    void addMoodSpike() {
        if (filter != null) {
            filter.wetMix2 += 1;
        }
    }

    private void Update() {
        if (filter != null) {
            filter.wetMix1 = Mathf.Lerp(filter.wetMix1, mood, Time.deltaTime);
            filter.wetMix2 = Mathf.Lerp(filter.wetMix2, mood, Time.deltaTime);
            filter.wetMix3 = Mathf.Lerp(filter.wetMix3, mood, Time.deltaTime);

            // After easing, each mix is floored at 0.5 even when mood is lower, keeping a base
            // chorus level.
            if(filter.wetMix1 < 0.5f) {
                filter.wetMix1 = 0.5f;
            }
            if (filter.wetMix2 < 0.5f) {
                filter.wetMix2 = 0.5f;
            }
            if (filter.wetMix3 < 0.5f) {
                filter.wetMix3 = 0.5f;
            }
        }

        if(source != null) {
            // Volume runs from 0.1 at mood 0 to 1.1 at mood 1.
            source.volume = mood + 0.1f;
        }

        if (mood > 0) {
            // Decay is 0.001 per second, and the last step can take mood slightly below 0.
            mood -= Time.deltaTime * 0.001f;
        }

    }
}
