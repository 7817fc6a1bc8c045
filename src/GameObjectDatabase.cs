/*
 * A ScriptableObject asset holding an editable array of GameObject references.
 */
using UnityEngine;

public class GameObjectDatabase : ScriptableObject {
    public GameObject[] objects;
}
