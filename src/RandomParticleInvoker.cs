/*
 * Replays the attached particle system at random intervals. Init stores the bounds and schedules
 * Emit, and each Emit plays and then schedules the next within minTime..maxTime. Calling Init
 * twice therefore runs two chains.
 */
using UnityEngine;

[RequireComponent(typeof(ParticleSystem))]
public class RandomParticleInvoker : MonoBehaviour {
    private float minTime, maxTime;
    public void Init(float minTime, float maxTime) {
        this.minTime = minTime;
        this.maxTime = maxTime;
        Invoke("Emit", Random.Range(minTime, maxTime));
    }

    void Emit() {
        GetComponent<ParticleSystem>().Play();
        Invoke("Emit", Random.Range(minTime, maxTime));
    }
}
