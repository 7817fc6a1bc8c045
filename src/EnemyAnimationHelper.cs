/*
 * One-shot setup: on Start it may weight the animation layers, turns off Animator events for
 * non-distance enemies, copies the selected layer's attackAmount to the AI, then destroys itself.
 */
using UnityEngine;

public class EnemyAnimationHelper : CharacterAnimationHelper {
    [Header("The Layerindex for the enemy to use")]
    public int selectedLayerIndex;

    public bool distanceEnemy;

    public bool useHighPerformanceAnimationController = true;

    void Start () {
        if (!useHighPerformanceAnimationController) {
            // Every layer is set to 0 and the selected one is then raised to 1, so only the
            // selected layer keeps weight.
            for (int i = 0; i < layers.Length; i++) {
                setAnimWeight(layers[i].name, 0.0f);
                if (i == selectedLayerIndex) {
                    setAnimWeight(layers[i].name, 1.0f);
                }
            }
        }

        // deactivate animation events for melee enemies
        if(!distanceEnemy) {
            gameObject.GetComponent<Animator>().fireEvents = false;
        }

        if(gameObject.GetComponent<AI>() != null) {
            // layers[selectedLayerIndex] is read even when the weight loop was skipped, so the
            // index must be valid in both cases.
            gameObject.GetComponent<AI>().attackAmount = layers[selectedLayerIndex].attackAmount;
        }

        Destroy(this);
    }
}
