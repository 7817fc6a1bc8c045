using UnityEngine;
using Animation = UnityEngine.Animation;

[RequireComponent(typeof(Animation))]
public class UnscaledUIAnimation : MonoBehaviour {

    Animation anim;

    // Use this for initialization
    void OnEnable() {
        anim = gameObject.GetComponent<Animation>();
        // Each call creates a fresh enumerator, so this stop does not stop a coroutine already
        // running.
        StopCoroutine(anim.Play(anim.clip.name, false, null));
        StartCoroutine(anim.Play(anim.clip.name, false, null));
    }
}
