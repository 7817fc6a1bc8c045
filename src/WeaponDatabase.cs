/*
 * Asset listing the selectable weapons and shields, each with a prefab and an icon; weapons also
 * carry an id and a category. An entry's name comes from its prefab and is empty when no prefab is
 * set.
 */
using UnityEngine;

public class WeaponDatabase : ScriptableObject
{
    [System.Serializable]
    public class Weapon
    {
        public enum WType
        {
            Melee,
            Distance,
            Siege,
            All
        }

        public string name { get { if (prefab == null) return string.Empty; return prefab.name; } }
        public GameObject prefab;
        public Sprite icon;
        public int id;
        public WType type;
    }

    [System.Serializable]
    public class Shield
    {
        public string name { get { if (prefab == null) return string.Empty; return prefab.name; } }
        public GameObject prefab;
        public Sprite icon;
    }
   
    public Weapon[] weapons;
    public Shield[] shields;
}
