/*
 * Asset that lists placeable objects, each pairing a prefab with an icon, id and description.
 */
using UnityEngine;

public class ObjectDatabase : ScriptableObject {
    public CustomObject[] objects;

    [System.Serializable]
    public class CustomObject {
        public GameObject prefab;
        public Sprite icon;
        public int id;
        [TextArea(7, 7)] public string description;

        /// <summary>
        /// Named after the prefab, and empty rather than null when no prefab is assigned.
        /// </summary>
        public string name {
            get {
                if (prefab != null) {
                    return prefab.name;
                }
                return string.Empty;
            }
        }
    }
}
