using UnityEngine;
using Animation = UnityEngine.Animation;

[RequireComponent(typeof(Animation))]
public class UnscaledUIAnimation : MonoBehaviour {

    Animation anim;
    System.Collections.IEnumerator playing;

    // Use this for initialization
    void OnEnable() {
        anim = gameObject.GetComponent<Animation>();
        // Stops the coroutine still running from the previous enable, if any.
        if (playing != null)
            StopCoroutine(playing);
        playing = anim.Play(anim.clip.name, false, null);
        StartCoroutine(playing);
    }
}
