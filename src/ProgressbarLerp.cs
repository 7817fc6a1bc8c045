/*
 * Fills the attached slider from 0 to 1 over the given time, one step per frame, then deactivates
 * the given object.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Slider))]
public class ProgressbarLerp : MonoBehaviour
{
    public void StartLerp(float time, GameObject objectToDeactivate)
    {
        StartCoroutine(lerp(time, objectToDeactivate));
    }

    IEnumerator lerp(float time, GameObject objectToDeactivate)
    {
        float timeLeft = 0f;
        while (timeLeft < time)
        {
            timeLeft += Time.deltaTime;
            // E.g. time 2 after 0.5 s gives 0.25; on the last frame the value can pass 1.
            gameObject.GetComponent<Slider>().value = timeLeft / time;
            yield return null;
        }
        objectToDeactivate.SetActive(false);
    }
}
