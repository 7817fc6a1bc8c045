/*
 * Holds the game's time scale: setTimeScale applies a speed and remembers it, stopTime freezes
 * time without forgetting that speed, and continueTime restores it.
 */
using UnityEngine;
using System.Collections;

public class TimeController : MonoBehaviour
{

    const float defaultTimeScale = 1f;

    float currentSelectedTimeScale;

    void Start()
    {
        currentSelectedTimeScale = defaultTimeScale;
        setTimeScale(currentSelectedTimeScale);
    }

    public void stopTime()
    {
        Time.timeScale = 0f;
    }

    public void continueTime()
    {
        Time.timeScale = currentSelectedTimeScale;
        Time.fixedDeltaTime = currentSelectedTimeScale * 0.02f;
    }

    public void setTimeScale(float scale)
    {
        Time.timeScale = scale;
        // fixedDeltaTime scales with timeScale, keeping about 50 physics steps per real second;
        // scale 0.5 gives 0.01.
        Time.fixedDeltaTime = scale * 0.02f;
        currentSelectedTimeScale = scale;
    }

    public void lerpToEnd()
    {
        StartCoroutine(lte());
    }


    IEnumerator lte()
    {
        while (true)
        {
            // Each frame the scale moves toward zero by a fraction of deltaTime*3; at scale 1 and
            // deltaTime 0.02 it becomes 0.94. The loop runs until the coroutine is stopped.
            setTimeScale(Mathf.Lerp(currentSelectedTimeScale, 0, Time.deltaTime * 3));
            yield return null;
        }
    }
}
