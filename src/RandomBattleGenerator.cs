/*
 * Component holding an environment generator reference; Start does nothing.
 */
using UnityEngine;

public class RandomBattleGenerator : MonoBehaviour {

    public RandomEnvironmentGenerator environmentGenerator;

    private void Start()
    {

    }
}
