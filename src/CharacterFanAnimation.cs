/*
 * Makes an object hop up and down in place, with random pauses between hops. At start it also has
 * a 1 in 25 chance of setting a confetti flag.
 */
using UnityEngine;

public class CharacterFanAnimation : MonoBehaviour
{
    float defaultYPos;
    float evaluatePoint;

    bool useConfetti;
    float confettiTimer = 5;
    // Start is called before the first frame update
    void Start()
    {
        defaultYPos = gameObject.transform.localPosition.y;
        if (Random.Range(0, 25) == 0)
        {
            useConfetti = true;
        }
    }

    static AnimationCurve yCurve = new AnimationCurve(new Keyframe(-1,0), new Keyframe(0, 0), new Keyframe(0.5f, 0.2f), new Keyframe(1, 0));

    // Update is called once per frame
    void Update()
    {
        gameObject.transform.localPosition = new Vector3(gameObject.transform.localPosition.x, defaultYPos + yCurve.Evaluate(evaluatePoint), gameObject.transform.localPosition.z);
        evaluatePoint += Time.deltaTime;
        // The curve is 0 for every negative input, so restarting between -1 and 0 gives a pause of
        // up to one second; the peak of 0.2 comes at 0.5.
        if (evaluatePoint > 1) { evaluatePoint = Random.Range(-1f, 0f); }



        
    }
}
