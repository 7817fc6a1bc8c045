/*
 * When the rider is destroyed, it clears the rider reference on its horse's AI.
 */
using UnityEngine;

public class Rider_AI : MonoBehaviour
{
    public Unit horse;

    void OnDestroy()
    {
        if (horse != null)
            horse.GetComponent<Horse_AI>().rider = null;
    }
}
